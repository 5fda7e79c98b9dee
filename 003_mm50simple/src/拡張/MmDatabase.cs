/*
 * Tests whether an index with the given name exists anywhere in the database by counting
 * sysindexes rows over the licence-checked connection from mm40Database. A null name is searched
 * as an empty string.
 */
using System.Data.SqlClient;

namespace mm50simple.拡張
{
    public class mmDatabase {
        public static bool ExistIndex(string s)
        {
            string sql = "select count(*) from sysindexes where name = @name";


            int ret = 0;
            using (SqlConnection cn = mm40Database.zzzSqlConnection())
            {
                SqlCommand cm = new SqlCommand(sql, cn);
                cm.Parameters.AddWithValue("@name", s ?? "");

                cn.Open();

                ret = (int)cm.ExecuteScalar();

            }
            return (ret > 0);
        }

    }
}

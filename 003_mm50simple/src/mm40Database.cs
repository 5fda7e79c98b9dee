/*
 * Static helpers for SQL Server access. Every call builds a fresh connection through
 * getSqlConnection, which first demands the licence flag and then picks a connection string from
 * mm50remote's server name and Windows-authentication setting. Queries fill a DataTable,
 * statements return an affected-row count, and two lookups test the catalog for a named object or
 * procedure. The sqlC helpers turn raw column values into string, int or long, with empty or zero
 * defaults.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace mm50simple
{
    public static class mm40Database
    {
        /// データベースへの接続文字列
        const string cnString = "Data Source=localhost\\MULTIMARKER2010;Initial Catalog=multimarker;User ID=checkup;Password=<PASSWORD>";
        /// <summary>
        /// Timeout in seconds, applied to doSqlQuery and doSqlExec only; the existence checks keep
        /// the provider default.
        /// </summary>
        const int cnTimeOut = 120;
        private const string cnStringWindows認証　=  "Server=localhost\\MULTIMARKER2010; Database=multimarker; Integrated Security=true";


        static public DataTable doSqlQuery(string sql)
        {
            DataTable ret = new DataTable();

            using (SqlConnection cn = getSqlConnection())
            {
                System.Diagnostics.Debug.WriteLine("#SQL " + sql);

                SqlDataAdapter ada = new SqlDataAdapter();
                ada.SelectCommand = new SqlCommand(sql, cn);
                ada.SelectCommand.CommandTimeout = cnTimeOut;
                // Fill opens and closes the connection itself, so no Open call precedes it here.
                ada.Fill(ret);

                return ret;
            }
        }

        static private SqlConnection getSqlConnection()
        {
            // Throws before any connection string is chosen when the licence flag is not set.
            rzGlobal.doCheckLicence();


            string cns = cnString;
            // For "localhost" the SQL-login string is used unchanged. Any other name may switch to
            // Windows authentication, then replaces "localhost" while keeping the instance: server
            // "db01" gives "db01\MULTIMARKER2010". An empty name keeps localhost.
            if (mm50remote.ServerName == "localhost")
            {
                cns = cnString;
            }
            else
            {
                cns = cnString;

                if (mm50remote.withWindows認証)
                {
                    cns = cnStringWindows認証;
                }


                string ip = mm50remote.ServerName;
                if (ip != "")
                {
                    cns = cns.Replace("localhost", ip);
                }
            }

            return new SqlConnection(cns);
        }

        /// <summary>
        /// Gives other classes, such as mmDatabase.ExistIndex, the same licence-checked connection,
        /// and the caller is responsible for disposing it.
        /// </summary>
        public static SqlConnection zzzSqlConnection()
        {
            return getSqlConnection();
        }


        static public int doSqlExec(string sql)
        {
            int ret = 0;

            using (SqlConnection cn = getSqlConnection())
            {
                System.Diagnostics.Debug.WriteLine("#SQL " + sql);

                SqlCommand cm = new SqlCommand(sql, cn);
                cm.CommandTimeout = cnTimeOut;

                // Unlike the adapter path, a SqlCommand needs an explicitly opened connection, and
                // the result is ExecuteNonQuery's count of affected rows.
                cn.Open();

                ret = cm.ExecuteNonQuery();

            }
            return ret;
        }

        static public bool ExistTable(string tableName)
        {
            // sysobjects lists every object type, so a view or procedure with this name also
            // counts as existing. A null name is searched as an empty string.
            string sql = "select count(*) from sysobjects where name = @name";


            int ret = 0;
            using (SqlConnection cn = getSqlConnection())
            {
                SqlCommand cm = new SqlCommand(sql, cn);
                cm.Parameters.AddWithValue("@name", tableName ?? "");

                cn.Open();

                // count(*) is returned as an int, which is what this unboxing cast expects.
                ret = (int)cm.ExecuteScalar();

            }
            return (ret > 0);
        }

        static public bool ExistProcedure(string name)
        {
            string sql = "sp_stored_procedures @sp_name = @name";

            bool ret = false;

            using (SqlConnection cn = getSqlConnection())
            {
                SqlCommand cm = new SqlCommand(sql, cn);
                cm.Parameters.AddWithValue("@name", name ?? "");

                cn.Open();

                SqlDataReader rd = cm.ExecuteReader();
                // The system procedure returns one row per matching procedure, so any row means it
                // exists.
                ret = rd.HasRows;
                rd.Close();
            }
            return ret;
        }

        /// <summary>
        /// DBNull becomes an empty string, and any other value goes through Convert.ToString.
        /// </summary>
        static public string sqlCString(object v)
        {
            if (v is System.DBNull)
            {
                return string.Empty;
            }
            else
            {
                return Convert.ToString(v);
            }
        }

        /// <summary>
        /// An int is returned directly. Anything else is parsed from its text, so a decimal 12
        /// gives "12" and then 12, while 12.5 or DBNull (text "") fails to parse and gives 0.
        /// </summary>
        static public int sqlCInt(object v)
        {
            if (v is int)
            {
                return Convert.ToInt32(v);
            }
            else
            {
                int ret = 0;
                string s = v.ToString();
                if (int.TryParse(s, out ret))
                {
                    return ret;
                }
            }
            return 0;
        }
        /// <summary>
        /// An int value is not a long, so it takes the text path: 5 becomes "5" and then 5.
        /// </summary>
        static public long sqlCLong(object v)
        {
            if (v is long)
            {
                return Convert.ToInt64(v);
            }
            else
            {
                long ret = 0;
                string s = v.ToString();
                if (long.TryParse(s, out ret))
                {
                    return ret;
                }
            }
            return 0;
        }

    }
}

/*
 * Reads groups from the mm50_団体_v view and wraps a found row in mm団体. It can return the full list
 * sorted by name, the currently selected group, or one group by ID.
 */
using System;
using System.Data;

using System.Windows.Forms;   

namespace mm50simple
{
    public static class 団体一覧
    {
        internal static void doInit()
        {
            
        }

        public static DataTable get団体一覧()
        {
            return mm40Database.doSqlQuery("select * from mm50_団体_v order by 団体_名称 ");
        }


        #region 団体

        /// <summary>
        /// A NULL selection flag counts as not selected. When no group is flagged, the group with
        /// the lowest ID is used, and only an empty view throws. If several groups are flagged, the
        /// first row returned wins.
        /// </summary>
        public static mm団体 getActive団体()
        {
            //選択中団体一覧
            DataTable dt = mm40Database.doSqlQuery("select * from mm50_団体_v where isnull(団体_選択中, 0) = 1");


            if (dt.Rows.Count == 0)
            {
                //最初の団体を返す
                dt = mm40Database.doSqlQuery("select * from mm50_団体_v where 団体_ID = (select min(団体_ID) from  mm50_団体_v) ");
            }
            if (dt.Rows.Count == 0)
            {
                throw new Exception("団体が登録されていません。");
            }

            return new mm団体(dt.Rows[0]);
        }

        /// <summary>
        /// The integer ID is formatted into the where text, so only a matching row is returned.
        /// </summary>
        public static mm団体 get団体(int id)
        {
            return xGet団体(string.Format("団体_ID = {0}", id));
        }
        /// <summary>
        /// The where text is appended as-is to the query, and no match throws.
        /// </summary>
        static mm団体 xGet団体(string sqlWhere)
        {
            DataTable dt = mm40Database.doSqlQuery("select * from mm50_団体_v where  " + sqlWhere);
            
            if (dt.Rows.Count == 0)
            {
                throw new Exception("団体が登録されていません。");
            }
            return new mm団体(dt.Rows[0]);
        }

        #endregion

    }
}

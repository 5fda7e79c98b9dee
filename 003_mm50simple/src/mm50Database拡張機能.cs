/*
 * Writes one log row into the mm50_ログ table, and does nothing when that table does not exist.
 */
using System;

namespace mm50simple
{
    public static class mm50Database拡張機能
    {
        public static void doSaveLog(string message, string logType, string mm機能名称, string mmその他 )
        {
            string tableName = "mm50_ログ";
            if (mm40Database.ExistTable(tableName))
            {
                string sql = "insert into {table} (種別, ログ, 機能名称, その他) values('{0}', '{1}', '{2}', '{3}')";

                sql = sql.Replace("{table}", tableName);
                // Quotes are doubled so each value stays inside its SQL literal, e.g. it's becomes
                // it''s. For the other three, string.Concat turns null into an empty string first.
                message = message.Replace("'", "''");
                logType = string.Concat(logType).Replace("'", "''");
                mm機能名称 = string.Concat(mm機能名称).Replace("'", "''");
                mmその他 = string.Concat(mmその他).Replace("'", "''");
                // The arguments fill the placeholders in column order 種別, ログ, 機能名称, その他.
                sql = string.Format(sql, logType, message, mm機能名称, mmその他);

                mm40Database.doSqlExec(sql);
            }
            
        }

    }
}

/*
 * Builds SQL fragments from a group's person-identification key, a '+'-separated list of column
 * names stored in mm40_団体. Each public method reloads that key through xGet個人識別キー and turns every
 * column into a join condition, a column list or a subquery filter. The results are meant to be
 * spliced into larger queries.
 */
using System;
using System.Collections.Generic;

namespace mm50simple
{
    public static class mm個人識別
    {

        static private string[] xGet個人識別キー(mm団体 dn)
        {
            //個人識別キーを分割する
            string sql = @"Select 団体_個人識別キー From mm40_団体 where 団体番号 = %id%";

            // The numeric group ID is inserted as text into the query.
            sql = sql.Replace("%id%" , dn.id.ToString());

            System.Data.DataTable dt = mm40Database.doSqlQuery(sql);

            // Expects the group row to exist. The trimmed value is split on '+', so "id1+id2"
            // yields two keys, and an empty value yields one empty key.
            string s = mm40Database.sqlCString(dt.Rows[0][0]).Trim();
            return s.Split('+');
        }




        /// <summary>
        /// Joins one equality per key column. For example, keys id1+id2 with t1 "a" and t2 "b" give
        /// " a.[id1] = b.[id1]  and  a.[id2] = b.[id2] ".
        /// </summary>
        static public string sqlOn個人識別キー(mm団体 dn, string t1, string t2)
        {
            string[] keys = xGet個人識別キー(dn);

            string[] arr = new string[keys.Length];
            for(int x = 0; x < keys.Length; x++ )
            {
                string onA = " %t1%.[%col%] = %t2%.[%col%] ";
                onA = onA.Replace("%t1%", t1);
                onA = onA.Replace("%t2%", t2);
                onA = onA.Replace("%col%", keys[x]);
                arr[x] = onA;
            }

            return string.Join(" and ", arr);
        }

        static public string sql列名(mm団体 dn, string t)
        {
            //カラムすべて
            string[] keys = xGet個人識別キー(dn);

            string[] arr = new string[keys.Length];
            string sqlTemplate = "[%col%]";
            // An empty table name gives bare [col]. Otherwise the result is qualified: keys
            // id1+id2 with t "d" give "d.[id1], d.[id2]".
            if (t != "")
            {
                sqlTemplate = "%table%." + sqlTemplate;
            }
            for (int x = 0; x < keys.Length; x++)
            {
                string s = sqlTemplate;
                s = s.Replace("%table%", t);
                s = s.Replace("%col%", keys[x]);
                arr[x] = s;
            }
            return string.Join(", ", arr);
        }




        /// <summary>
        /// Matches rows whose key columns equal those of checkup record mmID.
        /// </summary>
        static public string sqlWhere個人識別(mm団体 dn, int mmID)
        {
            //素のsql whereで使う場合
            string[] keys = xGet個人識別キー(dn);


            System.Collections.Generic.List<string> lst = new System.Collections.Generic.List<string>();


            foreach(string key in keys)
            {
                System.Diagnostics.Debug.WriteLine(key);

                // Compares each key column with the same column of checkup record mmID in the
                // group's data table. Here the column name is not bracketed.
                string work = "%key% = (select %key% from %table_健診% where 健診_健診データ番号 = %id%)";
                work = work.Replace("%key%", key);
                work = work.Replace("%table_健診%", dn.Tables.sql健診データ);
                work = work.Replace("%id%", mmID.ToString());
                lst.Add(work);

                //個人識別キー.id1 = (select 個人識別キー.id1 from データテーブル where 健診_健診データ番号 = %id%)
            }



            // All keys must match, so several keys combine with and.
            return string.Join(" and ", lst.ToArray());
        }

    }
}

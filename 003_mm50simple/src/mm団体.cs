/*
 * Represents one group loaded from a database row, with read-only fields copied at construction.
 * Two nested helpers build the group's table names: rzTables prefixes mm40_d and the group ID
 * padded to three digits, and mmTables保健指導 derives guidance table names by rewriting the common
 * view name. The output folder is the global output folder plus the group name, so
 * 実行環境.フォルダ.doInit must have run first.
 */
using System;
using System.Data;

namespace mm50simple
{
    public class mm団体
    {
        public readonly int id = 0;
        public readonly string 名称 = "";
        public readonly string 保険者番号 = "";
        public readonly string 説明 = "";
        public readonly string 保健指導機関番号 = "";

        /// <summary>
        /// Internal, so instances come from inside this library, such as the 団体一覧 lookups. A column
        /// missing from the row makes the DataRow indexer throw.
        /// </summary>
        internal mm団体(DataRow ro)
        {
            int 団体ID = mm40Database.sqlCInt(ro["団体_ID"]);
            id = 団体ID;
            名称 = mm40Database.sqlCString(ro["団体_名称"]);
            説明 = mm40Database.sqlCString(ro["団体_説明"]);
            保険者番号 = mm40Database.sqlCString(ro["団体_保険者番号"]);
            保健指導機関番号 = mm40Database.sqlCString(ro["団体_保健指導機関番号"]);

            // Built from the already converted ID, because every table name depends on it. The
            // guidance helper needs this Tables object to exist.
            Tables = new rzTables(団体ID);
            Tables保健指導 = new mmTables保健指導(this);
        }

        public string 出力先フォルダ
        {
            get
            {
                // Before フォルダ.doInit has run, the base is empty and this yields just a backslash
                // and the name.
                return 実行環境.フォルダ.出力先フォルダ + @"\" + this.名称;
            }
        }

        public readonly rzTables Tables = null;
        public readonly mmTables保健指導 Tables保健指導 = null;
        public class mmTables保健指導
        {
            mm団体 mmActive団体 = null;
            internal mmTables保健指導(mm団体 dn)
            {
                mmActive団体 = dn;
            }

            public string sql保健指導
            {
                get
                {
                    // For group 7, mm40_d007_共通_v becomes mm40_d007_保健指導C.
                    return mmActive団体.Tables.sql共通.Replace("_共通_v", "_保健指導C");
                }
            }
            public string sql保健指導明細
            {
                get
                {
                    return mmActive団体.Tables.sql共通.Replace("_共通_v", "_保健指導明細C");
                }
            }
            public string sql保健指導途中終了
            {
                get
                {
                    return mmActive団体.Tables.sql共通.Replace("_共通_v", "_保健指導途中終了");
                }
            }

        }




        public bool is突合実施()
        {
            return false;
        }

        public class rzTables
        {
            private int xid = 0;
            internal rzTables(int id)
            {
                xid = id;
            }

            public string sql保健指導連携データ
            {
                get { return xTableName("保健指導連携データ"); }
            }

            public string sql健診データ
            {
                get { return xTableName("健診データ"); }
            }

            public string sql判定_メタボリック
            {
                get { return xTableName("メタボリック判定結果"); }
            }

            public string sql判定_階層化
            {
                get { return xTableName("階層化判定結果"); }
            }

            public string sql共通 { get { return xTableName("共通_v"); } }

            public string sql栞 { get { return xTableName("栞A"); } }


            /// <summary>
            /// Pads to at least three digits: id 7 gives mm40_d007_健診データ, and id 1234 gives
            /// mm40_d1234_健診データ.
            /// </summary>
            private string xTableName(string name)
            {
                return "mm40_d" + xid.ToString("000") + "_" + name;
            }


        }

    }
}

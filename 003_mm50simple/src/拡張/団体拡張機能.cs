/*
 * Reports a group's processing state from database tables named with its id padded to three
 * digits, so id 7 gives d007.
 */
using mm50simple.拡張;
namespace mm50simple.拡張
{
    public static class 団体拡張機能
    {
        public static bool is保健指導済み(mm団体 dn) {
            string ts = string.Format("mm40_d{0:000}_保健指導C", dn.id);
            return mm40Database.ExistTable(ts);
        }
        public static bool is判定済み(mm団体 dn) {
            string ts = string.Format("mm40_d{0:000}_危険因子判定結果", dn.id);
            if(!mm40Database.ExistTable(ts)) return false;
            string tss = string.Format("select COUNT([危険因子_健診データ番号]) AS [c] from {0}", ts);
            var d = mm40Database.doSqlQuery(tss);
            // True only if some row has a non-null checkup data number.
            return mm40Database.sqlCLong(d.Rows[0][0]) > 0;
        }
    }
}

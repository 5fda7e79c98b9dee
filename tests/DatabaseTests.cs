using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using mm50simple;
using mm50simple.拡張;
using Xunit;

namespace mm50.Tests
{
    /// <summary>Starts the SQL Server stand-in with the schema, then the library behind its licence.</summary>
    public class SqlServerFixture : IDisposable
    {
        readonly Process xServer;

        public SqlServerFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            xServer = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\"",
                Path.Combine(dir, "SqlServerStandIn.exe"), Path.Combine(dir, "sql", "schema.sql")))
            { UseShellExecute = false, RedirectStandardOutput = true });
            xServer.StandardOutput.ReadLine();
            Program.doInitForTest();
        }

        public void Dispose()
        {
            // The check avoids killing a process that has already ended.
            if (!xServer.HasExited) xServer.Kill();
        }
    }

    /// <summary>
    /// Tests in one xUnit collection share a single fixture instance and do not run in parallel
    /// with each other, which the shared database and static library state depend on.
    /// </summary>
    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture>
    {
    }

    [Collection("database")]
    public class DatabaseTests
    {
        const string cnInstallKey = @"SOFTWARE\PRIRORIO\マルチマーカーパーソナル版4.0\licence";

        /// <summary>Group 7 い団体 and group 9 あ団体, both with the key A+B; selected is that group's id or 0.</summary>
        static void xSet団体(int selected)
        {
            // The case expression sets 団体_選択中 to 1 only on the row whose number equals selected:
            // with 9, group 9 gets 1 and group 7 gets 0; with 0, neither is selected.
            mm40Database.doSqlExec("delete from mm40_団体");
            mm40Database.doSqlExec(string.Format("insert into mm40_団体 (団体番号, 団体_名称, 団体_個人識別キー, 団体_選択中) values " +
                "(7, 'い団体', 'A+B', case when 7 = {0} then 1 else 0 end), (9, 'あ団体', 'A+B', case when 9 = {0} then 1 else 0 end)", selected));
        }

        [Fact]
        public void InitForTestChecksTheDatabaseAndMakesTheFolders()
        {
            Program.doInitForTest();
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Assert.Equal(documents + @"\マルチマーカー６", 実行環境.フォルダ.出力先フォルダ);
            Assert.Equal(documents + @"\マルチマーカー６\設定", 実行環境.フォルダ.設定フォルダ);
            Assert.True(Directory.Exists(Path.Combine(documents, "マルチマーカー６", "設定")));

            xSet団体(0);
            // A group's output folder is the library's output folder with the group's name
            // appended, here \い団体.
            Assert.Equal(実行環境.フォルダ.出力先フォルダ + @"\い団体", 団体一覧.get団体(7).出力先フォルダ);
        }

        [Fact]
        public void SqlRunsOnlyBehindTheLicence()
        {
            mm40Database.doSqlExec("create table t_j6 (番号 int, 名前 nvarchar(20))");
            // The returned count is the rows changed by the statement: 1 for this single-row
            // insert.
            Assert.Equal(1, mm40Database.doSqlExec("insert into t_j6 (番号, 名前) values (5, null)"));
            DataTable dt = mm40Database.doSqlQuery("select 番号, 名前 from t_j6");
            Assert.Equal(5, mm40Database.sqlCInt(dt.Rows[0]["番号"]));
            // The null in 名前 comes back as "" through sqlCString.
            Assert.Equal("", mm40Database.sqlCString(dt.Rows[0]["名前"]));
            Assert.True(mm40Database.ExistTable("t_j6"));
            Assert.False(mm40Database.ExistTable("t_none"));
            mm40Database.doSqlExec("create procedure p_j6 as select 1");
            Assert.True(mm40Database.ExistProcedure("p_j6"));
            Assert.False(mm40Database.ExistProcedure("p_none"));
            Assert.Throws<SqlException>(() => mm40Database.doSqlQuery("select * from t_none"));

            // The licence flag is a private static field, so it is reached by reflection to turn
            // the licence off; finally restores it because the other tests share the library.
            var licence = typeof(Program).Assembly.GetType("mm50simple.rzGlobal").GetField("isLicenceOK", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            licence.SetValue(null, false);
            try
            {
                // Assert.Throws<Exception> passes only for exactly Exception, not for a subclass,
                // so this also pins the thrown type.
                Exception ex = Assert.Throws<Exception>(() => mm40Database.ExistTable("t_j6"));
                Assert.Equal("ライセンス認証されていないのでライブラリを使用できません。", ex.Message);
            }
            finally { licence.SetValue(null, true); }
        }

        [Fact]
        public void CheckReachesTheServerByNameOrFailsWithTheCause()
        {
            try
            {
                mm50remote.doCheck();
                Assert.True(mm50remote.isConnect);
                mm50remote.ServerName = "127.0.0.1";
                mm50remote.doCheck();
                Assert.True(mm50remote.isConnect);

                mm50remote.ServerName = "127.0.0.2";
                Exception ex = Assert.Throws<ApplicationException>(() => mm50remote.doCheck());
                Assert.StartsWith("マルチマーカーデータベースに接続できませんでした。\n\n", ex.Message);
                // The message must carry a cause after its fixed prefix, not just the prefix.
                Assert.True(ex.Message.Length > "マルチマーカーデータベースに接続できませんでした。\n\n".Length);
                Assert.False(mm50remote.isConnect);
            }
            finally { mm50remote.ServerName = "localhost"; }
        }

        [Fact]
        public void ActiveGroupIsTheSelectedElseTheLowestId()
        {
            xSet団体(0);
            // With no group selected, the active group is the lowest id, 7.
            Assert.Equal(7, 団体一覧.getActive団体().id);
            DataTable list = 団体一覧.get団体一覧();
            // The list comes back as 9 then 7, the reverse of id order, since あ団体 sorts before
            // い団体.
            Assert.Equal(new object[] { 9, 7 }, new object[] { list.Rows[0]["団体_ID"], list.Rows[1]["団体_ID"] });

            xSet団体(9);
            mm団体 dn = 団体一覧.getActive団体();
            Assert.Equal("あ団体", dn.名称);
            Assert.Equal("い団体", 団体一覧.get団体(7).名称);
            // Table names carry the group id padded to three digits: 7 gives d007, 9 gives d009.
            Assert.Equal("mm40_d007_健診データ", 団体一覧.get団体(7).Tables.sql健診データ);
            Assert.Equal("mm40_d009_保健指導C", dn.Tables保健指導.sql保健指導);
            // Group 8 was never inserted, so asking for it throws.
            Assert.Equal("団体が登録されていません。", Assert.Throws<Exception>(() => 団体一覧.get団体(8)).Message);

            mm40Database.doSqlExec("delete from mm40_団体");
            Assert.Equal("団体が登録されていません。", Assert.Throws<Exception>(() => 団体一覧.getActive団体()).Message);
        }

        [Fact]
        public void PersonalKeyBuildsJoinColumnsAndTheWhereOfOnePerson()
        {
            xSet団体(0);
            mm団体 dn = 団体一覧.get団体(7);
            // The key "A+B" gives one equality per column, A and B, joined with and, each column
            // prefixed with the given aliases.
            Assert.Equal(" x.[A] = y.[A]  and  x.[B] = y.[B] ", mm個人識別.sqlOn個人識別キー(dn, "x", "y"));
            Assert.Equal("t.[A], t.[B]", mm個人識別.sql列名(dn, "t"));
            Assert.Equal("[A], [B]", mm個人識別.sql列名(dn, ""));

            mm40Database.doSqlExec("create table mm40_d007_健診データ (健診_健診データ番号 int, A nvarchar(10), B nvarchar(10))");
            mm40Database.doSqlExec("insert into mm40_d007_健診データ values (1, 'a', 'b'), (2, 'a', 'b'), (3, 'a', 'c')");
            // sqlWhere個人識別(dn, 2) selects the rows whose A and B match record 2 ('a', 'b'):
            // records 1 and 2 match, and record 3 does not, because its B is 'c'.
            DataTable dt = mm40Database.doSqlQuery("select 健診_健診データ番号 from mm40_d007_健診データ where "
                + mm個人識別.sqlWhere個人識別(dn, 2) + " order by 健診_健診データ番号");
            Assert.Equal(new object[] { 1, 2 }, new object[] { dt.Rows[0][0], dt.Rows[1][0] });
            Assert.Equal(2, dt.Rows.Count);
        }

        [Fact]
        public void GroupIsJudgedOnlyWithRowsAndGuidedWithItsTable()
        {
            xSet団体(0);
            mm団体 dn = 団体一覧.get団体(9);
            // Judgement counts only when the result table exists and has rows: absent, then empty,
            // then one row gives false, false, true.
            Assert.False(団体拡張機能.is判定済み(dn));
            mm40Database.doSqlExec("create table mm40_d009_危険因子判定結果 (危険因子_健診データ番号 int)");
            Assert.False(団体拡張機能.is判定済み(dn));
            mm40Database.doSqlExec("insert into mm40_d009_危険因子判定結果 values (1)");
            Assert.True(団体拡張機能.is判定済み(dn));

            Assert.False(団体拡張機能.is保健指導済み(dn));
            mm40Database.doSqlExec("create table mm40_d009_保健指導C (番号 int)");
            // For guidance, the table merely existing is enough, even with no rows.
            Assert.True(団体拡張機能.is保健指導済み(dn));
        }

        [Fact]
        public void IndexIsFoundByName()
        {
            mm40Database.doSqlExec("create table t_j12 (番号 int)");
            mm40Database.doSqlExec("create index ix_j12 on t_j12 (番号)");
            // ExistIndex is on mmDatabase rather than mm40Database, and is checked against a real
            // index and a name that was never created.
            Assert.True(mmDatabase.ExistIndex("ix_j12"));
            Assert.False(mmDatabase.ExistIndex("ix_none"));
        }

        [Fact]
        public void LogIsWrittenWholeOnlyWhereItsTableExists()
        {
            mm40Database.doSqlExec("delete from mm50_ログ");
            // The apostrophe in the text checks that the value is stored whole, and the null その他
            // must read back as "".
            mm50Database拡張機能.doSaveLog("it's done", "情報", "テスト", null);
            DataTable dt = mm40Database.doSqlQuery("select 種別, ログ, 機能名称, その他 from mm50_ログ");
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal(new[] { "情報", "it's done", "テスト", "" }, Array.ConvertAll(dt.Rows[0].ItemArray, mm40Database.sqlCString));

            mm40Database.doSqlExec("drop table mm50_ログ");
            try
            {
                // With the log table dropped, doSaveLog must neither throw nor create the table;
                // finally recreates it so later tests can log.
                mm50Database拡張機能.doSaveLog("無視", "情報", "テスト", "");
                Assert.False(mm40Database.ExistTable("mm50_ログ"));
            }
            finally { mm40Database.doSqlExec("create table mm50_ログ (種別 nvarchar(50), ログ nvarchar(4000), 機能名称 nvarchar(100), その他 nvarchar(4000))"); }
        }

        /// <summary>A small executable that records its arguments in args.txt beside it and stays up two seconds.</summary>
        static string xRecorder(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The script writes all of its arguments, joined by spaces, to args.txt in its own
            // folder, so a test can see how the library started it.
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\nsleep 2\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return Path.Combine(Path.GetDirectoryName(path), "args.txt");
        }

        static string xReadArgs(string path)
        {
            // Waits up to 50 × 100 ms, five seconds in all, for the started program to write the
            // file; if it never does, ReadAllText throws and the test fails.
            for (int i = 0; i < 50 && !File.Exists(path); i++) Thread.Sleep(100);
            return File.ReadAllText(path).Trim();
        }

        [Fact]
        public void InstallIsFoundAndItsAppsStart()
        {
            string install = Path.Combine(Path.GetTempPath(), "mm40install");
            string detail = Path.Combine(Application.StartupPath, "VB6", "opt50detail.exe");
            Directory.CreateDirectory(install);
            try
            {
                // The library finds the install folder through this registry value; before
                // mmp40.exe exists there, the path is "" and ExistMm40 is false.
                Registry.LocalMachine.CreateSubKey(cnInstallKey).SetValue("installpath", install);
                Assert.Equal("", 実行環境.getMm40ExePath());
                Assert.False(実行環境.ExistMm40());
                File.WriteAllText(Path.Combine(install, "mmp40.exe"), "");
                Assert.Equal(install + @"\mmp40.exe", 実行環境.getMm40ExePath());
                Assert.True(実行環境.ExistMm40());

                xSet団体(0);
                mm団体 dn = 団体一覧.get団体(7);
                string args = xRecorder(Path.Combine(install, "opt検索", "optSearch.exe"));
                // The kind 検索 starts opt検索\optSearch.exe under the install folder with the group
                // id, 7, as its only argument.
                実行環境.ExecApp.doExec("検索", dn);
                Assert.Equal("7", xReadArgs(args));
                // 閲覧 is rejected as a kind, while 集計 is accepted but its program is missing, so
                // the two errors differ.
                Assert.Equal("ソフト種別「閲覧」が間違っています。", Assert.Throws<ApplicationException>(() => 実行環境.ExecApp.doExec("閲覧", dn)).Message);
                Assert.StartsWith("集計ソフトが見つかりません。（" + install, Assert.Throws<ApplicationException>(() => 実行環境.ExecApp.doExec("集計", dn)).Message);

                args = xRecorder(detail);
                mm外部ファイル実行.doExecApp詳細画面(dn, 12);
                // The detail screen gets its arguments joined by slashes: a leading 1, the group
                // id 7, the record 12 passed in, and the server name.
                Assert.Equal("1/7/12/localhost", xReadArgs(args));
            }
            finally
            {
                // With false, DeleteSubKeyTree does not throw when the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\PRIRORIO", false);
                foreach (string dir in new[] { install, Path.GetDirectoryName(detail) })
                {
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
                }
            }
        }
    }
}

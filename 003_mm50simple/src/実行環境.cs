/*
 * Environment helpers around the installed programs: registry lookups that locate the mm40
 * executable and confirm its database, document folders created at startup, colour tables for
 * result grades, and launchers for companion programs. フォルダ.doInit, reached from Program through
 * doInit, must run before the folder properties return anything but empty strings. ExecApp starts
 * programs relative to the mm40 executable's folder, so it relies on the same registry lookup as
 * getMm40ExePath.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;

namespace mm50simple
{
    public static class 実行環境
    {

        public static Icon AppIcon
        {
            get { return Properties.Resources.mm60icon; }
        }

        /// <summary>
        /// Subkeys under HKEY_LOCAL_MACHINE, each holding the install folder in the value named by
        /// regKey.
        /// </summary>
        const string regRz30InstallPath = @"SOFTWARE\PRIRORIO\rz30app";
        const string regMm40InstallPath = @"SOFTWARE\PRIRORIO\マルチマーカーパーソナル版4.0\licence";
        const string regKey = "installpath";

        /// <summary>
        /// Appended to an install folder read from the registry, so each starts with a backslash.
        /// </summary>
        const string rz30Name = @"\app\rz30app86.exe";
        const string mm40Name = @"\mmp40.exe";

        internal static void doInit()
        {
            実行環境.フォルダ.doInit();
        }

        /// <summary>
        /// True only when the registry value, the folder, the executable in it and the mm40_団体
        /// table all exist. The table check opens a database connection, so the licence flag must
        /// already be set or it throws.
        /// </summary>
        public static bool ExistMm40()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(regMm40InstallPath);
            if (rk == null) return false;

            // A missing value reads as an empty string, which then fails the folder test.
            string path = (string)(rk.GetValue(regKey, ""));
            rk.Close();
            if ( ! System.IO.Directory.Exists(path)) return false;
            path = path + mm40Name;
            if (!System.IO.File.Exists(path)) return false;

            // Run last, so the database is touched only after the files are found.
            if ( ! mm40Database.ExistTable("mm40_団体")) return false;

            return true;
        }

        /// <summary>
        /// Performs the same registry, folder and file checks as ExistMm40 without the database,
        /// and returns the full executable path or an empty string when any step fails.
        /// </summary>
        public static string getMm40ExePath()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(regMm40InstallPath);
            if (rk != null)
            {
                string path = (string)(rk.GetValue(regKey, ""));
                rk.Close();
                if (System.IO.Directory.Exists(path))
                {
                    path = path + mm40Name;
                    if (System.IO.File.Exists(path))
                    {
                        return path;
                    }
                    //mm40Exeが見つからない場合はそのまま下へ
                }
            }
            return "";
        }


        /// <summary>
        /// Path of the user-settings key; which registry hive it is opened under is up to the
        /// caller.
        /// </summary>
        public static class レジストリ
        {
            public static string UserSettingKey
            {
                get
                {
                    return @"SOFTWARE\株式会社ウェルクル\mm60";
                }
            }
        }


        public static class フォルダ
        {


            /// <summary>
            /// Empty until doInit fills them, and the properties below simply return these values.
            /// </summary>
            static string xOutputFolderPath = "";
            static string x設定フォルダ = "";

            internal static void doInit()
            {
                // GetFolderPath returns an empty string when the documents folder is unavailable,
                // which is turned into an error here.
                string pa = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (pa == "")
                {
                    throw new Exception("「マイドキュメント」が見つかりません。");
                }

                // Creates the output folder under Documents if needed. CreateDirectory would also
                // accept an existing folder, but the check keeps the step explicit.
                string pa2 = pa + "\\" + cnDocument;
                if (!System.IO.Directory.Exists(pa2))
                {
                    System.IO.Directory.CreateDirectory(pa2);
                }
                xOutputFolderPath = pa2;

                // The settings folder is a subfolder of the output folder, so the output folder
                // has to be created first.
                string pa3 = pa2 + "\\" + "設定";
                if (!System.IO.Directory.Exists(pa3))
                {
                    System.IO.Directory.CreateDirectory(pa3);
                }
                x設定フォルダ = pa3;

            }

            #region マルチマーカー６出力先

            const string cnDocument = @"マルチマーカー６";

            /// <summary>
            /// Reads the install folder of another program from the registry and returns that
            /// executable's major file version in full-width digits. If the key, folder or file is
            /// missing, it returns an empty string.
            /// </summary>
            static string getExeMajorPart()
            {
                //オフィス環境のインストールパス
                string path1 = "";
                string ss = "";
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(regRz30InstallPath);
                if (rk != null)
                {
                    path1 = (string)(rk.GetValue(regKey, ""));
                    if (System.IO.Directory.Exists(path1))
                    {
                        path1 = path1 + rz30Name;
                        if (System.IO.File.Exists(path1))
                        {
                            FileVersionInfo vv = FileVersionInfo.GetVersionInfo(path1);
                            // StrConv with Wide turns half-width digits into full-width ones, e.g.
                            // 3 becomes ３.
                            ss = Microsoft.VisualBasic.Strings.StrConv(vv.FileMajorPart.ToString().Trim(), Microsoft.VisualBasic.VbStrConv.Wide, 0);
                        }
                    }
                }

                return ss;
            }

            static public string 出力先フォルダ
            {
                get
                {
                    return xOutputFolderPath;
                }
            }

            #endregion

            #region 設定フォルダ

            static public string 設定フォルダ
            {
                get
                {
                    return x設定フォルダ;
                }
            }
            #endregion


            #region AppFolderPath

            /// <summary>
            /// The folder of the running executable, not of this library.
            /// </summary>
            static public string AppFolderPath
            {
                get
                {
                    return System.Windows.Forms.Application.StartupPath;
                }
            }
            #endregion

        }
        public static class 色設定
        {
            static Color[] x判定色;
            static Color[] xテーマ色;

            /// <summary>
            /// Indexes 1 to 10 run from green (1) through yellow (5) and red (9) to dark red (10).
            /// Any other index gives white.
            /// </summary>
            static public Color mm40判定値色(int index)
            {
                if (1 <= index && index <= 10)
                {
                    return x判定色[index];
                }
                return Color.FromArgb(255, 255, 255);
            }

            /// <summary>
            /// Indexes 1 to 5 map to array slots 0 to 4. Any other index gives light gray.
            /// </summary>
            static public Color rz20テーマ色(int index)
            {
                if (1 <= index && index <= 5)
                {
                    return xテーマ色[index - 1];
                }
                return Color.LightGray;
            }

            /// <summary>
            /// The static constructor fills both tables before the first colour is requested.
            /// </summary>
            static 色設定()
            {
                x判定色 = new Color[11];
                x判定色[0] = Color.FromArgb(0, 0, 0);
                x判定色[1] = Color.FromArgb(0, 255, 0);
                x判定色[2] = Color.FromArgb(102, 255, 0);
                x判定色[3] = Color.FromArgb(153, 255, 0);
                x判定色[4] = Color.FromArgb(204, 255, 0);
                x判定色[5] = Color.FromArgb(255, 255, 0);
                x判定色[6] = Color.FromArgb(255, 204, 0);
                x判定色[7] = Color.FromArgb(255, 153, 0);
                x判定色[8] = Color.FromArgb(255, 102, 0);
                x判定色[9] = Color.FromArgb(255, 0, 0);
                x判定色[10] = Color.FromArgb(128, 0, 0);


                //以下のデータは現在は使用しない
                xテーマ色 = new Color[6];
                xテーマ色[0] = Color.FromArgb(254, 250, 240);
                xテーマ色[1] = Color.FromArgb(253, 233, 217);
                xテーマ色[2] = Color.FromArgb(252, 213, 180);
                xテーマ色[3] = Color.FromArgb(255, 204, 153);
                xテーマ色[4] = Color.FromArgb(250, 191, 143);
                xテーマ色[5] = Color.FromArgb(247, 150, 70);
            }



        }

        public static class ExecApp
        {
            /// <summary>
            /// Selects the companion program by title. For "そのまま集計" the ID is padded into a switch,
            /// e.g. group 7 gives "/S007", while the other two pass the bare ID. Unknown titles
            /// throw.
            /// </summary>
            public static void doExec(string appTitle, mm団体 dn)
            {
                switch (appTitle)
                {
                    case "検索":
                        xExecApp(@"opt検索\optSearch.exe", dn.id.ToString(), "検索ソフト");
                        break;
                    case "集計":
                        xExecApp(@"opt集計\optSk.exe", dn.id.ToString(), "集計ソフト");
                        break;
                    case "そのまま集計":
                        xExecApp(@"optそのまま\optSmmsk.exe", "/S" + dn.id.ToString("000"), "そのまま集計ソフト");
                        break;
                    default:
                        throw new ApplicationException(string.Format("ソフト種別「{0}」が間違っています。", appTitle));
                }
            }


            /// <summary>
            /// Passes "/s" with the group ID, then a space and the record ID, e.g. "/s7 42".
            /// </summary>
            public static void doExec詳細(mm団体 dn, int id)
            {
                xExecApp(@"opt個人詳細\opt40detail.exe", "/s" + dn.id.ToString() + " " + id.ToString(), "個人詳細");
            }



            static private void xExecApp(string appPath, string opt, string title)
            {
                // Built from the mm40 executable's folder.
                string opth = xGetMM40FolderPath() + "\\" + appPath;


                if (System.IO.File.Exists(opth) == false)
                {
                    throw new ApplicationException(string.Format("{0}が見つかりません。（{1}）", title, opth));
                }
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(opth, opt);
                // Waits at most one second for the started program to become idle. Close and
                // Dispose only release this handle and leave the program running.
                p.WaitForInputIdle(1000);
                p.Close();
                p.Dispose();
            }

            /// <summary>
            /// When the exe path is empty, the folder is empty too, so the later file check fails
            /// with the not-found message.
            /// </summary>
            static string xGetMM40FolderPath()
            {
                string exePath = 実行環境.getMm40ExePath();
                if (exePath == "") return "";
                // GetDirectoryName strips the executable name, leaving its install folder.
                return System.IO.Path.GetDirectoryName(exePath);
            }
        }

    }
}

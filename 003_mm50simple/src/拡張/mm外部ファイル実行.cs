/*
 * Starts helper programs kept in named subfolders of the application's startup folder and reports
 * a missing one with its full path.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace mm50simple.拡張
{
    public static class mm外部ファイル実行
    {
        public static void doExecApp(string appPath, string opt, string title, string appType)
        {

            string opth = Application.StartupPath +  @"\" + appType + @"\" + appPath;
            // The check passes if either a file or a directory has that path.
            if (System.IO.File.Exists(opth) == false && System.IO.Directory.Exists(opth) == false )
            {
                throw new ApplicationException(string.Format("{0}が見つかりません。（{1}）", title, opth));
            }

            Process p = Process.Start(opth, opt);
            // Start can return null when no new process is created, so the handle is only waited
            // on and closed when one is returned.
            if (p != null)
            {
                p.WaitForInputIdle(1000);
                p.Close();
                p.Dispose();
            }
        }
        
        
        /// <summary>
        /// 免疫系などの検査結果が見れる詳細画面
        /// </summary>
        public static void doExecApp詳細画面(mm団体 dn, int id)
        {
            // Arguments are joined with slashes: group 7, record 42 and server localhost give
            // "1/7/42/localhost". The program is looked up in the VB6 subfolder.
            string opt = string.Format("{0}/{1}/{2}/{3}", 1, dn.id, id, mm50remote.ServerName);
            doExecApp("opt50detail.exe", opt, "詳細画面","VB6");
        }
        
    }
}

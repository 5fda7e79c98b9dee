/*
 * Holds the target server name (default localhost) and the Windows-authentication choice that
 * mm40Database reads each time it builds a connection, plus a probe that tests whether the
 * database can be reached.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace mm50simple
{
    public static class mm50remote
    {
        private static string xServerName = "localhost";
        public static string ServerName
        {
            get { return xServerName; }
            set { xServerName = value; }
        }

        private static bool _windows;
        public static bool withWindows認証
        {
            get { return _windows; }
            set { _windows = value; }
        }

        static public bool isConnect = false;
        static public void doCheck()
        {
            try
            {
                // Cleared first, so after a failed probe it stays false while the error is
                // rethrown as an ApplicationException carrying the original message.
                isConnect = false;
                // A trivial query that succeeds whenever the login works.
                mm40Database.doSqlQuery("select SUSER_SNAME ()");
                isConnect = true;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("マルチマーカーデータベースに接続できませんでした。\n\n" + ex.Message);                
            }
            
        }

    }
}

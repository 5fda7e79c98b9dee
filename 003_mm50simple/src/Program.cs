/*
 * Prepares the library for use. Each entry point runs its checks and sets the licence flag in
 * rzGlobal, which every later database call requires. A failed check is rethrown as a plain
 * Exception whose Japanese message wraps the original message, so callers see one error type.
 */
using System;
using System.Windows.Forms;

namespace mm50simple
{
    public static class Program
    {
        public static void doInit()
        {
            //USBキーをチェック
            try
            {
                string id = mmHaspKey.getHaspID();
            }
            catch (Exception ex)
            {
                throw new Exception("USBキーのチェックでエラーが起きました。　（" + ex.Message + "）");

            }

            // Set before the database check, because ExistTable opens its connection through the
            // licence check and would otherwise throw.
            rzGlobal.isLicenceOK = true;
            //データベースチェック
            try
            {
                mm40Database.ExistTable("mm40_団体");
            }
            catch (Exception ex)
            {
                throw new Exception("データベースの接続でエラーが起きました。　（" + ex.Message + "）");
            }

            実行環境.doInit();
            団体一覧.doInit();
        }




        /// <summary>
        /// Checks only the key, and the flag is set unless isOK throws.
        /// </summary>
        public static void doInitUsb()
        {
            //USBキーをチェック
            try
            {
                int status = mmHaspKey.isOK();
            }
            catch (Exception ex)
            {
                throw new Exception("USBキーのチェックでエラーが起きました。　（" + ex.Message + "）");

            }

            rzGlobal.isLicenceOK = true;
        }

        /// <summary>
        /// Sets the flag without touching the USB key, then runs the same database check and
        /// initialisation as doInit.
        /// </summary>
        public static void doInitForTest()
        {
            rzGlobal.isLicenceOK = true;
            //データベースチェック
            try
            {
                mm40Database.ExistTable("mm40_団体");
            }
            catch (Exception ex)
            {
                throw new Exception("データベースの接続でエラーが起きました。　（" + ex.Message + "）");
            }

            実行環境.doInit();
            団体一覧.doInit();
        }


    }
}

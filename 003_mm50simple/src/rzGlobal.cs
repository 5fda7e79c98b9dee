/*
 * Keeps the licence flag that Program's init methods set and that every database connection checks
 * through doCheckLicence.
 */
using System;

namespace mm50simple
{
    public static class rzGlobal
    {
        internal static bool isLicenceOK = false;

        internal static void doCheckLicence()
        {
            if (!isLicenceOK)
            {
                throw new Exception("ライセンス認証されていないのでライブラリを使用できません。");
            }
        }

    }
}

/*
 * Thin wrapper over one shared mm50licence instance that turns its boolean checks into integer
 * codes, where 0 means success and 1 failure.
 */
using System.Windows.Forms;

namespace mm50simple
{
    public static class mmHaspKey
    {
        static internal mm50Licence.mm50licence mmLicence = new mm50Licence.mm50licence();

        public static string getHaspID()
        {
            return mmLicence.getHaspID();
        }

        /// <summary>
        /// ライセンスチェック
        /// </summary>
        /// <returns>0=通信OK</returns>
        static public int isOK()
        {
            return mmLicence.isOK() ? 0 : 1;
        }

        /// <summary>
        /// yy is always set to 0, and the result depends only on isSpOK.
        /// </summary>
        static public int checkPayLicence(out int yy)
        {
            yy = 0;

            //年度ごとの機能制限はしない
            return mmLicence.isSpOK()? 0 : 1;
        }



        static public bool isLicenceNetwork
        {
            // Asks the licence object on each read, with no caching.
            get { return mmLicence.isLicenceNetwork(); }
        }
    }
}

// Stand-in for the maker's USB licence-key library (mm50Licence), which can't be had here.
// It is a machine with no key attached: every call throws, and nothing makes it report a key or a licence.
using System;

namespace mm50Licence
{
    public class mm50licence
    {
        public string getHaspID() { throw xNoKey(); }
        public bool isOK() { throw xNoKey(); }
        public bool isSpOK() { throw xNoKey(); }
        public bool isLicenceNetwork() { throw xNoKey(); }

        static Exception xNoKey()
        {
            return new ApplicationException("USBキーが見つかりません。");
        }
    }
}

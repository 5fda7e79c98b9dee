using System;
using System.Data;
using System.Text;
using LibraryException;
using mm50simple;

namespace mm50example
{
    /// <summary>
    /// A host's first steps: start the library (USB key, licence, database, folders), then list
    /// the groups.
    /// </summary>
    public static class 例
    {
        public static int Main()
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            try
            {
                Program.doInit();
                foreach (DataRow ro in 団体一覧.get団体一覧().Rows)
                {
                    Console.WriteLine("{0}\t{1}", ro["団体_ID"], ro["団体_名称"]);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(StaticException.BuilderExceptionMessage(ex));
                return 1;
            }
        }
    }
}

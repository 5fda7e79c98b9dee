/*
 * Returns the folder of the assembly whose code called FolderPath, which is not necessarily this
 * library.
 */
using System.IO;
using System.Reflection;

namespace mm50simple.拡張
{
    public class dllPath
    {
        public static string FolderPath()
        {
            //dllのPATHを返す
            return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        }

    }
}

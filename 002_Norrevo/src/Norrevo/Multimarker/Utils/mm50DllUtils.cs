/*
 * Reads the version, title and description strings from assembly-level attributes of whichever
 * assembly calls these helpers.
 */
namespace Norrevo.Multimarker.Utils
{
    using System;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    public class mm50DllUtils
    {
        public static string myAppVersion()
        {
            // GetCallingAssembly resolves to the caller's assembly, not this one, so each result
            // describes the code that invoked it. That assembly must carry the attribute, because
            // the result is dereferenced with no null check.
            System.Reflection.AssemblyFileVersionAttribute attribute = (System.Reflection.AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetCallingAssembly(), typeof(System.Reflection.AssemblyFileVersionAttribute));
            return attribute.Version;
        }

        public static string myAppTitle()
        {
            System.Reflection.AssemblyTitleAttribute attribute = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetCallingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            return attribute.Title;
        }

        public static string myAppDescription()
        {
            System.Reflection.AssemblyDescriptionAttribute attribute = (System.Reflection.AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetCallingAssembly(), typeof(System.Reflection.AssemblyDescriptionAttribute));
            return attribute.Description;
        }
    }
}

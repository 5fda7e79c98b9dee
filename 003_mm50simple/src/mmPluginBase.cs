/*
 * Defines the plugin contract. Subclasses implement doInit, doShow and doExec, and receive their
 * inputs through an mmPluginParameter bag that the caller fills.
 */
using System;
using System.Windows.Forms;

namespace mm50simple
{
    /// <summary>
    /// Base for plugins; the title and description come from the attributes of the plugin's own
    /// assembly, empty where it has none.
    /// </summary>
    public abstract class mmPluginBase
    {
        public string 説明 { get { return myAppDesc(); } }
        public string タイトル { get { return myAppTitle(); } }

        /// <summary>
        /// A fixed string, not read from any assembly.
        /// </summary>
        public string Version { get { return "5.0.0.0"; } }

        /// <summary>
        /// A plain settable value; nothing here gives its numbers a meaning.
        /// </summary>
        private int xStatus = 0;
        public int Status
        {
            get { return xStatus; }
            set { xStatus = value; }
        }

        private string myAppTitle()
        {
            // GetType() is the concrete plugin class, so the lookup reads the plugin's assembly
            // rather than this library's.
            var title = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(GetType().Assembly, typeof(System.Reflection.AssemblyTitleAttribute));
            return title == null ? "" : title.Title;
        }

        private string myAppDesc()
        {
            var description = (System.Reflection.AssemblyDescriptionAttribute)System.Attribute.GetCustomAttribute(GetType().Assembly, typeof(System.Reflection.AssemblyDescriptionAttribute));
            return description == null ? "" : description.Description;
        }




        public abstract void doInit();
        public abstract void doShow(mmPluginParameter pa);
        public abstract void doExec(mmPluginParameter pa, int nType);
    }



    /// <summary>
    /// Carries the group, checkup year, parent form, argument strings and one free object to plugin
    /// methods. Every field is public and may be left null.
    /// </summary>
    public class mmPluginParameter
    {
        public mm団体 団体;
        public DateTime 健診年度;
        public object 親フォーム;
        public string[] args;
        public object obj;
    }
}

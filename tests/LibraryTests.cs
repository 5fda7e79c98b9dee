/*
 * Checks the library's exception reports, USB-key startup refusal, tab-separated workbook output,
 * plugin loading, panel building, assembly info and colour tables. The mmPlugin class is the
 * fixture the plugin tests load from this test assembly, and it counts how often its panel is
 * built. Each test works on its own objects; the workbook test temporarily redirects the shared
 * Console.Out and puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using LibraryException;
using mm50simple;
using mm50simple.mmExcel;
using mm50simple.拡張;
using Norrevo.Multimarker.mm50Plugins;
using Norrevo.Multimarker.Utils;
using Xunit;

namespace mm50.Tests
{
    /// <summary>The plugin that Util.doLoadPlugin looks for by name; it has a panel too.</summary>
    public class mmPlugin : mmPluginWithPanel
    {
        /// <summary>
        /// Counts each call of xGetGadget, so a test can see whether the Gadget property builds its
        /// panel once or on every read.
        /// </summary>
        public int GadgetsBuilt = 0;

        protected override mmGadgetFromPlugin xGetGadget()
        {
            GadgetsBuilt++;
            return new mmGadgetFromPlugin();
        }

        public override void doInit() { }
        public override void doShow(mmPluginParameter pa) { }
        public override void doExec(mmPluginParameter pa, int nType) { }
    }

    public class LibraryTests
    {
        [Fact]
        public void ExceptionReportGivesTheMessageAloneOrEachFieldOnItsLine()
        {
            Exception ex;
            // The exception is thrown and caught rather than just constructed, so it carries a
            // real source and stack trace for the full report.
            try { throw new ContinueException("続行できます"); }
            catch (Exception e) { ex = e; }

            Assert.Equal("続行できます", StaticException.BuilderExceptionMessage(ex, true));
            // With false, each field is on its own labelled line. HelpLink is never set here, so
            // its line is the label alone.
            string[] lines = StaticException.BuilderExceptionMessage(ex, false).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("[Type]ContinueException", lines[0]);
            Assert.Equal("[Message]続行できます", lines[1]);
            Assert.StartsWith("[Source]", lines[2]);
            Assert.StartsWith("[StackTrace]", lines[3]);
            Assert.Contains(lines, l => l == "[HelpLink]");
        }

        [Fact]
        public void WithoutUsbKeyBothStartsStopAtTheKey()
        {
            // No USB key is present under test, so both startup paths are expected to throw a
            // plain Exception carrying the key-check message.
            Exception ex = Assert.Throws<Exception>(() => Program.doInit());
            Assert.StartsWith("USBキーのチェックでエラーが起きました。", ex.Message);
            ex = Assert.Throws<Exception>(() => Program.doInitUsb());
            Assert.StartsWith("USBキーのチェックでエラーが起きました。", ex.Message);
        }

        [Fact]
        public void WorkbookShowsCaptionsAndRowsWithoutHiddenColumns()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("被保険者番号", typeof(string));
            dt.Columns.Add("備考", typeof(string));
            dt.Columns.Add("受診日", typeof(DateTime));
            dt.Rows.Add("0012", "隠す", new DateTime(2024, 4, 1));
            dt.Rows.Add("0034", "隠す", DBNull.Value);
            dt.Rows.Add("0056", "隠す", new DateTime(2024, 12, 31));

            // doCreateWorkbook's output is read from the console. Console.Out is restored in the
            // finally block so that later tests still write to the real console.
            TextWriter console = Console.Out;
            StringWriter shown = new StringWriter();
            Console.SetOut(shown);
            try { mmEngエクセル出力.doCreateWorkbook(dt, new List<string> { "備考" }); }
            finally { Console.SetOut(console); }

            // Expected output: the hidden 備考 column is left out of both the header and the rows,
            // and each string cell gets a leading apostrophe. A DBNull date gives an empty cell.
            // Dates are formatted with ToShortDateString, so the expectation follows the current
            // culture. The final newline leaves an empty last element after the split.
            Assert.Equal(new[]
            {
                "被保険者番号\t受診日",
                "'0012\t" + new DateTime(2024, 4, 1).ToShortDateString(),
                "'0034\t",
                "'0056\t" + new DateTime(2024, 12, 31).ToShortDateString(),
                "",
            }, shown.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }

        [Fact]
        public void PluginLoadsByTypeNameOrEndsUnreadable()
        {
            // The loader is given this test assembly, which contains the public mmPlugin class
            // above. Comparing FullName confirms that the fixture type was the one created.
            mmPluginBase p = Util.doLoadPlugin(typeof(mmPlugin).Assembly.Location);
            Assert.Equal(typeof(mmPlugin).FullName, p.GetType().FullName);

            // An assembly without the plugin type gives this exact message. A missing file only
            // has to carry the same prefix.
            Exception ex = Assert.Throws<ApplicationException>(() => Util.doLoadPlugin(typeof(StaticException).Assembly.Location));
            Assert.Equal("（読み込み不能）拡張機能ではありません。", ex.Message);
            ex = Assert.Throws<ApplicationException>(() => Util.doLoadPlugin(Path.Combine(Path.GetTempPath(), "ない.dll")));
            Assert.StartsWith("（読み込み不能）", ex.Message);
        }

        [Fact]
        public void PanelIsBuiltOnceAndLinkedToItsPlugin()
        {
            // Gadget is read twice: the same instance and a count of 1 show that the panel is
            // built once. The panel must also link back to its plugin.
            mmPlugin p = new mmPlugin();
            mmGadgetFromPlugin g = p.Gadget;
            Assert.Same(g, p.Gadget);
            Assert.Equal(1, p.GadgetsBuilt);
            Assert.Same(p, g.mmPlugin);
        }

        [Fact]
        public void AssemblyInfoIsTheCallersOrThePluginsOwn()
        {
            // These expected values are the test assembly's own version, title and description,
            // read through mm50DllUtils.
            Assert.Equal("1.2.3.4", mm50DllUtils.myAppVersion());
            Assert.Equal("mm50 tests", mm50DllUtils.myAppTitle());
            Assert.Equal("tests of the three parts", mm50DllUtils.myAppDescription());
            Assert.Equal(Path.GetDirectoryName(typeof(LibraryTests).Assembly.Location), dllPath.FolderPath());

            mmPlugin p = new mmPlugin();
            Assert.Equal("mm50 tests", p.タイトル);
            Assert.Equal("tests of the three parts", p.説明);

            // A plugin whose assembly has neither attribute.
            TypeBuilder tb = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("無題"), AssemblyBuilderAccess.Run)
                .DefineDynamicModule("無題").DefineType("mmPlugin", TypeAttributes.Public, typeof(mmPluginBase));
            foreach (MethodInfo m in typeof(mmPluginBase).GetMethods())
            {
                // Each abstract member gets a bare Ret body so that the type can be created. The
                // dynamic assembly carries no title or description attributes, so both properties
                // are expected to be empty.
                if (m.IsAbstract) tb.DefineMethod(m.Name, MethodAttributes.Public | MethodAttributes.Virtual, m.ReturnType,
                    Array.ConvertAll(m.GetParameters(), x => x.ParameterType)).GetILGenerator().Emit(OpCodes.Ret);
            }
            mmPluginBase bare = (mmPluginBase)Activator.CreateInstance(tb.CreateType());
            Assert.Equal("", bare.タイトル);
            Assert.Equal("", bare.説明);
            Assert.Equal(16, 実行環境.AppIcon.Width);
        }

        [Fact]
        public void ColoursOutsideTheirRangeAreWhiteOrLightGray()
        {
            // mm40判定値色 is expected to have colours for 1 through 10 and white outside that range.
            // rz20テーマ色 covers 1 through 5 and is LightGray for 0 and 6.
            Assert.Equal(Color.FromArgb(0, 255, 0), 実行環境.色設定.mm40判定値色(1));
            Assert.Equal(Color.FromArgb(128, 0, 0), 実行環境.色設定.mm40判定値色(10));
            Assert.Equal(Color.FromArgb(255, 255, 255), 実行環境.色設定.mm40判定値色(0));
            Assert.Equal(Color.FromArgb(255, 255, 255), 実行環境.色設定.mm40判定値色(11));
            Assert.Equal(Color.FromArgb(254, 250, 240), 実行環境.色設定.rz20テーマ色(1));
            Assert.Equal(Color.FromArgb(250, 191, 143), 実行環境.色設定.rz20テーマ色(5));
            Assert.Equal(Color.LightGray, 実行環境.色設定.rz20テーマ色(0));
            Assert.Equal(Color.LightGray, 実行環境.色設定.rz20テーマ色(6));
        }
    }
}

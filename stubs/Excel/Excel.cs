// Stand-in for Microsoft.Office.Interop.Excel (Excel itself can't run here), with only the members
// that mmEngエクセル出力 calls. Each sheet keeps its cells for real; showing the application prints
// the active sheet's used cells to standard output, a row a line, cells separated by tabs.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; private set; }

        public Workbook ActiveWorkbook { get; internal set; }

        /// <summary>Showing the application prints its active sheet, in place of Excel's window.</summary>
        public bool Visible
        {
            set
            {
                if (value && ActiveWorkbook != null) ActiveWorkbook.ActiveSheet.doPrint();
            }
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks
    {
        private readonly Application xApp;

        internal Workbooks(Application app)
        {
            xApp = app;
        }

        /// <summary>
        /// The template argument is ignored here, while Excel uses it to choose the kind or the
        /// template file of the new workbook.
        /// </summary>
        public Workbook Add(object template)
        {
            Workbook wb = new Workbook();
            xApp.ActiveWorkbook = wb;
            return wb;
        }
    }

    public class Workbook
    {
        public Workbook()
        {
            Worksheets = new Sheets(this);
            ActiveSheet = Worksheets[1] as Worksheet;
        }

        public Sheets Worksheets { get; private set; }

        internal Worksheet ActiveSheet;

        /// <summary>
        /// Empty in this stub; Excel makes the workbook the active one.
        /// </summary>
        public void Activate()
        {
        }
    }

    public class Sheets
    {
        private readonly List<Worksheet> xSheets = new List<Worksheet>();

        internal Sheets(Workbook wb)
        {
            xSheets.Add(new Worksheet(wb));
        }

        /// <summary>1-based, as in Excel.</summary>
        public object this[object index]
        {
            get { return xSheets[Convert.ToInt32(index) - 1]; }
        }
    }

    public class Worksheet
    {
        private readonly Workbook xBook;
        internal readonly Dictionary<Tuple<int, int>, object> Cells = new Dictionary<Tuple<int, int>, object>();

        internal Worksheet(Workbook wb)
        {
            xBook = wb;
        }

        public void Select(object replace)
        {
            xBook.ActiveSheet = this;
        }

        public Range get_Range(object cell1, object cell2)
        {
            return new Range(this, (string)cell1, cell2 as string ?? (string)cell1);
        }

        internal void doDeleteColumns(int first, int last)
        {
            var moved = new Dictionary<Tuple<int, int>, object>();
            foreach (var cell in Cells)
            {
                int col = cell.Key.Item2;
                if (col < first) moved[cell.Key] = cell.Value;
                else if (col > last) moved[Tuple.Create(cell.Key.Item1, col - (last - first + 1))] = cell.Value;
            }
            Cells.Clear();
            foreach (var cell in moved) Cells[cell.Key] = cell.Value;
        }

        internal void doPrint()
        {
            int rows = 0, cols = 0;
            foreach (var key in Cells.Keys)
            {
                rows = Math.Max(rows, key.Item1);
                cols = Math.Max(cols, key.Item2);
            }
            for (int r = 1; r <= rows; r++)
            {
                string[] line = new string[cols];
                for (int c = 1; c <= cols; c++)
                {
                    object v;
                    line[c - 1] = Cells.TryGetValue(Tuple.Create(r, c), out v) ? Convert.ToString(v) : "";
                }
                Console.WriteLine(string.Join("\t", line));
            }
        }
    }

    public class Range
    {
        private readonly Worksheet xSheet;
        private readonly int xRow1, xCol1, xRow2, xCol2;

        internal Range(Worksheet ws, string cell1, string cell2)
        {
            xSheet = ws;
            string[] ends = cell1.Contains(":") ? cell1.Split(':') : new[] { cell1, cell2 };
            xParse(ends[0], out xRow1, out xCol1);
            xParse(ends[1], out xRow2, out xCol2);
        }

        /// <summary>"C11" gives row 11, column 3; a bare column "C" gives row 0.</summary>
        static void xParse(string a1, out int row, out int col)
        {
            Match m = Regex.Match(a1.ToUpperInvariant(), "^([A-Z]+)([0-9]*)$");
            col = 0;
            foreach (char ch in m.Groups[1].Value) col = col * 26 + (ch - 'A' + 1);
            row = m.Groups[2].Value == "" ? 0 : int.Parse(m.Groups[2].Value);
        }

        public object Value2
        {
            set
            {
                object[,] block = (object[,])value;
                for (int r = 0; r < block.GetLength(0); r++)
                    for (int c = 0; c < block.GetLength(1); c++)
                        xSheet.Cells[Tuple.Create(xRow1 + r, xCol1 + c)] = block[r, c];
            }
        }

        /// <summary>Only whole columns such as "C:C" are deleted; those on the right move left.</summary>
        public object Delete(object shift)
        {
            // The shift argument and the range's rows are ignored, so any range removes its whole
            // columns; Excel deletes only the range's cells and moves the rest as shift says.
            xSheet.doDeleteColumns(xCol1, xCol2);
            return true;
        }

        public object Select()
        {
            // Nothing is selected in this stub; Excel makes the range the current selection.
            return true;
        }
    }
}

/*
 * Exports a DataTable to a new, visible Excel workbook through COM interop. Captions go to row 1
 * and data from row 2, each written as a single 2-D array assignment to one range. Columns named
 * in the hidden list are then deleted from the sheet, and A1 is selected before Excel is shown.
 * Column letters come from xGetCellA1, which maps a 1-based index to A1 notation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Excel=Microsoft.Office.Interop.Excel;
namespace mm50simple.mmExcel{
    public class mmEngエクセル出力{

        static public void doCreateWorkbook(DataTable dt, List<string> lst非表示列)
        {
            Excel.Application app = new Excel.ApplicationClass();
            Excel.Workbook wb = app.Workbooks.Add(Type.Missing);
            Excel.Worksheet ws = (Excel.Worksheet)wb.Worksheets[1];
            
            // All columns are written first, because xDeleteColumns finds each column by its
            // DataTable position.
            xCopyToSheet(ws, dt, 2, 1);

            xDeleteColumns(ws, dt, lst非表示列);

            ws.Select(Type.Missing);
            Excel.Range r = ws.get_Range("A1", "A1");
            r.Select();

            // The workbook is handed to the user and left open.
            app.Visible = true;
            app.ActiveWorkbook.Activate();
        }
        static private void xCopyToSheet(Excel.Worksheet ws, DataTable dt, int startRow, int titleRow )
        {
            string col1 = xGetCellA1(dt.Columns.Count);

            // A titleRow of 0 or less skips the header.
            if (titleRow > 0)
            {
                object[,] title = new object[1, dt.Columns.Count];
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    title[0, c] = dt.Columns[c].Caption;
                }
                Excel.Range aa = ws.get_Range("A" + titleRow.ToString(), col1 + titleRow.ToString());
                aa.Value2 = title;
            }

            // An empty table writes only the header.
            if( dt.Rows.Count > 0 )
            {
                object[,] data = new object[dt.Rows.Count, dt.Columns.Count];
                System.Diagnostics.Debug.WriteLine(string.Format("{0}件", dt.Rows.Count));
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    for (int c = 0; c < dt.Columns.Count; c++)
                    {
                        string append = "";
                        if (dt.Columns[c].ColumnName == "被保険者番号")
                        {
                            // A leading apostrophe makes Excel keep the value as text, so leading
                            // zeros such as in 00123 survive.
                            append = "'";
                        }


                        string s =  string.Concat(dt.Rows[r][c]);
                        // DBNull concatenates to an empty string and skips the cast. Dates become
                        // the current culture's short date string.
                        if (dt.Columns[c].DataType == typeof(DateTime))
                        {
                            if (s != "")
                            {
                                DateTime dtime = (DateTime)dt.Rows[r][c];
                                s = dtime.ToShortDateString();
                            }
                        }

                        data[r, c] = append + s;
                    }
                }

                string cell1 = "A" + startRow.ToString();
                // The range runs from column A to the last column's letter, and from startRow to
                // startRow + rows - 1. For example, 3 columns and 10 rows from row 2 give A2:C11.
                string cell2 = xGetCellA1(dt.Columns.Count) + (startRow + dt.Rows.Count - 1).ToString();
                Excel.Range a = ws.get_Range(cell1, cell2);
                a.Value2 = data;
            }
        }

        static private void xDeleteColumns(Excel.Worksheet ws, DataTable dt, List<string> lst非表示列)
        {
            int c;
            // Runs from the right so that deleting a column does not shift the letters of columns
            // still to be checked.
            for (c = dt.Columns.Count - 1; c >= 0; c--)
            {
                DataColumn col = dt.Columns[c];
                if (lst非表示列.Contains(col.ColumnName))
                {
                    string a1 = xGetCellA1(c + 1);
                    System.Diagnostics.Debug.WriteLine(string.Format("{0} -> {1}", col.ColumnName, a1));

                    // The "B:B" form selects the whole sheet column, so the caption and all data
                    // cells go together.
                    Excel.Range r = ws.get_Range(string.Format("{0}:{0}", a1), Missing.Value);
                    r.Delete(Missing.Value);
                }
            }
        }

        /// <summary>
        /// Maps a 1-based column number to letters: 1 gives A, 26 gives Z, 27 gives AA, 52 gives
        /// AZ.
        /// </summary>
        static string xGetCellA1(int c)
        {
            string az = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";


            // For 28: offset 27 % 26 = 1 and col1 27 / 26 = 1, giving "A" + "B" = AB.
            int offset = (c-1) % 26;
            int col1 = (c-1) / 26;

            if (col1 == 0)
            {
                return az.Substring(offset, 1);
            }
            else
            {
                return az.Substring(col1 - 1, 1) + az.Substring(offset, 1);
            }
        }

    }
}

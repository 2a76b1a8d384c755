// Stand-in for the Excel host program, which clMSOffice drives through COM and which these
// machines lack. It holds only the members that src/ calls: a sheet keeps its cells, borders and
// column widths, and a workbook is saved as plain UTF-8 text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlBordersIndex { xlEdgeTop, xlEdgeLeft, xlEdgeBottom, xlEdgeRight, xlInsideHorizontal, xlInsideVertical }
    public enum XlLineStyle { xlContinuous, xlDot, xlDash, xlDashDot, xlDashDotDot, xlSlantDashDot, xlDouble }
    public enum XlHAlign { xlHAlignLeft, xlHAlignCenter, xlHAlignRight, xlHAlignJustify }
    public enum XlSaveAsAccessMode { xlNoChange }

    public class Window { }

    public class Application
    {
        public Application() { Workbooks = new Workbooks { app = this }; }
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public int SheetsInNewWorkbook { get; set; } = 1;
        public Workbooks Workbooks { get; }
        /// <summary>
        /// Does nothing here, while Excel's Quit ends the Excel program.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        internal Application app;
        List<Workbook> l = new List<Workbook>();
        public Workbook Add()
        {
            var b = new Workbook();
            for (int i = 0; i < app.SheetsInNewWorkbook; i++)
                b.Worksheets.l.Add(new Worksheet());
            l.Add(b);
            return b;
        }
        public void Close() { l.Clear(); }
    }

    public class Workbook
    {
        string sFile;
        public Sheets Worksheets { get; } = new Sheets();
        /// <summary>
        /// Writes each sheet's cells, borders and widths as UTF-8 text lines, not a workbook file
        /// as Excel writes.
        /// </summary>
        public void Save()
        {
            if (sFile == null)
                throw new InvalidOperationException("The workbook has no file yet.");
            File.WriteAllLines(sFile, Worksheets.l.SelectMany((w, i) => new[] { "sheet " + (i + 1) }.Concat(w.Lines())),
                new UTF8Encoding(false));
        }
        /// <summary>
        /// Only Filename is used; the file format, passwords, backup and the other arguments are
        /// ignored, where Excel honours them.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            sFile = Filename.ToString();
            Save();
        }
    }

    public class Sheets
    {
        internal List<Worksheet> l = new List<Worksheet>();
        /// <summary>
        /// Takes only a 1-based number; a sheet name, which Excel also accepts, fails in
        /// Convert.ToInt32.
        /// </summary>
        public object this[object Index] { get { return l[Convert.ToInt32(Index) - 1]; } }
    }

    class CellData
    {
        public object Value;
        public bool Bold, Italic, Underline;
        public XlHAlign? Align;
    }

    // What Worksheet.Range[cell1, cell2] and Range.Columns[i, missing] index: two arguments give a range.
    public class Pair
    {
        internal Func<object, object, Range> f;
        public Range this[object Index1, object Index2] { get { return f(Index1, Index2); } }
    }

    public class Worksheet
    {
        internal SortedDictionary<(int, int), CellData> cells = new SortedDictionary<(int, int), CellData>();
        internal Dictionary<string, XlLineStyle> borders = new Dictionary<string, XlLineStyle>();
        internal SortedDictionary<int, double> widths = new SortedDictionary<int, double>();

        internal static string Address(int iRow, int iCol)
        {
            string s = "";
            for (; iCol > 0; iCol /= 26)
                s = (char)('A' + --iCol % 26) + s;
            return s + iRow;
        }
        static (int, int) Parse(string sCell)
        {
            string sLetters = new string(sCell.TakeWhile(char.IsLetter).ToArray()).ToUpper();
            return (int.Parse(sCell.Substring(sLetters.Length)), sLetters.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1));
        }
        public Range get_Range(string Cell1)
        {
            string[] s = Cell1.Split(':');
            var a = Parse(s[0]);
            var b = Parse(s[s.Length - 1]);
            return new Range(this, a.Item1, a.Item2, b.Item1, b.Item2);
        }
        // The block between two cells.
        public Pair Range
        {
            get
            {
                return new Pair { f = (a, b) => new Range(this, ((Range)a).r1, ((Range)a).c1, ((Range)b).r2, ((Range)b).c2) };
            }
        }
        internal IEnumerable<string> Lines()
        {
            return cells.Select(c => Address(c.Key.Item1, c.Key.Item2) + "\t" + c.Value.Value + "\tbold=" + c.Value.Bold
                    + "\titalic=" + c.Value.Italic + "\tunderline=" + c.Value.Underline + "\talign=" + c.Value.Align)
                .Concat(borders.Select(b => "border\t" + b.Key + "\t" + b.Value))
                .Concat(widths.Select(w => "width\t" + Address(1, w.Key).TrimEnd('1') + "\t" + w.Value));
        }
    }

    public class Range
    {
        internal Worksheet w;
        internal int r1, c1, r2, c2;

        internal Range(Worksheet ws, int row1, int col1, int row2, int col2)
        {
            w = ws;
            r1 = Math.Min(row1, row2);
            r2 = Math.Max(row1, row2);
            c1 = Math.Min(col1, col2);
            c2 = Math.Max(col1, col2);
        }
        internal void Each(Action<CellData> a)
        {
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                {
                    if (!w.cells.ContainsKey((r, c)))
                        w.cells[(r, c)] = new CellData();
                    a(w.cells[(r, c)]);
                }
        }
        // As in Excel, a text that reads as a number is kept as a double.
        public dynamic Value2
        {
            // Gives the top-left cell's value even for a larger range, where Excel's Value2 gives
            // an array of all the range's values.
            get { return w.cells.TryGetValue((r1, c1), out CellData d) ? d.Value : null; }
            set { object v = value; Each(d => d.Value = double.TryParse(v as string, out double x) ? x : v); }
        }
        public Range get_Offset(int RowOffset, int ColumnOffset)
        {
            return new Range(w, r1 + RowOffset, c1 + ColumnOffset, r2 + RowOffset, c2 + ColumnOffset);
        }
        /// <summary>
        /// Font here only sets properties; nothing can be read back, unlike Excel.
        /// </summary>
        public Font Font { get { return new Font { r = this }; } }
        public XlHAlign HorizontalAlignment { set { Each(d => d.Align = value); } }
        public Borders Borders { get { return new Borders { r = this }; } }
        // The i-th column of the range.
        public Pair Columns
        {
            get
            {
                return new Pair { f = (i, m) => new Range(w, r1, c1 + Convert.ToInt32(i) - 1, r2, c1 + Convert.ToInt32(i) - 1) };
            }
        }
        public double ColumnWidth
        {
            set
            {
                for (int c = c1; c <= c2; c++)
                    w.widths[c] = value;
            }
        }
        public override string ToString()
        {
            return Worksheet.Address(r1, c1) + (r1 != r2 || c1 != c2 ? ":" + Worksheet.Address(r2, c2) : "");
        }
    }

    public class Font
    {
        internal Range r;
        public bool Bold { set { r.Each(d => d.Bold = value); } }
        public bool Italic { set { r.Each(d => d.Italic = value); } }
        public bool Underline { set { r.Each(d => d.Underline = value); } }
    }

    public class Borders
    {
        internal Range r;
        public Border this[XlBordersIndex Index] { get { return new Border { sKey = r + "\t" + Index, w = r.w }; } }
    }

    public class Border
    {
        internal string sKey;
        internal Worksheet w;
        public XlLineStyle LineStyle { set { w.borders[sKey] = value; } }
    }
}

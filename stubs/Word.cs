// Stand-in for the Word host program, which clMSOffice drives through COM and which these
// machines lack. It holds only the members that src/ calls: a document is a story of characters
// with fonts and paragraph properties, and it is saved as plain UTF-8 text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveOptions { wdDoNotSaveChanges, wdSaveChanges }
    public enum WdOriginalFormat { wdWordDocument }
    public enum WdParagraphAlignment { wdAlignParagraphLeft, wdAlignParagraphCenter, wdAlignParagraphRight }
    public enum WdUnits { wdCharacter, wdLine, wdParagraph }
    public enum WdMovementType { wdMove }
    public enum WdListApplyTo { wdListApplyToThisPointForward }
    public enum WdReferenceKind { wdContentText, wdPageNumber }
    public enum WdAlignmentTabAlignment { wdRight }
    public enum WdTabLeader { wdTabLeaderDots }
    public enum WdHeaderFooterIndex { wdHeaderFooterPrimary }
    public enum WdFieldType { wdFieldPage }
    public enum WdLineSpacing { wdLineSpaceSingle }
    public enum WdRulerStyle { wdAdjustNone }
    public enum WdRowHeightRule { wdRowHeightAuto }
    public enum WdBorderType { wdBorderRight }
    public enum WdLineStyle { wdLineStyleNone }
    public enum WdUnderline { wdUnderlineNone, wdUnderlineSingle }

    class FontInfo
    {
        public string Name = "Times New Roman";
        public float Size = 12;
        public int Bold, Italic;
        public WdUnderline Underline;
        public FontInfo Clone() { return (FontInfo)MemberwiseClone(); }
        public override string ToString()
        {
            return Name + " " + Size.ToString(CultureInfo.InvariantCulture) + (Bold != 0 ? " bold" : "")
                + (Italic != 0 ? " italic" : "") + (Underline != WdUnderline.wdUnderlineNone ? " underline" : "");
        }
    }

    class ParaInfo
    {
        public string Style = "Обычный";
        public WdParagraphAlignment Alignment;
        public ListTemplate List;
        public int Level;
        public List<float> Tabs = new List<float>();
        public Dictionary<string, object> Spacing = new Dictionary<string, object>();
        public ParaInfo Clone()
        {
            var p = (ParaInfo)MemberwiseClone();
            p.Tabs = new List<float>(Tabs);
            p.Spacing = new Dictionary<string, object>(Spacing);
            return p;
        }
    }

    // '\r' ends a paragraph, '\a' a cell (Cell set) or a table row, '\f' is a page break; Out is
    // what a picture or a field writes in place of its character.
    class Ch
    {
        public char C;
        public FontInfo F;
        public ParaInfo P;
        public Cell Cell;
        public string Out;
        public bool Ends { get { return C == '\r' || C == '\a'; } }
    }

    class Story
    {
        public Document Doc;
        public List<Ch> Chars = new List<Ch>();
        public ParaInfo Tail = new ParaInfo();
        public FontInfo Pending;
        public int PendingAt;

        public FontInfo FontAt(int pos)
        {
            if (Pending != null && PendingAt == pos)
                return Pending;
            return pos > 0 ? Chars[pos - 1].F : pos < Chars.Count ? Chars[pos].F : new FontInfo();
        }
        // The index of the mark that ends the paragraph holding pos, or -1 in the tail.
        public int EndAt(int pos)
        {
            return Chars.FindIndex(Math.Min(pos, Chars.Count), c => c.Ends);
        }
        public ParaInfo ParaAt(int pos)
        {
            int t = EndAt(pos);
            return t < 0 ? Tail : Chars[t].P;
        }
        public List<ParaInfo> Paras(int start, int end)
        {
            var l = new List<ParaInfo>();
            for (int i = start; ; i++)
            {
                if (i >= Chars.Count)
                {
                    l.Add(Tail);
                    return l;
                }
                if (Chars[i].Ends)
                {
                    l.Add(Chars[i].P);
                    if (i + 1 >= end)
                        return l;
                }
            }
        }
        public static List<Ch> Make(string sText)
        {
            return sText.Select(c => new Ch { C = c }).ToList();
        }
        public void Insert(int pos, List<Ch> add)
        {
            pos = Math.Min(pos, Chars.Count);
            FontInfo f = FontAt(pos);
            ParaInfo p = ParaAt(pos);
            Cell cell = pos < Chars.Count ? Chars[pos].Cell : null;
            Pending = null;
            foreach (Ch c in add)
            {
                c.F = c.F ?? f;
                if (c.C != '\a')
                    c.Cell = c.Cell ?? cell;
                if (c.C == '\r')
                    c.P = p.Clone();
            }
            Chars.InsertRange(pos, add);
        }
        public List<string> Lines()
        {
            var l = new List<string>();
            var row = new List<string>();
            var t = new StringBuilder();
            FontInfo first = null;
            foreach (Ch c in Chars)
            {
                if (c.C == '\f')
                {
                    l.Add("[page break]");
                    continue;
                }
                first = first ?? c.F;
                if (!c.Ends)
                {
                    t.Append(c.Out ?? c.C.ToString());
                    continue;
                }
                if (c.C == '\r' && c.Cell != null)
                {
                    t.Append(" / ");
                    continue;
                }
                if (c.Cell != null)
                    row.Add(t.ToString());
                else if (c.C == '\a')
                {
                    l.Add(string.Join(" | ", row));
                    row.Clear();
                }
                else
                    l.Add(Describe(c.P, first) + t);
                t.Clear();
                first = null;
            }
            if (t.Length > 0)
                l.Add(Describe(Tail, first) + t);
            return l;
        }
        static string Describe(ParaInfo p, FontInfo f)
        {
            return "[" + p.Style + ", " + p.Alignment.ToString().Substring(16).ToLower() + ", " + f + "] "
                + (p.List != null ? p.List.ListLevels[p.Level].NumberFormat + " " : "");
        }
    }

    public class Application
    {
        public Application() { Documents = new Documents(); }
        public bool Visible { get; set; }
        public Documents Documents { get; }
        public Document ActiveDocument { get { return Documents.Active; } }
        public Selection Selection { get { return ActiveDocument.Selection; } }
        public float CentimetersToPoints(float Centimeters) { return Centimeters * 72 / 2.54f; }
        // There is no process to end.
        public void Quit(WdSaveOptions SaveChanges) { }
    }

    public class Documents
    {
        internal Document Active;
        public Document Add()
        {
            return Active = new Document(this);
        }
        /// <summary>
        /// Reads the file as UTF-8 text and makes each line one paragraph, where Word opens the
        /// document format itself.
        /// </summary>
        public Document Open(string FileName)
        {
            Document d = Add();
            foreach (string s in File.ReadAllLines(FileName, Encoding.UTF8))
                d.Main.Insert(d.Main.Chars.Count, Story.Make(s + "\r"));
            d.sFile = FileName;
            return d;
        }
    }

    public class Document
    {
        internal Story Main, Header, Footer;
        internal string sFile;
        bool bClosed;
        Documents docs;

        internal Document(Documents ds)
        {
            docs = ds;
            Main = new Story { Doc = this };
            Header = new Story { Doc = this };
            Footer = new Story { Doc = this };
            Selection = new Selection { s = Main };
            Sections = new[] { new Section {
                Headers = { [WdHeaderFooterIndex.wdHeaderFooterPrimary] = new HeaderFooter { s = Header } },
                Footers = { [WdHeaderFooterIndex.wdHeaderFooterPrimary] = new HeaderFooter { s = Footer } } } };
            Tables = new Tables { s = Main };
        }
        internal Selection Selection;
        public PageSetup PageSetup { get; } = new PageSetup();
        public Section[] Sections { get; }
        public ListTemplates ListTemplates { get; } = new ListTemplates();
        public Tables Tables { get; }

        void Check()
        {
            if (bClosed)
                throw new COMException("The document is closed.");
        }
        public void Activate()
        {
            Check();
            docs.Active = this;
        }
        public Range Range()
        {
            Check();
            return new Range(Main, 0, Main.Chars.Count);
        }
        /// <summary>
        /// Writes the margins, the header, the footer and then the body as UTF-8 text lines, not a
        /// Word document file.
        /// </summary>
        public void SaveAs2(string FileName)
        {
            Check();
            sFile = FileName;
            var l = new List<string> { string.Format(CultureInfo.InvariantCulture,
                "margins: top {0:0.##}, bottom {1:0.##}, left {2:0.##}, right {3:0.##}",
                PageSetup.TopMargin, PageSetup.BottomMargin, PageSetup.LeftMargin, PageSetup.RightMargin),
                "header: " + string.Join(" ", Header.Lines()), "footer: " + string.Join(" ", Footer.Lines()) };
            l.AddRange(Main.Lines());
            File.WriteAllLines(FileName, l, new UTF8Encoding(false));
        }
        /// <summary>
        /// OriginalFormat is ignored, and the document stays in Documents and stays active; Word
        /// removes a closed document from the collection.
        /// </summary>
        public void Close(WdSaveOptions SaveChanges, WdOriginalFormat OriginalFormat)
        {
            Check();
            if (SaveChanges == WdSaveOptions.wdSaveChanges && sFile != null)
                SaveAs2(sFile);
            bClosed = true;
        }
    }

    public class PageSetup
    {
        public float TopMargin { get; set; }
        public float BottomMargin { get; set; }
        public float LeftMargin { get; set; }
        public float RightMargin { get; set; }
    }

    public class Section
    {
        public Dictionary<WdHeaderFooterIndex, HeaderFooter> Headers { get; } = new Dictionary<WdHeaderFooterIndex, HeaderFooter>();
        public Dictionary<WdHeaderFooterIndex, HeaderFooter> Footers { get; } = new Dictionary<WdHeaderFooterIndex, HeaderFooter>();
    }

    public class HeaderFooter
    {
        internal Story s;
        public Range Range { get { return new Range(s, 0, s.Chars.Count); } }
    }

    public class Range
    {
        internal Story s;
        int iStart, iEnd;

        internal Range(Story st, int start, int end)
        {
            s = st;
            iStart = start;
            iEnd = end;
        }
        public int Start
        {
            get { return iStart; }
            set { iStart = Math.Min(value, s.Chars.Count); iEnd = Math.Max(iEnd, iStart); }
        }
        public int End
        {
            get { return iEnd; }
            set { iEnd = Math.Min(value, s.Chars.Count); iStart = Math.Min(iStart, iEnd); }
        }
        public string Text
        {
            set
            {
                s.Chars.RemoveRange(iStart, iEnd - iStart);
                s.Insert(iStart, Story.Make(value));
                iEnd = iStart + value.Length;
            }
        }
        public int StoryLength { get { return s.Chars.Count; } }
        public object Style
        {
            set
            {
                foreach (ParaInfo p in Paras)
                {
                    p.Style = value.ToString();
                    p.List = null;
                }
            }
        }
        public Font Font { get { return new Font { r = this }; } }
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat { r = this }; } }
        public ListFormat ListFormat { get { return new ListFormat { r = this }; } }
        /// <summary>
        /// A new Borders object comes with each Range, and nothing set on it reaches the saved
        /// text, where Word draws the borders.
        /// </summary>
        public Borders Borders { get; } = new Borders();
        public InlineShapes InlineShapes { get { return new InlineShapes { r = this }; } }
        public Fields Fields { get { return new Fields(); } }
        internal List<ParaInfo> Paras { get { return s.Paras(iStart, iEnd); } }

        public void Select()
        {
            s.Doc.Selection.iStart = iStart;
            s.Doc.Selection.iEnd = iEnd;
        }
        public void InsertAfter(string Text)
        {
            s.Insert(iEnd, Story.Make(Text));
            iEnd += Text.Length;
        }
        public void InsertBreak()
        {
            s.Insert(iEnd, Story.Make("\f"));
        }
        /// <summary>
        /// Inserts the heading text or page number as fixed text and ignores the hyperlink,
        /// position and separator arguments; Word inserts a field that can be updated.
        /// </summary>
        public void InsertCrossReference(ref object ReferenceType, WdReferenceKind ReferenceKind, object ReferenceItem,
            bool InsertAsHyperlink, ref object IncludePosition, ref object SeparateNumbers, ref object SeparatorString)
        {
            List<Ch> c = s.Doc.Main.Chars;
            int n = Convert.ToInt32(ReferenceItem), b = 0;
            for (int i = 0; i < c.Count; i++)
            {
                if (!c[i].Ends)
                    continue;
                if (c[i].P.Style.StartsWith(ReferenceType.ToString()) && --n == 0)
                {
                    // The text starts after the paragraph's leading page breaks, on the page they open.
                    int k = b;
                    while (c[k].C == '\f')
                        k++;
                    string sRef = ReferenceKind == WdReferenceKind.wdPageNumber ? (1 + c.Take(k).Count(x => x.C == '\f')).ToString()
                        : new string(c.GetRange(k, i - k).Where(x => x.C != '\f').Select(x => x.C).ToArray());
                    s.Insert(iStart, Story.Make(sRef));
                    return;
                }
                b = i + 1;
            }
            throw new COMException("The reference item does not exist.");
        }
    }

    public class Selection
    {
        internal Story s;
        internal int iStart, iEnd;

        public Range Range { get { return new Range(s, iStart, iEnd); } }
        public Paragraphs Paragraphs { get { return new Paragraphs { sel = this }; } }
        public void Select() { }
        public void EndOf(ref object Unit, object Extend)
        {
            int t = s.EndAt(iEnd);
            // Always collapses and ignores Extend, where Word extends the selection when asked.
            iStart = iEnd = t < 0 ? s.Chars.Count : (WdUnits)Unit == WdUnits.wdParagraph ? t + 1 : t;
        }
        /// <summary>
        /// Moves by characters whatever Unit says, and ignores Extend.
        /// </summary>
        public void MoveLeft(ref object Unit, ref object Count, ref object Extend)
        {
            iStart = iEnd = Math.Max(0, iStart - Convert.ToInt32(Count));
        }
        /// <summary>
        /// Unit is ignored here too; Count is taken as characters.
        /// </summary>
        public void MoveRight(WdUnits Unit, int Count)
        {
            iStart = iEnd = Math.Min(s.Chars.Count, iEnd + Count);
        }
        public void TypeText(string Text)
        {
            s.Chars.RemoveRange(iStart, iEnd - iStart);
            s.Insert(iStart, Story.Make(Text));
            iStart = iEnd = iStart + Text.Length;
        }
    }

    public class Paragraphs
    {
        internal Selection sel;
        /// <summary>
        /// The Range argument is ignored: the paragraph mark goes in at the selection's start.
        /// </summary>
        public void Add(object Range)
        {
            sel.s.Insert(sel.iStart, Story.Make("\r"));
            sel.iEnd = sel.iStart;
        }
    }

    public class Font
    {
        internal Range r;
        public string Name { set { Set(f => f.Name = value); } }
        public float Size { set { Set(f => f.Size = value); } }
        public int Bold { set { Set(f => f.Bold = value); } }
        public int Italic { set { Set(f => f.Italic = value); } }
        public WdUnderline Underline { set { Set(f => f.Underline = value); } }

        // A font set on an empty range is kept for the text inserted there next.
        void Set(Action<FontInfo> a)
        {
            List<Ch> c = r.s.Chars;
            if (r.Start == r.End)
            {
                r.s.Pending = r.s.FontAt(r.Start).Clone();
                r.s.PendingAt = r.Start;
                a(r.s.Pending);
            }
            for (int i = r.Start; i < r.End; i++)
            {
                c[i].F = c[i].F.Clone();
                a(c[i].F);
            }
        }
    }

    public class ParagraphFormat
    {
        internal Range r;
        public WdParagraphAlignment Alignment { set { r.Paras.ForEach(p => p.Alignment = value); } }
        public TabStops TabStops { get { return new TabStops { r = r }; } }
        public float LeftIndent { set { Keep(value); } }
        public float RightIndent { set { Keep(value); } }
        public float SpaceBefore { set { Keep(value); } }
        public int SpaceBeforeAuto { set { Keep(value); } }
        public float SpaceAfter { set { Keep(value); } }
        public int SpaceAfterAuto { set { Keep(value); } }
        public WdLineSpacing LineSpacingRule { set { Keep(value); } }
        public float FirstLineIndent { set { Keep(value); } }
        public float CharacterUnitLeftIndent { set { Keep(value); } }
        public float CharacterUnitRightIndent { set { Keep(value); } }
        public float CharacterUnitFirstLineIndent { set { Keep(value); } }
        public float LineUnitBefore { set { Keep(value); } }
        public float LineUnitAfter { set { Keep(value); } }

        /// <summary>
        /// Spacing and indent values are only kept; they are not written when the document is
        /// saved.
        /// </summary>
        void Keep(object value, [CallerMemberName] string sName = "")
        {
            r.Paras.ForEach(p => p.Spacing[sName] = value);
        }
    }

    public class TabStops
    {
        internal Range r;
        /// <summary>
        /// Only the position is kept; alignment and leader are ignored, unlike Word.
        /// </summary>
        public void Add(float Position, WdAlignmentTabAlignment Alignment, WdTabLeader Leader)
        {
            r.Paras.ForEach(p => p.Tabs.Add(Position));
        }
    }

    public class ListFormat
    {
        internal Range r;
        /// <summary>
        /// ContinuePreviousList and ApplyTo are ignored, and the level is set to 1.
        /// </summary>
        public void ApplyListTemplateWithLevel(ListTemplate ListTemplate, bool ContinuePreviousList, WdListApplyTo ApplyTo)
        {
            r.Paras.ForEach(p => { p.List = ListTemplate; p.Level = 1; });
        }
        public int ListLevelNumber { set { r.Paras.ForEach(p => p.Level = value); } }
    }

    public class ListTemplates
    {
        /// <summary>
        /// OutlineNumbered is ignored; every template comes out the same.
        /// </summary>
        public ListTemplate Add(bool OutlineNumbered) { return new ListTemplate(); }
    }

    public class ListTemplate
    {
        public Dictionary<int, ListLevel> ListLevels { get; } = Enumerable.Range(1, 9).ToDictionary(i => i, i => new ListLevel());
    }

    public class ListLevel
    {
        public string NumberFormat { get; set; } = "";
        public float NumberPosition { get; set; }
        public float TabPosition { get; set; }
    }

    public class Borders
    {
        Dictionary<WdBorderType, Border> d = new Dictionary<WdBorderType, Border>();
        public Border this[WdBorderType Index]
        {
            get { return d.ContainsKey(Index) ? d[Index] : d[Index] = new Border(); }
        }
        public int Enable { get; set; }
    }

    public class Border
    {
        public WdLineStyle LineStyle { get; set; }
    }

    public class InlineShapes
    {
        internal Range r;
        // The picture's size is read at once: the file may be deleted after it is embedded.
        public void AddPicture(string FileName)
        {
            // Writes a placeholder with the picture's pixel size instead of embedding the picture
            // as Word does.
            using (var img = System.Drawing.Image.FromFile(FileName))
                r.s.Insert(r.Start, new List<Ch> { new Ch { C = '\u0001', Out = "[picture " + img.Width + "x" + img.Height + "]" } });
        }
    }

    public class Fields
    {
        /// <summary>
        /// Inserts the field name as fixed text at Range.Start and keeps the range's text; Word
        /// replaces a range that is not collapsed with a field whose result updates.
        /// </summary>
        public void Add(Range Range, WdFieldType Type)
        {
            Range.s.Insert(Range.Start, new List<Ch> { new Ch { C = '\u0013', Out = "{" + Type.ToString().Substring(7).ToUpper() + "}" } });
        }
    }

    public class Tables
    {
        internal Story s;
        public Table Add(Range Range, int NumRows, int NumColumns)
        {
            var t = new Table { s = s };
            var add = new List<Ch>();
            for (int i = 0; i < NumRows; i++)
            {
                var row = new List<Cell>();
                for (int j = 0; j < NumColumns; j++)
                {
                    var cell = new Cell { s = s, Row = row };
                    cell.Mark = new Ch { C = '\a', Cell = cell, P = new ParaInfo() };
                    row.Add(cell);
                    add.Add(cell.Mark);
                }
                t.Rows.Cells.Add(row);
                add.Add(t.Last = new Ch { C = '\a', P = new ParaInfo() });
            }
            s.Insert(Range.Start, add);
            return t;
        }
    }

    public class Table
    {
        internal Story s;
        internal Ch Last;

        public Range Range { get { return new Range(s, Cell(1, 1).Range.Start, s.Chars.IndexOf(Last) + 1); } }
        /// <summary>
        /// Kept on the table, but nothing set here is written to the saved text.
        /// </summary>
        public Borders Borders { get; } = new Borders();
        public Rows Rows { get; } = new Rows();
        public Columns Columns { get { return new Columns { rows = Rows.Cells }; } }
        public Cell Cell(int Row, int Column) { return Rows.Cells[Row - 1][Column - 1]; }
    }

    public class Rows
    {
        internal List<List<Cell>> Cells = new List<List<Cell>>();
        public WdRowHeightRule HeightRule { get; set; }
    }

    public class Columns
    {
        internal List<List<Cell>> rows;
        public Column this[int Index]
        {
            get { return new Column { Cells = new Cells { l = rows.Where(r => r.Count >= Index).Select(r => r[Index - 1]).ToList() } }; }
        }
    }

    public class Column
    {
        public Cells Cells { get; set; }
    }

    public class Cells
    {
        internal List<Cell> l;
        /// <summary>
        /// RulerStyle is ignored; the width is stored but not written out.
        /// </summary>
        public void SetWidth(float ColumnWidth, WdRulerStyle RulerStyle) { l.ForEach(c => c.Width = ColumnWidth); }
    }

    public class Cell
    {
        internal Story s;
        internal Ch Mark;
        internal List<Cell> Row;
        internal float Width;

        public Range Range
        {
            get
            {
                // The range stops before the cell's end mark, whereas a Word cell range includes
                // that mark.
                int e = s.Chars.IndexOf(Mark), b = e;
                while (b > 0 && s.Chars[b - 1].Cell == this)
                    b--;
                return new Range(s, b, e);
            }
        }
        // The other cell's text joins this one as a paragraph of its own, and the other cell
        // leaves its row.
        public void Merge(Cell MergeTo)
        {
            Range r = MergeTo.Range;
            List<Ch> moved = s.Chars.GetRange(r.Start, r.End - r.Start);
            s.Chars.RemoveRange(r.Start, r.End - r.Start + 1);
            if (moved.Count > 0)
            {
                if (Range.End > Range.Start)
                    moved.Insert(0, new Ch { C = '\r' });
                moved.ForEach(c => c.Cell = this);
                s.Insert(s.Chars.IndexOf(Mark), moved);
            }
            Row.Remove(MergeTo);
            Width += MergeTo.Width;
        }
    }
}

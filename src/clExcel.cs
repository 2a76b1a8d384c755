/*
 * Drives a live Excel instance through COM interop. The constructor starts Excel, adds one
 * workbook and takes its first worksheet, and every later call acts on that sheet. Writing works
 * from an anchor cell: CellStart, Cell or GetCell sets the shared excelcells range, and
 * CellOffset, RangeBorders, RangeAlign and ColumnWidth measure their offsets from it, so one of
 * those three must run first. Style choices arrive as the public integer codes and are mapped to
 * Excel enum values. Save writes the workbook to disk, and Quit closes the workbooks and ends
 * Excel.
 */
using Microsoft.Office.Interop.Excel;
using System;

namespace clMSOffice
{
    public class clExcel 
    {
        /// <summary>
        /// These interop objects live as long as the wrapper. excelcells is the current anchor
        /// range that the offset-based methods read.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application excelapp;
        private Microsoft.Office.Interop.Excel.Window excelwin;
        private Microsoft.Office.Interop.Excel.Workbooks excelappworkbooks;
        private Microsoft.Office.Interop.Excel.Workbook excelappworkbook;
        private Microsoft.Office.Interop.Excel.Sheets excelsheets;
        private Microsoft.Office.Interop.Excel.Worksheet excelworksheet;
        private Microsoft.Office.Interop.Excel.Range excelcells;

        /// <summary>
        /// These are bit flags for CellOffset and can be combined with OR; for example, 5 means
        /// bold plus underline.
        /// </summary>
        public int FontBitBold = 1;
        public int FontBitItalic = 2;
        public int FontBitUnderline = 4;

        /// <summary>
        /// These are codes for RangeAlign. Zero, or any value not listed here, leaves alignment
        /// unchanged.
        /// </summary>
        public int AlignTypeHorLeft=1;
        public int AlignTypeHorCenter=2;
        public int AlignTypeHorRight=3;
        public int AlignTypeHorJustify=4;

        /// <summary>
        /// These are codes for RangeBorders. Code 2 is not defined, so it sets no line style, and
        /// neither does any other unlisted value.
        /// </summary>
        public int BorderTypeContinuous=1;
        public int BorderTypeDot=3;
        public int BorderTypeDash=4;
        public int BorderTypeDashDot=5;
        public int BorderTypeDashDotDot=6;
        public int BorderTypeSlantDashDot=7;
        public int BorderTypeDouble=8;

        public clExcel()
        {
            excelapp = new Microsoft.Office.Interop.Excel.Application();
            excelappworkbooks = excelapp.Workbooks;
            excelappworkbook = excelappworkbooks.Add();
            excelsheets = excelappworkbook.Worksheets;
            // Sheet collections are 1-based, so index 1 is the first worksheet of the new
            // workbook.
            excelworksheet = (Microsoft.Office.Interop.Excel.Worksheet)excelsheets[1];
        }

        ~clExcel()
        {
        }

        public bool Visible { get { return excelapp.Visible; } set { excelapp.Visible = value; } }
        public bool DisplayAlerts { get { return excelapp.DisplayAlerts; } set { excelapp.DisplayAlerts = value; } }
        public int SheetsInNewWorkbook { get { return excelapp.SheetsInNewWorkbook; } set { excelapp.SheetsInNewWorkbook = value; } }

        /// <summary>
        /// Reading a cell also moves the anchor to sIndex, so later offset calls start from there.
        /// Value2 is null for an empty cell, and the null-conditional operator then returns null
        /// instead of throwing.
        /// </summary>
        public string GetCell(string sIndex = "A1")
        {
            excelcells = excelworksheet.get_Range(sIndex);
            // Value2 holds a number or a boolean as such, so it is turned into text here.
            return ((object)excelcells.Value2)?.ToString();
        }

        /// <summary>
        /// Only moves the anchor. sIndex is an A1-style address such as "B3".
        /// </summary>
        public void CellStart(string sIndex = "A1")
        {
            excelcells = excelworksheet.get_Range(sIndex);
        }
        /// <summary>
        /// The value is written as a string through Value2, and the anchor moves to sIndex.
        /// </summary>
        public void Cell(string sValue, string sIndex="A1")
        {
            CellStart(sIndex);
            excelcells.Value2= sValue;
        }
        /// <summary>
        /// X counts columns to the right and Y counts rows down, while get_Offset takes rows first.
        /// With anchor B2, X=2 and Y=1 write to D3, and the anchor itself stays at B2.
        /// </summary>
        public void CellOffset(string sValue, int X, int Y)
        {
            Microsoft.Office.Interop.Excel.Range r=excelcells.get_Offset(Y,X);
            r.Value2 = sValue;
        }
        /// <summary>
        /// Each flag either sets or clears its own font property, so passing 0 removes bold, italic
        /// and underline from the target cell.
        /// </summary>
        public void CellOffset(string sValue, int X, int Y, int FontBIUBits = 0)
        {
            Microsoft.Office.Interop.Excel.Range r = excelcells.get_Offset(Y, X);
            r.Font.Bold = (FontBIUBits & FontBitBold) == FontBitBold;
            r.Font.Italic = (FontBIUBits & FontBitItalic) == FontBitItalic;
            r.Font.Underline = (FontBIUBits & FontBitUnderline) == FontBitUnderline;
            r.Value2 = sValue;
        }

        /// <summary>
        /// Turns one border code into a line style on one edge of the range. A value of zero or
        /// below, or an unmatched value, leaves that edge as it is.
        /// </summary>
        private void SetRangeBorders(Microsoft.Office.Interop.Excel.Range RangeBorder, XlBordersIndex BorderIdx,int BorderType)
        {
            if (BorderType>0)
            {
                if(BorderType==BorderTypeContinuous)
                {
                    RangeBorder.Borders[BorderIdx].LineStyle = XlLineStyle.xlContinuous;
                }
                if(BorderType==BorderTypeDot)
                {
                    RangeBorder.Borders[BorderIdx].LineStyle = XlLineStyle.xlDot;
                }
                if (BorderType == BorderTypeDash)
                {
                    RangeBorder.Borders[BorderIdx].LineStyle = XlLineStyle.xlDash;
                }
                if (BorderType == BorderTypeDashDot)
                {
                    RangeBorder.Borders[BorderIdx].LineStyle = XlLineStyle.xlDashDot;
                }
                if (BorderType == BorderTypeDashDotDot)
                {
                    RangeBorder.Borders[BorderIdx].LineStyle = XlLineStyle.xlDashDotDot;
                }
                if (BorderType == BorderTypeSlantDashDot)
                {
                    RangeBorder.Borders[BorderIdx].LineStyle = XlLineStyle.xlSlantDashDot;
                }
                if (BorderType == BorderTypeDouble)
                {
                    RangeBorder.Borders[BorderIdx].LineStyle = XlLineStyle.xlDouble;
                }
            }
        }
        /// <summary>
        /// The rectangle runs from the anchor to the cell X columns right and Y rows down, both
        /// ends included. With anchor A1, X=2 and Y=3 cover A1:C4. An argument of 0 leaves that
        /// edge or inside line untouched.
        /// </summary>
        public void RangeBorders(int X, int Y 
            , int BorderTypeTop=0
            , int BorderTypeLeft=0
            , int BorderTypeBot=0
            , int BorderTypeRight=0
            , int BorderTypeInsHor=0
            , int BorderTypeInsVert=0)
        {
            // Range[first, last] builds the rectangle spanned by the two corner cells.
            Microsoft.Office.Interop.Excel.Range r = excelworksheet.Range[excelcells.get_Offset(0, 0), excelcells.get_Offset(Y, X)];

            if (BorderTypeTop > 0)
            {
                SetRangeBorders(r, XlBordersIndex.xlEdgeTop, BorderTypeTop);
            }
            if (BorderTypeLeft > 0)
            {
                SetRangeBorders(r, XlBordersIndex.xlEdgeLeft, BorderTypeLeft);
            }
            if (BorderTypeBot > 0)
            {
                SetRangeBorders(r, XlBordersIndex.xlEdgeBottom, BorderTypeBot);
            }
            if (BorderTypeRight > 0)
            {
                SetRangeBorders(r, XlBordersIndex.xlEdgeRight, BorderTypeRight);
            }
            if (BorderTypeInsHor > 0)
            {
                SetRangeBorders(r, XlBordersIndex.xlInsideHorizontal, BorderTypeInsHor);
            }
            if (BorderTypeInsVert > 0)
            {
                SetRangeBorders(r, XlBordersIndex.xlInsideVertical, BorderTypeInsVert);
            }
        }


        /// <summary>
        /// Builds the same anchor-based rectangle as RangeBorders and applies a single horizontal
        /// alignment to every cell in it.
        /// </summary>
        public void RangeAlign(int X, int Y, int AlignType = 0)
        {
            Microsoft.Office.Interop.Excel.Range r = excelworksheet.Range[excelcells.get_Offset(0, 0), excelcells.get_Offset(Y, X)];


            if (AlignType > 0)
            {
                if (AlignType == AlignTypeHorLeft)
                {
                    r.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                }
                if (AlignType == AlignTypeHorCenter)
                {
                    r.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                }
                if (AlignType == AlignTypeHorRight)
                {
                    r.HorizontalAlignment = XlHAlign.xlHAlignRight;
                }
                if (AlignType == AlignTypeHorJustify)
                {
                    r.HorizontalAlignment = XlHAlign.xlHAlignJustify;
                }
            }
        }

        /// <summary>
        /// Sets the width of the whole column that lies X columns right of the anchor. Columns[1]
        /// picks that single column out of the offset range.
        /// </summary>
        public void ColumnWidth(double cWidth,int X=0)
        {
            Microsoft.Office.Interop.Excel.Range r = excelcells.get_Offset(0,X);

            Microsoft.Office.Interop.Excel.Range c = r.Columns[1,System.Reflection.Missing.Value];
            c.ColumnWidth = cWidth;
        }

        /// <summary>
        /// An empty name saves the workbook under its current path. Any other name goes through
        /// SaveAs, which passes only the file name and access mode and leaves every other option to
        /// Excel.
        /// </summary>
        public void Save(string sFileName="")
        {
            if (sFileName.Length == 0)
            {
                excelappworkbook.Save();
            }
            else
            {
                excelappworkbook.SaveAs(sFileName,System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value,
                    System.Reflection.Missing.Value);
            }
        }

        /// <summary>
        /// Closes every workbook open in this Excel instance, not only the one the constructor
        /// created.
        /// </summary>
        public void  WorkbooksClose()
        {
            excelapp.Workbooks.Close();
        }

        /// <summary>
        /// Workbooks are closed before Excel is told to quit. After this call the wrapper's sheet
        /// and range fields point into a closed application.
        /// </summary>
        public void Quit()
        {
            if (excelapp != null)
            {
                excelapp.Workbooks.Close();
                excelapp.Quit();
            }
        }
    }
}

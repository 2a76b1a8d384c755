/*
 * Drives clExcel through one sheet job and checks the text dump that Save writes. The dump holds
 * cell values with their font and alignment flags, borders and column widths. The calls depend on
 * order: CellStart sets a base cell that CellOffset, the Range calls and ColumnWidth all count
 * from, and Save writes whatever edits came before it.
 */
using System.IO;
using Xunit;

namespace clMSOffice.Tests
{
    public class ExcelTests
    {
        [Fact]
        public void SheetJobWritesFormatsAndSaves()
        {
            string sFile = Path.GetTempFileName();
            var x = new clExcel();
            // A path that can't be written fails, and the caller is told.
            Assert.ThrowsAny<IOException>(() => x.Save(Path.Combine(sFile, "a.xlsx")));
            x.Cell("Имя", "A1");
            x.Cell("Телефон", "B1");
            x.CellStart("B2");
            // The dump expects this in D3, two columns and one row on from the B2 base, and shows
            // D3 as bold and underlined.
            x.CellOffset("22-33", 2, 1, 5);
            // Borders and alignment both span B2:C3, the base cell plus one more row and column:
            // the top edge continuous, the bottom double.
            x.RangeBorders(1, 1, x.BorderTypeContinuous, 2, x.BorderTypeDouble);
            x.RangeAlign(1, 1, x.AlignTypeHorCenter);
            // The width lands on column C, one column right of the base B.
            x.ColumnWidth(20, 1);
            x.Save(sFile);
            Assert.Equal(new[] {
                "sheet 1",
                "A1\tИмя\tbold=False\titalic=False\tunderline=False\talign=",
                "B1\tТелефон\tbold=False\titalic=False\tunderline=False\talign=",
                "B2\t\tbold=False\titalic=False\tunderline=False\talign=xlHAlignCenter",
                "C2\t\tbold=False\titalic=False\tunderline=False\talign=xlHAlignCenter",
                "B3\t\tbold=False\titalic=False\tunderline=False\talign=xlHAlignCenter",
                "C3\t\tbold=False\titalic=False\tunderline=False\talign=xlHAlignCenter",
                "D3\t22-33\tbold=True\titalic=False\tunderline=True\talign=",
                "border\tB2:C3\txlEdgeTop\txlContinuous",
                "border\tB2:C3\txlEdgeBottom\txlDouble",
                "width\tC\t20" }, File.ReadAllLines(sFile));
            Assert.Equal("Телефон", x.GetCell("B1"));
            File.Delete(sFile);
            // An empty path saves again to the last file, so the deleted file comes back with the
            // same eleven lines.
            x.Save("");
            Assert.Equal(11, File.ReadAllLines(sFile).Length);
            // Excel keeps a number as a number, and GetCell reads it as text.
            x.Cell("22", "E5");
            Assert.Equal("22", x.GetCell("E5"));
        }
    }
}

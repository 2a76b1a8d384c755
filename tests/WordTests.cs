/*
 * Checks clWord.PhoneBook through its text dump. The dump holds a cover with the top unit, then a
 * contents list with one bullet per tree depth, then a page break. After that comes a heading for
 * each unit with its address and staff lines. Other tests cover a blank top id that yields no
 * file, reuse of one clWord after opening, saving and closing a document, and the settings for the
 * staff unit column and the footer font size.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace clMSOffice.Tests
{
    public class WordTests
    {
        [Fact]
        public void PhoneBookBuildsCoverContentsAndUnits()
        {
            var d = new CallingForm();
            d.Staff("Иванов И.И.", "ул. Ленина, 1", 10, 1);
            d.Staff("Петров П.П.", "пр. Мира, 5, корп. 2", 11, 3);
            // A staff row with no unit id belongs to no table.
            d.dgvStaff.Rows.Add("Сидоров С.С.");
            // Staff ids 10 and 11 are filed under units 1 and 3.
            string[] l = d.Build(d.Word());
            // The three skipped lines include the header and footer checked in the last test. A
            // unit with no address of its own shows the nearest parent's, so Отдел кадров and
            // Сектор учёта show ул. Ленина, 1 from id 1. A staff address is appended only when it
            // differs from the unit's, which is why only Петров's line has one.
            Assert.Equal(new[] {
                "[Обычный, center, Times New Roman 14 bold] Управление",
                "[Обычный, center, Times New Roman 12 italic] телефонный справочник",
                "[Обычный, left, Times New Roman 10] ",
                "[Обычный, left, Times New Roman 10] ● Управление\t2",
                "[Обычный, left, Times New Roman 10] ○ Отдел кадров\t2",
                "[Обычный, left, Times New Roman 10] ▪ Сектор учёта\t2",
                "[Обычный, left, Times New Roman 10] ○ Бухгалтерия\t2",
                "[Обычный, left, Times New Roman 10] ",
                "[Обычный, left, Times New Roman 10] ",
                "[page break]",
                "[Заголовок 1, center, Times New Roman 10] Управление",
                "[Обычный, center, Times New Roman 10] ул. Ленина, 1",
                "Иванов И.И. | Специалист | 22-33 / 101 | 7",
                "[Заголовок 2, center, Times New Roman 10] Отдел кадров",
                "[Обычный, center, Times New Roman 10] ул. Ленина, 1",
                "[Заголовок 3, center, Times New Roman 10] Сектор учёта",
                "[Обычный, center, Times New Roman 10] ул. Ленина, 1",
                "[Заголовок 2, center, Times New Roman 10] Бухгалтерия",
                "[Обычный, center, Times New Roman 10] пр. Мира, 5",
                "Петров П.П. | Специалист | 22-33 / 101 | 7 | пр. Мира, 5, корп. 2" }, l.Skip(3));
        }

        [Fact]
        public void PhoneBookWithEmptyIdBuildsNothing()
        {
            var d = new CallingForm();
            // A blank top id makes PhoneBook stop before writing any file.
            d.tvId.Nodes[0].Text = " ";
            clWord w = d.Word();
            w.PhoneBook(d.tvStruct.Nodes[0], d.tvId.Nodes, d.dgvDep.Rows, d.dgvStaff.Rows);
            Assert.False(File.Exists(Path.Combine(d.sFolder, w.FileName)));
        }

        [Fact]
        public void OpenSaveCloseThenPhoneBookBuildsNewDocument()
        {
            var d = new CallingForm();
            string sOpened = Path.Combine(d.sFolder, "opened.txt"), sSaved = Path.Combine(d.sFolder, "saved.txt");
            File.WriteAllLines(sOpened, new[] { "Первая строка", "Вторая строка" });
            clWord w = d.Word();
            w.DocumentOpen(sOpened);
            w.DocumentSave(sSaved);
            w.DocumentClose();
            Assert.Equal(new[] { "Первая строка", "Вторая строка" }, File.ReadAllLines(sOpened));
            // The saved copy starts with three extra lines. Each paragraph then carries a
            // bracketed style prefix, which is cut off here before comparing.
            Assert.Equal(new[] { "Первая строка", "Вторая строка" }, File.ReadAllLines(sSaved).Skip(3).Select(s => s.Substring(s.IndexOf("] ") + 2)));
            // After DocumentClose, PhoneBook starts a new document, so none of the opened text
            // appears.
            string[] l = d.Build(w);
            Assert.Equal("[Обычный, center, Times New Roman 14 bold] Управление", l[3]);
            Assert.DoesNotContain(l, s => s.Contains("строка"));
            // The next PhoneBook into an opened document writes from its start again, so the
            // opened text follows the new body.
            w.DocumentOpen(sOpened);
            l = d.Build(w);
            Assert.Equal(new[] { "Первая строка", "Вторая строка" }, l.Skip(l.Length - 2).Select(s => s.Substring(s.IndexOf("] ") + 2)));
        }

        [Fact]
        public void StaffUnitColumnAndFooterSizeAreRead()
        {
            var d = new CallingForm();
            d.Staff("Иванов И.И.", "ул. Ленина, 1", 10, 0);
            // Column 7 holds 0, which matches no unit. Column 9 gets the real unit id 1.
            d.dgvStaff.Rows[0].Cells[9].Value = "1";
            clWord w = d.Word();
            // Unit ids are now read from column 9, so the row is filed under unit 1.
            w.IndexStaffDidDGV = 9;
            w.FooterFontSize = 11;
            string[] l = d.Build(w);
            // The header holding the page field and the footer both use size 11.
            Assert.StartsWith("header: [Обычный, right, Times New Roman 11] {PAGE}", l[1]);
            Assert.StartsWith("footer: [Обычный, left, Times New Roman 11] ", l[2]);
            Assert.Contains("Иванов И.И. | Специалист | 22-33 / 101 | 7", l);
        }
    }
}

using System;
using System.IO;
using System.Windows.Forms;
using clMSOffice;

namespace Example
{
    /// <summary>
    /// Does what a calling form does: builds the trees and grids, writes the phone directory with
    /// clWord and a sheet of the same staff with clExcel, into the folder given as the first
    /// argument (the current folder when there is none).
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string sFolder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            var tvStruct = new TreeView();
            var tvId = new TreeView();
            TreeNode tnTop = tvStruct.Nodes.Add("Управление"), tnTopId = tvId.Nodes.Add("1");
            tnTop.Nodes.Add("Отдел кадров");
            tnTopId.Nodes.Add("2");
            tnTop.Nodes.Add("Бухгалтерия");
            tnTopId.Nodes.Add("3");

            // Department grid: id, parent id, ..., address in column 4.
            DataGridView dgvDep = Grid(5);
            dgvDep.Rows.Add("1", "0", "", "", "ул. Ленина, 1");
            dgvDep.Rows.Add("2", "1", "", "", "");
            dgvDep.Rows.Add("3", "1", "", "", "пр. Мира, 5");
            // Staff grid: name, position, phone, extension, address, room, staff id, unit id, ..., photo in column 11.
            DataGridView dgvStaff = Grid(12);
            dgvStaff.Rows.Add("Иванов И.И.", "Начальник", "22-33", "101", "ул. Ленина, 1", "1", "10", "1", "", "", "", "");
            dgvStaff.Rows.Add("Петрова А.А.", "Инспектор", "22-34", "102", "ул. Ленина, 1", "12", "11", "2", "", "", "", "");
            dgvStaff.Rows.Add("Сидоров С.С.", "Бухгалтер", "22-35", "103", "пр. Мира, 5", "7", "12", "3", "", "", "", "");

            var word = new clWord { Path = sFolder, StartAfter = false };
            word.PhoneBook(tvStruct.Nodes[0], tvId.Nodes, dgvDep.Rows, dgvStaff.Rows);
            Console.WriteLine(Path.Combine(sFolder, word.FileName));

            var excel = new clExcel();
            excel.CellStart("A1");
            string[] sHeader = { "ФИО", "Должность", "Телефон" };
            for (int i = 0; i < sHeader.Length; i++)
                excel.CellOffset(sHeader[i], i, 0, excel.FontBitBold);
            for (int i = 0; i < dgvStaff.Rows.Count; i++)
                for (int j = 0; j < sHeader.Length; j++)
                    excel.CellOffset(dgvStaff.Rows[i].Cells[j].Value.ToString(), j, i + 1);
            excel.RangeBorders(sHeader.Length - 1, 0, excel.BorderTypeContinuous, excel.BorderTypeContinuous,
                excel.BorderTypeContinuous, excel.BorderTypeContinuous, 0, excel.BorderTypeContinuous);
            excel.ColumnWidth(20);
            string sSheet = Path.Combine(sFolder, "Сотрудники.xlsx");
            excel.Save(sSheet);
            excel.Quit();
            Console.WriteLine(sSheet);
        }

        static DataGridView Grid(int iColumns)
        {
            var dgv = new DataGridView { AllowUserToAddRows = false };
            for (int i = 0; i < iColumns; i++)
                dgv.Columns.Add("c" + i, "c" + i);
            return dgv;
        }
    }
}

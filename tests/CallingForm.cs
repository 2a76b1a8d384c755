using System;
using System.IO;
using System.Windows.Forms;

// Mono's Windows Forms is not safe to use from several test threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace clMSOffice.Tests
{
    /// <summary>
    /// What a calling form hands to clWord.PhoneBook: a structure tree, the matching id tree, a
    /// department grid (id, parent id, address in column 4) and a staff grid (name, position,
    /// phone, extension, address, room, staff id, unit id, ..., photo in column 11).
    /// </summary>
    class CallingForm
    {
        public TreeView tvStruct = new TreeView(), tvId = new TreeView();
        public DataGridView dgvDep = Grid(5), dgvStaff = Grid(12);
        public string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public CallingForm()
        {
            Directory.CreateDirectory(sFolder);
            TreeNode tnTop = tvStruct.Nodes.Add("Управление"), tnId = tvId.Nodes.Add("1");
            TreeNode tnHr = tnTop.Nodes.Add("Отдел кадров"), tnHrId = tnId.Nodes.Add("2");
            tnHr.Nodes.Add("Сектор учёта");
            tnHrId.Nodes.Add("4");
            tnTop.Nodes.Add("Бухгалтерия");
            tnId.Nodes.Add("3");
            dgvDep.Rows.Add("1", "0", "", "", "ул. Ленина, 1");
            dgvDep.Rows.Add("2", "1", "", "", "");
            dgvDep.Rows.Add("3", "1", "", "", "пр. Мира, 5");
            dgvDep.Rows.Add("4", "2", "", "", "");
        }
        public void Staff(string sName, string sAddress, int iId, int iDid, string sPhoto = "")
        {
            dgvStaff.Rows.Add(sName, "Специалист", "22-33", "101", sAddress, "7", iId.ToString(), iDid.ToString(), "", "", "", sPhoto);
        }
        static DataGridView Grid(int iColumns)
        {
            var dgv = new DataGridView { AllowUserToAddRows = false };
            for (int i = 0; i < iColumns; i++)
                dgv.Columns.Add("c" + i, "c" + i);
            return dgv;
        }
        public clWord Word(bool bThumbs = false)
        {
            return new clWord { Path = sFolder, ThumbEnable = bThumbs, StartAfter = false, Visible = false };
        }
        public string[] Build(clWord w)
        {
            w.PhoneBook(tvStruct.Nodes[0], tvId.Nodes, dgvDep.Rows, dgvStaff.Rows);
            return File.ReadAllLines(Path.Combine(sFolder, w.FileName));
        }
    }
}

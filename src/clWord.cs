/*
 * Generates a Word phone directory for one unit of an organisation tree and its sub-units by
 * driving Word through COM. PhoneBook is the entry point: it resolves the unit's id through a
 * parallel id tree, collects the chain of parent addresses, and writes a placeholder page.
 * pb_MakeContent and pb_structContent then walk the tree, writing a heading, an address and a
 * staff table for each unit. PhoneBook then goes back to offset 0 to write the cover title, and
 * pb_MakeCRList builds a bulleted contents list of cross-references to those headings; the file is
 * then saved, closed and optionally opened. The methods share range_start, the offset where the
 * next insertion goes, and lsAddress, a stack of fallback addresses, so they must run in this
 * order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Drawing;

using Wrd = Microsoft.Office.Interop.Word;

namespace clMSOffice
{
    public partial class clWord
    {
        //Константы
        const string c_FontName = "Times New Roman";
        /// <summary>
        /// Defaults that Init copies into i_FontSize and i_HeaderSize; the FontSize and
        /// FooterFontSize setters override them after construction or after Close.
        /// </summary>
        const int c_FontSize = 10;
        const int c_HeaderSize = 8;         //Шрифт верхнего колонтитула

        /// <summary>
        /// Position in centimetres of the right-aligned, dot-leader tab stop that pb_structCRItem
        /// adds to each contents line, so the page numbers line up there.
        /// </summary>
        const float c_TabRightMargin = 17.75f;

        //FontStyle
        const int c_FontBold = 1;
        /// <summary>
        /// Bit flags for iFontStyle; GetFontStyle ORs them and RangeFormat tests each bit, so bold
        /// plus underline is 1 | 4 = 5.
        /// </summary>
        const int c_FontItalic = 2;
        const int c_FontUnderline = 4;
        const int c_ImageWidth = 100;
        const int c_ImageHeight = 135;
        /// <summary>
        /// Default thumbnail box, copied into i_ThumbWidth and i_ThumbHeight and used by GetImage
        /// to resize photos loaded from a URI.
        /// </summary>
        const int c_ThumbWidth = 33;
        const int c_ThumbHeight = 45;
        //номера колонок в dgvStaff
        const int c_ColumnFoto = 0;
        /// <summary>
        /// Default cell indices for the department grid and the staff grid; Init copies the
        /// address, parent id and staff Did defaults into fields that the matching Index properties
        /// can change.
        /// </summary>
        const int c_dgvIdIndex = 0;
        const int c_dgvParentIdIndex = 1;
        const int c_dgvAddressIndex = 4;
        /// <summary>
        /// The staff id and photo columns have no property, so InsertTable reads these two
        /// constants directly.
        /// </summary>
        const int c_dgvStaffIdIndex = 6;
        const int c_dgvStaffDidIndex = 7;
        const int c_dgvStaffFotoIndex = 11;
        /// <summary>
        /// Subfolder of Path where InsertTable writes photo files before adding them to the
        /// document; PhoneBook deletes every file in it after saving.
        /// </summary>
        const string c_ImgPath = "temp";
        
        //Переменные
        Lic.SqlClass clSQL;
        Lic.Lib Lb = new Lic.Lib();
        /// <summary>
        /// Address stack: GetAddressListByDid fills it root first with the selected unit's parent
        /// chain. pb_structContent pushes each visited unit's own address and pops it after that
        /// unit's subtree, and GetValidAddress falls back to its last non-empty entry.
        /// </summary>
        List<string> lsAddress = new List<string>();
        string s_FontName, s_Path, s_FileName, s_PostFix;
        
        /// <summary>
        /// range_start is the character offset in the active document where InsertText and
        /// InsertTable put their next output; each insertion moves it past what it added.
        /// </summary>
        int range_start, i_FontSize, i_HeaderSize, i_ThumbWidth, i_ThumbHeight;
        int i_dgvAddressIndex, i_dgvIdIndex, i_dgvParentIdIndex, nlsAddress;
        int i_dgvStaffDidIndex;
        /// <summary>
        /// Maps each data cell of a table row, in output order, to a staff grid cell index; the
        /// fifth value comes from grid cell 5 and the sixth from grid cell 4, which InsertTable
        /// compares with the unit's address.
        /// </summary>
        int[] Columns_Idx = new int[] { 0, 1, 2, 3, 5, 4 };
        /// <summary>
        /// Bullet characters for contents list levels 1 to 6; pb_MakeCRList reuses the first one
        /// for any deeper level.
        /// </summary>
        char[] ListLevels_dot = new char[] { '●', '○', '▪', '▫', '◦', '□' };
        /// <summary>
        /// Column widths in centimetres for staff tables without and with the photo column; a
        /// column past the end of the array gets 2.0 cm. The totals are 18.25 cm for six columns
        /// and 18.4 cm for seven.
        /// </summary>
        float[] PH_Table_preWidth = new float[] { 3.75f, 3.5f, 1.2f, 2, 4.0f, 3.8f };
        float[] PH_Table_foto_preWidth = new float[] { 1.5f,2.8f,3.5f,1.1f,1.9f,3.8f,3.8f };
        bool b_ThumbEn, b_TableBorders, b_Visible, b_Start;

        /// <summary>
        /// SQL text for GetImage; when it is empty, or ClassSQL is null, photos come only from
        /// their URI.
        /// </summary>
        string s_SqlImageTpl = "";

        /// <summary>
        /// Both bars are optional and every use checks them for null.
        /// </summary>
        ProgressBar Progress_Total, Progress_Item;
        /// <summary>
        /// Word application and document kept between calls; PhoneBook reuses a document opened by
        /// DocumentOpen, otherwise it adds a new one.
        /// </summary>
        Wrd.Application w_a;
        Wrd.Document w_d;

        //Публичные свойства
        public string FileName
        {
            get { return s_FileName; }
            set { s_FileName = value; }
        }
        public string Path
        {
            get { return s_Path; }
            // The value is stored as returned by Lb.PathEndSlash, and that stored form is what
            // PhoneBook joins directly with FileName and with the temp image folder name.
            set { s_Path = Lb.PathEndSlash(value); }
        }
        public string FontName
        {
            get { return s_FontName; }
            set { s_FontName = value; }
        }
        public string FooterPostFix
        {
            get { return s_PostFix; }
            set { s_PostFix = value; }
        }
        public int FooterFontSize
        {
            // Named for the footer but backed by i_HeaderSize, which pb_SetPage applies both to
            // the header with the page number and to the footer with the date.
            get { return i_HeaderSize; }
            set { i_HeaderSize = value; }
        }
        public int FontSize
        {
            get { return i_FontSize; }
            set { i_FontSize = value; }
        }
        public bool ThumbEnable
        {
            get { return b_ThumbEn; }
            set { b_ThumbEn = value; }
        }
        public int ThumbWidth
        {
            get { return i_ThumbWidth; }
            set { i_ThumbWidth = value; }
        }
        public int ThumbHeight
        {
            get { return i_ThumbHeight; }
            set { i_ThumbHeight = value; }
        }
        public int IndexStaffDidDGV
        {
            // Staff grid column holding each person's unit id, parsed by StaffDid to decide which
            // unit's table a row goes into.
            get { return i_dgvStaffDidIndex; }
            set { i_dgvStaffDidIndex = value; }
        }
        public int IndexIdDGV
        {
            // Department grid columns used by the lookups: the id compared with a unit id, the
            // parent id followed by GetAddressListByDid, and the address text.
            get { return i_dgvIdIndex; }
            set { i_dgvIdIndex = value; }
        }
        public int IndexParentIdDGV
        {
            get { return i_dgvParentIdIndex; }
            set { i_dgvParentIdIndex = value; }
        }
        public int IndexAddressDGV
        {
            get { return i_dgvAddressIndex; }
            set { i_dgvAddressIndex = value; }
        }
        public bool TableBorders
        {
            // Turns on the borders of each staff table; off after Init.
            get { return b_TableBorders; }
            set { b_TableBorders = value; }
        }
        public bool Visible
        {
            // Applied to the Word window when DocumentOpen opens a file and each time PhoneBook
            // runs.
            get { return b_Visible; }
            set { b_Visible = value; }
        }
        public bool StartAfter
        {
            // When true, PhoneBook opens the saved file through the shell after closing it in
            // Word.
            get { return b_Start; }
            set { b_Start = value; }
        }
        public string SqlImageTpl
        {
            get { return s_SqlImageTpl; }
            set { s_SqlImageTpl = value; }
        }
        public Lic.SqlClass ClassSQL
        {
            get { return clSQL; }
            set { clSQL = value; }
        }
        public ProgressBar ProgressBarTotal
        {
            set
            {
                // Each setter resets its bar to the range 0 to 100; pb_MakeContent and
                // pb_MakeCRList later replace the item bar's Maximum with unit counts.
                Progress_Total = value;
                Progress_Total.Value = 0;
                Progress_Total.Minimum = 0;
                Progress_Total.Maximum = 100;
            }
        }
        public ProgressBar ProgressBarItem
        {
            set
            {
                Progress_Item = value;
                Progress_Item.Value = 0;
                Progress_Item.Minimum = 0;
                Progress_Item.Maximum = 100;
            }
        }
        
        //Конструкторы и деструкторы
        public clWord()
        {
            // Init sets the defaults before any property can be read.
            Init();
        }
        /// <summary>
        /// Finalizer runs Close, so a Word instance started by this object is quit with changes
        /// saved when the object is collected.
        /// </summary>
        ~clWord()
        {
            Close();
        }
        /// <summary>
        /// Close ends with Init, which restores the font, sizes, path, file name, flags, three grid
        /// indices and progress bars to defaults, so a caller must set these again before the next
        /// PhoneBook; IndexIdDGV, SqlImageTpl and ClassSQL keep their values.
        /// </summary>
        public void Close()
        {
            // Word is quit, so no instance is left running. The next call starts a new one.
            if (w_a != null)
                w_a.Quit(Wrd.WdSaveOptions.wdSaveChanges);
            w_a = null;
            w_d = null;
            Init();
        }
        //Открыть документ
        public void DocumentOpen(string sFullFile = "",bool bActivate = true)
        {
            // Word is started on the first call only; later calls open further documents in the
            // same instance, and w_d holds the last one opened.
            if (w_a == null)
                w_a = new Wrd.Application();
            if (w_a != null)
            {
                // An empty argument falls back to Path plus FileName; if both are empty nothing is
                // opened and w_d keeps its previous value.
                if (sFullFile.Length == 0)
                    sFullFile = s_Path + s_FileName;
                if (sFullFile.Length > 0)
                {
                    w_a.Visible = b_Visible;
                    w_d = w_a.Documents.Open(sFullFile);
                    if (bActivate)
                        w_d.Activate();
                }
            }
        }

        public void DocumentSave(string sFullFile)
        {
            // Does nothing when no document is held or the path is empty.
            if(w_d != null && sFullFile.Length > 0)
                w_d.SaveAs2(sFullFile);
        }

        public void DocumentClose()
        {
            // Changes are saved on close. Clearing w_d makes the next PhoneBook add a fresh
            // document.
            if (w_d != null)
                w_d.Close(Wrd.WdSaveOptions.wdSaveChanges, Wrd.WdOriginalFormat.wdWordDocument);
            w_d = null;
        }
        //Создать справочник
        public void PhoneBook(TreeNode tnStruct, TreeNodeCollection tnDid, DataGridViewRowCollection dgvDep,
                                DataGridViewRowCollection dgvStaff)
        {
            // Requires tnDid to mirror the shape of the structure tree that holds tnStruct, since
            // the unit id is read from the node at the same position there.
            string sId;
            bool bRestOfDocument = false;

            if(Progress_Total != null)
                Progress_Total.Value = 0;
            if(Progress_Item != null)
                Progress_Item.Value = 0;

            lsAddress.Clear();

            //Получить из дерева структуры ID структуры
            sId = SIdFromStruct(tnStruct, tnDid);
            // A blank id skips everything, leaving both bars at 0 and no document touched.
            if (sId.Trim().Length > 0)
            {
                //Получить список вышестоящих ведомств
                GetAddressListByDid(Convert.ToInt32(sId), dgvDep);

                //Открыть документ
                if (w_a == null)
                    w_a = new Wrd.Application();
                // Reuses a document already held, for example one from DocumentOpen; a completed
                // PhoneBook clears w_d, so the next run adds a new document.
                if (w_d == null)
                    w_d = w_a.Documents.Add();
                w_d.Activate();
                w_a.Visible = b_Visible;

                //Установить отступы страницы и вставить колонтитулы
                pb_SetPage(w_a, 1.5f, 2.0f, 1.5f, 1.0f,"",s_PostFix);

                //Вставить титульный лист
                Wrd.Range newRange = w_d.Range();
                // Start from 0 again: an earlier PhoneBook call leaves the cursor where its cover
                // ended.
                range_start = 0;
                // An empty paragraph and a page break form the placeholder cover page; range_start
                // goes from 1 to 2 so pb_MakeContent writes the units after them.
                InsertText(newRange, "\r", "Обычный", s_FontName, i_FontSize, 0);
                newRange.InsertBreak();
                range_start++;
                if (Progress_Total != null)
                {
                    Progress_Total.Value = 20;
                    Progress_Total.Refresh();
                }

                //Оглавление-закладки
                pb_MakeContent(w_a, tnStruct, tnDid, dgvDep, dgvStaff, bRestOfDocument,"",0);

                // Back to offset 0: the cover title and subtitle are inserted ahead of the
                // placeholder, which pushes the break and the body down.
                range_start = 0;
                //клеим обложку
                InsertText(newRange, tnStruct.Text + "\r", "Обычный", s_FontName, i_FontSize + 4, c_FontBold,
                            Wrd.WdParagraphAlignment.wdAlignParagraphCenter);
                InsertText(newRange, "телефонный справочник\r", "Обычный", s_FontName, i_FontSize + 2, c_FontItalic,
                            Wrd.WdParagraphAlignment.wdAlignParagraphCenter);
                // Worked length: with a title of n characters the cover adds n + 1, then 22, then
                // 2 characters, so range_start ends at n + 25, just after the two empty
                // paragraphs.
                InsertText(newRange, "\r\r", "Обычный", s_FontName, i_FontSize, 0);
                newRange.Select();
                RangeFormat(newRange, "", s_FontName, i_FontSize, false);
                if (Progress_Total != null)
                    Progress_Total.Value = 70;
                //Оглавление сформировать
                pb_MakeCRList(w_a, tnStruct);

                //Сохранить файл
                w_d.SaveAs2(s_Path + s_FileName);
                w_d.Close(Wrd.WdSaveOptions.wdSaveChanges, Wrd.WdOriginalFormat.wdWordDocument);
                // The document is closed and w_d cleared, but the Word application stays running
                // until Close.
                w_d = null;

                //Очистить каталог временных файлов
                Lb.FileDelete(s_Path + Lb.PathEndSlash(c_ImgPath), "*.*");

                if (b_Start)
                    //Показать созданный документ
                    WordDocViewer(s_Path + s_FileName);

                // Both bars are forced to their maximum, since the item bar's Maximum grows during
                // the walk and its Value need not reach it.
                if (Progress_Total != null)
                    Progress_Total.Value = Progress_Total.Maximum;
                if (Progress_Item != null)
                    Progress_Item.Value = Progress_Item.Maximum;
            }
        }

        //Получить адрес по Did
        string GetAddressByDid(long lDid, DataGridViewRowCollection dgvDep)
        {
            // Linear search of the department grid for the first row whose id equals lDid; returns
            // its trimmed address, or an empty string when no row matches or any cell throws, for
            // example on a non-numeric id or a null address.
            string sAddr = "";
            int i;
            try
            {
                long lId;

                for (i = 0; i < dgvDep.Count; i++)
                {
                    if (dgvDep[i].Cells[i_dgvIdIndex].Value != null)
                    {
                        lId = Convert.ToInt32(dgvDep[i].Cells[i_dgvIdIndex].Value.ToString());
                        if (lId == lDid)
                        {
                            sAddr = dgvDep[i].Cells[i_dgvAddressIndex].Value.ToString().Trim();
                            break;
                        }
                    }
                }
            }
            catch { }
            return sAddr;
        }

        //Получить адрес по Did
        void GetAddressListByDid(long lDid, DataGridViewRowCollection dgvDep)
        {
            // Walks up the parent chain from lDid, inserting each found address at the front so
            // the list ends up root first; setting i to -1 restarts the scan at row 0 for each
            // parent.
            int i;
            long lId, lLoc = lDid;

            lsAddress.Clear();
            try
            {
                for (i = 0; i < dgvDep.Count; i++)
                {
                    if (dgvDep[i].Cells[i_dgvIdIndex].Value != null)
                    {
                        lId = Convert.ToInt32(dgvDep[i].Cells[i_dgvIdIndex].Value.ToString());
                        if (lId == lLoc)
                        {
                            lsAddress.Insert(0, dgvDep[i].Cells[i_dgvAddressIndex].Value.ToString().Trim());
                            lLoc = Convert.ToInt32(dgvDep[i].Cells[i_dgvParentIdIndex].Value.ToString());
                            // For unit 7 with parent 3, and unit 3 with parent 0, the list becomes
                            // the address of 3 followed by the address of 7, and the walk stops at
                            // parent 0; an id with no row ends the walk with what was collected so
                            // far.
                            if (lLoc <= 0)
                                break;
                            i = -1;
                        }
                    }
                }
            }
            catch { }
            nlsAddress = lsAddress.Count;
        }

        //Получить Id из дерева структуры
        string SIdFromStruct(TreeNode StructNode, TreeNodeCollection tnDid)
        {
            // Copies the node's index path into tnDid: for iLevel from the node's level down to 0
            // it climbs iLevel parents to the ancestor at that depth and takes that child index in
            // tnDid. For a node at level 2 with path indices 2, 0, 1 this reads
            // tnDid[2].Nodes[0].Nodes[1] and returns its text as the id.
            int i;
            int iMyLevel = StructNode.Level;
            int iLevel, iIter;
            TreeNode tnPos;

            // An empty tnDid throws here, and a tnDid whose shape differs from the structure tree
            // throws on the indexers below; neither case is caught.
            TreeNode tnIter = tnDid[0];
            for (iLevel = iMyLevel; iLevel >= 0; iLevel--)
            {
                tnPos = StructNode;
                for (iIter = 0; iIter < iLevel; iIter++)
                    tnPos = tnPos.Parent;
                i = tnPos.Index;
                if (iLevel == iMyLevel)
                    tnIter = tnDid[i];
                else
                    tnIter = tnIter.Nodes[i];
            }
            return tnIter.Text;
        }
        string GetValidAddress(TreeNode tnStruct, TreeNodeCollection tnDid, DataGridViewRowCollection dgvDep)
        {
            // Returns the unit's own trimmed address from the department grid. If that is empty or
            // missing, it takes the last non-empty entry of lsAddress, the nearest address along
            // the chain. The id lookup runs outside the try, so errors there propagate.
            string sAddr = "";
            int iIter;
            long lId;

            //Получить из дерева структуры ID структуры
            string sId = SIdFromStruct(tnStruct, tnDid);
            if (sId.Trim().Length > 0)
            {
                try
                {
                    long lSrcId = Convert.ToInt32(sId);
                    for (iIter = 0; iIter < dgvDep.Count; iIter++)
                    {
                        if (dgvDep[iIter].Cells[i_dgvIdIndex].Value != null)
                        {
                            lId = Convert.ToInt32(dgvDep[iIter].Cells[i_dgvIdIndex].Value.ToString());
                            if (lSrcId == lId)
                            {
                                sAddr = dgvDep[iIter].Cells[i_dgvAddressIndex].Value.ToString().Trim();
                                break;
                            }
                        }
                    }
                    if (sAddr.Length == 0)
                    {
                        for (iIter = lsAddress.Count - 1; iIter >= 0; iIter--)
                        {
                            sAddr = Lb.TrimAll(lsAddress[iIter]);
                            if (sAddr.Length > 0)
                                break;
                        }
                    }
                }
                catch { }
            }
            return sAddr;
        }
        //Содержимое структуры
        void pb_structContent(Wrd.Application wa, TreeNode tnStruct, TreeNodeCollection tnDid, DataGridViewRowCollection dgvDep,
            DataGridViewRowCollection dgvStaff, int BaseLevel, TreeNodeCollection tnStructs, string sFontName, int iFontSize)
        {
            // Recursive writer for one level of child units, each parent before its children and
            // siblings in order. Each unit gets a heading whose style number is its depth relative
            // to BaseLevel plus one, a centred address line and a staff table; with BaseLevel 0, a
            // child at level 1 gets "Заголовок 2" and a grandchild "Заголовок 3".
            int i, iLevel;
            long lDid;
            Wrd.Range curRange;
            TreeNode tnThis;
            string sAddress;

            var ad = wa.ActiveDocument;
            curRange = ad.Range();
            if(Progress_Item != null)
            {
                Progress_Item.Maximum += tnStructs.Count;
                Progress_Item.Refresh();
            }
            for (i = 0; i < tnStructs.Count; i++)
            {
                tnThis = tnStructs[i];
                lDid = Convert.ToInt32(SIdFromStruct(tnThis, tnDid));
                // Pushed before the unit's children are written so their address fallback can use
                // it; popped at the bottom of the loop.
                lsAddress.Add(GetAddressByDid(lDid, dgvDep));

                iLevel = tnThis.Level;
                sAddress = GetValidAddress(tnThis, tnDid, dgvDep);
                InsertText(curRange, tnThis.Text + "\r", "Заголовок " + Convert.ToString(iLevel - BaseLevel + 1), sFontName, iFontSize, 0,
                            Wrd.WdParagraphAlignment.wdAlignParagraphCenter);
                InsertText(curRange, sAddress + "\r", "Обычный", sFontName, iFontSize, 0,
                            Wrd.WdParagraphAlignment.wdAlignParagraphCenter);
                //Вставить таблицу с вложенными структурами
                InsertTable(wa, dgvStaff, lDid, sAddress);

                if(Progress_Item != null)
                {
                    Progress_Item.Value += 1;
                    Progress_Item.Refresh();
                }
                //Если есть вложенные структуры, создать оглавление для них
                if (tnThis.Nodes != null && tnThis.Nodes.Count > 0)
                {
                    // The same BaseLevel is passed down so heading numbers keep counting from the
                    // top unit.
                    pb_structContent(wa, tnStruct, tnDid, dgvDep, dgvStaff, BaseLevel, tnThis.Nodes, sFontName, iFontSize);
                }
                lsAddress.RemoveAt(lsAddress.Count - 1);
            }

        }

        //Сделать страницу с оглавлением
        void pb_MakeContent(Wrd.Application wa, TreeNode tnStruct, TreeNodeCollection tnDid, DataGridViewRowCollection dgvDep, 
                            DataGridViewRowCollection dgvStaff, bool TableMode, string sFontName = "", int iFontSize = 0)
        {
            // Writes the top unit's heading in "Заголовок 1", its address and its staff table,
            // then hands its children to pb_structContent with the top unit's level as the base,
            // so direct children get level 2 headings. PhoneBook passes an empty font name and
            // size 0, so RangeFormat leaves the styles' fonts in place for all body headings and
            // addresses.
            int LevelMain = tnStruct.Level;
            //Получить реальный адрес структуры
            string sAddress = GetValidAddress(tnStruct, tnDid, dgvDep);

            long lDid = Convert.ToInt32(SIdFromStruct(tnStruct, tnDid));
            Wrd.Range curRange = wa.ActiveDocument.Range();
            if(Progress_Item != null)
            {
                Progress_Item.Value = 1;
                Progress_Item.Maximum = tnStruct.Nodes.Count + 1;
                Progress_Item.Refresh();
            }
            //Вставить заголовок
            InsertText(curRange, tnStruct.Text + "\r", "Заголовок 1", sFontName, iFontSize, 0,
                        Wrd.WdParagraphAlignment.wdAlignParagraphCenter);
            //Вставить адрес ведомства
            InsertText(curRange, sAddress + "\r", "Обычный", sFontName, iFontSize, 0,
                        Wrd.WdParagraphAlignment.wdAlignParagraphCenter);
            //Вставить основную таблицу
            InsertTable(wa, dgvStaff, lDid, sAddress);
            
            //Рекурсивное заполнение 
            if (tnStruct.Nodes != null && tnStruct.Nodes.Count > 0)
            {
                pb_structContent(wa, tnStruct, tnDid, dgvDep, dgvStaff, LevelMain, tnStruct.Nodes, sFontName, iFontSize);
            }
        }
        /// <summary>
        /// Collects relative depths below BaseLevel; a depth is added only when it exceeds the
        /// count so far, and a node at depth d is reached only after its parent at d - 1, so the
        /// list ends as 1, 2, up to the deepest depth. Only its Count is used, by pb_MakeCRList.
        /// </summary>
        void buildLevels(TreeNodeCollection tnStruct, int BaseLevel, ref List<int> lv)
        {
            int i, Level;
            TreeNode tnThis;

            for (i = 0; i < tnStruct.Count; i++)
            {
                tnThis = tnStruct[i];
                Level = tnThis.Level;
                if (Level - BaseLevel > lv.Count)
                    lv.Add(Level - BaseLevel);
                if (tnThis.Nodes != null && tnThis.Nodes.Count > 0)
                    buildLevels(tnThis.Nodes, BaseLevel, ref lv);
            }
        }
        /// <summary>
        /// Moves to the end of the line, then past the paragraph mark, then one character back,
        /// leaving the selection just before the mark so text typed next stays on the same contents
        /// line after the field just inserted.
        /// </summary>
        void MoveToEndOfParagraph(Wrd.Application wa)
        {
            object oMissing = Type.Missing;
            object oUnit;
            object oCount;

            oUnit = Wrd.WdUnits.wdLine;
            wa.Selection.EndOf(ref oUnit, Wrd.WdMovementType.wdMove);

            oUnit = Wrd.WdUnits.wdParagraph;
            wa.Selection.EndOf(ref oUnit, Wrd.WdMovementType.wdMove);
            oUnit = Wrd.WdUnits.wdCharacter;
            oCount = 1;
            wa.Selection.MoveLeft(ref oUnit, ref oCount, ref oMissing);
        }
        /// <summary>
        /// Writes one contents line at the selection: a list bullet at LevelNumber, the heading
        /// text, a tab and the heading's page number, then a new paragraph with the selection moved
        /// into it for the next line.
        /// </summary>
        void pb_structCRItem(Wrd.Application wa, Wrd.ListTemplate lt, int LevelNumber, ref int IdxStruct)
        {
            //Переменные
            object oReferenceType;
            object oMissing = Type.Missing;
            
            oReferenceType = "Заголовок";
            Wrd.Range curRange = wa.Selection.Range;
            // ContinuePreviousList is true, so each line joins the list started by the first one
            // rather than opening a new list.
            curRange.ListFormat.ApplyListTemplateWithLevel(lt, true, Wrd.WdListApplyTo.wdListApplyToThisPointForward);
            curRange.ListFormat.ListLevelNumber = LevelNumber;
            curRange.Select();
            // IdxStruct is the heading's position among the document's headings, and the top
            // unit's heading is item 1. The text and the page number both refer to it.
            // pb_structContent and pb_structCRList both walk the tree node first, then children,
            // in sibling order. If either order changes, the entries point at the wrong headings.
            curRange.InsertCrossReference(ref oReferenceType, Wrd.WdReferenceKind.wdContentText,
                                        Convert.ToString(IdxStruct++), true, ref oMissing, ref oMissing, ref oMissing);
            MoveToEndOfParagraph(wa);
            wa.Selection.TypeText("\t");

            curRange = wa.Selection.Range;
            // The tab stop is added to every contents paragraph, so with its dot leader the page
            // number sits right-aligned at c_TabRightMargin.
            curRange.ParagraphFormat.TabStops.Add(wa.CentimetersToPoints(c_TabRightMargin),
                                                    Wrd.WdAlignmentTabAlignment.wdRight, Wrd.WdTabLeader.wdTabLeaderDots);
            curRange.InsertCrossReference(ref oReferenceType, Wrd.WdReferenceKind.wdPageNumber,
                                        Convert.ToString(IdxStruct - 1), true, ref oMissing, ref oMissing, ref oMissing);
            MoveToEndOfParagraph(wa);
            // Adding a paragraph and moving right one character puts the selection at the start of
            // the new empty line, where the next pb_structCRItem call writes.
            wa.Selection.Paragraphs.Add(oMissing);
            wa.Selection.MoveRight(Wrd.WdUnits.wdCharacter, 1);
            wa.Selection.Select();
        }
        /// <summary>
        /// Mirrors pb_structContent's traversal and level formula, so list level n lines up with
        /// heading "Заголовок n" and IdxStruct advances in step with the headings.
        /// </summary>
        void pb_structCRList(Wrd.Application wa, Wrd.ListTemplate lt, int BaseLevel, TreeNodeCollection tnStructs, ref int IdxStruct)
        {
            int i;

            if (Progress_Item != null)
            {
                Progress_Item.Maximum += tnStructs.Count;
                Progress_Item.Refresh();
            }
            for (i = 0; i < tnStructs.Count; i++)
            {
                pb_structCRItem(wa, lt, tnStructs[i].Level - BaseLevel + 1, ref IdxStruct);
                if (Progress_Item != null)
                {
                    Progress_Item.Value += 1;
                    Progress_Item.Refresh();
                }
                //Если есть вложенные структуры, создать оглавление для них
                if (tnStructs[i].Nodes != null && tnStructs[i].Nodes.Count > 0)
                {
                    pb_structCRList(wa, lt, BaseLevel, tnStructs[i].Nodes, ref IdxStruct);
                }
            }
        }
        //Создать Оглавление 
        void pb_MakeCRList(Wrd.Application wa, TreeNode tnStruct)
        {
            // Builds the contents list on the cover page: it counts nested levels, creates one
            // list template with a bullet and indent per level, writes the top unit's line at
            // level 1 and then one line per descendant.
            int IdxStruct;
            int LevelMain;
            int LevelsCount;
            int i;

            var ad = wa.ActiveDocument;

            Wrd.Range curRange;
            curRange = ad.Range();
            
            Wrd.ListTemplate lt;
            List<int> lvls;

            IdxStruct = 1;
            lvls = new List<int>();

            if (Progress_Item != null)
            {
                Progress_Item.Value = 1;
                Progress_Item.Maximum = tnStruct.Nodes.Count + 1;
                Progress_Item.Refresh();
            }

            LevelMain = tnStruct.Level;
            //Отсчитать количество уровней
            if (tnStruct.Nodes != null && tnStruct.Nodes.Count > 0)
            {
                buildLevels(tnStruct.Nodes, LevelMain, ref lvls);
            }

            lt = ad.ListTemplates.Add(true);
            // Sets up the numbered list tempate as desired
            for (i = 0; i <= lvls.Count; i++)
            {
                // Configures lvls.Count + 1 levels, one for the top unit plus one per nested
                // depth; level i + 1 uses bullet i, a number position of 0.5 * i cm and a tab of
                // 0.5 * (i + 1) cm, so level 3 gets '▪' at 1.0 cm with its tab at 1.5 cm.
                lt.ListLevels[i + 1].NumberFormat = Convert.ToString(ListLevels_dot[i < ListLevels_dot.Length ? i : 0]);
                lt.ListLevels[i + 1].NumberPosition = wa.CentimetersToPoints((float)(0.5 * i));
                lt.ListLevels[i + 1].TabPosition = wa.CentimetersToPoints((float)(0.5 * (i + 1)));
            }
            range_start--;
            // Setting Start and End to the same offset collapses the range, so selecting it places
            // the cursor without replacing text.
            curRange.Start = curRange.End = range_start;
            curRange.Select();
            //Вставить элемент для самого верхнего уровня
            pb_structCRItem(wa, lt, 1, ref IdxStruct);

            //Вставить элементы для вложенных страниц
            if (tnStruct.Nodes != null && tnStruct.Nodes.Count > 0)
            {
                pb_structCRList(wa, lt, LevelMain, tnStruct.Nodes, ref IdxStruct);
            }
            //Форматировать
            curRange = wa.Selection.Range;
            curRange.Select();
            RangeFormat(curRange, "Обычный", s_FontName, i_FontSize, 0);
        }
        /// <summary>
        /// Sets margins from centimetres and, for each section, puts a right-aligned PAGE field in
        /// the primary header and a footer line of prefix, today's date as dd.MM.yyyy followed by
        /// "г.", and postfix, with a space added only next to a non-blank prefix or postfix.
        /// PhoneBook passes 1.5, 2.0, 1.5, 1.0 cm for top, left, bottom, right.
        /// </summary>
        void pb_SetPage(Wrd.Application wa, float fTop, float fLeft, float fBottom, float fRight, string sFooterPrefix = "", string sFooterPostfix = "")
        {
            var ad = wa.ActiveDocument;

            ad.PageSetup.TopMargin = wa.CentimetersToPoints(fTop);
            ad.PageSetup.BottomMargin = wa.CentimetersToPoints(fBottom);
            ad.PageSetup.LeftMargin = wa.CentimetersToPoints(fLeft);
            ad.PageSetup.RightMargin = wa.CentimetersToPoints(fRight);
            Wrd.Range hRange, fRange;
            foreach (Wrd.Section ad_Sect in ad.Sections)
            {
                hRange = ad_Sect.Headers[Wrd.WdHeaderFooterIndex.wdHeaderFooterPrimary].Range;
                hRange.Font.Size = i_HeaderSize;
                hRange.Fields.Add(hRange, Wrd.WdFieldType.wdFieldPage);
                hRange.ParagraphFormat.Alignment = Wrd.WdParagraphAlignment.wdAlignParagraphRight;
                fRange = ad_Sect.Footers[Wrd.WdHeaderFooterIndex.wdHeaderFooterPrimary].Range;
                fRange.Font.Size = i_HeaderSize;
                if (sFooterPrefix.Trim().Length > 0)
                    sFooterPrefix += " ";
                if (sFooterPostfix.Trim().Length > 0)
                    sFooterPostfix = " " + sFooterPostfix;
                fRange.Text = sFooterPrefix + System.DateTime.Today.ToString("dd.MM.yyyy") + "г." + sFooterPostfix;
            }
        }
        /// <summary>
        /// Opens the file with its associated program through the shell; any failure is ignored.
        /// </summary>
        void WordDocViewer(string fileName)
        {
            try
            {
                Process.Start(fileName);
            }
            catch { }
        }
        /// <summary>
        /// Number of staff rows belonging to lDid, which InsertTable uses as the table's row count
        /// before filling it.
        /// </summary>
        int dgvStaffCount(DataGridViewRowCollection dgvStaff, long lDid)
        {
            int iCount;
            long lLoc;
            int i;
            iCount = i = 0;
            for (; i < dgvStaff.Count; i++)
            {
                lLoc = StaffDid(dgvStaff[i]);
                if (lLoc == lDid)
                    iCount++;
            }
            return iCount;
        }
        // dgvStaffCount and InsertTable read a row's unit id here, so both pick the same rows. A row
        // whose Did cell is empty or not a number belongs to no unit.
        long StaffDid(DataGridViewRow dgvRow)
        {
            long lDid;
            return long.TryParse(Convert.ToString(dgvRow.Cells[i_dgvStaffDidIndex].Value), out lDid) ? lDid : -1;
        }
        
        /// <summary>
        /// Clears indents and spacing and sets single line spacing on the whole table, so rows stay
        /// compact whatever paragraph style is in use.
        /// </summary>
        void SetSingleParagraph(Wrd.Range vr)
        {
            vr.ParagraphFormat.LeftIndent = 0.0f;
            vr.ParagraphFormat.RightIndent = 0.0f;
            vr.ParagraphFormat.SpaceBefore = 0.0f;
            vr.ParagraphFormat.SpaceBeforeAuto = 0;
            vr.ParagraphFormat.SpaceAfter = 0.0f;
            vr.ParagraphFormat.SpaceAfterAuto = 0;
            vr.ParagraphFormat.LineSpacingRule = Wrd.WdLineSpacing.wdLineSpaceSingle;
            vr.ParagraphFormat.FirstLineIndent = 0.0f;
            vr.ParagraphFormat.CharacterUnitLeftIndent = 0.0f;
            vr.ParagraphFormat.CharacterUnitRightIndent = 0.0f;
            vr.ParagraphFormat.CharacterUnitFirstLineIndent = 0.0f;
            vr.ParagraphFormat.LineUnitBefore = 0.0f;
            vr.ParagraphFormat.LineUnitAfter = 0.0f;
        }

        /// <summary>
        /// Adds one table at range_start for the staff of unit lDid, one row per person in grid
        /// order. Each row has six data values, plus a leading photo cell when ThumbEnable is on,
        /// and some neighbouring cells are merged per row, which shrinks that row's cell count. Any
        /// exception ends the method silently, leaving the rest of the table unfilled.
        /// </summary>
        void InsertTable(Wrd.Application wa, DataGridViewRowCollection dgvStaff, long lDid, string sAddress)
        {
            try
            {
                var ad = wa.ActiveDocument;
                var crange = ad.Range();
                crange.Start = range_start;
                int staffCount = dgvStaffCount(dgvStaff, lDid);

                if (staffCount > 0)
                {
                    Wrd.Table tStaff = null;
                    Wrd.Cell cMergeCell = null;
                    long lLoc;
                    int iCellCount, iCellCount_preset;
                    // Six data columns; the photo column makes seven.
                    iCellCount = iCellCount_preset = 6;
                    if(b_ThumbEn)
                        iCellCount_preset++;
                    tStaff = ad.Tables.Add(crange, staffCount, iCellCount_preset);
                    SetSingleParagraph(tStaff.Range);
                    tStaff.Borders.Enable = TableBorders ? 1 : 0;
                    tStaff.Rows.HeightRule = Wrd.WdRowHeightRule.wdRowHeightAuto;
                    
                    string sImgFld, sTmpImgFile, sUrl, sImageFile, sPicExt;
                    float fColWidth;
                    int i, j, iColumn;

                    //Устанавливаем ширину ячеек
                    sImgFld = s_Path + Lb.PathEndSlash(c_ImgPath);
                    sTmpImgFile = sImgFld + "tmp";
                    sPicExt = ".jpg";
                    for (i = 0; i < iCellCount_preset; i++)
                    {
                        if (b_ThumbEn)
                            fColWidth = i < PH_Table_foto_preWidth.Length ? PH_Table_foto_preWidth[i] : 2.0f;
                        else
                            fColWidth = i < PH_Table_preWidth.Length ? PH_Table_preWidth[i] : 2.0f;

                        tStaff.Columns[i + 1].Cells.SetWidth(wa.CentimetersToPoints(fColWidth),
                            Wrd.WdRulerStyle.wdAdjustNone);
                    }
                    // i walks every staff row, and iLine counts only the matching ones and is the
                    // 1-based table row being filled.
                    int iLine = i = 0;
                    while (i < dgvStaff.Count)
                    {
                        lLoc = StaffDid(dgvStaff[i]);
                        if (lLoc == lDid)
                        {
                            // Reset for each row, because the merges below lower it for that row
                            // only.
                            iCellCount = iCellCount_preset;
                            iLine++;

                            // j indexes the row's current Word cells as cell j + 1, while iColumn
                            // counts data values taken from Columns_Idx. After each merge the
                            // later cells shift one to the left, so j is stepped back and the cell
                            // count lowered to keep j on the right cell.
                            for (iColumn = j = 0; j < iCellCount; j++)
                            {
                                Wrd.Cell tCell = tStaff.Cell(iLine, j + 1);
                                Wrd.Range vr = tCell.Range;
                                // If the URL is empty, no image came back, saving failed or
                                // anything threw, cMergeCell still holds this cell for the merge
                                // that follows.
                                if (j == c_ColumnFoto && b_ThumbEn) //ячейка с фоткой
                                {
                                    cMergeCell = tCell;
                                    try
                                    {
                                        sUrl = dgvStaff[i].Cells[c_dgvStaffFotoIndex].Value.ToString().Trim();
                                        if (sUrl.Length > 0)
                                        {
                                            uint lSId;
                                            lSId = Convert.ToUInt32(dgvStaff[i].Cells[c_dgvStaffIdIndex].Value.ToString());

                                            System.Drawing.Image img = GetImage(lSId,sUrl);
                                            if (img != null && Lb.CreateDir(sImgFld))
                                            {
                                                // Files are named by table row, so each table reuses
                                                // the names tmp1.jpg, tmp2.jpg and so on; each one
                                                // is written just before its picture is added.
                                                sImageFile = sTmpImgFile + Convert.ToString(iLine) + sPicExt;
                                                img.Save(sImageFile);
                                                img.Dispose();
                                                if (File.Exists(sImageFile))
                                                {
                                                    vr.Select();
                                                    // The photo cell loses its right border, so the
                                                    // picture sits against the first data cell.
                                                    vr.Borders[Wrd.WdBorderType.wdBorderRight].LineStyle = Wrd.WdLineStyle.wdLineStyleNone;
                                                    vr.InlineShapes.AddPicture(sImageFile);
                                                    vr.Select();
                                                    cMergeCell = null;
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                    // The photo cell takes no data value, so iColumn stays 0 for
                                    // the next cell.
                                    continue;
                                }
                                // A null grid cell throws here, and the outer catch then ends the
                                // whole table.
                                sUrl = dgvStaff[i].Cells[Columns_Idx[iColumn++]].Value.ToString().Trim();
                                // The sixth value, from grid cell 4, is blanked when it matches
                                // the unit's address, so only staff at a different address show
                                // one.
                                if (iColumn == 6 && sUrl == sAddress)
                                    sUrl = "";
                                if (sUrl.Length > 0)
                                    vr.Text = sUrl;
                                // Formatting runs even for empty cells, so every data cell gets
                                // the base font and size.
                                RangeFormat(vr, "", s_FontName, i_FontSize, false);
                                if (iColumn == 1 && b_ThumbEn && cMergeCell != null)
                                {
                                    cMergeCell.Merge(tCell);
                                    j--;
                                    iCellCount--;
                                }
                                // The third and fourth values always share one cell: the cell
                                // holding the third is kept and the fourth's cell is merged into
                                // it.
                                if (iColumn == 3)
                                    cMergeCell = tCell;
                                // With the photo column and a picture placed, values 1 and 2 fill
                                // cells 2 and 3, value 3 goes to cell 4, and value 4 goes to cell
                                // 5, which merges into cell 4; value 5 then lands in cell 5 and
                                // value 6 in cell 6, which merges into cell 5 when value 6 is
                                // empty.
                                if (iColumn == 4)
                                {
                                    cMergeCell.Merge(tCell);
                                    j--;
                                    iCellCount--;
                                }
                                // The fifth value's cell is kept, and the sixth's cell merges into
                                // it only when the sixth is empty.
                                if (iColumn == 5)
                                    cMergeCell = tCell;
                                if (iColumn == 6)
                                {
                                    if (cMergeCell != null && sUrl.Length == 0)//last column empty
                                    {
                                        cMergeCell.Merge(tCell);
                                        j--;
                                        iCellCount--;
                                    }
                                }

                            }
                        }
                        i++;
                    }
                    // The cursor is recomputed from the story length, since the characters the
                    // table added were not counted as they were written; range_start ends one past
                    // the value stored in crange.End.
                    range_start = crange.StoryLength;
                    crange.End = range_start++;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns null for a blank URI. Otherwise it tries the database first when ClassSQL and
        /// SqlImageTpl are both set, passing the staff id; if that yields nothing, the picture is
        /// loaded from the URI and resized to ThumbWidth by ThumbHeight. A database image is
        /// returned without that resize.
        /// </summary>
        System.Drawing.Image GetImage(uint SId, string sImgUri)
        {
            System.Drawing.Image img = null;
            string sUri = sImgUri.Trim();
            string sSql = s_SqlImageTpl.Trim();
            if (sUri.Length > 0)
            {
                if (clSQL != null && sSql.Length > 0)
                {
                    clSQL.GetImageId(sSql,SId, ref img);
                }
                if (img == null)
                {
                    img = Lb.ImageProportionalResize(Lb.LoadImageFromUri(sImgUri), i_ThumbWidth, i_ThumbHeight);
                }
            }
            return img;
        }

        /// <summary>
        /// Collapses the range at range_start, selects it and inserts a break there; range_start
        /// advances by one for the break character, and any exception is ignored.
        /// </summary>
        void InsertBreak(Wrd.Range wr)
        {
            try
            {
                wr.Start = range_start;
                wr.End = range_start++;
                wr.Select();
                wr.InsertBreak();
            }
            catch { }
        }
        /// <summary>
        /// Collapses wr at range_start and inserts sText there; InsertAfter extends wr over the new
        /// text, so RangeFormat formats exactly what was inserted. range_start then moves by
        /// sText.Length, counting "\r" as one character, and an exception skips that advance.
        /// </summary>
        void InsertText(Wrd.Range wr, string sText, string sStyle = "", string sFontName = "", int iFontSize = 0, int iFontStyle = 0,
                Wrd.WdParagraphAlignment wAlign = Wrd.WdParagraphAlignment.wdAlignParagraphLeft)
        {
            try
            {
                wr.Start = range_start;
                wr.End = range_start;
                wr.Select();
                wr.InsertAfter(sText);
                RangeFormat(wr, sStyle, sFontName, iFontSize, iFontStyle, wAlign);
                range_start += sText.Length;
            }
            catch { }
        }
        /// <summary>
        /// Same as the int overload, with the three flags packed by GetFontStyle.
        /// </summary>
        void InsertText(Wrd.Range wr, string sText, string sStyle = "", string sFontName = "", int iFontSize = 0, bool BoldEn = false, bool ItalicEn = false, bool UnderlineEn = false,
                Wrd.WdParagraphAlignment wAlign = Wrd.WdParagraphAlignment.wdAlignParagraphLeft)
        {
            InsertText(wr, sText, sStyle, sFontName, iFontSize, GetFontStyle(BoldEn, ItalicEn, UnderlineEn), wAlign);
        }
        void RangeFormat(Wrd.Range wr, string sStyle = "", string sFontName = "", int iFontSize = 0, bool BoldEn = false, bool ItalicEn = false, bool UnderlineEn = false,
                Wrd.WdParagraphAlignment wAlign = Wrd.WdParagraphAlignment.wdAlignParagraphLeft)
        {
            RangeFormat(wr, sStyle, sFontName, iFontSize, GetFontStyle(BoldEn, ItalicEn, UnderlineEn), wAlign);

        }
        /// <summary>
        /// An empty style or font name and a size of 0 leave those properties as they are, but
        /// bold, italic, underline and alignment are always written. The style is set first, so the
        /// font name and size that follow override the style's.
        /// </summary>
        void RangeFormat(Wrd.Range wr, string sStyle = "", string sFontName = "", int iFontSize = 0, int iFontStyle = 0,
                Wrd.WdParagraphAlignment wAlign = Wrd.WdParagraphAlignment.wdAlignParagraphLeft)
        {
            if (sStyle.Length > 0)
                wr.Style = sStyle;
            if (sFontName.Length > 0)
                wr.Font.Name = sFontName;
            if (iFontSize > 0)
                wr.Font.Size = iFontSize;
            // A clear bit turns that style off.
            wr.Font.Bold = (iFontStyle & c_FontBold) == c_FontBold ? 1 : 0;
            wr.Font.Italic = (iFontStyle & c_FontItalic) == c_FontItalic ? 1 : 0;
            wr.Font.Underline = (iFontStyle & c_FontUnderline) == c_FontUnderline ?
                Wrd.WdUnderline.wdUnderlineSingle : Wrd.WdUnderline.wdUnderlineNone;
            wr.ParagraphFormat.Alignment = wAlign;
        }
        /// <summary>
        /// Packs the flags into the bit layout RangeFormat reads, so bold with italic gives 1 | 2 =
        /// 3.
        /// </summary>
        int GetFontStyle(bool BoldEn, bool ItalicEn, bool UnderlineEn)
        {
            return (BoldEn ? c_FontBold : 0) | (ItalicEn ? c_FontItalic : 0) | (UnderlineEn ? c_FontUnderline : 0);
        }
        /// <summary>
        /// Restores defaults; it does not touch w_a, w_d, IndexIdDGV, SqlImageTpl or ClassSQL.
        /// </summary>
        void Init()
        {
            lsAddress.Clear();
            b_ThumbEn = true;
            b_TableBorders = false;
            b_Visible = true;
            b_Start = true;
            Progress_Total = null; Progress_Item = null;
            s_FontName = c_FontName;
            s_PostFix = s_Path = "";
            s_FileName = "Телефонный справочник.docx";
            range_start = 0;
            i_dgvAddressIndex = c_dgvAddressIndex;
            i_dgvParentIdIndex = c_dgvParentIdIndex;
            i_dgvStaffDidIndex = c_dgvStaffDidIndex;
            i_FontSize = c_FontSize;
            i_HeaderSize = c_HeaderSize;
            i_ThumbWidth = c_ThumbWidth; i_ThumbHeight = c_ThumbHeight;
        }
    }
}

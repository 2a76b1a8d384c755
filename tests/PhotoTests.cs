/*
 * Builds phone books with thumbnails on and checks where staff photos come from and how they are
 * sized. A photo comes either from an image file named in the photo column, or from a database
 * blob looked up by staff id when ClassSQL and SqlImageTpl are set. Staff with no photo get a
 * plain line.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace clMSOffice.Tests
{
    public class PhotoTests
    {
        [Fact]
        public void PhotosFromFilesAreFittedAndTempFolderEmptied()
        {
            var d = new CallingForm();
            string sPhoto = Path.Combine(d.sFolder, "photo.png");
            using (var bmp = new Bitmap(330, 300))
                bmp.Save(sPhoto, ImageFormat.Png);
            d.Staff("Иванов И.И.", "ул. Ленина, 1", 10, 1, sPhoto);
            d.Staff("Сидоров С.С.", "ул. Ленина, 1", 12, 1);
            string[] l = d.Build(d.Word(true));
            // The 330x300 file image shrinks to 33x30, a tenth of its size, with its proportions
            // kept.
            Assert.Contains("[picture 33x30] | Иванов И.И. | Специалист | 22-33 / 101 | 7", l);
            Assert.Contains("Сидоров С.С. | Специалист | 22-33 / 101 | 7", l);
            // The temp folder inside the output path must be empty once the build ends.
            Assert.Empty(Directory.GetFiles(Path.Combine(d.sFolder, "temp")));
        }

        [Fact]
        public void PhotoFromDatabaseKeepsItsSize()
        {
            var d = new CallingForm();
            var ms = new MemoryStream();
            using (var bmp = new Bitmap(60, 80))
                bmp.Save(ms, ImageFormat.Png);
            var con = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(d.sFolder, "staff.db"));
            con.Open();
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE photo (id INTEGER, img BLOB); INSERT INTO photo VALUES (10, @img)";
                cmd.Parameters.AddWithValue("@img", ms.ToArray());
                cmd.ExecuteNonQuery();
            }
            // Here the photo column holds no path. With ClassSQL set, the query's @id is matched
            // against the staff id, which is 10 here.
            d.Staff("Иванов И.И.", "ул. Ленина, 1", 10, 1, "photo");
            d.Staff("Петров П.П.", "ул. Ленина, 1", 13, 1, "photo");
            clWord w = d.Word(true);
            w.ClassSQL = new Lic.SqlClass(con);
            w.SqlImageTpl = "SELECT img FROM photo WHERE id = @id";
            string[] l = d.Build(w);
            // The blob image keeps its stored 60x80 and is not shrunk as file photos are.
            Assert.Contains("[picture 60x80] | Иванов И.И. | Специалист | 22-33 / 101 | 7", l);
            // Staff id 13 has no row in the photo table, so this line gets no picture.
            Assert.Contains("Петров П.П. | Специалист | 22-33 / 101 | 7", l);
        }
    }
}

/*
 * Checks Lic.Lib helpers: PathEndSlash adds a slash only when it is missing, TrimAll folds
 * whitespace runs, and the image helpers give null for a missing file or a null image.
 */
using System.Drawing;
using Xunit;

namespace clMSOffice.Tests
{
    public class LibTests
    {
        [Fact]
        public void PathsTextAndImages()
        {
            var lb = new Lic.Lib();
            Assert.Equal("", lb.PathEndSlash(""));
            Assert.Equal("a/", lb.PathEndSlash("a"));
            Assert.Equal("a/", lb.PathEndSlash("a/"));
            Assert.Equal("ул. Ленина, 1", lb.TrimAll("  ул.  Ленина,\t1 "));
            Assert.Null(lb.LoadImageFromUri("/no/such/photo.png"));
            Assert.Null(lb.ImageProportionalResize(null, 33, 45));
            // Height limits the fit: 45/30 = 1.5, so the width of 10 becomes 15.
            Assert.Equal(new Size(15, 45), lb.ImageProportionalResize(new Bitmap(10, 30), 33, 45).Size);
        }
    }
}

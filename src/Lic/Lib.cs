using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Lic
{
    public class Lib
    {
        /// <summary>
        /// Adds a trailing slash, so the path can be joined with a file name. "" stays "".
        /// </summary>
        public string PathEndSlash(string sPath)
        {
            if (sPath.Length > 0 && !sPath.EndsWith("\\") && !sPath.EndsWith("/"))
                sPath += System.IO.Path.DirectorySeparatorChar;
            return sPath;
        }

        public void FileDelete(string sFolder, string sMask)
        {
            if (Directory.Exists(sFolder))
                foreach (string sFile in Directory.GetFiles(sFolder, sMask))
                    File.Delete(sFile);
        }

        /// <summary>
        /// Trims both ends and turns every run of white space inside into one space.
        /// </summary>
        public string TrimAll(string sText)
        {
            return Regex.Replace(sText, @"\s+", " ").Trim();
        }

        public bool CreateDir(string sPath)
        {
            try
            {
                return Directory.CreateDirectory(sPath).Exists;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads an image from a file path, or a file or http URI; null when nothing loads. The
        /// stream stays open for the image's whole life, as an Image made from a stream needs.
        /// </summary>
        public Image LoadImageFromUri(string sUri)
        {
            try
            {
                Uri uri;
                byte[] data;
                if (Uri.TryCreate(sUri, UriKind.Absolute, out uri) && !uri.IsFile)
                    using (var wc = new WebClient())
                        data = wc.DownloadData(uri);
                else
                    data = File.ReadAllBytes(uri != null ? uri.LocalPath : sUri);
                return Image.FromStream(new MemoryStream(data));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fits the image into iWidth x iHeight keeping its proportions; null stays null.
        /// </summary>
        public Image ImageProportionalResize(Image img, int iWidth, int iHeight)
        {
            if (img == null)
                return null;
            double dScale = Math.Min((double)iWidth / img.Width, (double)iHeight / img.Height);
            return new Bitmap(img, Math.Max(1, (int)Math.Round(img.Width * dScale)), Math.Max(1, (int)Math.Round(img.Height * dScale)));
        }
    }
}

/*
 * Tests the image, mail and page helpers against real files and a local SMTP process. Each test
 * builds its inputs in a new temp directory, runs UpImage, Mail or Page, and then checks output
 * pixels, captured SMTP output or error.log. ValueChange supplies the settings before GreateThumb
 * or AddWaterMark runs. The failure tests delete error.log first and then look for the logged
 * title.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using DorriNex.File;
using Xunit;

namespace DorriNex.Tests
{
    public class LibraryTests
    {
        static string NewDir()
        {
            // The GUID name keeps runs apart, and the trailing slash lets callers add file names
            // by plain concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "dorrinex-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Saves a PNG filled with SteelBlue except for a 40-pixel red band on the left, so a
        /// thumbnail's left edge shows whether the crop kept that band.
        /// </summary>
        static string MakeImage(string path, int w, int h)
        {
            using (var bmp = new Bitmap(w, h))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.SteelBlue);
                g.FillRectangle(Brushes.Red, 0, 0, 40, h);  //左边一条红色，裁剪后应看不到
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// From the 200x100 source, W keeps width 50 and scales the height to 100*50/200 = 25,
        /// ignoring 999. H keeps height 40 and gives a width of 200*40/100 = 80. HW forces exactly
        /// 50x40, and Cut gives 30x30 without the red band.
        /// </summary>
        [Theory]
        [InlineData("HW", 50, 40, 50, 40, true)]
        [InlineData("W", 50, 999, 50, 25, true)]
        [InlineData("H", 999, 40, 80, 40, true)]
        [InlineData("Cut", 30, 30, 30, 30, false)]
        public void ThumbSizeFollowsMode(string mode, int w, int h, int expectW, int expectH, bool leftEdgeKept)
        {
            string dir = NewDir();
            var up = new UpImage();
            up.ValueChange(new UpImage.ImgValue { thumbPath = dir + "thumb/" });
            up.GreateThumb(MakeImage(dir + "a.png", 200, 100), dir + "thumb/a.jpg", w, h, mode);
            using (var thumb = new Bitmap(dir + "thumb/a.jpg"))
            {
                Assert.Equal(expectW, thumb.Width);
                Assert.Equal(expectH, thumb.Height);
                // Samples x=1 at mid-height, where a red channel above 200 means the red band
                // survived.
                Assert.Equal(leftEdgeKept, thumb.GetPixel(1, thumb.Height / 2).R > 200);
            }
        }

        [Fact]
        public void ThumbOfBrokenImageRecordsError()
        {
            string dir = NewDir();
            System.IO.File.WriteAllText(dir + "bad.png", "not an image");
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log");
            // Deleting the log first means the assertion can only match this test's entry.
            System.IO.File.Delete(log);
            var up = new UpImage();
            up.ValueChange(new UpImage.ImgValue { thumbPath = dir + "thumb/" });
            up.GreateThumb(dir + "bad.png", dir + "thumb/bad.jpg", 30, 30, "Cut");
            Assert.Contains("图片生成缩略图出错", System.IO.File.ReadAllText(log));
            // An undecodable source must leave no thumbnail file behind.
            Assert.False(System.IO.File.Exists(dir + "thumb/bad.jpg"));
        }

        [Fact]
        public void TextWaterMarkChangesPictureAndRemovesSource()
        {
            string dir = NewDir();
            var up = new UpImage();
            up.ValueChange(new UpImage.ImgValue { showWaterMark = true, waterMarkType = "T", waterMarkText = "DorriNex", waterMarkPosition = "BR" });
            up.AddWaterMark(MakeImage(dir + "old.png", 200, 100), dir + "new.jpg");
            // The source file is expected to be removed, with the marked copy written under the
            // new name.
            Assert.False(System.IO.File.Exists(dir + "old.png"));
            using (var marked = new Bitmap(dir + "new.jpg"))
            {
                bool changed = false;
                // Scans the bottom-right quarter (x 100–199, y 50–99) for a red shift above 40
                // from SteelBlue, caused by the BR text, while (150,20) in the top half must stay
                // within 10.
                for (int x = 100; x < 200 && !changed; x++)
                    for (int y = 50; y < 100 && !changed; y++)
                        changed = Math.Abs(marked.GetPixel(x, y).R - Color.SteelBlue.R) > 40;
                Assert.True(changed);
                Assert.True(Math.Abs(marked.GetPixel(150, 20).R - Color.SteelBlue.R) < 10);
            }
        }

        [Fact]
        public void MailSendsToSmtpServerAndRecordsFailure()
        {
            // Runs aiosmtpd on port 25 with redirected output. Python's -u flag keeps that output
            // unbuffered, so the received message can be read after Kill.
            var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:25")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            try
            {
                Site.WaitForPort(25);
                Assert.True(new Mail("127.0.0.1", "from@example.org", "pwd", "to@example.org", "Hello title", "<b>Hello body</b>").Send());
            }
            finally
            {
                smtp.Kill();
                smtp.WaitForExit();
            }
            string printed = smtp.StandardOutput.ReadToEnd();
            Assert.Contains("Subject: Hello title", printed);
            // The HTML body is expected as base64 of its UTF-8 bytes, so the check looks for that
            // encoding rather than the plain markup.
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("<b>Hello body</b>")), printed);

            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log");
            System.IO.File.Delete(log);
            // An empty recipient must make Send return false and log the mail error instead of
            // throwing.
            Assert.False(new Mail("127.0.0.1", "from@example.org", "pwd", "", "t", "c").Send());
            Assert.Contains("邮件发送出错", System.IO.File.ReadAllText(log));
        }

        [Fact]
        public void PageDisposeClosesReader()
        {
            // No server is contacted: the Sql constructor only builds the connection object, and
            // the reader comes from an in-memory DataTable.
            var page = new Web.UI.Page { dbh = new Data.Sql("Server=localhost;Database=DorriNex") };
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            page.dbh.dr = table.CreateDataReader();
            page.Dispose();
            // Base.Dispose leaves dr untouched, so the reader can only be closed by Page.Dispose
            // itself.
            Assert.True(page.dbh.dr.IsClosed);
        }
    }
}

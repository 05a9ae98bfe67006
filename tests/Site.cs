/*
 * Runs the example site as a shared class fixture. The constructor launches example/start and
 * waits until the FastCGI, nginx and SMTP ports accept connections. Tests then drive Default.aspx
 * over HTTP, and Dispose sends SIGTERM to the start script. PostBack imitates a WebForms postback:
 * it copies the hidden __ fields from a new GET, prefixes control names and names the clicked
 * button. Results are checked both in the alert scripts of the returned HTML and in files under
 * example/upload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// 邮件测试和示例站点都用 127.0.0.1:25，不能同时运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorriNex.Tests
{
    /// <summary>
    /// 用 example/start 启动示例站点，测试结束后停止
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Climbs four directories from the test output folder to reach example/. The trailing
        /// separator lets file names be appended directly.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/"));
        /// <summary>
        /// Relative request paths such as Default.aspx resolve against the nginx address.
        /// </summary>
        public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/"), Timeout = TimeSpan.FromMinutes(3) };
        readonly Process start;

        public Site()
        {
            start = Process.Start(new ProcessStartInfo("bash", Root + "start") { UseShellExecute = false });
            WaitForPort(9000);  //mono 的 FastCGI 服务
            WaitForPort(8080);  //nginx
            WaitForPort(25);    //SMTP
        }

        public void Dispose()
        {
            // Sends SIGTERM through the kill command and waits for that command, then waits for
            // the start script itself to exit.
            Process.Start("kill", "-TERM " + start.Id).WaitForExit();
            start.WaitForExit();
        }

        public static void WaitForPort(int port)
        {
            // Tries up to 600 times, 100 ms apart (about a minute), returns on the first
            // successful connect, and otherwise throws TimeoutException naming the port.
            for (int i = 0; i < 600; i++)
            {
                try
                {
                    // The client is disposed at once, because only a successful connect matters.
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("port " + port);
        }

        /// <summary>
        /// 取页面上的 __VIEWSTATE 等字段，加上表单值和文件，按某个按钮回发
        /// </summary>
        public string PostBack(string button, Dictionary<string, string> fields, string fileField = null, string fileName = null, byte[] file = null)
        {
            // Each postback starts from a new GET, so its hidden state never depends on an earlier
            // call's page.
            string page = Http.GetStringAsync("Default.aspx").Result;
            var form = new MultipartFormDataContent();
            // Matches hidden fields whose names start with __, such as __VIEWSTATE, expecting the
            // attributes to appear in name, id, value order.
            foreach (Match m in Regex.Matches(page, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form.Add(new StringContent(m.Groups[2].Value), m.Groups[1].Value);
            foreach (var f in fields)
                form.Add(new StringContent(f.Value), "ctl00$Main$" + f.Key);
            // Sending any value under a submit button's name is how WebForms decides which
            // button's click to raise.
            form.Add(new StringContent("x"), "ctl00$Main$" + button);
            if (fileField != null)
            {
                // 浏览器对空的文件框也发送 filename=""
                var part = new ByteArrayContent(file);
                // Setting the header by hand keeps filename="" when fileName is empty.
                part.Headers.Add("Content-Disposition", "form-data; name=\"ctl00$Main$" + fileField + "\"; filename=\"" + fileName + "\"");
                form.Add(part);
            }
            return Http.PostAsync("Default.aspx", form).Result.Content.ReadAsStringAsync().Result;
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        readonly Site site;
        public SiteTests(Site site) { this.site = site; }

        [Fact]
        public void PageRendersThroughMasterPage()
        {
            string page = site.Http.GetStringAsync("").Result;
            Assert.Contains("<h1>DorriNex 示例</h1>", page);
            Assert.Contains("ctl00$Main$upFile", page);
        }

        [Fact]
        public void FileUploadSavesAllowedFileOnly()
        {
            // The bytes 104 and 105 are ASCII "hi". The stored name comes from the fileName field
            // and the extension from a.txt, which gives note.txt.
            string page = site.PostBack("upFile", new Dictionary<string, string> { { "fileName", "note" } }, "fileInput", "a.txt", new byte[] { 104, 105 });
            Assert.Contains("alert(\"上传文件成功！\")", page);
            Assert.Equal("hi", System.IO.File.ReadAllText(Site.Root + "upload/note.txt"));

            page = site.PostBack("upFile", new Dictionary<string, string> { { "fileName", "bad" } }, "fileInput", "a.exe", new byte[] { 1 });
            Assert.Contains("alert(\"上传文件失败！扩展名或大小不符合要求！\")", page);
            Assert.False(System.IO.File.Exists(Site.Root + "upload/bad.exe"));

            // An empty file name with no bytes imitates a blank file box and must fail.
            page = site.PostBack("upFile", new Dictionary<string, string> { { "fileName", "none" } }, "fileInput", "", new byte[0]);
            Assert.Contains("alert(\"上传文件失败！", page);
        }

        [Fact]
        public void ImageUploadAddsWaterMarkAndThumb()
        {
            var png = new MemoryStream();
            using (var bmp = new Bitmap(300, 200))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
                bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            }
            // On the 300x200 image, thumbType W with width 60 expects a 60x40 thumbnail, so thumbH
            // 10 is ignored.
            string page = site.PostBack("upImage", new Dictionary<string, string>
            {
                { "imgName", "pic" }, { "waterMark", "on" }, { "waterMarkType", "T" }, { "waterMarkText", "Hello" },
                { "waterMarkImgPath", "~/mark.png" }, { "waterMarkPosition", "BR" }, { "haveThumb", "on" },
                { "thumbType", "W" }, { "thumbW", "60" }, { "thumbH", "10" }
            }, "imgInput", "a.png", png.ToArray());
            Assert.Contains("alert(\"上传图片成功！\")", page);
            // The watermark step must not leave old_pic.png behind, and pic.png must keep its
            // original 300x200 size.
            Assert.False(System.IO.File.Exists(Site.Root + "upload/old_pic.png"));
            using (var pic = new Bitmap(Site.Root + "upload/pic.png"))
                Assert.Equal(new Size(300, 200), pic.Size);
            using (var thumb = Image.FromFile(Site.Root + "upload/thumb/pic.png"))
                Assert.Equal(new Size(60, 40), thumb.Size);
        }

        [Fact]
        public void DeleteRemovesUploadedFile()
        {
            Directory.CreateDirectory(Site.Root + "upload");
            System.IO.File.WriteAllText(Site.Root + "upload/gone.txt", "x");
            // A successful delete is expected to answer with an alert naming the file, followed by
            // a redirect to Default.aspx.
            string page = site.PostBack("delete", new Dictionary<string, string> { { "deleteName", "gone.txt" } });
            Assert.Contains("alert(\"已删除 gone.txt\");location=\"Default.aspx\"", page);
            Assert.False(System.IO.File.Exists(Site.Root + "upload/gone.txt"));
        }
    }
}

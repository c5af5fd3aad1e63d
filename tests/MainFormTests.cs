/*
 * Drives the real main window end to end against a local site server on a free port, which every
 * default WebRequest reaches as its proxy. Run pastes a link, clicks OK and pumps messages until
 * the progress bar's Tag reads "OK" or 20 seconds pass. It then asserts that the button is enabled
 * again. Log and Addresses turn the log list and the address box into string arrays for exact
 * comparison. Each site is checked for title, addresses, log order and the final bar, and each
 * failure case is checked to be logged while still ending the run.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using core;
using Sites;
using Xunit;

namespace VideoTrans.Tests
{
    /// <summary>
    ///  Each job through the real main window, against the sites' stand-in in stubs/Sites.
    /// </summary>
    public class MainFormTests
    {
        static MainFormTests()
        {
            // A static constructor runs once per type, so all tests share one server; port 0 lets
            // it take any free port.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", new SiteServer(0).Port);
        }

        /// <summary>
        ///  Pastes the link, clicks OK and pumps the window's messages until the run ends.
        /// </summary>
        static MainForm Run(string Link)
        {
            // With this context, asynchronous completions such as WebClient's events are posted
            // back to this thread, where the DoEvents loop below runs them.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            MainForm Form = new MainForm();
            Form.Show();
            Form.URL_TextBox.Text = Link;
            Form.ControlButton.PerformClick();
            Stopwatch Clock = Stopwatch.StartNew();
            while ((string)Form.Progress_ProgressBar.Tag != "OK" && Clock.ElapsedMilliseconds < 20000) Application.DoEvents();
            Assert.Equal("OK", Form.Progress_ProgressBar.Tag);
            Assert.True(Form.ControlButton.Enabled);
            return Form;
        }

        static string[] Log(MainForm Form)
        {
            // Each entry is taken to start with a time stamp as long as "[HH:mm:ss] " (11
            // characters), which is cut off so only the message is compared; a shorter entry would
            // throw.
            return Form.Progress_ListBox.Items.Cast<string>().Select(Line => Line.Substring("[HH:mm:ss] ".Length)).ToArray();
        }

        static string[] Addresses(MainForm Form)
        {
            // Empty entries are dropped, so a trailing newline adds no blank address.
            return Form.Progress_TextBox.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void UnsupportedLinkIsLoggedAndButtonStaysEnabled()
        {
            // No converter starts for this link, so the message is logged within PerformClick
            // itself and can be checked without pumping.
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Form.URL_TextBox.Text = "http://www.example.com/video/1";
                Form.ControlButton.PerformClick();
                Assert.Contains("不支持的链接", (string)Form.Progress_ListBox.Items[0]);
                Assert.True(Form.ControlButton.Enabled);
            }
        }

        [Fact]
        public void BilibiliPageGivesTitleAndAddresses()
        {
            using (MainForm Form = Run("http://www.bilibili.tv/video/av120001/"))
            {
                Assert.Equal("【东方】幻想乡的春天", Form.Progress_Title.Text);
                Assert.Equal(new[] { "http://video.bilibili.tv/2210001-1.flv", "http://video.bilibili.tv/2210001-2.flv" }, Addresses(Form));
                // Each address segment is logged in order before the success line, one line per
                // segment.
                Assert.Equal(new[] { "正在提取关键数据...", "下载地址分段提取 [1]", "下载地址分段提取 [2]", "下载地址提取成功" }, Log(Form));
                // The bar is back at 0 once the run has ended.
                Assert.Equal(0, Form.Progress_ProgressBar.Value);
            }
        }

        [Fact]
        public void AcFunPageGivesTitleAndAddresses()
        {
            using (MainForm Form = Run("http://www.acfun.tv/v/ac330001"))
            {
                Assert.Equal("【MAD】夏日回忆", Form.Progress_Title.Text);
                Assert.Equal(new[] { "http://edge.video.sina.com.cn/8810001/1.flv", "http://edge.video.sina.com.cn/8810001/2.flv" }, Addresses(Form));
                Assert.Equal(new[] { "正在提取关键数据...", "下载地址分段提取 [1]", "下载地址分段提取 [2]", "下载地址提取成功" }, Log(Form));
                Assert.Equal(0, Form.Progress_ProgressBar.Value);
            }
        }

        [Fact]
        public void YoukuPageGivesTitleAndEachAddressOnce()
        {
            // Three runs in a row: each reads the page only up to its title, and a response left
            // open there would hold one of the connections to the host until the runs block.
            for (int i = 0; i < 3; i++)
            {
                using (MainForm Form = Run("http://v.youku.com/v_show/id_XNDQ4MTIzNDU2.html"))
                {
                    Assert.Equal("美食之旅 第三期", Form.Progress_Title.Text);
                    Assert.Equal(new[] { "http://f.youku.com/120345678/st/01", "http://f.youku.com/120345678/st/02" }, Addresses(Form));
                    // Youku alone logs a title step before the key data.
                    Assert.Equal(new[] { "正在提取标题...", "正在提取关键数据...", "下载地址分段提取 [1]", "下载地址分段提取 [2]", "下载地址提取成功" }, Log(Form));
                }
            }
        }

        [Fact]
        public void YinYueTaiVideoGivesTitleAndLabelledAddresses()
        {
            using (MainForm Form = Run("http://v.yinyuetai.com/video/700101"))
            {
                Assert.Equal("告白气球 官方版", Form.Progress_Title.Text);
                // Each quality label comes on its own line, followed by its address.
                Assert.Equal(new[] { "超清", "http://hc.yinyuetai.com/700101/hd.flv", "高清", "http://hc.yinyuetai.com/700101/he.flv", "流畅", "http://hc.yinyuetai.com/700101/hf.flv" }, Addresses(Form));
                // The success line ends with the label of the first quality.
                Assert.Equal(new[] { "正在提取关键数据...", "正在提取视频...", "正在提取标题...", "下载地址提取成功[超清]" }, Log(Form));
            }
        }

        /// <summary>
        /// Each case breaks the link or the server's data at a different step, and Run's own
        /// asserts still require the run to end with the button enabled.
        /// </summary>
        [Theory]
        [InlineData("http://www.bilibili.tv/video/av999/", "找不到关键数据:cid")]
        [InlineData("http://www.acfun.tv/v/ac999", "找不到关键数据:[video]")]
        [InlineData("http://v.youku.com/XNDQ4MTIzNDU2", "链接格式不正确")]
        [InlineData("http://v.youku.com/v_show/id_XNOTHERE.html", "关键数据提取失败")]
        [InlineData("http://v.yinyuetai.com/video/700102", "标题提取失败")]
        public void FailureIsLoggedAndRunEnds(string Link, string Message)
        {
            using (MainForm Form = Run(Link))
            {
                // Contains on the array needs one whole log message equal to the expected text,
                // not a substring of it.
                Assert.Contains(Message, Log(Form));
            }
        }
    }
}

/*
 * Builds the main window, with a link box and OK button, a title box, a progress bar, a multiline
 * address box, a log list and a hidden WebBrowser. Clicking OK disables the button and clears the
 * title and address boxes. It then picks a converter by a substring of the lowercased link and
 * passes it the link and every output control. The converter is created and not kept, and its
 * construction alone starts the run. A link that no site matches is logged, and the button is
 * enabled again at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace core
{
    /// <summary>
    ///  主窗口：输入视频网页链接，点击 OK 后转换
    /// </summary>
    public class MainForm : Form
    {
        public TextBox URL_TextBox = new TextBox();
        public Button ControlButton = new Button();
        public ListBox Progress_ListBox = new ListBox();
        public ProgressBar Progress_ProgressBar = new ProgressBar();
        public TextBox Progress_TextBox = new TextBox();
        public TextBox Progress_Title = new TextBox();
        public WebBrowser Progress_WebBrowser = new WebBrowser();

        public MainForm()
        {
            this.Text = "VideoTrans " + Common.ReturnVersion();
            this.ClientSize = new Size(600, 430);
            this.URL_TextBox.SetBounds(10, 10, 500, 24);
            this.ControlButton.SetBounds(520, 9, 70, 26);
            this.ControlButton.Text = "OK";
            this.ControlButton.Click += new EventHandler(ControlButton_Click);
            this.Progress_Title.SetBounds(10, 44, 580, 24);
            this.Progress_ProgressBar.SetBounds(10, 76, 580, 20);
            this.Progress_TextBox.Multiline = true;
            this.Progress_TextBox.ScrollBars = ScrollBars.Vertical;
            this.Progress_TextBox.SetBounds(10, 104, 580, 150);
            this.Progress_ListBox.SetBounds(10, 262, 580, 160);
            // The browser is never shown; it is only handed to each converter alongside the
            // visible controls.
            this.Progress_WebBrowser.Visible = false;
            this.Controls.AddRange(new Control[] { URL_TextBox, ControlButton, Progress_Title, Progress_ProgressBar, Progress_TextBox, Progress_ListBox, Progress_WebBrowser });
        }

        /// <summary>
        ///  按链接所属网站创建转换器
        /// </summary>
        void ControlButton_Click(object sender, EventArgs e)
        {
            // The converter gets the trimmed link in its original case; only the matching copy is
            // lowercased, so "BiliBili.tv" still matches.
            string URL_Video = this.URL_TextBox.Text.Trim();
            string Site = URL_Video.ToLower();
            // The button stays disabled so a second click can't start another run; the run enables
            // it again when it ends, as the tests check.
            this.ControlButton.Enabled = false;
            this.Progress_TextBox.Text = "";
            this.Progress_Title.Text = "";
            // The first match wins, so a link containing both "bilibili" and "acfun" goes to
            // Bilibili.
            if (Site.Contains("bilibili")) new VideoTrans.Bilibili(URL_Video, ControlButton, Progress_ListBox, Progress_ProgressBar, Progress_TextBox, Progress_Title, Progress_WebBrowser);
            else if (Site.Contains("acfun")) new VideoTrans.AcFun(URL_Video, ControlButton, Progress_ListBox, Progress_ProgressBar, Progress_TextBox, Progress_Title, Progress_WebBrowser);
            else if (Site.Contains("youku")) new VideoTrans.Youku(URL_Video, ControlButton, Progress_ListBox, Progress_ProgressBar, Progress_TextBox, Progress_Title, Progress_WebBrowser);
            else if (Site.Contains("yinyuetai")) new VideoTrans.YinYueTai(URL_Video, ControlButton, Progress_ListBox, Progress_ProgressBar, Progress_TextBox, Progress_Title, Progress_WebBrowser);
            else
            {
                // No converter was started, so nothing else would enable the button again; it is
                // done here.
                Common.FreshBBS(this.Progress_ListBox, "不支持的链接，请输入 Bilibili、AcFun、优酷或音悦台的视频网页链接");
                this.ControlButton.Enabled = true;
            }
        }
    }
}

/*
 * Defines the contract every site converter follows and a base class that holds the form controls
 * a conversion reports to. A converter first receives its button, log list, progress bar, result
 * and title boxes and browser through SettingProgress, and then Start runs the conversion. Dispose
 * ends it by putting those controls back into an idle state, calling DoSthWithDispose partway
 * through so a subclass can release its own hooks.
 */
using System;
using System.Windows.Forms;

namespace core
{
    /// <summary>
    /// 定义转换接口
    /// </summary>
    public interface InterfaceTransURL
    {
        /// <summary>
        /// 开始转换
        /// </summary>
        void Start(string URL_Video);
        Button ControlButton { get; set; }
        ListBox Progress_ListBox { get; set; }
        ProgressBar Progress_ProgressBar { get; set; }
        TextBox Progress_TextBox { get; set; }
        TextBox Progress_Title { get; set; }
        WebBrowser Progress_WebBrowser { get; set; }
        void SettingProgress(Button ControlButton, ListBox Progress_ListBox, ProgressBar Progress_ProgressBar, TextBox Progress_TextBox, TextBox Progress_Title, WebBrowser Progress_WebBrowser);

    }

    /// <summary>
    /// 抽象类实现接口
    /// </summary>
    public abstract class TransCommon:InterfaceTransURL,IDisposable
    {
        /// <summary>
        /// Makes the reset in Dispose(bool) run at most once per instance; any later call does
        /// nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// These fields only reference controls owned by the form; this class changes their state
        /// but never disposes them.
        /// </summary>
        private Button controlButton;
        private ListBox progressListBox;
        private ProgressBar progressProgressBar;
        private TextBox progressTextBox;
        private TextBox progressTitle;
        private WebBrowser progressWebBrowser;
        /// <summary>
        /// 开始转换
        /// </summary>
        public abstract void Start( string URL_Video);
        public Button ControlButton { get => controlButton; set => controlButton = value; }
        public ListBox Progress_ListBox { get => progressListBox; set => progressListBox = value; }
        public ProgressBar Progress_ProgressBar { get => progressProgressBar; set => progressProgressBar = value; }
        public TextBox Progress_TextBox { get => progressTextBox; set => progressTextBox = value; }
        public TextBox Progress_Title { get => progressTitle; set => progressTitle = value; }
        public WebBrowser Progress_WebBrowser { get => progressWebBrowser; set => progressWebBrowser = value; }

        /// <summary>
        /// Must run before Start or Dispose, because Dispose and the subclasses' Start dereference
        /// these controls, and a null control makes them throw.
        /// </summary>
        public void SettingProgress(Button ControlButton, ListBox Progress_ListBox, ProgressBar Progress_ProgressBar, TextBox Progress_TextBox, TextBox Progress_Title, WebBrowser Progress_WebBrowser)
        {
            this.ControlButton = ControlButton;
            this.Progress_ListBox = Progress_ListBox;
            this.Progress_ProgressBar = Progress_ProgressBar;
            this.Progress_TextBox = Progress_TextBox;
            this.Progress_Title = Progress_Title;
            this.Progress_WebBrowser = Progress_WebBrowser;
        }

        /// <summary>
        ///  实现 IDispose 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///  释放实现，恢复界面状态
        /// </summary>
        /// <param name="disposing">
        ///  是否由 Dispose 调用
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The reset does the same work whatever disposing says. The subclass hook runs after
            // the button is re-enabled and before the progress bar is zeroed and the browser
            // document is cleared.
            if (!m_disposed)
            {
                this.ControlButton.Enabled = true;
                this.ControlButton.Text = "OK";
                this.DoSthWithDispose();

                this.Progress_ProgressBar.Value = 0;
                this.Progress_ProgressBar.Tag = "OK";
                this.Progress_WebBrowser.DocumentText = null;
                m_disposed = true;
            }

        }

        /// <summary>
        ///  释放时执行，可被重写
        /// </summary>
        protected virtual void DoSthWithDispose()
        {
        }
    }

}

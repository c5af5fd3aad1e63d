using System.Windows.Forms;
using core;
using Xunit;

namespace VideoTrans.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void UnsupportedLinkIsLoggedAndButtonStaysEnabled()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Form.URL_TextBox.Text = "http://www.example.com/video/1";
                Form.ControlButton.PerformClick();
                Assert.Contains("不支持的链接", (string)Form.Progress_ListBox.Items[0]);
                Assert.True(Form.ControlButton.Enabled);
            }
        }
    }
}

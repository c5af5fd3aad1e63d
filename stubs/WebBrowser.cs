// Stand-in for the browser engine behind System.Windows.Forms.WebBrowser, which Mono has none of on
// Linux. It renders nothing: Navigate loads the page's text over HTTP with WebClient (so http_proxy
// applies), reports the bytes received as progress, then completes with the page, or with the error's
// text as a browser shows an error page. src/VideoTrans.csproj compiles it only off Windows.
using System;
using System.Net;
using System.Windows.Forms;

namespace core
{
    public class WebBrowser : Control
    {
        public event WebBrowserProgressChangedEventHandler ProgressChanged;

        public WebBrowserReadyState ReadyState { get; private set; }

        public string DocumentText { get; set; }

        public void Navigate(string urlString)
        {
            ReadyState = WebBrowserReadyState.Loading;
            WebClient Client = new WebClient();
            // WebClient raises these on the thread that called Navigate, the window's.
            Client.DownloadProgressChanged += (s, e) => OnProgressChanged(e.BytesReceived, e.TotalBytesToReceive);
            Client.DownloadStringCompleted += (s, e) =>
            {
                DocumentText = e.Error == null ? e.Result : e.Error.Message;
                ReadyState = WebBrowserReadyState.Complete;
                Client.Dispose();
                OnProgressChanged(-1, 0);
            };
            Client.DownloadStringAsync(new Uri(urlString, UriKind.RelativeOrAbsolute));
        }

        void OnProgressChanged(long CurrentProgress, long MaximumProgress)
        {
            ProgressChanged?.Invoke(this, new WebBrowserProgressChangedEventArgs(CurrentProgress, MaximumProgress));
        }
    }
}

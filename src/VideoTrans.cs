/*
 * Turns a video page URL into direct source URLs, with one nested converter class per site, each
 * built on TransCommon. Constructing a converter stores the controls and immediately calls Start,
 * so creating one is the whole request. Two converters let the shared WebBrowser load the page,
 * cut an ID out of the finished text, query a player endpoint and scrape the reply. The other two
 * work from the URL and plain HTTP calls alone. Found sources go to the result text box and
 * progress goes to the log list. Each extraction ends in Dispose, whether it succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace core
{

    /// <summary>
    ///  将视频网页的 URL 转为方便下载的视频源地址
    /// </summary>
    public class VideoTrans
    {
        public VideoTrans()
        {
        }

        /// <summary>
        ///  Bilibili 转换功能
        /// </summary>
        public class Bilibili : TransCommon
        {
            /// <summary>
            /// The controls are stored before Start, because Start and the event handler
            /// dereference them.
            /// </summary>
            public Bilibili(string URL_Video,Button ControlButton, ListBox Progress_ListBox, ProgressBar Progress_ProgressBar, TextBox Progress_TextBox, TextBox Progress_Title, WebBrowser Progress_WebBrowser)
            {
                this.SettingProgress(ControlButton,Progress_ListBox,Progress_ProgressBar,Progress_TextBox,Progress_Title,Progress_WebBrowser);
                this.Start(URL_Video);
            }

            public override void Start(string URL_Video)
            {
                // Navigate returns before the page loads; the work continues in
                // Web_Event_ProgressChanged, which stays attached until DoSthWithDispose removes
                // it.
                this.Progress_WebBrowser.ProgressChanged += new WebBrowserProgressChangedEventHandler(Web_Event_ProgressChanged);
                this.Progress_WebBrowser.Navigate(URL_Video);
            }

            /// <summary>
            ///  WebBrowser Load 事件
            /// </summary>
            void Web_Event_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
            {
                // Positive current and maximum values mean the load is still under way and only
                // move the bar; any other report is checked as a possible end of loading.
                if (e.CurrentProgress > 0 && e.MaximumProgress > 0)
                {
                    this.Progress_ProgressBar.Maximum = Convert.ToInt32(e.MaximumProgress);
                    // The current progress is a running total, so the step is what it adds to the
                    // bar's value, which brings the bar to that total.
                    this.Progress_ProgressBar.Step = Convert.ToInt32(e.CurrentProgress) - this.Progress_ProgressBar.Value;
                    this.Progress_ProgressBar.PerformStep();
                }
                else
                {
                    // Extraction waits for ReadyState Complete so that DocumentText holds the
                    // finished page. ExchangeURL ends with Dispose, which unhooks this handler, so
                    // later completion reports do not run it again.
                    if (this.Progress_WebBrowser.ReadyState == WebBrowserReadyState.Complete)
                    {
                        Common.FreshBBS(this.Progress_ListBox, "正在提取关键数据...");
                        ExchangeURL();
                    }
                }
            }

            /// <summary>
            ///  查找视频源 URL
            /// </summary>
            private void ExchangeURL()
            {
                try
                {
                    //当网页跳转完成后就继续
                    string SL = this.Progress_WebBrowser.DocumentText;

                    //查找 cid=....&aid 部分即为视频 ID
                    int Start = SL.IndexOf("cid="); //开始标签
                    if (Start == -1) throw new Exception("找不到关键数据:cid");
                    // End is searched from Start, so only the first "&aid" after the ID counts. If
                    // none follows, End is -1, the negative length makes Substring throw, and the
                    // outer catch logs the message.
                    int End = SL.IndexOf("&aid", Start); //结束标签
                    // The cut keeps the "cid=" prefix, so cid can be appended straight after
                    // "playurl?" as a query string.
                    string cid = SL.Substring(Start, End - Start); //这是实际有效的ID

                    //提取标题
                    int sta = SL.IndexOf("<h2>");
                    int len = SL.IndexOf("</h2>");
                    // The title box changes only when </h2> is found at a position past the index
                    // returned for <h2>; otherwise it keeps its earlier text.
                    if (sta < len && len != -1) { this.Progress_Title.Text = SL.Substring(sta + "<h2>".Length, len - sta - "<h2>".Length); }

                    //加载播放地址
                    SL = Common.GetSource("http://interface.bilibili.tv/playurl?" + cid, "gb2312");//下载视频列表信息

                    //遍历可能的视频源，过滤重复项
                    try
                    {
                        // Counts only sources newly added, so the log numbers them 1, 2, 3 in the
                        // order they first appear.
                        int StepVideoSource = 0;
                        int i = 0;
                        while (i < SL.Length)
                        {
                            //查找视频源
                            int Video_Source_Start = SL.IndexOf("http://", i); //视频源开始标签
                            if (Video_Source_Start == -1) throw new Exception("找不到关键数据:http");
                            int Video_Source_End = SL.IndexOf("]]", Video_Source_Start); //视频源结束标签
                            string Video_Source = SL.Substring(Video_Source_Start, Video_Source_End - Video_Source_Start); //这是实际有效的视频源
                            // Duplicates are found by substring search over the whole text box, so
                            // a source already listed by an earlier conversion, or contained in a
                            // longer listed one, is skipped.
                            if (this.Progress_TextBox.Text.IndexOf(Video_Source) == -1)
                            {
                                this.Progress_TextBox.AppendText(Video_Source + Environment.NewLine);
                                StepVideoSource++;
                                Common.FreshBBS(this.Progress_ListBox, "下载地址分段提取 [" + StepVideoSource + "]");
                            }
                            i = Video_Source_Start;
                            i++; //向下搜索
                        }
                    }
                    catch { }
                    // Logged whenever nothing before the inner try threw, even if the loop added
                    // no source.
                    Common.FreshBBS(this.Progress_ListBox, "下载地址提取成功");
                    this.Dispose();
                }
                catch (Exception ex)
                {
                    Common.FreshBBS(this.Progress_ListBox, ex.Message);
                    this.Dispose();
                }
            }

            /// <summary>
            ///  释放时执行，可被重写
            /// </summary>
            protected override void DoSthWithDispose()
            {
                // A new delegate for the same method on this instance compares equal to the
                // attached one, so -= removes it, and later loads in the shared browser no longer
                // reach this converter.
                this.Progress_WebBrowser.ProgressChanged -= new WebBrowserProgressChangedEventHandler(Web_Event_ProgressChanged);
                this.Progress_WebBrowser.DocumentText = null;
            }
        }

        /// <summary>
        ///  AcFun 转换功能
        /// </summary>
        public class AcFun : TransCommon
        {
            public AcFun(string URL_Video, Button ControlButton, ListBox Progress_ListBox, ProgressBar Progress_ProgressBar, TextBox Progress_TextBox, TextBox Progress_Title, WebBrowser Progress_WebBrowser)
            {
                this.SettingProgress(ControlButton, Progress_ListBox, Progress_ProgressBar, Progress_TextBox, Progress_Title, Progress_WebBrowser);
                this.Start(URL_Video);
            }

            public override void Start(string URL_Video)
            {
                this.Progress_WebBrowser.ProgressChanged += new WebBrowserProgressChangedEventHandler(Web_Event_ProgressChanged);
                this.Progress_WebBrowser.Navigate(URL_Video);
            }

            /// <summary>
            ///  WebBrowser Load 事件
            /// </summary>
            void Web_Event_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
            {
                if (e.CurrentProgress > 0 && e.MaximumProgress > 0)
                {
                    this.Progress_ProgressBar.Maximum = Convert.ToInt32(e.MaximumProgress);
                    // With the bar at 30 and CurrentProgress at 50, Step becomes 20 and
                    // PerformStep brings Value to 50.
                    this.Progress_ProgressBar.Step = Convert.ToInt32(e.CurrentProgress) - this.Progress_ProgressBar.Value;
                    this.Progress_ProgressBar.PerformStep();
                }
                else
                {
                    if (this.Progress_WebBrowser.ReadyState == WebBrowserReadyState.Complete)
                    {
                        Common.FreshBBS(this.Progress_ListBox, "正在提取关键数据...");
                        ExchangeURL();
                    }
                }
            }

            /// <summary>
            ///  查找 AC 视频源 URL
            /// </summary>
            private void ExchangeURL()
            {
                try
                {
                    //当网页跳转完成后就继续
                    string SL = this.Progress_WebBrowser.DocumentText;

                    //EASY! 查找 [video]....[/video] 部分即为视频 ID
                    int Start = SL.IndexOf("[video]"); //文章开始标签
                    if (Start == -1) throw new Exception("找不到关键数据:[video]");
                    int End = SL.IndexOf("[/video]", Start); //文章结束标签
                    // The ID is the text between the first "[video]" and the next "[/video]",
                    // without the tags; "[video]123[/video]" gives "123".
                    string vid = SL.Substring(Start + "[video]".Length, End - Start - "[video]".Length); //这是实际有效的ID

                    //提取标题
                    int sta = SL.IndexOf("<title>");
                    int len = SL.IndexOf("</title>");
                    if (sta < len && len != -1) { this.Progress_Title.Text = SL.Substring(sta + "<title>".Length, len - sta - "<title>".Length); }

                    //加载播放地址
                    SL = Common.GetSource("http://www.acfun.tv/api/player/vids/" + vid + ".aspx", "gb2312");//下载视频列表信息

                    // The reply is searched as raw text, not parsed. Here cid is the value after
                    // the first "cid":" up to the next ",", so "cid":"42","x" yields 42.
                    int st2 = SL.IndexOf("\"cid\":\"");
                    if (st2 == -1) throw new Exception("找不到关键数据:cid");
                    int len2 = SL.IndexOf("\",\"", st2);
                    string cid = SL.Substring(st2 + "\"cid\":\"".Length, len2 - st2 - "\"cid\":\"".Length);

                    //加载新浪视频地址库
                    SL = Common.GetSource("http://platform.sina.com.cn/playurl/t_play?app_key=YOUR_SINA_APP_KEY&vid=" + cid, "gb2312");//下载视频列表信息

                    //遍历可能的视频源，过滤重复项
                    try
                    {
                        int StepVideoSource = 0;
                        int i = 0;
                        while (i < SL.Length)
                        {
                            //查找视频源
                            int Video_Source_Start = SL.IndexOf("http://", i); //视频源开始标签
                            if (Video_Source_Start == -1) throw new Exception("找不到关键数据:http");
                            int Video_Source_End = SL.IndexOf("]]", Video_Source_Start); //视频源结束标签
                            string Video_Source = SL.Substring(Video_Source_Start, Video_Source_End - Video_Source_Start); //这是实际有效的视频源
                            if (this.Progress_TextBox.Text.IndexOf(Video_Source) == -1)
                            {
                                this.Progress_TextBox.AppendText(Video_Source + Environment.NewLine);
                                StepVideoSource++;
                                Common.FreshBBS(this.Progress_ListBox, "下载地址分段提取 [" + StepVideoSource + "]");
                            }
                            i = Video_Source_Start;
                            i++; //向下搜索
                        }
                    }
                    catch { }
                    Common.FreshBBS(this.Progress_ListBox, "下载地址提取成功");
                    this.Dispose();
                }
                catch (Exception ex)
                {
                    Common.FreshBBS(this.Progress_ListBox, ex.Message);
                    this.Dispose();
                }
            }

            /// <summary>
            ///  释放时执行，可被重写
            /// </summary>
            protected override void DoSthWithDispose()
            {
                this.Progress_WebBrowser.ProgressChanged -= new WebBrowserProgressChangedEventHandler(Web_Event_ProgressChanged);
                this.Progress_WebBrowser.DocumentText = null;
            }
        }

        /// <summary>
        /// Works without the browser: every step runs synchronously inside Start, so the calling
        /// thread is blocked until the last download finishes.
        /// </summary>
        public class Youku : TransCommon
        {
            public Youku(string URL_Video, Button ControlButton, ListBox Progress_ListBox, ProgressBar Progress_ProgressBar, TextBox Progress_TextBox, TextBox Progress_Title, WebBrowser Progress_WebBrowser)
            {
                this.SettingProgress(ControlButton, Progress_ListBox, Progress_ProgressBar, Progress_TextBox, Progress_Title, Progress_WebBrowser);
                this.Start(URL_Video);
            }

            public override void Start(string URL_Video)
            {
                //加载播放地址
                try
                {
                    //1 提取标题
                    Common.FreshBBS(this.Progress_ListBox, "正在提取标题...");
                    // Only the page head up to the line with "</title>" is read. On failure
                    // GetHead returns the bare exception message, which has no title tags, so the
                    // title failure is logged instead.
                    string R = Common.GetHead(URL_Video, "</title>");
                    if (R.ToLower().IndexOf("<title>") != -1 && R.ToLower().IndexOf("</title>") != -1)
                        this.Progress_Title.Text = R.Substring(R.ToLower().IndexOf("<title>") + "<title>".Length, R.ToLower().IndexOf("</title>") - R.ToLower().IndexOf("<title>") - "<title>".Length);
                    else
                        Common.FreshBBS(this.Progress_ListBox, "标题提取失败");

                    //2 截取 cb1e4ec67_m_57109093124928
                    int sta = URL_Video.IndexOf("v_show/id_");
                    int len = URL_Video.IndexOf(".html");
                    if (sta == -1 || len == -1) throw new Exception("链接格式不正确");
                    // vid is the text between "v_show/id_" and the first ".html", so
                    // ".../v_show/id_abc.html" gives "abc". A ".html" before the marker gives a
                    // negative length, and Substring throws into the outer catch.
                    string vid = URL_Video.Substring(sta + "v_show/id_".Length, len - sta - "v_show/id_".Length);
                    Common.FreshBBS(this.Progress_ListBox, "正在提取关键数据...");

                    //3 获取一个视频 ID 的 JSON 
                    string Result = Common.GetSource("http://v.youku.com/player/getPlayList/VideoIDS/" + vid + "/", "gb2312");//下载视频列表信息

                    //4 获取 cid
                    int STACID = Result.IndexOf("\"videoid\":\"");
                    if (STACID == -1) throw new Exception("关键数据提取失败");
                    int LENCID = Result.IndexOf("\",\"", STACID);
                    // videoid is cut as raw text, from just after "videoid":" to the next ",".
                    string cid = Result.Substring(STACID + "\"videoid\":\"".Length, LENCID - STACID - "\"videoid\":\"".Length);

                    //5 获取 M3U8
                    WebRequest wRqFilm = WebRequest.Create("http://v.youku.com/player/getM3U8/vid/" + cid + "/type/flv/ts/useKeyframe/0/v.m3u8");
                    // Unlike GetSource, this request has no error-string wrapper, so a failed
                    // download throws straight to the outer catch and is logged.
                    using (WebResponse wRpFilm = wRqFilm.GetResponse())
                    {
                        using (Stream stFilm = wRpFilm.GetResponseStream())
                        {
                            // Encoding.Default is used unless the playlist begins with a byte
                            // order mark, which the true flag lets the reader detect.
                            using (StreamReader srFilm = new StreamReader(stFilm, Encoding.Default, true))
                            {
                                string SL = srFilm.ReadToEnd();

                                //6 分段截取所有视频
                                try
                                {
                                    int StepVideoSource = 0;
                                    int i = 0;
                                    while (i < SL.Length)
                                    {
                                        //查找视频源
                                        int Video_Source_Start = SL.IndexOf("http://", i); //视频源开始标签
                                        if (Video_Source_Start == -1) throw new Exception("找不到关键数据:http://");
                                        // Segment sources stop before ".ts?ts_start", so the kept
                                        // text drops the extension and query:
                                        // ".../seg1.ts?ts_start=0" yields ".../seg1". Entries that
                                        // differ only after that point reduce to one source.
                                        int Video_Source_End = SL.IndexOf(".ts?ts_start", Video_Source_Start); //视频源结束标签
                                        string Video_Source = SL.Substring(Video_Source_Start, Video_Source_End - Video_Source_Start); //这是实际有效的视频源
                                        if (this.Progress_TextBox.Text.IndexOf(Video_Source) == -1)
                                        {
                                            this.Progress_TextBox.AppendText(Video_Source + Environment.NewLine);
                                            StepVideoSource++;
                                            Common.FreshBBS(this.Progress_ListBox, "下载地址分段提取 [" + StepVideoSource + "]");
                                        }
                                        i = Video_Source_Start;
                                        i++; //向下搜索
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    Common.FreshBBS(this.Progress_ListBox, "下载地址提取成功");
                    this.Dispose();
                }
                catch (Exception ex)
                {
                    Common.FreshBBS(this.Progress_ListBox, ex.Message);
                    this.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses one GetSource call and no browser; the reply is searched for fixed markers rather
        /// than parsed.
        /// </summary>
        public class YinYueTai : TransCommon
        {
            public YinYueTai(string URL_Video, Button ControlButton, ListBox Progress_ListBox, ProgressBar Progress_ProgressBar, TextBox Progress_TextBox, TextBox Progress_Title, WebBrowser Progress_WebBrowser)
            {
                this.SettingProgress(ControlButton, Progress_ListBox, Progress_ProgressBar, Progress_TextBox, Progress_Title, Progress_WebBrowser);
                this.Start(URL_Video);
            }

            public override void Start(string URL_Video)
            {
                try
                {
                    int sta = URL_Video.IndexOf("video/");
                    if (sta == -1) throw new Exception("链接格式不正确");
                    // vid runs from after "video/" to the next "/", or to the end of the URL when
                    // none follows; ".../video/123" and ".../video/123/x" both give "123".
                    int len = URL_Video.IndexOf("/", "video/".Length + sta) == -1 ? URL_Video.Length : URL_Video.IndexOf("/", "video/".Length + sta);
                    if (len == -1) throw new Exception("链接格式不正确");
                    string vid = URL_Video.Substring(sta + "video/".Length, len - sta - "video/".Length);
                    Common.FreshBBS(this.Progress_ListBox, "正在提取关键数据...");

                    //3 加载INFO信息
                    string Result = Common.GetSource("http://www.yinyuetai.com/insite/get-video-info?flex=true&videoId=" + vid, "UTF-8");//下载视频列表信息
                    Common.FreshBBS(this.Progress_ListBox, "正在提取视频...");

                    //3 检查关键数据
                    if (Result.IndexOf("H\u0007message") == -1) throw new Exception("关键数据提取失败");

                    //4 分段查找视频 超清/高清/流畅 源
                    List<string> Lvl = new List<string>();
                    // The markers are tried in this order, and each one found adds its label line
                    // and source line to the text box.
                    Lvl.Add("超清0n");
                    Lvl.Add("高清0n");
                    Lvl.Add("流畅0m");
                    for (int i = 0; i < Lvl.Count; i++)
                    {
                        string Face = Lvl[i];
                        int STA = Result.IndexOf(Face);
                        if (STA != -1)
                        {
                            // A source runs from just after the marker to the next space: with the
                            // marker at 200, length 4 and a space at 260, it is the 56 characters
                            // from 204. A missing space makes Substring throw before the title is
                            // read.
                            int LEN = Result.IndexOf(" ", STA);
                            string Video_Source = Result.Substring(STA + Face.Length, LEN - STA - Face.Length);
                            // Face.Substring(0, 2) keeps only the two-character label, which is
                            // written on its own line above its source.
                            this.Progress_TextBox.AppendText(Face.Substring(0,2) + Environment.NewLine + Video_Source + Environment.NewLine);
                        }
                    }

                    //5 提取标题 
                    Common.FreshBBS(this.Progress_ListBox, "正在提取标题...");
                    int S1 = Result.IndexOf("headImage\u0008videoUrl");
                    int S2 = S1 == -1 ? -1 : Result.IndexOf("http", S1);
                    if (S1 == -1 || S2 == -1) { Common.FreshBBS(this.Progress_ListBox, "标题提取失败"); } else
                    {
                        // The title is the text between the marker and the first "http" after it,
                        // trimmed, with every "playCounte" removed.
                        this.Progress_Title.Text = Result.Substring(S1 + "headImage\u0008videoUrl".Length, S2 - S1 - "headImage\u0008videoUrl".Length).Trim().Replace("playCounte", "");
                    }
                    Common.FreshBBS(this.Progress_ListBox, "下载地址提取成功[超清]");
                    this.Dispose();
                }
                catch (Exception ex)
                {
                    Common.FreshBBS(this.Progress_ListBox, ex.Message);
                    this.Dispose();
                }
            }
        }
    }
}

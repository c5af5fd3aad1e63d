// Stand-in for the video sites that the converters talk to and that can't be reached here: Bilibili's
// pages and playurl, AcFun's pages and player vids, Sina's t_play, Youku's pages, getPlayList and
// getM3U8, and YinYueTai's get-video-info. It listens on 127.0.0.1 only and works as an HTTP proxy: it
// reads the absolute URL from the request line and answers by host and path, building each reply from
// catalogue.txt beside it; anything that the catalogue lacks answers 404.
// Start: mono Sites.exe PORT, then point the program at it with http_proxy=http://127.0.0.1:PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Sites
{
    public class SiteServer
    {
        /// <summary>
        ///  One catalogue line: Ids holds the page id, the data id and the sina id.
        /// </summary>
        class Video
        {
            public string Site, Title;
            public string[] Ids, Urls;
        }

        readonly List<Video> Catalogue = new List<Video>();
        readonly TcpListener Listener;

        public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

        /// <summary>
        ///  Reads the catalogue and starts answering on 127.0.0.1:Port (0 takes a free port).
        /// </summary>
        public SiteServer(int Port)
        {
            foreach (string Line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.txt")))
            {
                string[] Fields = Line.Split('\t');
                if (Line.StartsWith("#") || Fields.Length < 6) continue;
                Catalogue.Add(new Video { Site = Fields[0], Ids = Fields.Skip(1).Take(3).ToArray(), Title = Fields[4], Urls = Fields[5].Split(' ') });
            }
            Listener = new TcpListener(IPAddress.Loopback, Port);
            Listener.Start();
            new Thread(() => { while (true) { TcpClient Client = Listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Answer(Client)); } }) { IsBackground = true }.Start();
        }

        static void Main(string[] args)
        {
            SiteServer Server = new SiteServer(int.Parse(args[0]));
            Console.WriteLine("Sites stand-in listening on 127.0.0.1:" + Server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        void Answer(TcpClient Client)
        {
            using (Client)
            {
                NetworkStream Stream = Client.GetStream();
                StreamReader Reader = new StreamReader(Stream, Encoding.ASCII);
                string[] RequestLine = (Reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(Reader.ReadLine())) { }
                Uri Url;
                string Body = RequestLine.Length > 1 && Uri.TryCreate(RequestLine[1], UriKind.Absolute, out Url) ? Reply(Url.Host + Url.PathAndQuery) : null;
                byte[] Data = Encoding.UTF8.GetBytes(Body ?? "Not Found");
                byte[] Head = Encoding.ASCII.GetBytes("HTTP/1.1 " + (Body == null ? "404 Not Found" : "200 OK") + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + Data.Length + "\r\nConnection: close\r\n\r\n");
                Stream.Write(Head, 0, Head.Length);
                Stream.Write(Data, 0, Data.Length);
            }
        }

        /// <summary>
        ///  Finds the video of the site whose id number Field is the pattern's first group in Where.
        /// </summary>
        bool Is(string Where, string Pattern, string Site, int Field, out Video V)
        {
            Match M = Regex.Match(Where, Pattern);
            V = M.Success ? Catalogue.FirstOrDefault(C => C.Site == Site && C.Ids[Field] == M.Groups[1].Value) : null;
            return V != null;
        }

        /// <summary>
        ///  The reply for a request to Where (host, path and query), or null where the catalogue has none.
        /// </summary>
        string Reply(string Where)
        {
            Video V;
            if (Is(Where, @"^www\.bilibili\.tv/video/av(\d+)/?$", "bilibili", 0, out V))
                return "<html><head><title>" + V.Title + " - bilibili</title></head><body><h2>" + V.Title + "</h2>\n<embed src=\"play.swf\" flashvars=\"cid=" + V.Ids[1] + "&aid=" + V.Ids[0] + "\" /></body></html>";
            if (Is(Where, @"^interface\.bilibili\.tv/playurl\?cid=(\w+)$", "bilibili", 1, out V) || Is(Where, @"^platform\.sina\.com\.cn/playurl/t_play\?.*\bvid=(\w+)$", "acfun", 2, out V))
                return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<video><result>suee</result>" + string.Concat(V.Urls.Select((U, i) => "<durl><order>" + (i + 1) + "</order><url><![CDATA[" + U + "]]></url></durl>")) + "</video>";
            if (Is(Where, @"^www\.acfun\.tv/v/ac(\d+)$", "acfun", 0, out V))
                return "<html><head><title>" + V.Title + "</title></head><body><div id=\"area-player\">[video]" + V.Ids[1] + "[/video]</div></body></html>";
            if (Is(Where, @"^www\.acfun\.tv/api/player/vids/(\w+)\.aspx$", "acfun", 1, out V))
                return "{\"success\":true,\"vid\":\"" + V.Ids[1] + "\",\"cid\":\"" + V.Ids[2] + "\",\"sourceType\":\"sina\"}";
            if (Is(Where, @"^v\.youku\.com/v_show/id_(\w+)\.html$", "youku", 0, out V))
                return "<html>\n<head>\n<title>" + V.Title + "</title>\n</head>\n<body></body>\n</html>";
            if (Is(Where, @"^v\.youku\.com/player/getPlayList/VideoIDS/(\w+)/$", "youku", 0, out V))
                return "{\"data\":[{\"videoid\":\"" + V.Ids[1] + "\",\"vidEncoded\":\"" + V.Ids[0] + "\"}]}";
            if (Is(Where, @"^v\.youku\.com/player/getM3U8/vid/(\d+)/", "youku", 1, out V))
                return "#EXTM3U\n#EXT-X-TARGETDURATION:6\n" + string.Concat(V.Urls.Select(U => "#EXTINF:6,\n" + U + ".ts?ts_start=0&ts_end=6&ts_seg_no=0\n#EXTINF:6,\n" + U + ".ts?ts_start=6&ts_end=12&ts_seg_no=1\n")) + "#EXT-X-ENDLIST\n";
            if (Is(Where, @"^www\.yinyuetai\.com/insite/get-video-info\?flex=true&videoId=(\d+)$", "yinyuetai", 0, out V))
            {
                string[] Labels = { "超清0n", "高清0n", "流畅0m" };
                return "H\u0007message\u0002ok " + string.Concat(V.Urls.Take(3).Select((U, i) => Labels[i] + U + " "))
                    + (V.Title == "-" ? "" : "headImage\u0008videoUrl" + V.Title + "playCounte " + V.Urls[0] + " ");
            }
            return null;
        }
    }
}

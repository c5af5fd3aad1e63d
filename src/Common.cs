/*
 * Static helpers for the converter classes: two fetch page text over HTTP, one writes timestamped
 * status lines to a list box, and one reads the running assembly's version. Neither download
 * helper lets an exception escape; each hands back a string instead, so the caller must check the
 * text itself to detect failure. GetSource returns "Err:" plus the message, while GetHead returns
 * the bare message.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace core
{
    /// <summary>
    ///  提供日常所需的通用功能
    /// </summary>
    public class Common
    {
        /// <summary>
        ///  获取网页源码
        /// </summary>
        /// <param name="Url">
        ///  要获取源码的网址
        /// </param>
        /// <param name="CharSet">
        ///  源码的编码方式 (gb2312, utf-8, etc)，默认 gb2312
        /// </param>
        /// <returns>
        ///  返回网页源码，如遇错误则返回 Err : 具体原因
        /// </returns>
        public static string GetSource(string Url, string CharSet = "gb2312")
        {
            string Result = "";
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    using (Stream stream = webClient.OpenRead(Url))
                    {
                        // Encoding.GetEncoding throws for a charset name it does not recognise,
                        // and that lands in the catch below just like a network failure. The
                        // nested using blocks close the reader, the stream and the client even
                        // when reading fails.
                        using (StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding(CharSet)))
                        {
                            Result = streamReader.ReadToEnd();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Result = "Err:" + ex.Message;
            }
            return Result;
        }

        /// <summary>
        ///  获取网页源码HEAD部分
        /// </summary>
        /// <param name="Url">
        ///  要获取源码的网址
        /// </param>
        /// <param name="FindUntilStr">
        ///  找到此字符串后即停止
        /// </param>
        /// <returns>
        ///  返回网页源码，如遇错误则返回 错误信息
        /// </returns>
        public static string GetHead(string Url, string FindUntilStr)
        {
            StringBuilder Result = new StringBuilder();
            try
            {
                // The as-cast gives null when the URL's scheme does not produce an HttpWebRequest;
                // the next line then throws, and the catch returns that exception's message.
                HttpWebRequest hwRq = WebRequest.Create(Url) as HttpWebRequest;
                hwRq.Method = "GET";
                using (HttpWebResponse hwRp = hwRq.GetResponse() as HttpWebResponse)
                using (StreamReader streamReader = new StreamReader(hwRp.GetResponseStream()))
                {
                    string StreamStr = streamReader.ReadLine();
                    while (StreamStr != null)
                    {
                        Result.AppendLine(StreamStr);
                        // Only the line is lower-cased, so FindUntilStr must be passed in lower
                        // case to match. The matching line is appended before the break, so the
                        // result ends with it, and the rest of the response is not read.
                        if (StreamStr.ToLower().Contains(FindUntilStr)) //找到结束字符串就不再继续了
                        {
                            break;
                        }
                        StreamStr = streamReader.ReadLine();
                    }
                    return Result.ToString();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        ///  刷新 ListBoxTag
        /// </summary>
        /// <param name="TargetListBox">
        ///  得到 ListBoxTag (传址对象)
        /// </param>
        /// <param name="Str">
        ///  传入的要显示的字符
        /// </param>
        public static void FreshBBS(ListBox TargetListBox, string Str)
        {
            // Each entry starts with the current time as "[HH:mm:ss] ", and selecting the last
            // item keeps the newest message in view.
            TargetListBox.Items.Add(DateTime.Now.ToString("[HH:mm:ss] ") + Str);
            TargetListBox.SelectedIndex = TargetListBox.Items.Count - 1;
        }

        /// <summary>
        ///  返回当前版本
        /// </summary>
        /// <returns>
        ///  当前版本字符串
        /// </returns>
        public static string ReturnVersion()
        {
            // Gives the version of the assembly holding this code as dotted numbers, e.g. 1.0.0.0.
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}

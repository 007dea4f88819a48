// 更新服务器（Web 服务 http://tempuri.org/）的替身：厂商的更新服务无法获得，
// 此程序按 upgrade.exe 实际发出的 SOAP 请求，从本地目录中的更新包作答。
// 用法：mono UpdateServer.exe PREFIX FOLDER，例如 http://localhost:8080/ updates
// 更新包：FOLDER/产品名/daily/日期.zip 与 FOLDER/产品名/self/日期.zip，日期如 2026-12-13
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace UpdateServer
{
    class Program
    {
        static string folder;

        static void Main(string[] args)
        {
            folder = args[1];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("更新服务器替身：" + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerContext context)
        {
            XmlDocument request = new XmlDocument();
            request.Load(context.Request.InputStream);
            XmlNode call = request.DocumentElement.FirstChild.FirstChild;
            string name = call.LocalName;
            string args = call["args", "http://tempuri.org/"].InnerText;
            string upTime = call["upTime", "http://tempuri.org/"].InnerText;
            string newest = Newest(args.Split('*')[0], name.Contains("Self") ? "self" : "daily", upTime);
            byte[] body;
            if (name == "UpDataFile2")
            {
                body = newest == null ? new byte[0] : File.ReadAllBytes(newest);
                context.Response.ContentType = "application/octet-stream";
            }
            else
            {
                string result;
                if (name == "UpDataSelfFile2")
                    result = newest == null ? "" : "<UpDataSelfFile2Result>" + Convert.ToBase64String(File.ReadAllBytes(newest))
                        + "</UpDataSelfFile2Result><upTime>" + Path.GetFileNameWithoutExtension(newest) + "</upTime>";
                else
                    result = "<" + name + "Result>" + (newest != null ? "true" : "false") + "</" + name + "Result>";
                body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                    + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<" + name + "Response xmlns=\"http://tempuri.org/\">" + result + "</" + name + "Response>"
                    + "</soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// 该产品在 upTime 之后最新的更新包，没有则为 null
        /// </summary>
        static string Newest(string product, string kind, string upTime)
        {
            string dir = Path.Combine(Path.Combine(folder, product), kind);
            DateTime newestDate = ToDate(upTime);
            string newest = null;
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*.zip"))
                {
                    DateTime date = ToDate(Path.GetFileNameWithoutExtension(file));
                    if (date > newestDate)
                    {
                        newestDate = date;
                        newest = file;
                    }
                }
            }
            return newest;
        }

        static DateTime ToDate(string text)
        {
            return DateTime.ParseExact(text, "yyyy-M-d", CultureInfo.InvariantCulture);
        }
    }
}

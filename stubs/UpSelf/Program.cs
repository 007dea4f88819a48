// 自升级程序 UpSelf.exe 的替身：真正的 UpSelf.exe 不在此代码中。
// upgrade.exe 的 UpSelfDate 以三个参数启动它：更新包日期、temp\up.xml 的路径、产品目录。
// 它把 up.xml 列出的文件从 temp 复制到产品目录下的 FilePath\FileName，
// 在身旁的 upSelfdaily.xml 中记下 <UpDate dateTime="日期"/>，再删除 temp 和 temprar 目录。
using System;
using System.IO;
using System.Xml;

namespace UpSelf
{
    class Program
    {
        static void Main(string[] args)
        {
            string selfPath = args[2];
            string tempPath = Path.Combine(selfPath, "temp");
            XmlDocument upXml = new XmlDocument();
            upXml.Load(args[1]);
            foreach (XmlNode file in upXml.SelectSingleNode("Upfile").ChildNodes)
            {
                string fileDir = Path.Combine(selfPath, file.Attributes["FilePath"].Value);
                Directory.CreateDirectory(fileDir);
                File.Copy(Path.Combine(tempPath, file.Attributes["TempName"].Value), Path.Combine(fileDir, file.Attributes["FileName"].Value), true);
            }

            string dailyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "upSelfdaily.xml");
            XmlDocument daily = new XmlDocument();
            daily.Load(dailyPath);
            XmlElement upDate = daily.CreateElement("UpDate");
            upDate.SetAttribute("dateTime", args[0]);
            daily.DocumentElement.AppendChild(upDate);
            daily.Save(dailyPath);

            Directory.Delete(tempPath, true);
            Directory.Delete(Path.Combine(selfPath, "temprar"), true);
        }
    }
}

/*
 * Runs the updater's work. It asks a web service whether updates exist, downloads a zipped
 * package, unpacks it into a temp folder, copies each file its manifest lists into the program
 * folder, and logs the run in an XML daily file. VifUpDate and VifUpSelfDate read the last logged
 * dateTime from their daily files and ask the service whether anything newer exists. UpDateProg
 * then performs the regular update for that time, while UpSelfDate fetches the self-update package
 * and starts UpSelf.exe. ReadConfig builds the '*'-separated argument string that every service
 * call sends. WriteConfig and ReplaceSelf complete a self-update when the program next starts.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using UpDateClass.Properties;
using System.Diagnostics;
using ZipClass;
using UpDateClass.localhost;
using System.Xml.Serialization;

namespace UpDateClass
{
    public class Update
    {
        /// <summary>
        /// 要更新的产品名称
        /// </summary>
        private static string proName =Settings.Default.ProgressName;
        private static string tempPath = "";
        /// <summary>
        /// 日常更新，进度条形式
        /// </summary>
        /// <param name="uptime"></param>
        /// <returns></returns>
        public static string UpDateProg(string uptime)
        {
            // The method returns the completion text on success. It returns null after showing the
            // error when copying or logging throws inside the try block. Errors raised earlier,
            // during the request, download or unzip, are not caught here and pass to the caller.
            string appPath = Application.StartupPath;
            // Both paths are resolved against the startup folder, so relative values in Settings
            // work whatever the current directory is.
            string dailyPath = Path.GetFullPath(Path.Combine(appPath,Settings.Default.DailyPath));
            string selfPath = Path.GetFullPath(Path.Combine(appPath,Settings.Default.ProgressPath));
            string argument = ReadConfig();
            UpDateClass.localhost.Service service = new localhost.Service();
//读取升级信息
            
            XmlDocument xmlDoc = new XmlDocument();
            // The daily log is loaded first because the new UpDate entry is built in this same
            // document and saved back to it only after all files are copied.
            xmlDoc.Load(dailyPath);
            XmlNode xroot = xmlDoc.SelectSingleNode("UpDaily");
            XmlNode xmlnode=xroot.LastChild;
                      
            //*******************
            Progress prog = new Progress();
            prog.Show();
            prog.pictureBox1.Visible = true;
            prog.label1.Text = "连接服务器，获取更新信息";
            prog.label2.Text = "未进行";
            prog.label5.Text = "未进行";
            prog.label4.Text = "下载更新文件";
            prog.label6.Text = "解压缩,更新文件";
            prog.label3.Text="等待";
            // DoEvents lets the modeless Progress form paint its labels before the synchronous web
            // request blocks the UI thread.
            Application.DoEvents();
            //********************

            string soapStr = "<?xml version='1.0' encoding='utf-8'?>\r\n" +
              "<soap:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'>\r\n" +
              "  <soap:Body>\r\n" +
              "    <UpDataFile2 xmlns='http://tempuri.org/'>\r\n" +
              "      <args>" + System.Security.SecurityElement.Escape(argument) + "</args>\r\n" +
              "      <upTime>" + System.Security.SecurityElement.Escape(uptime) + "</upTime>\r\n" +
              "    </UpDataFile2>\r\n" +
              "  </soap:Body>\r\n" +
              "</soap:Envelope>";

            // The SOAP envelope is posted by hand, reusing only the proxy's Url, so the raw
            // response body can be read in 1 KB chunks below. SecurityElement.Escape keeps the
            // args and upTime values from breaking the XML.
            HttpWebRequest webRQ = (HttpWebRequest)WebRequest.Create(service.Url);
            webRQ.ContentType = "text/xml; charset=utf-8";
            webRQ.Method = "POST";
            webRQ.Accept = "text/xml";
            // The SOAPAction header must name the same operation as the element inside the
            // envelope body.
            webRQ.Headers.Add("SOAPAction", "http://tempuri.org/UpDataFile2");
            StreamWriter sWriter = new StreamWriter(webRQ.GetRequestStream(), Encoding.UTF8);
            sWriter.Write(soapStr);
            sWriter.Flush();
            // Closing the writer completes the request body before GetResponse sends the request.
            sWriter.Close();
            //获取返回值
            HttpWebResponse webResponse = (HttpWebResponse)webRQ.GetResponse();
            
          
            // ContentLength is the byte total of the package and also becomes the progress bar
            // maximum. For example, 2097152 bytes divided by 1048576 gives 2.0, which is shown as
            // "2.00".
            int bufLength = (int)webResponse.ContentLength;
            float allfilesize = float.Parse(Convert.ToString(bufLength / 1048576.0));
            string allfilelen = allfilesize.ToString("0.00");

            prog.progressBar1.Value = 0;
            prog.progressBar1.Maximum = bufLength;

            Stream streamResponse = webResponse.GetResponseStream();
            byte[] bufferbyte = new byte[1024];
            Directory.CreateDirectory(selfPath + "\\temprar");

            FileStream fs = new FileStream(selfPath + "\\temprar\\upda.rar", FileMode.Create, FileAccess.Write);
            int i;
            int sumi = 0;
            prog.label3.Text="完成";
            string getlen="";
            
            
            // Each chunk advances the bar by the bytes read. The label shows total/received in MB
            // to two decimals, so after 1572864 of 2097152 bytes it reads "2.00M/1.50M". When the
            // two formatted strings match, it switches to 完成.
            while ((i = streamResponse.Read(bufferbyte, 0, bufferbyte.Length)) > 0)
            {             
                prog.progressBar1.Value += i;
                sumi += i;
                // DoEvents keeps the form responsive while this loop reads synchronously.
                Application.DoEvents();
               
                fs.Write(bufferbyte, 0, i);
                Double y = (sumi / 1048576.0);
                float x = float.Parse(y.ToString());
                getlen = x.ToString("0.00");
                prog.label2.Text = allfilelen+"M"+"/"+ getlen+"M";
                if (allfilelen == getlen)
                {
                    prog.label2.Text = "完成";
                }
            }
            fs.Close();
            webResponse.Close();
            prog.label1.Visible = true;
            prog.pictureBox1.Visible = true;
            prog.label5.Text = "等待";
            // The entry is stamped year-month-day without zero padding. VifUpDate later reads this
            // attribute as the time to send on the next check.
            XmlElement xe = xmlDoc.CreateElement("UpDate");
            xe.SetAttribute("dateTime", System.DateTime.Now.Year.ToString()
                                         + "-"
                                         + System.DateTime.Now.Month.ToString()
                                         + "-"
                                         + System.DateTime.Now.Day.ToString()
                                         );
            int j = xroot.ChildNodes.Count;

            Directory.CreateDirectory(selfPath + "\\temp");
            // The downloaded file is unpacked into temp. Its up.xml manifest has one node per
            // file, each with FilePath, FileName and TempName attributes.
            ZipClass.Zip.UnZip(selfPath + "\\temprar\\upda.rar", selfPath + "\\temp");
            XmlDocument xmldoc1 = new XmlDocument();
            xmldoc1.Load(selfPath + "\\temp\\up.xml");
            XmlNodeList x2 = xmldoc1.SelectSingleNode("Upfile").ChildNodes;
            prog.progressBar1.Value = 0;

            prog.pictureBox1.Visible = true;
            // The bar is reused and now counts manifest entries, one step per copied file.
            prog.progressBar1.Maximum = x2.Count;
            prog.progressBar1.Step = 1;

            try
            {
                foreach (XmlNode x3 in x2)
                {
                    // A non-empty FilePath puts the file in that subfolder of selfPath, which is
                    // created if missing; an empty one puts it directly in selfPath. ResolveInside
                    // throws when a path leaves its base, and the catch below handles that.
                    if (x3.Attributes["FilePath"].Value != "")
                    {
                        string fileDir = ResolveInside(selfPath, x3.Attributes["FilePath"].Value);
                        string targetName = ResolveInside(selfPath, x3.Attributes["FilePath"].Value + "\\" + x3.Attributes["FileName"].Value);
                        string tempName = ResolveInside(selfPath + "\\temp", x3.Attributes["TempName"].Value);

                        if (!Directory.Exists(fileDir))
                        {
                            Directory.CreateDirectory(fileDir);
                        }
                       
                        // File.Copy without an overwrite flag throws when the target exists, so
                        // any existing file is deleted first.
                        if (File.Exists(targetName))
                        {
                            File.Delete(targetName);
                        }
                        File.Copy(tempName, targetName);
                        // Each copied file is recorded as an UpdateFile child of the new UpDate
                        // entry, keeping its original FilePath and FileName.
                        XmlElement xe2 = xmlDoc.CreateElement("UpdateFile");
                        xe2.SetAttribute("FileName", x3.Attributes["FileName"].Value);
                        xe2.SetAttribute("FilePath", x3.Attributes["FilePath"].Value);
                        xe.AppendChild(xe2);
                    }
                    else
                    {
                        string targetName = ResolveInside(selfPath, x3.Attributes["FileName"].Value);
                        string tempName = ResolveInside(selfPath + "\\temp", x3.Attributes["TempName"].Value);
                        if (File.Exists(targetName))
                        {
                            File.Delete(targetName);
                        }
                        File.Copy(tempName, targetName);
                        XmlElement xe3 = xmlDoc.CreateElement("UpdateFile");
                        xe3.SetAttribute("FileName", x3.Attributes["FileName"].Value);
                        xe3.SetAttribute("FilePath", "");
                        xe.AppendChild(xe3);
                    }

                    prog.progressBar1.Value +=1;
                }

                // The entry is appended and saved only after every file is copied. If any step
                // throws, the daily file keeps its previous last entry, so the next check uses the
                // older time. Files already copied stay in place.
                xroot.AppendChild(xe);
                xmlDoc.Save(dailyPath);
                prog.progressBar1.Value = prog.progressBar1.Maximum;
                prog.pictureBox1.Visible = false;
                prog.label5.Text = "完成";

                if (File.Exists(selfPath + "\\temprar\\upda.rar"))
                    File.Delete(selfPath + "\\temprar\\upda.rar");

                MessageBox.Show("更新完成！", "更新程序", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return "更新完成！";
            }
            catch(Exception e)
            {
                // The error is shown and null is returned; Program turns a null result into exit
                // code 0.
                MessageBox.Show(e.Message);
                return null;
            }
            finally
            {
              
                //删除临时文件和目录
                if (Directory.Exists(selfPath + "\\temp"))
                    Directory.Delete(selfPath + "\\temp", true);

                // The finally block runs on both the success and the error paths, removing the
                // unpacked files and the downloaded package folder.
                if (Directory.Exists(selfPath + "\\temprar"))
                    Directory.Delete(selfPath + "\\temprar", true);
            }
        }

        /// <summary>
        /// 判断升级条件是否满足
        /// </summary>
        /// <returns></returns>
        public static bool VifUpDate(ref string uptime)
        {
            // uptime becomes the last logged dateTime, or a fixed default when the log is empty.
            // SelectFile2 reports whether a newer update exists, and any exception from the
            // service becomes false. A missing or malformed daily file throws, because it is
            // loaded outside the try block.
            string appPath = Application.StartupPath;
            //读取上传客户端公司全称
            string args = ReadConfig();
            string dailyPath = Path.GetFullPath(Path.Combine(appPath, Settings.Default.DailyPath));
            bool flag = false;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(dailyPath);
            XmlNode xroot = xmlDoc.SelectSingleNode("UpDaily");
            XmlNode xmlnode = xroot.LastChild;
            if (xmlnode != null)
            {
                // The last child is the newest entry because UpDateProg appends entries at the end
                // of UpDaily.
                uptime = xmlnode.Attributes["dateTime"].Value;
            }
            else
            {
                uptime="2000-1-1";
            }
            try
            {
                UpDateClass.localhost.Service service = new localhost.Service();
                // Arguments go in the order args, uptime here; SelectSelfFile2 below takes them in
                // the reverse order.
                flag = service.SelectFile2(args,uptime);
            }
            catch
            {
                flag = false;
            }
            return flag;
        }
          /// <summary>
        /// 判断升级条件是否满足
        /// </summary>
        /// <returns></returns>
        public static bool VifUpSelfDate(ref string uptime)
        {
            string appPath = Application.StartupPath;
            //读取上传客户端公司全称
            string args = ReadConfig();
            // The self-update log has a fixed file name instead of the DailyPath setting.
            // WriteConfig empties this file, which sends the next check back to the default time.
            string dailyPath = Path.GetFullPath(Path.Combine(appPath, "upSelfdaily.xml"));
            bool flag = false;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(dailyPath);
            XmlNode xroot = xmlDoc.SelectSingleNode("UpDaily");
            XmlNode xmlnode = xroot.LastChild;
            if (xmlnode != null)
            {
                uptime = xmlnode.Attributes["dateTime"].Value;
            }
            else
            {
                uptime = "2000-1-1";
            }
            try
            {
                UpDateClass.localhost.Service service = new localhost.Service();
                flag = service.SelectSelfFile2(uptime, args);
            }
            catch
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// 自身更新
        /// </summary>
        /// <param name="uptime"></param>
        public static void UpSelfDate(string uptime)
        {
            string appPath = Application.StartupPath;
            string dailyPath = Path.GetFullPath(Path.Combine(appPath, Settings.Default.DailyPath));
            string selfPath = Path.GetFullPath(Path.Combine(appPath, Settings.Default.ProgressPath));
            localhost.Service service = new localhost.Service();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(dailyPath);
            XmlNode xroot = xmlDoc.SelectSingleNode("UpDaily");
            XmlNode xmlnode = xroot.LastChild;

            // uptime is passed by ref, so the value the service writes back is the one later
            // handed to UpSelf.exe.
            byte[] package = service.UpDataSelfFile2(ref uptime, ReadConfig());
            
            // When the service returns null, nothing is written or unpacked, but UpSelf.exe is
            // still started with the same arguments.
            if (package != null)
            {
                XmlElement xe = xmlDoc.CreateElement("UpDate");
                xe.SetAttribute("dateTime", uptime);

                int j = xroot.ChildNodes.Count;
                Directory.CreateDirectory(selfPath + "\\temprar");
                FileStream fs = new FileStream(selfPath + "\\temprar" + "\\upda.rar", FileMode.Create, FileAccess.Write);
                // Unlike UpDateProg, this method leaves temprar and temp in place. UpSelf.exe is
                // given the path of the manifest unpacked into temp.
                fs.Write(package, 0, package.Length);
                fs.Close();
                Directory.CreateDirectory(selfPath + "\\temp");
                ZipClass.Zip.UnZip(selfPath + "\\temprar" + "\\upda.rar", selfPath + "\\temp");

                XmlDocument xmldoc1 = new XmlDocument();

                xmldoc1.Load(selfPath + "\\temp" + "\\up.xml");
                XmlNodeList x2 = xmldoc1.SelectSingleNode("Upfile").ChildNodes;

            }

            //3.调用自升级执行程序
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = "UpSelf.exe";
            info.Arguments = "\"" + uptime + "\"" + "  " + "\"" + selfPath+"\\temp"+"\\up.xml"+"\""+"  "+"\""+selfPath+"\"";
            info.WorkingDirectory = Application.StartupPath;
            Process.Start(info);
        }

        /// <summary>
        /// 将相对路径拼接到基础目录下，并确保结果仍位于该目录内
        /// </summary>
        private static string ResolveInside(string basePath, string relative)
        {
            // Trailing separators are trimmed and exactly one is added back. Base C:\app and
            // relative sub\a.dll give C:\app\sub\a.dll, which passes. ..\a.dll resolves to
            // C:\a.dll and is rejected, as is a sibling folder such as C:\app2.
            string root = Path.GetFullPath(basePath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(root + relative);
            // The comparison ignores case to match Windows path rules.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("更新文件路径无效：" + relative);
            return full;
        }

        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <returns></returns>
        private static string ReadConfig()
        {
            // The settings file is parsed as XML, so the result reflects its current contents,
            // including a ProgressName entry added by WriteConfig.
            string appPath = Application.StartupPath;
            string configPath = Path.Combine(appPath, "upgrade.exe.config");
            XmlDocument xmlDoc = new XmlDocument();
            //读取配置文件
            xmlDoc.Load(configPath);

            //获取上传公司质量登陆名称
            XmlNode xroot = xmlDoc.SelectSingleNode("configuration");
            XmlNode xnodesettings = xroot.SelectSingleNode("userSettings").SelectSingleNode("UpDateClass.Properties.Settings");
            XmlNodeList xlistsettings = xnodesettings.ChildNodes;
            string xstring = "";
            foreach (XmlNode xnode in xlistsettings)
            {
                // Each setting element must have a name attribute, and its first child holds the
                // value. A setting without a name attribute makes this line throw.
                if (xnode.Attributes["name"].Value == "ProgressName")
                {
                    xstring = xnode.ChildNodes[0].InnerText;
                }
            }

            // If ProgressName is A and the other settings hold B and C, the result is "A*全国*B*C".
            // Later values follow their order in the file.
            xstring = xstring + "*" + "全国";

            foreach (XmlNode xnode in xlistsettings)
            {
                // The two path settings and ProgressName are skipped; ProgressName was already
                // placed first.
                if (xnode.Attributes["name"].Value != "ProgressPath" && xnode.Attributes["name"].Value != "DailyPath" && xnode.Attributes["name"].Value != "ProgressName")
                {
                    xstring = xstring + "*" + xnode.ChildNodes[0].InnerText;
                }
            }
            return xstring;
        }
        /// <summary>
        /// 修改配置文件，自身升级
        /// </summary>
        public static void WriteConfig()
        {
            //将上传服务器修改为新地址
            string appPath = Application.StartupPath;
            string configPath = Path.Combine(appPath, "upgrade.exe.config");
            string filepath=Path.Combine(appPath,"upselftxt.txt");
            // upselftxt.txt holds the product name to store as ProgressName; it is read before the
            // config is changed.
            string progressName = File.ReadAllText(filepath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configPath);
            //修改上传服务器地址


            XmlNode xroot = xmlDoc.SelectSingleNode("configuration");
            XmlNode xnodeappset = xroot.SelectSingleNode("applicationSettings").SelectSingleNode("UpDateClass.Properties.Settings");

            // The last applicationSettings entry is renamed and keeps its value.
            XmlNode xnodeUrl = xnodeappset.LastChild;
            xnodeUrl.Attributes["name"].Value = "upgrade_localhost_Service";
            XmlNode xnodeset = xroot.SelectSingleNode("userSettings").SelectSingleNode("UpDateClass.Properties.Settings");
            XmlNodeList xlistnode=xnodeset.ChildNodes;
            bool ifexist = false;
            foreach (XmlNode xnode in xlistnode)
            {
                if (xnode.Attributes["name"].Value == "ProgressName")
                {
                    ifexist = true;
                    break;
                }
            }
            if (!ifexist)
            {
                // The clone copies the shape of the last user setting, so the new ProgressName
                // element has the same serializeAs and value layout.
                XmlNode xclone = xnodeset.LastChild.Clone();
                xclone.Attributes["name"].Value = "ProgressName";
                xclone.ChildNodes[0].InnerText = progressName;
                xnodeset.AppendChild(xclone);
            }
            // The marker file is deleted, so Program does not call this method again on the next
            // start.
            if (File.Exists(filepath))
                File.Delete(filepath);
            xmlDoc.Save(configPath);

            string selfdailyPath = Path.Combine(appPath, "upSelfdaily.xml");
            XmlDocument xmldoc2 = new XmlDocument();
            xmldoc2.Load(selfdailyPath);
            // RemoveAll clears both the children and the attributes of the document's last
            // top-level node. When that node is the UpDaily root, VifUpSelfDate next finds no
            // entry and falls back to its default time.
            XmlNode xroot2 = xmldoc2.LastChild;
            if (xroot2 != null)
            {
                xroot2.RemoveAll();
                xmldoc2.Save(selfdailyPath);
            }
           
        }
        public static void ReplaceSelf(string upSelfRep)
        {
            string path = Application.StartupPath;
            string upself = Path.Combine(path, "UpSelf.exe");
            // The old UpSelf.exe is deleted first because File.Copy without overwrite throws when
            // the target exists. The replacement is removed last, so Program does not repeat this
            // swap on the next start.
            File.Delete(upself);
            File.Copy( upSelfRep,upself );
            File.Delete(upSelfRep);
        }

    }
}

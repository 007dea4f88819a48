/*
 * Entry point that reports its outcome as an exit code. It first completes a pending self-update:
 * the config is rewritten when upselftxt.txt exists, and UpSelf.exe is swapped when UpSelfRep.exe
 * exists. With /u it runs a self-update if one is available, otherwise a regular update. For a
 * regular update it may stop and then restart the program named by /r. Without /u it only checks.
 * It returns 2 after an update is started or completed, 1 when a check finds any update, and 0
 * otherwise.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using UpDateClass.Properties;
using UpDateClass;
using System.Diagnostics;
namespace WindowsApplication1
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>

        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string uptime = "";
            string path1 = Application.StartupPath;
            string filepath=Path.Combine(path1,"upselftxt.txt");
            if (File.Exists(filepath))
            {

                UpDateClass.Update.WriteConfig();

            }

            Hashtable hash = new Hashtable();
            //将主程序中传来的参数转换为Hashtable中
            for (int i = 0; i < args.Length; i++)
            {
                // "/r=C:\App\Main.exe" gives key /r with the path as its value, and "/u" gives key
                // /u with an empty value. Only the text between the first and second '=' is kept.
                // Repeating an argument makes Hashtable.Add throw.
                if (args[i].IndexOf('=') != -1)
                    hash.Add(args[i].Split('=')[0], args[i].Split('=')[1]);
                else
                    hash.Add(args[i], "");
            }
           

            //3.删掉补丁替换文件UpSelfRep.exe
            //4.看替换文件存在否
            string patchfilePath = Path.Combine(path1, "UpSelfRep.exe");
            if (File.Exists(patchfilePath))
            {
                UpDateClass.Update.ReplaceSelf(patchfilePath);
            }
           //处理传入参数
            #region 判断自身更新条件是否满足
            if (hash.ContainsKey("/u"))
            {
                //1.判断自身更新是否满足
                if (UpDateClass.Update.VifUpSelfDate(ref uptime))
                {
                    //自身更新
                    UpDateClass.Update.UpSelfDate(uptime);
                    // Exit code 2 is returned once UpSelf.exe has been started, without waiting
                    // for it.
                    return 2;

                }
                else
                {
                    bool flag = UpDateClass.Update.VifUpDate(ref uptime);
                    if (flag)
                    {
                        if (hash.ContainsKey("/r"))
                        {
                            // The first process whose name equals the /r file name without its
                            // extension, ignoring case, is killed so its files can be replaced.
                            // C:\App\Main.exe matches the process main.
                            if (File.Exists((string)hash["/r"]))
                            {
                                Process[] pro1 = Process.GetProcesses();
                                string str = Path.GetFileNameWithoutExtension((string)hash["/r"]).ToLower();
                                foreach (Process item in pro1)
                                {
                                    if (item.ProcessName.ToLower() == str)
                                    {
                                        item.Kill();
                                        break;
                                    }
                                }
                            }
                        }
                        else if (Settings.Default.Version == "Cost1.0")
                        {
                            // Without /r, and only when the Version setting equals "Cost1.0", the
                            // first process named cmstf is killed.
                            Process[] pro1 = Process.GetProcesses();


                            foreach (Process item in pro1)
                            {
                                if (item.ProcessName.ToLower() == "cmstf")
                                {
                                    item.Kill();
                                    break;
                                }
                            }
                        }
                        // A null result means the copy or logging step failed, giving 0. On
                        // success, the /r program is restarted if its file exists, and the code is
                        // 2.
                        string updatereslt1 = UpDateClass.Update.UpDateProg(uptime);
                        if (updatereslt1 != null)
                        {
                            if (hash.ContainsKey("/r"))
                            {
                                if (File.Exists((string)hash["/r"]))
                                {
                                    Process.Start((string)hash["/r"]);
                                }
                            }
                            return 2;
                        }
                        else
                            return 0;
                    }
                    return 0;
                }
            }
        

            else
            {

                // Both checks run even when the first is true. The second overwrites uptime, which
                // is not used afterwards.
                bool flag1 = UpDateClass.Update.VifUpDate(ref uptime);
                bool flag2 = UpDateClass.Update.VifUpSelfDate(ref uptime);
                if (flag1 == true || flag2 == true)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            #endregion
        }
    }
}

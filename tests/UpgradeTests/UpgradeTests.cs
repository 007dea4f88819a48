/*
 * Runs the built upgrade.exe under mono from a temporary copy of its output, against the update
 * server stub, and checks exit codes and the files it leaves behind. The constructor copies the
 * binaries, logs and UpSelf stub into temp/app and points the config at this instance's port.
 * Package builds a zip in the layout the server reads, Serve starts the server, and Run launches
 * upgrade.exe and presses Return until it exits. Dispose kills the server and deletes the whole
 * temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

// 按用户的方式运行构建好的 upgrade.exe：临时目录中的一份输出，mono、MONO_IOMAP=all，对着更新服务器替身
public class UpgradeTests : IDisposable
{
    static readonly string Root = FindRoot();
    /// <summary>
    /// The parent of the test binary folder, so bin/Debug/net8.0 gives "Debug"; Output uses it to
    /// find the net48 builds of the same configuration.
    /// </summary>
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder and port.
    /// </summary>
    readonly string temp = Directory.CreateTempSubdirectory("upgrade").FullName;
    readonly string app, packages;
    readonly int port = FreePort();
    Process server;

    public UpgradeTests()
    {
        app = Path.Combine(temp, "app");
        packages = Path.Combine(temp, "updates");
        Directory.CreateDirectory(app);
        foreach (string name in new[] { "upgrade.exe", "upgrade.exe.config", "UpDateClass.dll", "ZipClass.dll" })
            File.Copy(Path.Combine(Output("src/WindowsApplication1"), name), Path.Combine(app, name));
        foreach (string name in new[] { "upDaily.xml", "upSelfdaily.xml" })
            File.Copy(Path.Combine(Root, "src/WindowsApplication1", name), Path.Combine(app, name));
        File.Copy(Path.Combine(Output("stubs/UpSelf"), "UpSelf.exe"), Path.Combine(app, "UpSelf.exe"));
        // The shipped config targets port 8080; rewriting it sends upgrade.exe to this test's
        // server.
        Edit("upgrade.exe.config", s => s.Replace("http://localhost:8080/", $"http://localhost:{port}/"));
    }

    public void Dispose()
    {
        // Only set when the test called Serve.
        if (server != null) { server.Kill(); server.WaitForExit(); }
        Directory.Delete(temp, true);
    }

    [Fact]
    public void CheckAnswersWhetherADailyPackageIsNewer()
    {
        Package("daily", "2026-1-2", ("", "cmstf.exe", "新"));
        // With no server running the check returns 0.
        Assert.Equal(0, Run());
        Serve();
        // The 2026-1-2 package is newer than the log, so the check returns 1.
        Assert.Equal(1, Run());
        // A log date of 2026-2-1 is later than the package, so the server finds nothing newer.
        File.WriteAllText(Path.Combine(app, "upDaily.xml"), "<UpDaily><UpDate dateTime=\"2026-2-1\" /></UpDaily>");
        Assert.Equal(0, Run());
    }

    [Fact]
    public void DailyUpdateReplacesFilesLogsThemAndRestartsTheProgram()
    {
        File.WriteAllText(Path.Combine(app, "cmstf.exe"), "旧");
        File.WriteAllText(Path.Combine(app, "prog.sh"), "#!/bin/sh\necho started > started.txt\n");
        // 0b111_101_101 is mode 0755 (rwxr-xr-x), so prog.sh can be started as the restarted
        // program.
        File.SetUnixFileMode(Path.Combine(app, "prog.sh"), (UnixFileMode)0b111_101_101);
        // The backslash path is expected to land at lib/sub/a.dll.
        Package("daily", "2026-1-2", ("", "cmstf.exe", "新"), ("lib\\sub", "a.dll", "库"));
        Serve();

        Assert.Equal(2, Run("/u", "/r=prog.sh"));
        Assert.Equal("新", Read("cmstf.exe"));
        Assert.Equal("库", Read("lib/sub/a.dll"));
        XElement update = Assert.Single(XDocument.Load(Path.Combine(app, "upDaily.xml")).Root.Elements("UpDate"));
        Assert.Equal(new[] { "cmstf.exe", "a.dll" }, update.Elements("UpdateFile").Select(e => (string)e.Attribute("FileName")));
        Assert.False(Directory.Exists(Path.Combine(app, "temp")) || Directory.Exists(Path.Combine(app, "temprar")));
        Assert.True(Eventually(() => File.Exists(Path.Combine(app, "started.txt"))));
        // The log now holds 2026-1-2, so a second update finds nothing newer and returns 0.
        Assert.Equal(0, Run("/u"));
    }

    [Fact]
    public void DailyUpdateRefusesAPathThatLeavesTheProductFolder()
    {
        // From app, "..\.." points above temp into the system temp folder, which the assertions
        // below search.
        Package("daily", "2026-1-2", ("..\\..", "escaped.txt", "外"));
        Serve();
        string daily = Read("upDaily.xml");

        Assert.Equal(0, Run("/u"));
        Assert.Empty(Directory.GetFiles(temp, "escaped.txt", SearchOption.AllDirectories));
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "escaped.txt")));
        // An unchanged log means the refused update was not recorded.
        Assert.Equal(daily, Read("upDaily.xml"));
    }

    [Fact]
    public void SelfUpdateHandsThePackageToUpSelf()
    {
        Package("self", "2026-3-4", ("lib", "self.dll", "自身"));
        Serve();
        // 上次留下的更大的旧包不应残留在新包之后
        Directory.CreateDirectory(Path.Combine(app, "temprar"));
        // 5000 uncompressed three-byte UTF-8 characters keep this archive far larger than the new
        // package.
        using (ZipArchive old = ZipFile.Open(Path.Combine(app, "temprar", "upda.rar"), ZipArchiveMode.Create))
        using (var writer = new StreamWriter(old.CreateEntry("old", CompressionLevel.NoCompression).Open())) writer.Write(new string('旧', 5000));

        Assert.Equal(2, Run("/u"));
        // UpSelf runs after upgrade.exe exits, so the test waits for it to delete temprar.
        Assert.True(Eventually(() => !Directory.Exists(Path.Combine(app, "temprar"))));
        Assert.Contains("dateTime=\"2026-3-4\"", Read("upSelfdaily.xml"));
        Assert.Equal("自身", Read("lib/self.dll"));
    }

    [Fact]
    public void FinishingASelfUpdateRestoresTheProductNameAndEmptiesTheSelfLog()
    {
        // Renaming the setting forces its value to come back from upselftxt.txt.
        Edit("upgrade.exe.config", s => s.Replace("<setting name=\"ProgressName\"", "<setting name=\"Removed\""));
        File.WriteAllText(Path.Combine(app, "upselftxt.txt"), "Cost");
        File.WriteAllText(Path.Combine(app, "upSelfdaily.xml"), "<UpDaily><UpDate dateTime=\"2026-3-4\" /></UpDaily>");

        Assert.Equal(0, Run());
        // Single demands that userSettings hold exactly one settings section.
        XElement user = XDocument.Load(Path.Combine(app, "upgrade.exe.config")).Root.Element("userSettings").Elements().Single();
        Assert.Equal("Cost", user.Elements("setting").Single(e => (string)e.Attribute("name") == "ProgressName").Element("value").Value);
        Assert.False(File.Exists(Path.Combine(app, "upselftxt.txt")));
        Assert.Empty(XDocument.Load(Path.Combine(app, "upSelfdaily.xml")).Root.Nodes());
    }

    [Fact]
    public void UpSelfRepReplacesUpSelf()
    {
        // Only the copy is checked, so plain text stands in for the executable.
        File.WriteAllText(Path.Combine(app, "UpSelfRep.exe"), "新版");

        Assert.Equal(0, Run());
        Assert.Equal("新版", Read("UpSelf.exe"));
        Assert.False(File.Exists(Path.Combine(app, "UpSelfRep.exe")));
    }

    string Read(string name) => File.ReadAllText(Path.Combine(app, name));

    void Edit(string name, Func<string, string> change) => File.WriteAllText(Path.Combine(app, name), change(Read(name)));

    /// <summary>
    /// Writes packages/Cost/kind/date.zip; each file becomes entry f0, f1 and so on, and up.xml
    /// maps each TempName back to its FilePath and FileName.
    /// </summary>
    void Package(string kind, string date, params (string path, string name, string text)[] files)
    {
        string dir = Path.Combine(packages, "Cost", kind);
        Directory.CreateDirectory(dir);
        using ZipArchive zip = ZipFile.Open(Path.Combine(dir, date + ".zip"), ZipArchiveMode.Create);
        var list = new XElement("Upfile");
        for (int i = 0; i < files.Length; i++)
        {
            list.Add(new XElement("File", new XAttribute("FilePath", files[i].path), new XAttribute("FileName", files[i].name), new XAttribute("TempName", "f" + i)));
            using (var writer = new StreamWriter(zip.CreateEntry("f" + i).Open())) writer.Write(files[i].text);
        }
        using (Stream stream = zip.CreateEntry("up.xml").Open()) list.Save(stream);
    }

    void Serve()
    {
        // The server's arguments are the URL prefix and the package folder.
        server = Mono(Path.Combine(Output("stubs/UpdateServer"), "UpdateServer.exe"), temp, $"http://localhost:{port}/", packages);
        // Polls until a TCP connection succeeds, so requests are not sent before the listener
        // starts.
        Assert.True(Eventually(() => { try { new TcpClient("localhost", port).Dispose(); return true; } catch (SocketException) { return false; } }));
    }

    // 运行 upgrade.exe；消息框（更新完成！或错误）用 xdotool 按回车关闭
    int Run(params string[] args)
    {
        using Process process = Mono(Path.Combine(app, "upgrade.exe"), app, args);
        // Up to 240 waits of 500 ms, about two minutes; from the third wait on, Return is pressed
        // every half second.
        for (int i = 0; i < 240 && !process.WaitForExit(500); i++)
            if (i > 1) Process.Start("xdotool", "key Return").WaitForExit();
        // Killing before failing stops a hung upgrade.exe from outliving the test.
        if (!process.HasExited) { process.Kill(); Assert.Fail("upgrade.exe 未结束"); }
        return process.ExitCode;
    }

    static Process Mono(string exe, string dir, params string[] args)
    {
        var info = new ProcessStartInfo("mono") { WorkingDirectory = dir };
        info.ArgumentList.Add(exe);
        foreach (string arg in args) info.ArgumentList.Add(arg);
        // Lets mono treat backslashes as separators and match file names without regard to case.
        info.Environment["MONO_IOMAP"] = "all";
        return Process.Start(info);
    }

    static bool Eventually(Func<bool> condition)
    {
        // Up to 100 checks 200 ms apart, about 20 seconds, then one last check decides.
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(200);
        return condition();
    }

    /// <summary>
    /// For example Root/src/WindowsApplication1/bin/Debug/net48.
    /// </summary>
    static string Output(string project) => Path.Combine(Root, project, "bin", Configuration, "net48");

    static int FreePort()
    {
        // Port 0 makes the system pick a free loopback port, which is read and then released.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static string FindRoot()
    {
        // Walks up from the test binaries to the folder holding upgrade.slnx.
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "upgrade.slnx"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }
}

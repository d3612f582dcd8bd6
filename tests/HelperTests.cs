using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace VOWHelper.Tests
{
    /// <summary>
    /// Runs the tests in the order they are written: the one helper of this process starts
    /// before the first and closes in the last.
    /// </summary>
    public class WrittenOrder : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.ToRuntimeMethod().MetadataToken);
        }
    }

    /// <summary>
    /// The helper, started by the program's own Main in the fresh HOME that the test command
    /// gives, beside the VOW server stand-in from stubs/ on a loopback port. Its pipe name is
    /// fixed, so one helper serves this whole process.
    /// </summary>
    public class Helper : IDisposable
    {
        public const string KeyPath = @"HKEY_CURRENT_USER\Software\Sample Vendor\VOWHelper";
        public const string Token = "t0ken";
        public static readonly string Home = Environment.GetEnvironmentVariable("HOME");
        public static readonly string Vow = Path.Combine(Home, "VOW");
        public static readonly string ServerFiles = Path.Combine(Home, "server");
        public static readonly string ExplorerLog = Path.Combine(Home, "explorer.log");
        public static readonly string Kept = Path.Combine("Company", "7", "kept.txt");
        public readonly int Port;
        public readonly Thread UiThread;
        public Form1 Form;
        private readonly List<string> serverLog = new List<string>();
        private readonly Process server;

        public Helper()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The state the helper starts on: a server name but no token in the registry, a row
            // in the files table, and a file older than three days beside a new one.
            Registry.SetValue(KeyPath, "ServerName", "localhost:" + Port);
            DbAccess.Instance.InitialiseDb();
            DbAccess.Instance.ExecuteSQLWithParams("insert into files (path, uuid) values (@path, @uuid)",
                new Dictionary<string, object> { { "@path", Kept }, { "@uuid", "kept-uuid" } });
            PutFile(Path.Combine(Vow, Kept), "kept");
            PutFile(Path.Combine(Vow, "Sales", "8", "new.txt"), "new");
            PutFile(Path.Combine(Vow, "Sales", "9", "old.txt"), "old");
            File.SetLastWriteTime(Path.Combine(Vow, "Sales", "9", "old.txt"), DateTime.Now.AddDays(-4));

            // The Explorer stand-in on PATH, its output kept in a file.
            string repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Helper).Assembly.Location), "../../../.."));
            PutFile(Path.Combine(Home, "bin", "explorer.exe"), "#!/bin/sh\nexec '" + repo + "/stubs/explorer.exe' \"$@\" >> '" + ExplorerLog + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(Home, "bin", "explorer.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Home, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));

            server = Process.Start(new ProcessStartInfo("python3", "\"" + repo + "/stubs/vow_server.py\" " + Port + " \"" + ServerFiles + "\" " + Token)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            server.OutputDataReceived += (sender, e) => { lock (serverLog) serverLog.Add(e.Data ?? ""); };
            server.BeginOutputReadLine();
            WaitFor(() => ServerLogged("VOW server stand-in") != null);

            UiThread = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.Start();
            WaitFor(() => (Form = Application.OpenForms.OfType<Form1>().FirstOrDefault()) != null && Form.IsHandleCreated);
        }

        public static void PutFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(30))
                {
                    throw new TimeoutException("waited 30 s");
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>The first line the server printed that holds the text, or null.</summary>
        public string ServerLogged(string text)
        {
            lock (serverLog)
            {
                return serverLog.FirstOrDefault(line => line.Contains(text));
            }
        }

        public T OnUi<T>(Func<T> function)
        {
            return (T)Form.Invoke(function);
        }

        public string Text(string control)
        {
            return OnUi(() => Form.Controls.Find(control, true)[0].Text);
        }

        public void Type(string control, string text)
        {
            OnUi(() => Form.Controls.Find(control, true)[0].Text = text);
        }

        public string[] Rows()
        {
            return OnUi(() => ((DataGridView)Form.Controls.Find("dataGridView", true)[0]).Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value.ToString()).ToArray());
        }

        public List<string> FilesTable()
        {
            var rows = new List<string>();
            var reader = DbAccess.Instance.ExecuteQuery("select * from files");
            while (reader.Read())
            {
                rows.Add(reader.GetString(0) + " " + reader.GetString(1));
            }
            return rows;
        }

        /// <summary>As a second start of the program does, with the request or with none.</summary>
        public void Request(params string[] request)
        {
            typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { request });
        }

        /// <summary>Puts the file on the server, opens it with the request, and edits it.</summary>
        public void OpenAndEdit(string path, string request)
        {
            PutFile(Path.Combine(ServerFiles, path), "original");
            Request(request);
            WaitFor(() => Rows().Contains(path));
            File.WriteAllText(Path.Combine(Vow, path), "edited");
        }

        /// <summary>Clicks the column with a wrong token and answers the refusal: the row and the edited file stay.</summary>
        public void ClickRefused(int column, string path)
        {
            Type("userToken", "wrong");
            Click(column, path);
            Answer(DialogResult.Yes);
            Answer(DialogResult.OK);
            Assert.Contains(path, Rows());
            Assert.Equal("edited", File.ReadAllText(Path.Combine(Vow, path)));
            Type("userToken", Token);
        }

        /// <summary>Clicks a cell of the row that shows the path, as the grid does.</summary>
        public void Click(int column, string path)
        {
            var grid = (DataGridView)Form.Controls.Find("dataGridView", true)[0];
            var cellClick = typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance);
            int row = Array.IndexOf(Rows(), path);
            Form.BeginInvoke(new Action(() => cellClick.Invoke(grid, new object[] { new DataGridViewCellEventArgs(column, row) })));
        }

        /// <summary>Answers the message box that opens next, and waits until it has gone.</summary>
        public void Answer(DialogResult answer)
        {
            Form box = null;
            WaitFor(() => (box = OnUi(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is Form1) && !(f is UploadProgress) && f.Visible))) != null);
            OnUi(() => box.DialogResult = answer);
            WaitFor(() => !OnUi(() => box.Visible));
        }

        public void Dispose()
        {
            // A closed helper's listener has stopped; an open one stops when it closes.
            if (!Form.IsDisposed)
            {
                OnUi(() => { Form.Close(); return 0; });
            }
            server.Kill();
        }
    }

    [TestCaseOrderer("VOWHelper.Tests.WrittenOrder", "VOWHelper.Tests")]
    public class HelperTests : IClassFixture<Helper>
    {
        private readonly Helper helper;

        public HelperTests(Helper helper)
        {
            this.helper = helper;
        }

        [Fact]
        public void StartMakesTheFoldersRestoresTheSettingsAndFillsTheGrid()
        {
            foreach (var folder in new[] { "Valuations", "Sales", "Company" })
            {
                Assert.True(Directory.Exists(Path.Combine(Helper.Vow, folder)), folder);
            }
            Assert.Equal("localhost:" + helper.Port, helper.Text("serverName"));
            Assert.Equal("", helper.Text("userToken"));
            Assert.Equal(new[] { Helper.Kept }, helper.Rows());
        }

        [Fact]
        public void StartDeletesFilesOlderThanThreeDaysAndPrunesFoldersLeftEmpty()
        {
            Assert.True(File.Exists(Path.Combine(Helper.Vow, "Sales", "8", "new.txt")));
            Assert.False(Directory.Exists(Path.Combine(Helper.Vow, "Sales", "9")));
        }

        [Fact]
        public void TypingInTheBoxesSavesBothToTheRegistry()
        {
            // The restore at start wrote nothing back: the token it found missing stays missing.
            Assert.Null(Registry.GetValue(Helper.KeyPath, "UserToken", null));

            helper.Type("userToken", Helper.Token);
            helper.Type("serverName", "vow.test");
            Assert.Equal(Helper.Token, Registry.GetValue(Helper.KeyPath, "UserToken", null));
            Assert.Equal("vow.test", Registry.GetValue(Helper.KeyPath, "ServerName", null));
            helper.Type("serverName", "localhost:" + helper.Port);
        }

        [Fact]
        public void OpenRequestDownloadsEachFileAndPutsTheOneToEditOnTheGrid()
        {
            string report = Path.Combine("Valuations", "42", "report.docx");
            string photo = Path.Combine("Valuations", "42", "photo.jpg");
            Helper.PutFile(Path.Combine(Helper.ServerFiles, report), "report");
            Helper.PutFile(Path.Combine(Helper.ServerFiles, photo), "photo");

            helper.Request("type=jobs,fid=42,e:report.docx,a:photo.jpg");
            Helper.WaitFor(() => helper.Rows().Contains(report) && File.Exists(Path.Combine(Helper.Vow, photo)));
            Assert.Equal("report", File.ReadAllText(Path.Combine(Helper.Vow, report)));
            Assert.Equal("photo", File.ReadAllText(Path.Combine(Helper.Vow, photo)));
            string uuid = helper.ServerLogged("locked Valuations/42/report.docx as ").Split(' ').Last();
            Assert.Contains(report + " " + uuid, helper.FilesTable());
            Assert.DoesNotContain(photo, helper.Rows());
            Assert.DoesNotContain(helper.FilesTable(), row => row.StartsWith(photo));

            // A request whose id or file name would leave the temp files folder is only logged.
            // Each waits for the one before: the listener drops a request that comes while it
            // is still reading the last.
            helper.Request("type=jobs,fid=..,e:report.docx");
            Helper.WaitFor(() => helper.Text("activityLog").Contains("Ignoring request for \"Valuations\\..\""));
            helper.Request("type=jobs,fid=42,a:../../../photo.jpg");
            Helper.WaitFor(() => helper.Text("activityLog").Contains("Ignoring \"../../../photo.jpg\""));
            Assert.False(File.Exists(Path.Combine(Helper.Home, "photo.jpg")));

            // A start with no request, and requests short of a field, leave the listener serving.
            // The empty start gives no log line to wait for, so a second lets its pipe close.
            helper.Request();
            Thread.Sleep(1000);
            foreach (var request in new[] { "type=jobs", "type=jobs,fid=,e" })
            {
                helper.Request(request);
                Helper.WaitFor(() => helper.Text("activityLog").Contains("Ignoring request \"" + request + "\""));
            }

            // Opening a file that is on the grid again keeps its row in the files table with the new lock's uuid.
            Helper.PutFile(Path.Combine(Helper.ServerFiles, Helper.Kept), "kept");
            helper.Request("type=,fid=7,e:kept.txt");
            Helper.WaitFor(() => helper.ServerLogged("locked Company/7/kept.txt as ") != null);
            uuid = helper.ServerLogged("locked Company/7/kept.txt as ").Split(' ').Last();
            Helper.WaitFor(() => helper.FilesTable().Contains(Helper.Kept + " " + uuid));
        }

        [Fact]
        public void SendBackReplacesTheFileOnTheServerUnlocksItAndRemovesTheLocalCopy()
        {
            string deed = Path.Combine("Sales", "5", "deed.txt");
            helper.OpenAndEdit(deed, "type=sales,fid=5,e:deed.txt");

            // A non-OK answer, here to a wrong token, keeps the local file and the row.
            helper.ClickRefused(1, deed);
            Assert.Equal("original", File.ReadAllText(Path.Combine(Helper.ServerFiles, deed)));

            helper.Click(1, deed);
            helper.Answer(DialogResult.Yes);
            Helper.WaitFor(() => !helper.Rows().Contains(deed));
            Assert.Equal("edited", File.ReadAllText(Path.Combine(Helper.ServerFiles, deed)));
            Assert.NotNull(helper.ServerLogged("unlocked Sales/5/deed.txt"));
            Assert.DoesNotContain(helper.FilesTable(), row => row.StartsWith(deed));
            Assert.False(Directory.Exists(Path.Combine(Helper.Vow, "Sales", "5")));
        }

        [Fact]
        public void DiscardUnlocksWithoutUploadingAndRemovesTheLocalCopy()
        {
            string memo = Path.Combine("Company", "3", "memo.txt");
            helper.OpenAndEdit(memo, "type=,fid=3,e:memo.txt");

            // A non-OK answer to the unlock keeps the local file and the row.
            helper.ClickRefused(4, memo);
            helper.Click(4, memo);
            helper.Answer(DialogResult.Yes);
            Helper.WaitFor(() => !helper.Rows().Contains(memo));
            Assert.NotNull(helper.ServerLogged("unlocked Company/3/memo.txt"));
            Assert.Equal("original", File.ReadAllText(Path.Combine(Helper.ServerFiles, memo)));
            Assert.False(File.Exists(Path.Combine(Helper.Vow, memo)));
            Assert.DoesNotContain(helper.FilesTable(), row => row.StartsWith(memo));
        }

        [Fact]
        public void BrowseButtonAndColumnOpenTheirFoldersInExplorer()
        {
            helper.OnUi(() => { ((Button)helper.Form.Controls.Find("browse", true)[0]).PerformClick(); return 0; });
            helper.Click(3, Helper.Kept);
            string folder = Path.Combine(Helper.Vow, "Company", "7");
            Helper.WaitFor(() => File.Exists(Helper.ExplorerLog) && File.ReadAllText(Helper.ExplorerLog).Contains("explorer.exe: " + folder + "\n"));
            Assert.Contains("explorer.exe: " + Helper.Vow + "\n", File.ReadAllText(Helper.ExplorerLog));
        }

        [Fact]
        public void ClosingTheFormStopsThePipeListener()
        {
            helper.OnUi(() => { helper.Form.Close(); return 0; });
            Assert.True(helper.UiThread.Join(10000));
            var pipeClient = new NamedPipeClientStream(".", "vow-edit-pipe", PipeDirection.InOut);
            Assert.Throws<TimeoutException>(() => pipeClient.Connect(1000));
        }
    }
}

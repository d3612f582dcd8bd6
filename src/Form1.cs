/*
 * Keeps local working copies of server attachments for one desktop user. A background thread
 * listens on a single-instance named pipe for "open" requests. It checks that each requested path
 * stays under the temp files folder and starts one downloader thread per file. addFileUuid records
 * each downloaded path with its uuid. Tracked files live in a path-to-uuid dictionary, a grid and
 * a local files table, all updated under one mutex. From the grid the user sends a file back
 * (upload, then unlock) or discards it (unlock only); either way its local copy and records are
 * then removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MimeTypes;

namespace VOWHelper
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs ServerThread for the life of the form. It is started near the end of construction
        /// and ends once appExiting is set and the pipe loop wakes.
        /// </summary>
        Thread serverThread;
        /// <summary>
        /// Registry key holding the saved token and server name. The constructor reads it and
        /// saveChanges writes it.
        /// </summary>
        private static string keyPath = @"HKEY_CURRENT_USER\Software\Sample Vendor\VOWHelper";
        /// <summary>
        /// Base URL for all attachment calls, built once in the constructor from the server name.
        /// Editing the server box later changes the saved value but not this field.
        /// </summary>
        private string _endPoint;
        /// <summary>
        /// True while the constructor restores saved values, so the TextChanged events fired by
        /// that restore don't write the same values straight back to the registry.
        /// </summary>
        private bool loading = true;

        /// <summary>
        /// Static so the static ServerThread can read it. Form1_FormClosing sets it just before
        /// sending "stop" to wake the pipe loop.
        /// </summary>
        private static bool appExiting = false;

        private class RowData
        {
            public string File { get; set; }
            public string Save { get; set; }
        }

        /// <summary>
        /// State kept per edited file, keyed by its path relative to the temp files folder.
        /// </summary>
        private struct WatchedFileInfo
        {
            /// <summary>
            /// Server-side identifier used in the replace and helperunlock URLs and stored
            /// alongside the path in the files table.
            /// </summary>
            public string uuid;
            public bool requiresUpload;
        }
        /// <summary>
        /// Keys are relative paths such as Valuations\123\a.docx, the same strings shown in the
        /// grid's first column and stored in the files table. Guarded by _infoMutex because UI
        /// handlers read and write it, and so does addFileUuid, which marshals only its grid sync
        /// to the UI thread.
        /// </summary>
        private Dictionary<string, WatchedFileInfo> _fileInfos = new Dictionary<string, WatchedFileInfo>();

        /// <summary>
        /// Unnamed mutex guarding _fileInfos, created on first construction and shared by every
        /// instance of the form.
        /// </summary>
        private static Mutex _infoMutex = null;

        /// <summary>
        /// One shared client for every upload and unlock call, accepting gzip or deflate encoded
        /// replies.
        /// </summary>
        private static HttpClient _client = new HttpClient(
            new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip |
                                 System.Net.DecompressionMethods.Deflate
            });

        /// <summary>
        /// Current text of the server box, which may differ from the value _endPoint was built
        /// from.
        /// </summary>
        public string ServerName
        {
            get
            {
                return this.serverName.Text;
            }
        }

        /// <summary>
        /// Current text of the token box, appended as the token query parameter in every attachment
        /// URL.
        /// </summary>
        public string Token
        {
            get
            {
                return this.userToken.Text;
            }
        }


        public Form1()
        {
            // The mutex must exist before SyncDbToDataGrid and the pipe thread use it, so it is
            // created first.
            if (_infoMutex == null)
                _infoMutex = new Mutex(false);

            // The database is initialised before SyncDbToDataGrid reads the files table at the end
            // of construction.
            DbAccess.Instance.InitialiseDb();

            InitializeComponent();

            // The title shows the entry assembly's version, replacing the designer's plain title.
            this.Text = $"VOW attachment helper v{System.Reflection.Assembly.GetEntryAssembly().GetName().Version}";

            // Set defaults and restore persisted values
            string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Temp files live under the user's Documents folder, with one subfolder per entity
            // type. The pipe thread resolves requests under Valuations, Sales or Company here.
            string fileStore = Path.Combine(documentsFolder, "VOW");
            this.fileLocation.Text = fileStore;
            var valuationFileStore = Path.Combine(fileStore, "Valuations");
            var salesFileStore = Path.Combine(fileStore, "Sales");
            var companyFileStore = Path.Combine(fileStore, "Company");
            // Existing folders are left alone and missing ones are created, so the file store and
            // its three category folders exist before cleanup and downloads.
            string[] storePaths = { fileStore, valuationFileStore, salesFileStore, companyFileStore };
            foreach (var storePath in storePaths)
            {
                if (!Directory.Exists(storePath))
                {
                    Directory.CreateDirectory(storePath);
                }
            }

            // GetValue returns the default "" when the value is missing and null when the key
            // itself doesn't exist, hence the null check below.
            string _token = (string)Microsoft.Win32.Registry.GetValue(keyPath, "UserToken", "");
            this.userToken.Text = (_token == null ? "" : _token);
            string _server = (string)Microsoft.Win32.Registry.GetValue(keyPath, "ServerName", "");
            // An empty or missing saved server falls back to a built-in host name.
            if (_server == null || _server == "")
            {
                _server = "vow-server.example";
            }
            serverName.Text = _server;
            // Cleared only after both boxes are filled, so restoring them triggers no registry
            // writes.
            loading = false;
            // Every request goes over HTTPS to this host.
            _endPoint = "https://" + _server;

            // The pipe listener starts before old files are pruned and the grid is filled, so an
            // open request may arrive while those steps run.
            serverThread = new Thread(new ParameterizedThreadStart(ServerThread));
            serverThread.Start(this);

            // Files older than three days are pruned first, then the dictionary and grid are
            // filled from the files table.
            this.CleanUpOldFiles();
            this.SyncDbToDataGrid();
        }

        public string getFileLocation()
        {
            return this.fileLocation.Text;
        }

        public void appendStatusText(string text)
        {
            // Invoke runs this method again on the UI thread and waits for it, so callers on other
            // threads can log directly.
            if (activityLog.InvokeRequired)
            {
                activityLog.Invoke(new Action<string>(appendStatusText), new object[] { text });
                return;
            }

            // Each line is prefixed with the local time as day, abbreviated month, four-digit year
            // and 24-hour time.
            var timestamp = System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss");
            activityLog.AppendText(timestamp + ": " + text + "\r\n");
        }

        public void BringWindowToFront()
        {
            // Called from the pipe thread when an open request arrives. Invoke marshals to the UI
            // thread, where a minimised window is restored and activated.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(BringWindowToFront));
                return;
            }

            WindowState = System.Windows.Forms.FormWindowState.Normal;
            this.Activate();
        }

        private void saveChanges()
        {
            // Skips writes while the constructor restores saved values.
            if (this.loading)
            {
                return;
            }

            // Both values are written on every keystroke in either box; SetValue creates the key
            // if it doesn't exist.
            Microsoft.Win32.Registry.SetValue(keyPath, "ServerName", serverName.Text);
            Microsoft.Win32.Registry.SetValue(keyPath, "UserToken", userToken.Text);
        }

        private void browse_Click(object sender, EventArgs e)
        {
            // Opens the temp files folder in Explorer.
            Process.Start("explorer.exe", this.fileLocation.Text);
        }

        private void userToken_TextChanged(object sender, EventArgs e)
        {
            saveChanges();
        }

        private void serverName_TextChanged(object sender, EventArgs e)
        {
            saveChanges();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Set before the pipe write, so when the listener wakes with "stop" its loop condition
            // sees it and the loop ends.
            appExiting = true;
            // Connects to this form's own listener. ServerThread blocks in WaitForConnection until
            // a client arrives, so this connection is what lets it exit.
            NamedPipeClientStream pipeClient =
                       new NamedPipeClientStream(".", "vow-edit-pipe",
                           PipeDirection.InOut,
                           PipeOptions.None,
                           TokenImpersonationLevel.Impersonation);
            pipeClient.Connect();
            StreamString ss = new StreamString(pipeClient);
            ss.WriteString("stop");
            pipeClient.Close();
        }

        private async void dataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on the header row report row -1 and are ignored.
            if (e.RowIndex < 0)
            {
                return;
            }

            // Send back
            if (e.ColumnIndex == 1)
            {
                // Column indexes follow the designer order: 0 file name, 1 send back, 2 edit, 3
                // browse, 4 discard. Cell 0 holds the path relative to the temp files folder.
                string fileName = dataGridView.Rows[e.RowIndex].Cells[0].Value.ToString();
                string text = "This will:\n\n* send \"{0}\" back to VOW,\n* UNLOCK IT in VOW, and\n* DELETE any associated attachments from your computer.\n\nAre you sure you want to continue?";
                string question = String.Format(text, fileName);

                // The confirmation is shown inside a CenterWindowDialog scope tied to this form,
                // which is disposed once the box returns.
                using (var centreParent = new CenterWindowDialog(this))
                if (MessageBox.Show(this, question, "Confirm return and unlock", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // PushFileBack is async void, so this handler returns before the upload
                    // finishes; failures are handled inside it.
                    PushFileBack(fileName);
                }

            }
            // Launch editor
            else if (e.ColumnIndex == 2)
            {
                var fileStore = fileLocation.Text;
                var openFileName = dataGridView.Rows[e.RowIndex].Cells[0].Value.ToString();
                var path = Path.Combine(fileStore, openFileName);
                appendStatusText("Starting editor for \"" + openFileName + "\"");
                // Starting a document path opens it with the application registered for its
                // extension.
                Process.Start(path);
            }
            // Open folder
            else if (e.ColumnIndex == 3)
            {
                var fileStore = fileLocation.Text;
                var openFileName = dataGridView.Rows[e.RowIndex].Cells[0].Value.ToString();
                // The parent of the relative path, such as Valuations\123 under the file store, so
                // Explorer opens the entity folder rather than the file.
                var folderPath = Path.GetDirectoryName(Path.Combine(fileStore, openFileName));
                Process.Start("explorer.exe", folderPath);
            }
            // Discard
            else if (e.ColumnIndex == 4)
            {
                var fileName = dataGridView.Rows[e.RowIndex].Cells[0].Value.ToString();

                string text = "This will:\n\n* DELETE \"{0}\",\n* DELETE any associated attachments from your computer, and\n* UNLOCK it in VOW.\n\nAre you sure you want to continue?";
                string question = String.Format(text, fileName);

                // The default button is No (Button2), so pressing Enter doesn't discard.
                using (new CenterWindowDialog(this))
                if (MessageBox.Show(this, question, "Confirm delete and unlock", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    // Only the lookup runs under the lock. The uuid is copied out and the lock
                    // released before the network call.
                    _infoMutex.WaitOne();
                    var wfi = _fileInfos[fileName];
                    _infoMutex.ReleaseMutex();
                    // Relative folder of the file, used only in the error message.
                    var folderPath = Path.GetDirectoryName(fileName);
                    try
                    {
                        // helperunlock takes no body, so null content is sent.
                        string discardUri = this._endPoint + "/api/attachment/" + wfi.uuid + "/helperunlock?token=" + this.Token;
                        HttpContent emptyContent = null;
                        // The server is asked to unlock first. The local copy, its grid row and
                        // its DB row are removed only if that call answers OK.
                        HttpResponseMessage response = await _client.PutAsync(discardUri, emptyContent);

                        // Any status other than 200 aborts the discard and leaves the local file,
                        // grid row and database row in place.
                        if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            using (var centreParent = new CenterWindowDialog(this))
                                MessageBox.Show(this, response.ReasonPhrase, "Error unlocking the file on VOW");

                            return;
                        }

                        // Remove the file from the display and DB.
                        DeleteFileFromGridAndDb(fileName);
                    }
                    catch (System.IO.IOException ex)
                    {
                        appendStatusText(ex.Message);
                        appendStatusText(ex.StackTrace);

                        using (var centreParent = new CenterWindowDialog(this))
                        MessageBox.Show(this, "The files at " + folderPath + " couldn't be deleted. You'll have to do this yourself.", "Failed to delete files", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    catch (Exception ex)
                    {
                        // Other failures, such as network errors, go only to the activity log.
                        appendStatusText(ex.Message);
                        appendStatusText(ex.StackTrace);
                    }
                }
            }

        }

        /// <summary>
        /// Accepts one pipe client at a time, and each connection carries one command. "stop" only
        /// restarts the loop so that appExiting is checked; "open" requests are validated and
        /// turned into downloads.
        /// </summary>
        static void ServerThread(object data)
        {
            Form1 form = (Form1)data;
            while (!appExiting)
            {
                // A new server instance is created on each pass with at most one instance allowed,
                // so the previous one must be closed before the next pass creates another.
                NamedPipeServerStream pipeServer =
                        new NamedPipeServerStream("vow-edit-pipe", PipeDirection.InOut, 1);

                string vowStartCmd = null;
                 
                try
                {
                    pipeServer.WaitForConnection();
                    StreamString ss = new StreamString(pipeServer);
                    string cmd = ss.ReadString();
                    // A stop request jumps to the loop test; the finally block still closes the
                    // pipe.
                    if (cmd.StartsWith("stop"))
                    {
                        continue;
                    }
                    if (cmd.StartsWith("open"))
                    {
                        // Drops the four letters of "open" and the one character after them,
                        // leaving the comma-separated request.
                        vowStartCmd = cmd.Substring(5);
                    }
                }
                // Catch the IOException that is raised if the pipe is broken
                // or disconnected.
                catch (IOException)
                {
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Closed whatever the read did, or the next single-instance pipe can't be made.
                    pipeServer.Close();
                }

                // Only a successfully read open request reaches here. Other commands and broken
                // pipes leave this null, and the loop waits again.
                if (vowStartCmd != null)
                {
                    form.BringWindowToFront();

                    var urlCmds = vowStartCmd.Split(',');
                    // Expected shape: an entity field of at least 5 characters, an id field of at
                    // least 4, then one or more names, each with a 2-character prefix. A request
                    // with only two fields, for example, is logged and skipped.
                    if (urlCmds.Length < 3 || urlCmds[0].Length < 5 || urlCmds[1].Length < 4 || urlCmds.Skip(2).Any(name => name.Length < 2))
                    {
                        form.appendStatusText("Ignoring request \"" + vowStartCmd + "\": it is not an entity type, an id and prefixed file names");
                        continue;
                    }

                    // The first five characters of the entity field are dropped. An empty
                    // remainder means company, jobs maps to valuations, and the result is
                    // capitalised, so sales becomes Sales.
                    string entityTypeUrl = urlCmds[0].Substring(5);
                    if (entityTypeUrl == "")
                    {
                        entityTypeUrl = "company";
                    }
                    else if (entityTypeUrl == "jobs")
                    {
                        entityTypeUrl = "valuations";
                    }
                    // We want Valuations, Sales or Company - not valuations, sales or company.
                    var entityTypeParent = char.ToUpper(entityTypeUrl[0]) + entityTypeUrl.Substring(1);
                    // The id field loses its first four characters. An empty id falls back to the
                    // first file name without its prefix.
                    var fileId = urlCmds[1].Substring(4);
                    var fileNames = urlCmds.Skip(2).ToArray();
                    if (fileId == "")
                    {
                        // The first filename serves as the PK for the file, and the rest may or may not be
                        // new depending if there's already a file with that name or not (because attachments
                        // can have the same filename).
                        fileId = fileNames[0].Substring(2);
                    }

                    // This is the folder path for the valuation or sale that we're launching an editor for.
                    string fileStore = form.getFileLocation();
                    // The entity folder and the id are checked alone, then combined, and each file
                    // path after that. So "..", rooted paths or anything else resolving outside
                    // the file store is logged and ignored. An empty id resolves to the file store
                    // itself, which also fails.
                    if (!IsInsideFolder(fileStore, entityTypeParent) || !IsInsideFolder(fileStore, fileId))
                    {
                        form.appendStatusText("Ignoring request for \"" + entityTypeParent + "\\" + fileId + "\": it is outside the temp files folder");
                        continue;
                    }
                    string entityDirPath =  Path.Combine(entityTypeParent, fileId);
                    if (!IsInsideFolder(fileStore, entityDirPath))
                    {
                        form.appendStatusText("Ignoring request for \"" + entityDirPath + "\": it is outside the temp files folder");
                        continue;
                    }

                    foreach(string fileName in fileNames)
                    {
                        // The prefix "e:" marks a file with an edit id. Any other two-character
                        // prefix is stripped the same way and the file is downloaded without one.
                        var hasEditId = fileName.StartsWith("e:");
                        var actualFileName = fileName.Substring(2);
                        if (!IsInsideFolder(fileStore, Path.Combine(entityDirPath, actualFileName)))
                        {
                            form.appendStatusText("Ignoring \"" + actualFileName + "\": it is outside the temp files folder");
                            continue;
                        }

                        // One thread per file, each given the current server and token box text
                        // and the entity folder relative to the file store.
                        Thread t1 = new Thread(
                            new Downloader(
                                form,
                                form.serverName.Text,
                                form.userToken.Text,
                                actualFileName,
                                hasEditId, 
                                entityDirPath).Start);
                        t1.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the base and its combination with relativePath to full paths and accepts only a
        /// result strictly below the base. The base gets exactly one trailing separator, so
        /// C:\Docs\VOW2 doesn't pass as inside C:\Docs\VOW. Case is ignored. Example: base
        /// C:\Docs\VOW with Sales\..\..\x resolves to C:\Docs\x and is rejected. Exceptions from
        /// path resolution count as outside.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string relativePath)
        {
            try
            {
                // An empty base means the current directory.
                var root = string.IsNullOrEmpty(baseFolder) ? "." : baseFolder;
                var basePath = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(Path.Combine(root, relativePath));
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Records a path relative to the file store with its uuid, then merges the dictionary into
        /// the grid and files table on the UI thread.
        /// </summary>
        public void addFileUuid(string fileName, string uuid)
        {
            // An existing entry for the same path is replaced, so a re-download keeps one entry
            // with the latest uuid. The sync below inserts only paths not yet on the grid, so the
            // DB row takes the new uuid here.
            _infoMutex.WaitOne();
            WatchedFileInfo wfi;
            wfi.uuid = uuid;
            wfi.requiresUpload = false;
            if (_fileInfos.ContainsKey(fileName))
            {
                _fileInfos.Remove(fileName);
                DbAccess.Instance.ExecuteSQLWithParams("update files set uuid=@uuid where path=@path",
                    new Dictionary<string, Object> { { "@path", fileName }, { "@uuid", uuid } });
            }
            _fileInfos.Add(fileName, wfi);
            _infoMutex.ReleaseMutex();

            SyncInfosToDataGrid("addFileUuid");
        }


        /// <summary>
        /// Removes one file's grid row, database row and dictionary entry, then deletes it from
        /// disk. If no other grid row shares its folder, the whole folder goes; otherwise just the
        /// file. Example: with Valuations\123\a.docx and Valuations\123\b.pdf listed, removing
        /// a.docx leaves a count of one, so only that file goes. Removing b.pdf later finds none
        /// and deletes Valuations\123 with everything in it.
        /// </summary>
        private void DeleteFileFromGridAndDb(string fileName)
        {
            string folderPath = Path.GetDirectoryName(fileName);
            _infoMutex.WaitOne();
            try
            {
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    // Paths are matched exactly, case included, and only the first matching row is
                    // removed.
                    if (row.Cells[0].Value.ToString() == fileName)
                    {
                        dataGridView.Rows.Remove(row);
                        break;
                    }
                }

                // Count how many things have the same path now - if there are no other files with the same parent folder,
                // we should purge it from the filesystem too.
                int sameParentCount = 0;
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    if (Path.GetDirectoryName(row.Cells[0].Value.ToString()) == folderPath)
                    {
                        sameParentCount++;
                    }
                }

                var dbAccess = DbAccess.Instance;
                var wfi = _fileInfos[fileName];
                var parameters = new System.Collections.Generic.Dictionary<string, Object>
                {
                    {"@path", fileName},
                    {"@uuid", wfi.uuid}
                };

                // The delete matches both path and uuid, so a row whose uuid differs from the
                // dictionary's is left in the table.
                dbAccess.ExecuteSQLWithParams("delete from files where path=@path and uuid=@uuid", parameters);
                _fileInfos.Remove(fileName);

                // The count is taken after the row removal, so zero means this was the last listed
                // file in that folder.
                if (sameParentCount == 0)
                {
                    DirectoryInfo taskDir = new DirectoryInfo(Path.Combine(fileLocation.Text, folderPath));
                    taskDir.Delete(true);
                }
                else
                {
                    FileInfo savedFi = new FileInfo(Path.Combine(fileLocation.Text, fileName));
                    savedFi.Delete();
                }
            }
            catch (System.IO.IOException ex)
            {
                appendStatusText(ex.Message);
                appendStatusText(ex.StackTrace);
                using (var centreParent = new CenterWindowDialog(this))
                MessageBox.Show(this, "The files at " + folderPath + " couldn't be deleted. You'll have to do this yourself.", "Failed to delete files", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                appendStatusText(ex.Message);
                appendStatusText(ex.StackTrace);
            }
            _infoMutex.ReleaseMutex();
        }

        /// <summary>
        /// Edits the grid, so it must run on the UI thread. Called from another thread, it
        /// re-invokes itself synchronously with the same source tag.
        /// </summary>
        private void SyncInfosToDataGrid(string src)
        {
            if (dataGridView.InvokeRequired)
            {
                dataGridView.Invoke(new Action<string>(SyncInfosToDataGrid), new object[] { src });
                return;
            }
                

            // Both callers release the mutex before calling, since the Invoke above waits for the
            // UI thread and that thread takes the lock here.
            _infoMutex.WaitOne();
            try
            {
                // Do a merge into the data grid
                foreach (KeyValuePair<string, WatchedFileInfo> infoPair in _fileInfos)
                {
                    var wfi = infoPair.Value;
                    // Seek existing DataGrid from infoPair key
                    bool alreadyOnGrid = false;
                    // Linear scan of the grid for each entry, matching the exact path string.
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        if (row.Cells[0].Value.ToString() == infoPair.Key)
                        {
                            alreadyOnGrid = true;
                            break;
                        }
                    }

                    if (!alreadyOnGrid)
                    {
                        this.dataGridView.Rows.Add(new[] { infoPair.Key });
                        var dbAccess = DbAccess.Instance;
                        // Rows loaded by SyncDbToDataGrid are already in the table, so only
                        // entries from other sources are inserted.
                        if (src != "SyncDbToDataGrid")
                        {
                            var parameters = new System.Collections.Generic.Dictionary<string, Object>
                            {
                                {"@path", infoPair.Key},
                                {"@uuid", wfi.uuid}
                            };

                            dbAccess.ExecuteSQLWithParams("insert into files (path, uuid) values (@path, @uuid)", parameters);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                appendStatusText(ex.Message);
                appendStatusText(ex.StackTrace);
            }
            _infoMutex.ReleaseMutex();
        }

        /// <summary>
        /// Loads every files row with a non-null path and uuid into the dictionary, then fills the
        /// grid from it without re-inserting rows. It is called once, from the constructor.
        /// </summary>
        private void SyncDbToDataGrid()
        {
            _infoMutex.WaitOne();
            // - Get all the rows in the table files.
            var reader = DbAccess.Instance.ExecuteQuery("select * from files");
            while (reader.Read())
            {
                if (!reader.IsDBNull(0) && !reader.IsDBNull(1))
                {
                    WatchedFileInfo wfi;
                    // Column 0 is taken as the path and column 1 as the uuid.
                    var path = reader.GetString(0);
                    wfi.uuid = reader.GetString(1);
                    wfi.requiresUpload = false;
                    _fileInfos.Add(path, wfi);
                }
            }
            _infoMutex.ReleaseMutex();
            SyncInfosToDataGrid("SyncDbToDataGrid");
        }

        /// <summary>
        /// Uploads the edited file, unlocks it on the server, then removes the local copy and its
        /// records. A failure at either server step stops there and leaves everything local.
        /// </summary>
        private async void PushFileBack(string fileName)
        {
            UploadProgress upp = new UploadProgress();

            // fileName is relative to the file store.
            var path = fileLocation.Text + "\\" + fileName;
            upp.UploadLabel = "Uploading " + Path.GetFileName(path) + " ...";

            // ReadAllBytes throws IOException while an editor holds the file open exclusively,
            // which the first catch reports as possibly still being edited.
            try
            {
                // Push the fileName file back .. read from path, stash in a buffer, and tingz.
                Byte[] buffer = System.IO.File.ReadAllBytes(path);
                ByteArrayContent content = new ByteArrayContent(buffer);

                appendStatusText("pushing " + buffer.Length.ToString() + " bytes");

                // BeginInvoke queues the modal progress dialog on the UI thread and returns at
                // once, so the upload continues while it shows. The success and error branches
                // below close it.
                this.BeginInvoke(new Action(() => { upp.ShowDialog(); }));

                using (MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    // The MIME type is chosen from the file extension.
                    var contentType = MimeTypeMap.GetMimeType(Path.GetExtension(path));
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);

                    // Set the boundary if it doesn't have quotes around it already (can break things on the other end, like with Owin - Owin will chuck an error if they're there and Nancy will be fine with them).
                    var boundHeaderValue = formData.Headers.ContentType.Parameters.First(o => o.Name == "boundary");
                    boundHeaderValue.Value = boundHeaderValue.Value.Replace("\"", String.Empty);

                    var filename = Path.GetFileName(path);
                    // Using wantonly escaped quotes because they tend to be so damned useful when you least expect them to be
                    // required.  Or something.
                    formData.Add(content, "\"file\"", filename);

                    // Lookup under the lock; a missing entry throws and lands in the general
                    // catch.
                    _infoMutex.WaitOne();
                    var wfi = _fileInfos[fileName];
                    _infoMutex.ReleaseMutex();
                    string postUri = this._endPoint + "/api/attachment/" + wfi.uuid + "/replace?token=" + this.Token;
                    appendStatusText("posting to " + this._endPoint + "/api/attachment/" + wfi.uuid + "/replace");
                    // Replace is a PUT of the multipart body to the uuid's replace endpoint.
                    var response = await _client.PutAsync(postUri, formData);

                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        upp.Close();
                        using (var centreParent = new CenterWindowDialog(this))
                            MessageBox.Show(this, response.ReasonPhrase, "Error syncing the file back to VOW");

                        return;
                    }

                    // The unlock is sent only after a successful replace.
                    string unlockUri = this._endPoint + "/api/attachment/" + wfi.uuid + "/helperunlock?token=" + this.Token;
                    appendStatusText("unlocking using to " + this._endPoint + "/api/attachment/" + wfi.uuid + "/helperunlock");
                    HttpContent emptyContent = null;
                    response = await _client.PutAsync(unlockUri, emptyContent);

                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        upp.Close();
                        using (var centreParent = new CenterWindowDialog(this))
                            MessageBox.Show(this, response.ReasonPhrase, "Error unlocking the file on VOW");

                        return;
                    }
                    
                    appendStatusText(response.ToString());
                }
                appendStatusText("Pushed " + fileName + " back to the server");

                // We have to make sure this dialog isn't active when we're checking if we have other windows
                // to parent off in DeleteFileFromGridAndDb - i.e. we can't leave it up while we're deleting
                // otherwise the wrong window might be picked.  This might result in the Windows sounds staying
                // off for a bit as the overlaid window thinks the parent has the modal here.
                upp.Close();

                // Remove the file with these details from the UI.
                DeleteFileFromGridAndDb(fileName);
            }
            catch (System.IO.IOException ex)
            {
                appendStatusText(ex.Message);
                appendStatusText(ex.StackTrace);
                using (var centreParent = new CenterWindowDialog(this))
                    MessageBox.Show(this, "Couldn't push " + fileName + " back to the server.\n\nAre you still editing it?", "Failed to push back to the server", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                upp.Close();
                appendStatusText(ex.Message);
                appendStatusText(ex.StackTrace);
                using (var centreParent = new CenterWindowDialog(this))
                    MessageBox.Show(this, "Couldn't push " + fileName + " back to the server.\n\n" + ex.Message, "Failed to push back to the server", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Deletes files last written more than three days ago from every folder below the file
        /// store, then removes entity folders left with no files. Files lying directly in the file
        /// store are not touched. Each delete is tried on its own and failures are ignored, so a
        /// locked file just stays.
        /// </summary>
        public void CleanUpOldFiles()
        {
            DateTime threeDaysAgo = System.DateTime.Now.AddDays(-3);

            DirectoryInfo dirInfoAttach = new DirectoryInfo(this.getFileLocation());
            // Iterate over company, sales and valuations dirs..
            foreach (DirectoryInfo diSalesValsComp in dirInfoAttach.EnumerateDirectories())
            {
                // Iterate over files and folders in each of these.
                foreach (FileInfo file in diSalesValsComp.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    try
                    {
                        // The cutoff is local time minus three days: a file written 73 hours ago
                        // is deleted and one written 71 hours ago stays.
                        if (file.LastWriteTime < threeDaysAgo)
                        {
                            file.Delete();
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // Prune empty folders
                foreach (DirectoryInfo dir in diSalesValsComp.EnumerateDirectories())
                {
                    try
                    {
                        // Only the direct children of each category folder are checked, and only
                        // for files directly inside them. Delete(true) then also removes any
                        // subfolders they contain.
                        if (dir.GetFiles().Length == 0)
                        {
                            dir.Delete(true);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

    }
}

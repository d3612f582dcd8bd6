using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;

namespace VOWHelper
{
    /// <summary>
    /// Fetches one file of an "open" request from the VOW server into the temp files folder. A
    /// file to edit is locked on the server first, then put on the grid and opened in its
    /// editor. An associated attachment is only saved beside it.
    /// </summary>
    public class Downloader
    {
        private static HttpClient _client = new HttpClient();

        private Form1 form;
        private string serverName;
        private string token;
        private string fileName;
        private bool hasEditId;
        private string entityDirPath;

        public Downloader(Form1 form, string serverName, string token, string fileName, bool hasEditId, string entityDirPath)
        {
            this.form = form;
            this.serverName = serverName;
            this.token = token;
            this.fileName = fileName;
            this.hasEditId = hasEditId;
            this.entityDirPath = entityDirPath;
        }

        /// <summary>
        /// Runs on a thread of its own, so every failure is logged here and none ends the program.
        /// </summary>
        public void Start()
        {
            // For example, "Valuations\123\report.docx": the key into the grid and the files table.
            string relativePath = Path.Combine(entityDirPath, fileName);
            // The server names an attachment by that path with forward slashes.
            string query = "?path=" + Uri.EscapeDataString(relativePath.Replace('\\', '/')) + "&token=" + this.token;
            string endPoint = "https://" + this.serverName + "/api/attachment/";
            try
            {
                string uuid = null;
                if (hasEditId)
                {
                    // The counterpart of helperunlock: the server locks the attachment and
                    // answers with its uuid.
                    form.appendStatusText("Locking \"" + relativePath + "\" for editing");
                    var lockResponse = _client.PutAsync(endPoint + "helperlock" + query, null).GetAwaiter().GetResult();
                    if (lockResponse.StatusCode != HttpStatusCode.OK)
                    {
                        form.appendStatusText("Couldn't lock \"" + relativePath + "\": " + lockResponse.ReasonPhrase);
                        return;
                    }
                    uuid = lockResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult().Trim();
                }

                form.appendStatusText("Downloading \"" + relativePath + "\"");
                var response = _client.GetAsync(endPoint + "download" + query).GetAwaiter().GetResult();
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    form.appendStatusText("Couldn't download \"" + relativePath + "\": " + response.ReasonPhrase);
                    return;
                }
                string folderPath = Path.Combine(form.getFileLocation(), entityDirPath);
                Directory.CreateDirectory(folderPath);
                string path = Path.Combine(folderPath, fileName);
                System.IO.File.WriteAllBytes(path, response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                form.appendStatusText("Saved \"" + relativePath + "\"");

                if (hasEditId)
                {
                    form.addFileUuid(relativePath, uuid);
                    form.appendStatusText("Starting editor for \"" + relativePath + "\"");
                    Process.Start(path);
                }
            }
            catch (Exception ex)
            {
                form.appendStatusText("Failed on \"" + relativePath + "\": " + ex.GetBaseException().Message);
            }
        }
    }
}

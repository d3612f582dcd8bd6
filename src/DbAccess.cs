using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace VOWHelper
{
    /// <summary>
    /// The helper's SQLite database. Its table files (path, uuid) holds the files being edited.
    /// </summary>
    public class DbAccess
    {
        public static DbAccess Instance { get; } = new DbAccess();

        private SqliteConnection connection;

        public void InitialiseDb()
        {
            // The file lives in the user's local application data folder. The folder, the file
            // and the table are created when missing.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Directory.CreateDirectory(folder);
            connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "VOWHelper.sqlite"));
            connection.Open();
            ExecuteSQLWithParams("create table if not exists files (path text, uuid text)", new Dictionary<string, Object>());
        }

        public void ExecuteSQLWithParams(string sql, Dictionary<string, Object> parameters)
        {
            using (var command = new SqliteCommand(sql, connection))
            {
                foreach (var parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                command.ExecuteNonQuery();
            }
        }

        public IDataReader ExecuteQuery(string sql)
        {
            return new SqliteCommand(sql, connection).ExecuteReader();
        }
    }
}

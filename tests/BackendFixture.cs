/*
 * Resets a PostgreSQL database from db/schema.sql and launches the built Backend.dll as a child
 * process, then polls its /campaign endpoint until it answers. The xUnit collection "backend"
 * shares one instance across the test classes that join it, so the process starts once and is
 * killed on Dispose. The static helpers ResetDatabase and Query each open their own connection, so
 * tests can empty tables and read rows directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Npgsql;
using Xunit;

/// <summary>Reloads db/schema.sql into the database db/start.sh runs (so tests begin from empty tables) and starts the
/// built backend stand-in (stubs/Backend) once for the tests that use it.</summary>
public class BackendFixture : IDisposable
{
    public const string DataUri = "http://127.0.0.1:3000";
    public const string StagingUri = "http://127.0.0.1:3001";
    public const string MailUri = "http://127.0.0.1:8200";
    /// <summary>
    /// The BACKEND_DB environment variable, when set, replaces this default connection string.
    /// </summary>
    public static readonly string ConnectionString = Environment.GetEnvironmentVariable("BACKEND_DB") ?? "Host=127.0.0.1;Port=54329;Username=postgres;Database=game";
    /// <summary>
    /// This is computed at type initialisation, so a missing Game.sln fails every use of the type,
    /// not just the constructor.
    /// </summary>
    public static readonly string Root = FindRoot();
    private readonly Process m_process;

    public BackendFixture()
    {
        // The tables are reset before the process starts, so the backend begins on fresh tables.
        ResetDatabase();
        string dll = Path.Combine(Root, "stubs", "Backend", "bin", "Debug", "net10.0", "Backend.dll");
        if (!File.Exists(dll))
        {
            throw new InvalidOperationException($"{dll} is missing: build Game.sln first");
        }
        ProcessStartInfo info = new ProcessStartInfo("dotnet", $"\"{dll}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        m_process = Process.Start(info);
        // These empty handlers, together with BeginOutputReadLine and BeginErrorReadLine, keep
        // draining the redirected pipes so the child never blocks on a full pipe buffer.
        m_process.OutputDataReceived += (_s, _e) => { };
        m_process.ErrorDataReceived += (_s, _e) => { };
        m_process.BeginOutputReadLine();
        m_process.BeginErrorReadLine();

        using (HttpClient client = new HttpClient())
        {
            // The request is retried every 200 ms. The filter swallows failures only while the 30
            // s deadline is ahead and the process is alive; past that, the exception escapes and
            // the fixture fails.
            for (DateTime end = DateTime.Now.AddSeconds(30); ; Thread.Sleep(200))
            {
                try
                {
                    client.GetAsync(DataUri + "/campaign").Result.EnsureSuccessStatusCode();
                    return;
                }
                catch (Exception) when (DateTime.Now < end && !m_process.HasExited)
                {
                }
            }
        }
    }

    public void Dispose()
    {
        // The true argument kills the whole process tree, not only the dotnet host.
        m_process.Kill(true);
        m_process.WaitForExit();
    }

    /// <summary>Empties every table: drops the schema and loads db/schema.sql again.</summary>
    public static void ResetDatabase()
    {
        // Dropping the public schema with cascade removes every table and dependent object. The
        // warning level hides the cascade's notices, and the whole script runs as one command.
        string sql = "set client_min_messages = warning; drop schema public cascade; create schema public;\n" + File.ReadAllText(Path.Combine(Root, "db", "schema.sql"));
        // A deadlock is retried after 200 ms. On attempt 5 the filter no longer matches, so the
        // fifth deadlock propagates, and any other error propagates at once.
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
                {
                    connection.Open();
                    new NpgsqlCommand(sql, connection).ExecuteNonQuery();
                    return;
                }
            }
            catch (PostgresException exception) when (exception.SqlState == PostgresErrorCodes.DeadlockDetected && attempt < 5)
            {
                // A request the previous test left in flight can still hold a lock on a table.
                Thread.Sleep(200);
            }
        }
    }

    /// <summary>The rows of a query whose values are given as parameters $1, $2, ...</summary>
    public static List<object[]> Query(string _sql, params object[] _values)
    {
        List<object[]> rows = new List<object[]>();
        using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
        {
            connection.Open();
            NpgsqlCommand command = new NpgsqlCommand(_sql, connection);
            foreach (object value in _values)
            {
                // The parameters are unnamed and added in order, so they bind positionally to $1,
                // $2 and so on. A C# null is sent as DBNull.
                command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
            }
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Each row holds FieldCount values in column order, with SQL nulls as DBNull.
                    // A query with no rows gives an empty list.
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
        }
        return rows;
    }

    private static string FindRoot()
    {
        DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
        // The search climbs from the test binary folder towards the root and throws when no parent
        // is left.
        while (!File.Exists(Path.Combine(folder.FullName, "Game.sln")))
        {
            folder = folder.Parent ?? throw new InvalidOperationException("Game.sln not found above " + AppContext.BaseDirectory);
        }
        return folder.FullName;
    }
}

/// <summary>
/// This ties the collection name "backend" to one shared BackendFixture.
/// </summary>
[CollectionDefinition("backend")]
public class BackendCollection : ICollectionFixture<BackendFixture>
{
}

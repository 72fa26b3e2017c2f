// Stands in for SQL Server (TDS) over MariaDB: entry point, settings and the accept loop.
using System.Net;
using System.Net.Sockets;
using MySqlConnector;

namespace TdsServer;

/// <summary>Settings: listen endpoint, MariaDB connection string, the SQL login clients must use.</summary>
sealed record Settings(IPEndPoint Listen, string MariaDb, string User, string Password, bool Verbose);

static class Program
{
    static async Task Main()
    {
        static string Get(string env, string def) => Environment.GetEnvironmentVariable(env) ?? def;
        string mariaDb = Get("TDS_MARIADB", "Server=127.0.0.1;Port=3306;User ID=bihub;Password=bihub;Database=bihub");
        var db = new MySqlConnectionStringBuilder(mariaDb) { AllowUserVariables = true, ConvertZeroDateTime = true };
        // GUIDs stored as CHAR(36) text stay text (nvarchar) unless the connection string asks otherwise.
        if (!mariaDb.Contains("GuidFormat", StringComparison.OrdinalIgnoreCase)) db.GuidFormat = MySqlGuidFormat.None;
        var settings = new Settings(IPEndPoint.Parse(Get("TDS_LISTEN", "127.0.0.1:1433")), db.ConnectionString,
            Get("TDS_USER", "bihub"), Get("TDS_PASSWORD", "bihub"), Get("TDS_VERBOSE", "0") == "1");

        var listener = new TcpListener(settings.Listen);
        listener.Start(512);
        Console.WriteLine($"TdsServer: SQL Server (TDS 7.4) stand-in listening on {settings.Listen}, MariaDB {db.Server}:{db.Port}/{db.Database}, login '{settings.User}'");
        int spid = 50;
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            client.NoDelay = true;
            var session = new Session(client, settings, (ushort)Interlocked.Increment(ref spid));
            _ = Task.Run(session.RunAsync);
        }
    }
}

// Stand-in for the Microsoft.AnalysisServices.Tabular library (not served here): a dataset's RLS role names, read from the Azure stand-in service's XMLA role listing.
using System.Data.Common;
using System.Text.Json;

namespace Microsoft.AnalysisServices.Tabular
{
    public class Server : IDisposable
    {
        internal Uri Workspace { get; private set; }
        public DatabaseCollection Databases { get; }
        public Server() => Databases = new DatabaseCollection(this);

        // DataSource = {XMLA endpoint}{workspace name}; the workspace is the last segment
        public void Connect(string connectionString)
        {
            // Opens no connection, unlike the library's Connect. Connection failures surface only
            // in GetByName.
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Workspace = new Uri(Convert.ToString(builder["DataSource"]).TrimEnd('/') + "/");
        }

        // the library's Server disconnects when disposed
        public void Dispose() => Workspace = null;
    }

    public class DatabaseCollection
    {
        private static readonly HttpClient Http = new();
        private readonly Server _server;
        internal DatabaseCollection(Server server) => _server = server;

        public Database GetByName(string name)
        {
            var uri = new Uri(_server.Workspace ?? throw new InvalidOperationException("The server is not connected."), $"datasets/{Uri.EscapeDataString(name)}/roles");
            using var json = JsonDocument.Parse(Http.GetStringAsync(uri).GetAwaiter().GetResult());
            var roles = json.RootElement.GetProperty("value").EnumerateArray().Select(r => new ModelRole { Name = r.GetProperty("name").GetString() }).ToList();
            return new Database { Model = new Model { Roles = roles } };
        }
    }

    public class Database { public Model Model { get; init; } }
    public class Model { public List<ModelRole> Roles { get; init; } }
    public class ModelRole { public string Name { get; set; } }
}

// Stand-in for the Microsoft.PowerBI.Api NuGet package (not served here), written from this project's callers.
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Microsoft.PowerBI.Api
{
    /// <summary>Power BI REST client: each operation is one HTTP request to <see cref="ServiceClient{T}"/>'s BaseUri + "v1.0/myorg/...".</summary>
    public class PowerBIClient : ServiceClient<PowerBIClient>
    {
        internal static readonly JsonSerializerSettings Json = new()
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        };

        public Uri BaseUri { get; set; }
        public ServiceClientCredentials Credentials { get; }
        /// <summary>Service-principal profile the client acts as (header X-PowerBI-Profile-Id), or null.</summary>
        public Guid? ProfileObjectId { get; }

        public ReportsOperations Reports { get; }
        public DatasetsOperations Datasets { get; }
        public DashboardsOperations Dashboards { get; }
        public EmbedTokenOperations EmbedToken { get; }
        public GroupsOperations Groups { get; }
        public CapacitiesOperations Capacities { get; }
        public ProfilesOperations Profiles { get; }

        public PowerBIClient(Uri baseUri, ServiceClientCredentials credentials)
        {
            BaseUri = baseUri ?? throw new ArgumentNullException(nameof(baseUri));
            Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            Credentials.InitializeServiceClient(this);
            Reports = new(this); Datasets = new(this); Dashboards = new(this); EmbedToken = new(this);
            Groups = new(this); Capacities = new(this); Profiles = new(this);
        }

        public PowerBIClient(Uri baseUri, ServiceClientCredentials credentials, Guid profileObjectId) : this(baseUri, credentials)
            => ProfileObjectId = profileObjectId;

        /// <summary>Sends one request (body as JSON when given), throws <see cref="HttpOperationException"/> on a non-success status
        /// and returns the reply body as bytes. Safe for concurrent use: nothing shared is changed per call.</summary>
        internal async Task<byte[]> SendAsync(HttpMethod method, string path, object body, CancellationToken ct)
        {
            var baseUrl = BaseUri.AbsoluteUri;
            using var request = new HttpRequestMessage(method, baseUrl + (baseUrl.EndsWith("/") ? "" : "/") + "v1.0/myorg/" + path);
            string requestJson = null;
            if (body != null)
                request.Content = new StringContent(requestJson = JsonConvert.SerializeObject(body, Json), Encoding.UTF8, "application/json");
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (ProfileObjectId is Guid profile)
                request.Headers.Add("X-PowerBI-Profile-Id", profile.ToString());
            await Credentials.ProcessHttpRequestAsync(request, ct).ConfigureAwait(false);

            using var response = await HttpClient.SendAsync(request, ct).ConfigureAwait(false);
            var bytes = await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new HttpOperationException($"Operation returned an invalid status code '{response.StatusCode}'")
                {
                    Request = new HttpRequestMessageWrapper(request, requestJson),
                    Response = new HttpResponseMessageWrapper(response, Encoding.UTF8.GetString(bytes)),
                };
            return bytes;
        }

        internal async Task<T> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken ct)
            => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(await SendAsync(method, path, body, ct).ConfigureAwait(false)), Json);

        /// <summary>Escapes one path segment (ids given as strings, e-mail addresses).</summary>
        internal static string E(string segment) => Uri.EscapeDataString(segment ?? "");
    }
}

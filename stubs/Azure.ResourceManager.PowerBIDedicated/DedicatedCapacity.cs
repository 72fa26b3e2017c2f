// Stand-in for the Azure.ResourceManager.PowerBIDedicated NuGet package (not served here): the capacity members the Admin API calls, sent through the real ArmClient's pipeline.
using System.Text.Json;
using Azure.Core;
using Azure.Core.Pipeline;
using Azure.ResourceManager.PowerBIDedicated.Models;
using Azure.ResourceManager.Resources;

namespace Azure.ResourceManager.PowerBIDedicated
{
    public class DedicatedCapacityData
    {
        public string Name { get; init; }
        public string ProvisioningState { get; init; }
        public CapacitySku Sku { get; init; }
    }

    public class DedicatedCapacityResource : ArmResource
    {
        internal DedicatedCapacityResource(ArmClient client, ResourceIdentifier id, DedicatedCapacityData data = null) : base(client, id) => Data = data;
        /// <summary>
        /// Data is null for a resource made by GetDedicatedCapacityResource, unlike the library,
        /// where reading Data on a resource that has no data throws InvalidOperationException.
        /// </summary>
        public virtual DedicatedCapacityData Data { get; }

        public static ResourceIdentifier CreateResourceIdentifier(string subscriptionId, string resourceGroupName, string dedicatedCapacityName)
            => new($"/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.PowerBIDedicated/capacities/{dedicatedCapacityName}");

        /// <summary>
        /// waitUntil is ignored: one POST is sent and its response is wrapped as an operation that
        /// already reports HasCompleted, whereas the library's operation can be polled until the
        /// capacity has finished resuming or suspending.
        /// </summary>
        public virtual Task<ArmOperation> ResumeAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default) => PostAsync("resume", cancellationToken);
        public virtual Task<ArmOperation> SuspendAsync(WaitUntil waitUntil, CancellationToken cancellationToken = default) => PostAsync("suspend", cancellationToken);

        private async Task<ArmOperation> PostAsync(string action, CancellationToken cancellationToken)
            => new Completed((await Arm.SendAsync(Pipeline, Endpoint, RequestMethod.Post, $"{Id}/{action}", cancellationToken)).Response);
    }

    public class DedicatedCapacityCollection : ArmCollection
    {
        internal DedicatedCapacityCollection(ArmClient client, ResourceIdentifier id) : base(client, id) { }

        public virtual AsyncPageable<DedicatedCapacityResource> GetAllAsync(CancellationToken cancellationToken = default)
            => new Pages(async (link, ct) =>
            {
                var (response, json) = await Arm.SendAsync(Pipeline, Endpoint, RequestMethod.Get, link ?? $"{Id}/providers/Microsoft.PowerBIDedicated/capacities", ct);
                var items = json.GetProperty("value").EnumerateArray().Select(c => new DedicatedCapacityResource(Client, new ResourceIdentifier(c.GetProperty("id").GetString()), new DedicatedCapacityData
                {
                    Name = c.GetProperty("name").GetString(),
                    ProvisioningState = c.TryGetProperty("properties", out var p) && p.TryGetProperty("provisioningState", out var s) ? s.GetString() : null,
                    Sku = c.TryGetProperty("sku", out var sku) ? new CapacitySku(sku.GetProperty("name").GetString()) : null,
                })).ToList();
                return Page<DedicatedCapacityResource>.FromValues(items, json.TryGetProperty("nextLink", out var next) ? next.GetString() : null, response);
            }, cancellationToken);

        private sealed class Pages(Func<string, CancellationToken, Task<Page<DedicatedCapacityResource>>> fetch, CancellationToken cancellationToken) : AsyncPageable<DedicatedCapacityResource>(cancellationToken)
        {
            public override async IAsyncEnumerable<Page<DedicatedCapacityResource>> AsPages(string continuationToken = null, int? pageSizeHint = null)
            {
                do { var page = await fetch(continuationToken, CancellationToken); continuationToken = page.ContinuationToken; yield return page; }
                while (continuationToken != null);
            }
        }
    }

    public static class PowerBIDedicatedExtensions
    {
        public static DedicatedCapacityResource GetDedicatedCapacityResource(this ArmClient client, ResourceIdentifier id) => new(client, id);
        public static DedicatedCapacityCollection GetDedicatedCapacities(this ResourceGroupResource resourceGroupResource)
            => resourceGroupResource.GetCachedClient(client => new DedicatedCapacityCollection(client, resourceGroupResource.Id));
    }

    internal static class Arm
    {
        private const string ApiVersion = "2021-01-01";

        // The ARM address: setting AZURE_RESOURCE_MANAGER_ENDPOINT (environment), else the ArmClient's own endpoint.
        public static async Task<(Response Response, JsonElement Json)> SendAsync(HttpPipeline pipeline, Uri endpoint, RequestMethod method, string pathOrLink, CancellationToken cancellationToken)
        {
            var root = Environment.GetEnvironmentVariable("AZURE_RESOURCE_MANAGER_ENDPOINT") is { Length: > 0 } e ? new Uri(e) : endpoint;
            using var message = pipeline.CreateMessage();
            message.Request.Method = method;
            message.Request.Uri.Reset(pathOrLink.StartsWith("http") ? new Uri(pathOrLink) : new Uri(root, $"{pathOrLink.TrimStart('/')}?api-version={ApiVersion}"));
            await pipeline.SendAsync(message, cancellationToken);
            var response = message.Response;
            if (response.IsError) throw new RequestFailedException(response);
            var body = response.Content.ToString();
            return (response, string.IsNullOrEmpty(body) ? default : JsonDocument.Parse(body).RootElement.Clone());
        }
    }

    internal sealed class Completed(Response response) : ArmOperation
    {
        public override string Id => "";
        public override bool HasCompleted => true;
        public override Response GetRawResponse() => response;
        public override Response UpdateStatus(CancellationToken cancellationToken = default) => response;
        public override ValueTask<Response> UpdateStatusAsync(CancellationToken cancellationToken = default) => new(response);
    }
}

namespace Azure.ResourceManager.PowerBIDedicated.Models
{
    public class CapacitySku
    {
        public CapacitySku(string name) => Name = name;
        public string Name { get; set; }
    }
}

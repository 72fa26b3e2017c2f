/*
 * Builds Power BI embed tokens for a user's reports, dashboards and datasets in one tenant. Each
 * public method first checks the user's permission on the asset, then gets a Power BI client for
 * the tenant's service principal profile. Where an asset requires it, the method adds row-level
 * security identities before calling the client wrapper. The tenant id is passed wherever Power BI
 * expects a workspace (group) id, so a tenant and its workspace share one Guid. Power BI failures
 * come out of PowerBICall as HttpRequestException with the service's status code, and permission
 * failures are HttpRequestException with 403.
 */
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;
using System.Net;
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Repository
{
    public class EmbedConfigRepository : IEmbedConfigRepository
    {
        private readonly ITokenManager _tokenManager;
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;
        private readonly IAssetRepository _assetRepository;

        public EmbedConfigRepository(ITokenManager tokenManager, IPowerBIClientWrapper powerBIClientWrapper, IAssetRepository assetRepository)
        {
            _tokenManager = tokenManager;
            _powerBIClientWrapper = powerBIClientWrapper;
            _assetRepository = assetRepository;
        }

        /// <summary>
        /// Embed token to view (or edit, with edit access) one report of the user, with the user's RLS roles
        /// </summary>
        public async Task<EmbedTokenResponse> GetReportEmbedToken(Guid tenantId, IUserDetails user, EmbedConfigReportRequestBody requestBody, string username)
        {
            // The report is looked up only among the user's assets read from the database, so an
            // id outside that list fails the same way as a report without CanView.
            var report = (await _assetRepository.GetAssetsFromDb(tenantId, user.GetUserId())).Reports.Find(r => r.AssetId == requestBody.ReportId);
            if (report == null || !report.CanView)
            {
                throw new HttpRequestException(MessageConstants.INVALID_REPORT_OR_INSUFFICIENT_PERMISSION, null, HttpStatusCode.Forbidden);
            }
            var client = await GetPowerBIClient(tenantId, user);
            // When a bound dataset id is set, the RLS identity names it in place of the report's
            // own DatasetId.
            var identities = await GetIdentities(user, username, report.AssetId, report.BindedDatasetId ?? report.DatasetId);
            // CanEdit raises the token to Edit, otherwise View; identities may be null when the
            // report needs no effective identity.
            var request = new GenerateTokenRequest(report.CanEdit ? TokenAccessLevel.Edit : TokenAccessLevel.View, identities: identities);
            return new EmbedTokenResponse
            {
                Report = report,
                EmbedToken = await PowerBICall(_powerBIClientWrapper.GenerateReportTokenInGroupAsync(client, tenantId, report.AssetId, request))
            };
        }

        /// <summary>
        /// Embed token to view one dashboard of the user
        /// </summary>
        public async Task<EmbedToken> GetDashboardEmbedToken(Guid tenantId, IUserDetails user, Guid dashboardId)
        {
            // Dashboards come from user.Asset rather than the database list used for reports, and
            // an id that belongs to an asset of another type is rejected as well.
            var dashboard = await user.Asset(dashboardId);
            if (dashboard == null || !dashboard.CanView || dashboard.AssetType != MessageConstants.ASSET_TYPE_DASHBOARD)
            {
                throw new HttpRequestException(MessageConstants.INVALID_DASHBOARD_OR_INSUFFICIENT_PERMISSION + $" '{dashboardId}'", null, HttpStatusCode.Forbidden);
            }
            var client = await GetPowerBIClient(tenantId, user);
            // Dashboard tokens carry no RLS identities.
            return await PowerBICall(_powerBIClientWrapper.GenerateDashboardTokenInGroupAsync(client, tenantId, dashboardId, new GenerateTokenRequest(TokenAccessLevel.View)));
        }

        /// <summary>
        /// Embed token to create a report in the tenant's workspace from a dataset the user may build on
        /// </summary>
        public async Task<EmbedToken> GetDatasetEmbedToken(Guid tenantId, IUserDetails user, Guid datasetId, string username)
        {
            var dataset = await user.Asset(datasetId);
            // CanCreate, not CanView, gates this token.
            if (dataset == null || !dataset.CanCreate || dataset.AssetType != MessageConstants.ASSET_TYPE_DATASET)
            {
                throw new HttpRequestException(MessageConstants.INSUFFICIENT_DATASET_CREATE_PERMISSION + $" '{datasetId}'", null, HttpStatusCode.Forbidden);
            }
            var client = await GetPowerBIClient(tenantId, user);
            // Naming the tenant as target workspace alongside the dataset is what lets the token
            // be used to save a new report there.
            var request = new GenerateTokenRequestV2(
                datasets: new List<GenerateTokenRequestV2Dataset> { new(datasetId.ToString()) },
                targetWorkspaces: new List<GenerateTokenRequestV2TargetWorkspace> { new(tenantId) },
                identities: await GetIdentities(user, username, datasetId, datasetId.ToString()));
            return await PowerBICall(_powerBIClientWrapper.GenerateTokenAsync(client, request));
        }

        /// <summary>
        /// All assets of the user in the tenant: one token for the reports and datasets, one token per dashboard
        /// </summary>
        public async Task<List<AssetWithEmbedTokenV2>> GetAssetWithEmbedTokenV2(Guid tenantId, IUserDetails user, string username)
        {
            // Reports and datasets share one V2 token, and each dashboard gets its own token.
            var assets = await _assetRepository.GetAssetsFromDb(tenantId, user.GetUserId());
            var client = await GetPowerBIClient(tenantId, user);
            var result = new AssetWithEmbedTokenV2
            {
                TenantId = tenantId,
                Reports = assets.Reports,
                Datasets = assets.Datasets,
                Dashboards = new List<DashboardWithEmbedToken>()
            };

            // Identities from every report go into one list because a single token covers all
            // reports; a report needing no identity adds nothing, since its null is replaced by an
            // empty list.
            var identities = new List<EffectiveIdentity>();
            foreach (var report in assets.Reports)
            {
                identities.AddRange(await GetIdentities(user, username, report.AssetId, report.BindedDatasetId ?? report.DatasetId) ?? new List<EffectiveIdentity>());
            }
            // With neither reports nor datasets, no token is requested and result.EmbedToken stays
            // unset.
            if (assets.Reports.Any() || assets.Datasets.Any())
            {
                var request = new GenerateTokenRequestV2(
                    datasets: assets.Reports.Select(r => r.BindedDatasetId ?? r.DatasetId).Concat(assets.Datasets.Select(d => d.AssetId.ToString()))
                        .Where(id => !string.IsNullOrEmpty(id)).Distinct().Select(id => new GenerateTokenRequestV2Dataset(id)).ToList(),
                    reports: assets.Reports.Select(r => new GenerateTokenRequestV2Report(r.AssetId, r.CanEdit)).ToList(),
                    targetWorkspaces: assets.Datasets.Any() ? new List<GenerateTokenRequestV2TargetWorkspace> { new(tenantId) } : null,
                    identities: identities.Any() ? identities : null);
                result.EmbedToken = await PowerBICall(_powerBIClientWrapper.GenerateTokenAsync(client, request));
            }

            // Dashboards are not part of the V2 request, so each one costs a separate Power BI
            // call, awaited one after another.
            foreach (var dashboard in assets.Dashboards)
            {
                result.Dashboards.Add(new DashboardWithEmbedToken
                {
                    Id = dashboard.AssetId,
                    DisplayName = dashboard.AssetName,
                    WebUrl = dashboard.WebUrl,
                    EmbedUrl = dashboard.EmbedUrl,
                    EmbedToken = await PowerBICall(_powerBIClientWrapper.GenerateDashboardTokenInGroupAsync(client, tenantId, dashboard.AssetId, new GenerateTokenRequest(TokenAccessLevel.View)))
                });
            }
            // The result is wrapped as a one-element list.
            return new List<AssetWithEmbedTokenV2> { result };
        }

        /// <summary>
        /// The SDK call has already started when its task is passed in; awaiting it inside try is
        /// what lets its HttpOperationException be caught here.
        /// </summary>
        private static async Task<T> PowerBICall<T>(Task<T> call)
        {
            try
            {
                return await call;
            }
            catch (HttpOperationException ex)
            {
                // The Power BI response status, e.g. 404 or 401, carries over as the
                // HttpRequestException status, with the message from
                // ResponseHandler.GetErrorMessage.
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null, ex.Response.StatusCode);
            }
        }

        private async Task<PowerBIClient> GetPowerBIClient(Guid tenantId, IUserDetails user)
        {
            // The tenant record supplies the service principal profile id, and the token manager
            // builds the client for that profile.
            TenantModel tenant = await user.GetTenantAndServicePrincipalProfile(tenantId);
            return await _tokenManager.GetPowerBIClient(tenant.ServicePrincipalProfileId);
        }

        /// <summary>
        /// The user's RLS identity on the dataset behind an asset, when the asset requires one
        /// </summary>
        private static async Task<List<EffectiveIdentity>> GetIdentities(IUserDetails user, string username, Guid assetId, string datasetId)
        {
            // A null return tells callers that no identity is needed, either because the asset is
            // unknown to AssetWithRole or because it does not require an effective identity.
            var asset = await user.AssetWithRole(assetId);
            if (asset == null || !asset.IsEffectiveIdentityRequired)
            {
                return null;
            }
            // Blank role names are dropped before the count check, so a list holding only blanks
            // counts as no roles.
            var roles = asset.RlsRole.Where(role => !string.IsNullOrWhiteSpace(role)).ToList();
            // Required roles with none left give 403; optional roles with none left send the
            // identity with roles null rather than an empty list.
            if (asset.IsEffectiveIdentityRolesRequired && roles.Count == 0)
            {
                throw new HttpRequestException(MessageConstants.INSUFFICIENT_RLS_ROLES, null, HttpStatusCode.Forbidden);
            }
            // One identity applies the username to the single dataset given.
            return new List<EffectiveIdentity> { new EffectiveIdentity(username, datasets: new List<string> { datasetId }, roles: roles.Count > 0 ? roles : null) };
        }
    }
}

/*
 * Manages user-to-asset role mappings and the per-tenant cache of Power BI assets. Most reads pass
 * straight to the user repository, and a null user becomes a 404. Asset refresh loads the tenant,
 * lists its reports, datasets and dashboards through the tenant's service principal profile, and
 * writes them as one DataTable. Create, assign and revoke check their input and call the
 * repository once per asset. Afterwards they turn per-asset failures into a combined
 * HttpRequestException: BadRequest when every entry failed, MultiStatus when only some did.
 */
using Microsoft.IdentityModel.Tokens;
using Microsoft.PowerBI.Api;
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Newtonsoft.Json;
using System.Data;
using System.Net;
using System.Net.Http;

namespace TELTARO.BIHub.API.Admin.Service
{
    public class UserService : IUserService
    {
        private readonly IUserRepository _userRepository;
        private readonly IAssetRepository _assetRepository;
        private readonly ITenantRepository _tenantRepository;
        public UserService(IUserRepository iuserRepository, IAssetRepository iassetRepository, ITenantRepository itenantRepository)
        {
            _userRepository = iuserRepository;
            _assetRepository = iassetRepository;
            _tenantRepository = itenantRepository;
        }

        /// <summary>
        /// The repository result is returned as is. Only a null result is treated as missing and
        /// raised as 404 USER_NOT_FOUND.
        /// </summary>
        public async Task<dynamic> GetUser(Guid userId, string tenantAdminId, IncludeProps include)
        {
            dynamic usersDetails = await _userRepository.GetUser(userId, tenantAdminId, include);
            if (usersDetails != null)
            {
                return usersDetails;
            }
            else
            {
                throw new HttpRequestException(MessageConstants.USER_NOT_FOUND, null, HttpStatusCode.NotFound);
            }
        }

        public async Task<UserDetails> GetUsers(int pageNumber, int pageSize, IncludeProps include, Guid tenantId, Guid roleId, Guid assetId, OrderByProps orderBy, OrderProps order)
        {
            UserDetails usersDetails = await _userRepository.GetUsers(pageNumber, pageSize, include, tenantId, roleId, assetId, orderBy, order);
            return usersDetails;
        }

        public async Task<TenantAssetModel> GetAssets(Guid tenantId)
        {
            TenantModel tenant = await _tenantRepository.GetTenant(tenantId);
            TenantAssetModel assetsModel = await _assetRepository.GetAssetsModel(tenant);
            return assetsModel;
        }

        /// <summary>
        /// Builds one AssetModel per report, dataset and dashboard in the tenant's Power BI
        /// workspace. TenantAssetId joins tenant id and asset id with a dash, so tenant "t1" and
        /// report "r1" give "t1-r1". All three lists are read before the single repository write at
        /// the end.
        /// </summary>
        public async Task RefreshAssets(Guid tenantId)
        {
            TenantModel tenant = await _tenantRepository.GetTenant(tenantId);

            Asset assetsList = await _assetRepository.GetAssets(tenant.ServicePrincipalProfileId, tenant.TenantId);
            List<AssetModel> newAssets = new List<AssetModel>();

            if (assetsList.Reports.Count > 0)
            {
                foreach (Microsoft.PowerBI.Api.Models.Report report in assetsList.Reports)
                {
                    List<Microsoft.PowerBI.Api.Models.Page> pages = new List<Microsoft.PowerBI.Api.Models.Page>();
                    // Page lists are fetched only for reports whose type differs from the
                    // PaginatedReport name. Paginated reports keep an empty list and so store null
                    // pages.
                    if (report.ReportType != Convert.ToString(ReportType.PaginatedReport))
                    {
                        pages = await _assetRepository.GetPagesInReport(tenant.ServicePrincipalProfileId, tenantId, report.Id);
                    }

                    AssetModel assetModel = new AssetModel()
                    {
                        TenantAssetId = Convert.ToString(tenant.TenantId) + "-" + Convert.ToString(report.Id),
                        AssetId = report.Id,
                        TenantId = tenant.TenantId,
                        AssetType = Convert.ToString(AssetType.Report),
                        AssetName = report.Name,
                        IsEffectiveIdentityRolesRequired = false,
                        EmbedUrl = report.EmbedUrl,
                        WebUrl = report.WebUrl,
                        DatasetId = report.DatasetId,
                        ReportType = report.ReportType,
                        ReportPages = pages.Count > 0 ? JsonConvert.SerializeObject(pages) : null,
                        IsEffectiveIdentityRequired = false,
                        RolesSupported = null
                    };
                    newAssets.Add(assetModel);
                }
            }

            if (assetsList.Datasets.Count > 0)
            {
                foreach (Microsoft.PowerBI.Api.Models.Dataset dataset in assetsList.Datasets)
                {
                    // Dataset roles are looked up by dataset name, and an empty or null result is
                    // stored as null.
                    var rolesSupported = await _assetRepository.GetDatasetRoles(dataset.Name, tenant);

                    AssetModel assetModel = new AssetModel()
                    {
                        TenantAssetId = Convert.ToString(tenant.TenantId) + "-" + Convert.ToString(dataset.Id),
                        AssetId = Guid.Parse(dataset.Id),
                        TenantId = tenant.TenantId,
                        AssetType = Convert.ToString(AssetType.Dataset),
                        AssetName = dataset.Name,
                        IsEffectiveIdentityRolesRequired = dataset.IsEffectiveIdentityRolesRequired,
                        EmbedUrl = dataset.CreateReportEmbedURL,
                        WebUrl = dataset.WebUrl,
                        DatasetId = null,
                        ReportType = null,
                        ReportPages = null,
                        IsEffectiveIdentityRequired = dataset.IsEffectiveIdentityRequired,
                        RolesSupported = rolesSupported.IsNullOrEmpty() ? null : rolesSupported
                    };
                    newAssets.Add(assetModel);
                }
            }

            if (assetsList.Dashboards.Count > 0)
            {
                foreach (var dashboard in assetsList.Dashboards)
                {
                    AssetModel assetModel = new AssetModel()
                    {
                        TenantAssetId = Convert.ToString(tenant.TenantId) + "-" + Convert.ToString(dashboard.Id),
                        AssetId = dashboard.Id,
                        TenantId = tenant.TenantId,
                        AssetType = Convert.ToString(AssetType.Dashboard),
                        AssetName = dashboard.DisplayName,
                        IsEffectiveIdentityRolesRequired = false,
                        EmbedUrl = dashboard.EmbedUrl,
                        WebUrl = dashboard.WebUrl,
                        DatasetId = null,
                        ReportType = null,
                        ReportPages = null,
                        IsEffectiveIdentityRequired = false,
                        RolesSupported = null
                    };
                    newAssets.Add(assetModel);
                }
            }

            // Rows.Add below is positional, so this column order must match the order of values
            // added for each asset.
            DataTable assetsDataTable;
            assetsDataTable = new DataTable();
            assetsDataTable.Columns.Add("TenantAssetId", typeof(string));
            assetsDataTable.Columns.Add("TenantId", typeof(string));
            assetsDataTable.Columns.Add("AssetId", typeof(string));
            assetsDataTable.Columns.Add("AssetType", typeof(string));
            assetsDataTable.Columns.Add("CreatedDate", typeof(DateTime));
            assetsDataTable.Columns.Add("IsEffectiveIdentityRolesRequired", typeof(bool));
            assetsDataTable.Columns.Add("AssetName", typeof(string));
            assetsDataTable.Columns.Add("EmbedUrl", typeof(string));
            assetsDataTable.Columns.Add("WebUrl", typeof(string));
            assetsDataTable.Columns.Add("DatasetId", typeof(string));
            assetsDataTable.Columns.Add("ReportType", typeof(string));
            assetsDataTable.Columns.Add("IsEffectiveIdentityRequired", typeof(bool));
            assetsDataTable.Columns.Add("LastModifiedDate", typeof(DateTime));
            assetsDataTable.Columns.Add("RolesSupported", typeof(string));
            assetsDataTable.Columns.Add("ReportPages", typeof(string));

            foreach (var asset in newAssets)
            {
                // CreatedDate and LastModifiedDate are both filled from DateTime.UtcNow as each
                // row is built.
                assetsDataTable.Rows.Add(asset.TenantAssetId, Convert.ToString(asset.TenantId), Convert.ToString(asset.AssetId), asset.AssetType, DateTime.UtcNow, asset.IsEffectiveIdentityRolesRequired, asset.AssetName, asset.EmbedUrl, asset.WebUrl, asset.DatasetId, asset.ReportType, asset.IsEffectiveIdentityRequired, DateTime.UtcNow, asset.RolesSupported, asset.ReportPages);
            }

            // With no reports, datasets or dashboards the repository is not called at all.
            if (assetsDataTable.Rows.Count > 0)
            {
                await _userRepository.RefreshAssets(assetsDataTable, tenantId);
            }
        }
        
        /// <summary>
        /// If a tenant list is supplied, the new user's tenant must be one of them, otherwise the
        /// request is rejected with 400. A null list skips that check. Each asset entry becomes its
        /// own UserMapping and its own repository call, so mappings written before a failure stay
        /// written when the final exception is thrown.
        /// </summary>
        public async Task CreateUser(UserMappingView newUser, List<TenantModel> tenants)
        {
            int createdUser = 0;

            if (tenants != null && tenants.All(tenant => !tenant.TenantId.Equals(newUser.TenantId)))
            {
                throw new HttpRequestException(MessageConstants.ADMIN_TENANT_ID_INVALID, null, HttpStatusCode.BadRequest);
            }

            HashSet<string> missingRoleIdsAssets = new HashSet<string>();
            if (newUser.Asset.Count > 0)
            {
                for (int i = 0; i < newUser.Asset.Count; i++)
                {
                    // Ids are lowercased before parsing, and the lowercased form is what appears
                    // in the error message.
                    var assetId = Convert.ToString(newUser.Asset[i].AssetId).ToLower();
                    var roleId = Convert.ToString(newUser.Asset[i].RoleId).ToLower();
                    Guid? dynamicDatasetId = newUser.Asset[i].DynamicDatasetId;
                    string rlsRoles = null;
                    // RLS roles are trimmed and comma-joined, so [" Sales", "West "] becomes
                    // "Sales,West". An empty list leaves the value null.
                    if (newUser.Asset[i].RlsRole.Count > 0)
                    {
                        List<string> rlsRolesList = newUser.Asset[i].RlsRole.Select(s => s.Trim()).ToList();
                        rlsRoles = string.Join(",", rlsRolesList);
                    }

                    UserMapping userMapping = new()
                    {
                        UserId = newUser.UserId,
                        RoleId = Guid.Parse(roleId),
                        AssetId = Guid.Parse(assetId),
                        TenantId = Guid.Parse(Convert.ToString(newUser.TenantId)),
                        RlsRole = rlsRoles,
                        DynamicDatasetId = dynamicDatasetId
                    };

                    int createdRecord = await _userRepository.CreateUser(userMapping);
                    
                    if (createdRecord > 0)
                    {
                        createdUser += createdRecord;
                    }
                    // A result of -1 marks an asset whose role, asset or tenant was not found. A
                    // positive result counts as created.
                    if (createdRecord == -1)
                    {
                        missingRoleIdsAssets.Add(assetId);
                    }
                }
            }
            else
            {
                throw new HttpRequestException(MessageConstants.AT_LEAST_ONE_ASSET_ID_REQUIRED, null, HttpStatusCode.BadRequest);
            }
            // The set collapses repeated asset ids, so the all-failed test compares distinct
            // failed ids with the total number of entries. For example, two entries where one
            // fails give MultiStatus, and both failing give BadRequest.
            if (missingRoleIdsAssets.Count > 0)
            {
                string missingStrings = string.Join(",", missingRoleIdsAssets);
                throw new HttpRequestException(missingStrings + (missingRoleIdsAssets.Count == newUser.Asset.Count ? MessageConstants.ONE_ASSET_ROLE_TENANT_NOT_FOUND_ASSIGN_2 : MessageConstants.ONE_ASSET_ROLE_TENANT_NOT_FOUND_ASSIGN_1), null, missingRoleIdsAssets.Count == newUser.Asset.Count ? HttpStatusCode.BadRequest : HttpStatusCode.MultiStatus);
            }
        }

        public async Task<AssetResponseModel> UpdateDynamicDatasetIdForAsset(Guid AssetId, Guid DynamicDatasetId, Guid userId)
        {
            AssetResponseModel updatedDynamicDataset = null;
            updatedDynamicDataset = await _userRepository.UpdateDynamicDatasetIdForAsset(AssetId, DynamicDatasetId, userId);
            return updatedDynamicDataset;
        }

        public async Task DeleteDynamicDatasetIdForAsset(Guid assetId, Guid userId)
        {
            await _userRepository.DeleteDynamicDatasetIdForAsset(assetId, userId);
        }

        public async Task DeleteUser(Guid userId, string tenantAdminId)
        {
            await _userRepository.DeleteUser(userId, tenantAdminId);
        }

        /// <summary>
        /// The tenant id must be non-empty and the asset list non-empty. Each asset is assigned
        /// through a separate repository call, using the same RLS joining and -1 handling as
        /// CreateUser.
        /// </summary>
        public async Task AssignRoleTenant(Guid userId, Guid tenantId, List<RlsAssetView> assets)
        {
            int newAssignedRoleTenant = 0;
            if (tenantId.Equals(Guid.Empty))
            {
                throw new HttpRequestException(MessageConstants.TENANT_ID_REQUIRED, null, HttpStatusCode.BadRequest);
            }

            HashSet<string> missingRoleIdsAssets = new HashSet<string>();
            if (assets.Count > 0)
            {
                int assign = 0;
                for (int i = 0; i < assets.Count; i++)
                {
                    var assetId = Convert.ToString(assets[i].AssetId).ToLower();
                    var roleId = Convert.ToString(assets[i].RoleId).ToLower();
                    string rlsRoles = null;
                    Guid? dynamicDatasetId = assets[i].DynamicDatasetId;

                    if (assets[i].RlsRole.Count > 0)
                    {
                        List<string> rlsRolesList = assets[i].RlsRole.Select(s => s.Trim()).ToList();
                        rlsRoles = string.Join(",", rlsRolesList);
                    }

                    int assigned = await _userRepository.AssignRoleTenant(userId, Guid.Parse(roleId), tenantId, Guid.Parse(assetId), rlsRoles, dynamicDatasetId);

                    if (assigned > 0)
                    {
                        assign += assigned;
                    }
                    if (assigned == -1)
                    {
                        missingRoleIdsAssets.Add(assetId);
                    }
                }
                newAssignedRoleTenant += assign;
            }
            else
            {
                throw new HttpRequestException(MessageConstants.ASSET_ID_REQUIRED, null, HttpStatusCode.BadRequest);
            }
            // Missing-asset errors are checked before the already-exists check. So results [1, -1]
            // give MultiStatus, [-1, -1] give BadRequest, and only all-zero results such as [0, 0]
            // reach USER_ROLE_TENANT_ALREADY_EXIST.
            if (missingRoleIdsAssets.Count > 0)
            {
                string missingStrings = string.Join(",", missingRoleIdsAssets);
                throw new HttpRequestException(missingStrings + (missingRoleIdsAssets.Count == assets.Count ? MessageConstants.ONE_ASSET_ROLE_TENANT_NOT_FOUND_ASSIGN_2 : MessageConstants.ONE_ASSET_ROLE_TENANT_NOT_FOUND_ASSIGN_1), null, missingRoleIdsAssets.Count == assets.Count ? HttpStatusCode.BadRequest : HttpStatusCode.MultiStatus);
            }
            if (newAssignedRoleTenant == 0)
            {
                throw new HttpRequestException(MessageConstants.USER_ROLE_TENANT_ALREADY_EXIST, null, HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Revokes only those requested asset-role pairs that match the user's current mappings in
        /// the tenant.
        /// </summary>
        public async Task DepriveRoleTenant(Guid userId, Guid tenantId, List<AssetView> assetsWithRoles)
        {
            if (tenantId.Equals(Guid.Empty))
            {
                throw new HttpRequestException(MessageConstants.TENANT_ID_REQUIRED, null, HttpStatusCode.BadRequest);
            }

            if (assetsWithRoles.IsNullOrEmpty() || assetsWithRoles.Count < 1)
            {
                throw new HttpRequestException(MessageConstants.ASSET_ID_REQUIRED, null, HttpStatusCode.BadRequest);
            }

            List<Guid> wrongAssetIdsOrRoles = new List<Guid>();
            // The lookup maps asset id to role id. A pair is valid only when the asset is present
            // and its stored role equals the requested role.
            var assetListFromUserRoleMappings = await _userRepository.GetAssetFromUserRoleMapping(userId, tenantId);
            List<AssetView> validAssetsWithRoles = new List<AssetView>();
            assetsWithRoles.ForEach(asset => {
                if (!assetListFromUserRoleMappings.ContainsKey(asset.AssetId) || assetListFromUserRoleMappings[asset.AssetId] != asset.RoleId)
                {
                    wrongAssetIdsOrRoles.Add(asset.AssetId);
                }
                else
                {
                    validAssetsWithRoles.Add(asset);
                }
            });

            // The valid pairs are revoked before any error is raised, even when the list is empty.
            // A partial request therefore still removes the matching mappings and then reports the
            // rest with MultiStatus, or with BadRequest when none matched.
            await _userRepository.DepriveRoleTenant(userId, tenantId, validAssetsWithRoles);

            if (wrongAssetIdsOrRoles.Count > 0)
            {
                throw new HttpRequestException(string.Join(",", wrongAssetIdsOrRoles) + (validAssetsWithRoles.Count == 0 ? MessageConstants.ONE_ASSET_TENANT_NOT_FOUND_REVOKE_2 : MessageConstants.ONE_ASSET_TENANT_NOT_FOUND_REVOKE_1), null, validAssetsWithRoles.Count == 0 ? HttpStatusCode.BadRequest : HttpStatusCode.MultiStatus);
            }
        }
    }
}

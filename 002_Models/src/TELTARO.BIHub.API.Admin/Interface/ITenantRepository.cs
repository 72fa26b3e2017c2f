/*
 * Defines tenant storage for tenant records, capacity details, report-to-dataset bindings and
 * tenant-level user roles. CheckTenantNameExist returns nothing, so it can report its outcome only
 * by throwing, while CheckTenantIdExist returns a bool. System.Data supplies the DataTable that
 * CreateTenantLevelUser takes and returns.
 */
using System.Data;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface ITenantRepository
    {
        Task<IEnumerable<TenantModel>> GetTenants();
        Task<TenantModel> GetTenant(string tenantName);
        Task<TenantModel> GetTenant(Guid tenantId);
        Task CheckTenantNameExist(string tenantName);
        Task<bool> CheckTenantIdExist(Guid tenantId);
        Task<int> CreateTenant(TenantModel createTenantData);
        Task<TenantModel> UpdateTenant(Guid tenantId, string? displayName);
        Task<TenantModel> UpdateDefaultTheme(Guid tenantId, Guid defaultThemeId);
        Task DeleteTenant(Guid tenantId);
        Task RefreshCapacityDetailsInTenant(Guid tenantId, Guid? capacityId);
        Task<int> BindDataset(Guid reportId, Guid datasetId, Guid tenantId);
        Task<List<BindingModelGet>> GetBindedDatasets(Guid tenantId);
        Task<BindingModelGet> GetBindedDataset(Guid reportId, Guid tenantId);
        /// <summary>
        /// Filtering takes Roles, which includes All, while assigning and updating take
        /// DefaultRoles, which has only Owner, Contributor and Viewer.
        /// </summary>
        Task<List<TenantAdminModel>> GetTenantLevelUsers(Guid tenantId, Roles role);
        Task<DataTable> CreateTenantLevelUser(DataTable tenantUserRoles, Guid tenantId);
        Task<TenantAdminRequest> AssignTenantLevelAccess(Guid tenantId, Guid userId, DefaultRoles role);
        Task<TenantAdminRequest> UpdateTenantLevelAccess(Guid tenantId, Guid userId, DefaultRoles role);
        Task RevokeTenantLevelAccess(Guid tenantId, Guid userId);
        Task<List<Guid>> GetTenantUsers(Guid tenantsId);
    }
}

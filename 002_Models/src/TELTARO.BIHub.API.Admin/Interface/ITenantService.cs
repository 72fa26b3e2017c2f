/*
 * Tenant operations for callers: creating and onboarding tenants with their service principal
 * profiles, checking name availability, deleting, refreshing capacity details, binding reports to
 * datasets, managing tenant-level user access, and updating the name or default theme. Many
 * members mirror ITenantRepository but differ in shape; for example, BindDataset returns no count
 * here and UpdateTenant takes a non-nullable display name.
 */
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface ITenantService
    {
        Task<IEnumerable<TenantModel>> GetTenants();
        Task<TenantModel> GetTenant(Guid tenantId);
        /// <summary>
        /// The caller supplies the PowerBIClient used to create the profile.
        /// </summary>
        Task<ServicePrincipalProfile> CreateServicePrincipalProfile(string tenantName, PowerBIClient pbiClient);
        Task<TenantModel> CreateTenant(string tenantName);
        Task<TenantOnboardModel> OnboardExistingTenant(string tenantName, Guid tenantId, OnboardUser onboardUser);
        Task<TenantOnboardModel> OnboardExistingTenantUser(Guid tenantId);
        Task<List<TenantToOnboardModel>> GetTenantsForOnboard();
        Task<UserToOnboardDetails> GetUserToOnboardDetails(Guid tenantId);
        Task<NameAvailability> TenantNameAvailability(Guid tenantId, string tenantName);
        Task<NameAvailability> TenantUpdateNameAvailability(Guid tenantId, string tenantName);
        Task DeleteTenant(Guid tenantId);
        Task<ServicePrincipalProfiles> GetAllServicePrincipleProfileId();
        Task<bool> DeleteServicePrincipleProfileId(Guid servicePrincipleProfileId);
        Task<Groups> GetWorkspaceForMissingDataInDB(Guid servicePrincipleProfileId);
        /// <summary>
        /// A parameterless overload and a single-tenant overload exist here, whereas the repository
        /// version also takes a nullable capacity id.
        /// </summary>
        Task RefreshCapacityDetailsInTenant();
        Task RefreshCapacityDetailsInTenant(Guid tenantId);
        Task BindDataset(Guid reportId, Guid datasetId, Guid tenantId);
        Task<List<BindingModelGet>> GetBindedDatasets(Guid tenantId);
        Task<BindingModelGet> GetBindedDataset(Guid reportId, Guid tenantId);
        Task<List<TenantAdminModel>> GetTenantLevelUsers(Guid tenantId, Roles role);
        Task<TenantAdminRequest> AssignTenantLevelAccess(Guid tenantId, Guid userId, DefaultRoles role);
        Task<TenantAdminRequest> UpdateTenantLevelAccess(Guid tenantId, Guid userId, DefaultRoles role);
        Task RevokeTenantLevelAccess(Guid tenantId, Guid userId);
        Task<TenantModel> UpdateTenant(Guid tenantId, string displayName);
        Task<TenantModel> UpdateDefaultTheme(Guid tenantId, Guid defaultThemeId);
    }
}

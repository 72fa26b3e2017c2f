/*
 * Manages users of a tenant's Power BI workspace. Every method first loads the tenant and then
 * obtains a PowerBIClient for the tenant's service principal profile. Because the client depends
 * on the profile id stored on the tenant, the tenant lookup has to come first. The client and the
 * tenant data are then handed to the workspace role assignment repository, which performs the
 * create, read, update or delete.
 */
using TELTARO.BIHub.API.Admin.Models;
using TELTARO.BIHub.API.Admin.Interface;
using Microsoft.PowerBI.Api.Models;
using Microsoft.PowerBI.Api;
using TELTARO.BIHub.API.Admin.Common;

namespace TELTARO.BIHub.API.Admin.Service
{
    public class WorkspaceRoleAssignmentService : IWorkspaceRoleAssignmentService
    {
        private readonly IWorkspaceRoleAssignmentRepository _workspaceRoleAssignmentRepository;
        private readonly ITokenManager _tokenManager;
        private readonly ITenantRepository _tenantRepository;

        public WorkspaceRoleAssignmentService(IWorkspaceRoleAssignmentRepository workspaceRoleAssignmentRepository, ITokenManager tokenManager, ITenantRepository tenantRepository)
        {
            _workspaceRoleAssignmentRepository = workspaceRoleAssignmentRepository;
            _tokenManager = tokenManager;
            _tenantRepository = tenantRepository;
        }

        public async Task CreateWorkspacePbiUser(Guid tenantId, WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel)
        {
            TenantModel tenantModel = await _tenantRepository.GetTenant(tenantId);
            PowerBIClient pbiClient = await _tokenManager.GetPowerBIClient(tenantModel.ServicePrincipalProfileId);
            await _workspaceRoleAssignmentRepository.CreateWorkspacePbiUser(workspaceRoleAssignmentModel, pbiClient, tenantModel);
        }

        /// <summary>
        /// The repository receives the TenantId read from the loaded tenant record, not the
        /// tenantId argument.
        /// </summary>
        public async Task<GroupUsers> GetWorkspacePbiUser(Guid tenantId)
        {
            TenantModel tenantModel = await _tenantRepository.GetTenant(tenantId); 
            PowerBIClient pbiClient = await _tokenManager.GetPowerBIClient(tenantModel.ServicePrincipalProfileId);
            GroupUsers groupUsers = await _workspaceRoleAssignmentRepository.GetWorkspacePbiUser(pbiClient, tenantModel.TenantId);
            return groupUsers;
        }

        public async Task UpdateWorkspacePbiUser(Guid tenantId, WorkspaceRoleAssignmentModel workspaceRoleAssignmentModel)
        {
            TenantModel tenantModel = await _tenantRepository.GetTenant(tenantId);
            PowerBIClient pbiClient = await _tokenManager.GetPowerBIClient(tenantModel.ServicePrincipalProfileId);
            await _workspaceRoleAssignmentRepository.UpdateWorkspacePbiUser(workspaceRoleAssignmentModel, pbiClient, tenantModel);
        }
        /// <summary>
        /// The workspace user to remove is identified by email address, together with the tenant's
        /// id and the client created for its profile.
        /// </summary>
        public async Task DeleteWorkspacePbiUser(Guid tenantId, string userEmail)
        {
            TenantModel tenantModel = await _tenantRepository.GetTenant(tenantId);
            PowerBIClient pbiClient = await _tokenManager.GetPowerBIClient(tenantModel.ServicePrincipalProfileId);

            await _workspaceRoleAssignmentRepository.DeleteWorkspacePbiUser(tenantModel.TenantId, userEmail, pbiClient);
        }
    }
}

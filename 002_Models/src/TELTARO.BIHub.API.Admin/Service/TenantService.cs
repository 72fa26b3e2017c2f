/*
 * Manages tenants. Each tenant is a Power BI workspace paired with a service principal profile and
 * a database row whose TenantId is the workspace id. Creating, onboarding, renaming and deleting a
 * tenant call Power BI first, through the client wrapper and the workspace service, and then the
 * tenant repository. When a later step fails, the earlier steps are undone in the catch blocks.
 * Power BI HttpOperationException is rethrown as HttpRequestException, carrying ResponseHandler's
 * message and the response status code. Onboarding maps each workspace user's access right to a
 * role from the role repository, inserts the users in bulk and reports the rows the repository
 * rejects.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.PowerBI.Api;
using Microsoft.PowerBI.Api.Models;
using Microsoft.Rest;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Dataset = Microsoft.PowerBI.Api.Models.Dataset;
using User = Microsoft.PowerBI.Api.Models.User;

namespace TELTARO.BIHub.API.Admin.Service
{
    public class TenantService : ITenantService
    {
        /// <summary>
        /// Creates, reads and deletes the workspaces that back tenants; each call is scoped by a
        /// service principal profile id.
        /// </summary>
        private IWorkspaceService _workspaceService;
        /// <summary>
        /// Supplies the Power BI clients: one acting as the service principal itself, or one acting
        /// as a given profile, plus the service principal's object id.
        /// </summary>
        private ITokenManager _tokenManager;
        private readonly ITenantRepository _tenantRepository;
        private readonly IRoleRepository _roleRepository;
        /// <summary>
        /// Object id of the app that CreateTenant adds as Admin to each new workspace.
        /// </summary>
        private string _servicePrincipleObjectId;

        private readonly IWorkspaceRoleAssignmentRepository _workspaceRoleAssignmentRepository;
        /// <summary>
        /// All direct Power BI API calls go through this wrapper, so their HttpOperationException
        /// failures are caught in this class.
        /// </summary>
        private readonly IPowerBIClientWrapper _powerBIClientWrapper;

        public TenantService(ITenantRepository tenantRepository, IWorkspaceService workspaceService,
            ITokenManager tokenManager, IConfiguration configuration,
            IWorkspaceRoleAssignmentRepository workspaceRoleAssignmentRepository,
            IPowerBIClientWrapper powerBIClientWrapper, IRoleRepository roleRepository)
        {
            _tenantRepository = tenantRepository;
            _workspaceService = workspaceService;
            _tokenManager = tokenManager;

            _workspaceRoleAssignmentRepository = workspaceRoleAssignmentRepository;
            _powerBIClientWrapper = powerBIClientWrapper;
            _roleRepository = roleRepository;

            // Two lookups: the value stored at ServicePrincipal:ObjectId is used as the name of a
            // second configuration key, and that key's value is kept as the object id.
            _servicePrincipleObjectId = configuration[configuration["ServicePrincipal:ObjectId"]];
        }

        public async Task<IEnumerable<TenantModel>> GetTenants()
        {
            return await _tenantRepository.GetTenants();
        }

        public async Task<TenantModel> GetTenant(Guid tenantId)
        {
            return await _tenantRepository.GetTenant(tenantId);
        }
        /// <summary>
        /// Creates a profile whose display name is the tenant name, using the caller's client, and
        /// returns the profile with its new Id.
        /// </summary>
        public async Task<ServicePrincipalProfile> CreateServicePrincipalProfile(string tenantName, PowerBIClient pbiClient)
        {
            try
            {
                ServicePrincipalProfile servicePrincipalProfile = await _powerBIClientWrapper.CreateProfileAsync(pbiClient,
                    tenantName);
                return servicePrincipalProfile;
            }
            catch (HttpOperationException hopsEx)
            {
                // The Power BI status code is kept, so callers see the same HTTP status as the
                // underlying API.
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(hopsEx), null,
                    hopsEx.Response.StatusCode);
            }
        }

        /// <summary>
        /// Runs in this order: name check, then profile, then a workspace owned by that profile,
        /// then the database row, then the app added as workspace Admin. A failure after a step
        /// undoes the Power BI objects and the row made before it.
        /// </summary>
        public async Task<TenantModel> CreateTenant(string tenantName)
        {
            // The return value is not read here, so a duplicate name stops creation only if the
            // repository throws.
            await _tenantRepository.CheckTenantNameExist(tenantName);
            TenantModel tenantModel = new TenantModel
            {
                TenantName = tenantName
            };
            // This client acts as the service principal itself and not as a profile, which is what
            // profile creation needs.
            var pbiClient = await _tokenManager.GetPowerBiClient();
            ServicePrincipalProfile servicePrincipalProfile = await CreateServicePrincipalProfile(tenantName, pbiClient);

            tenantModel.ServicePrincipalProfileId = servicePrincipalProfile.Id;

            // The workspace is created under the new profile, and its id becomes the tenant's id.
            Guid workspaceId = await _workspaceService.CreateWorkspace(tenantName, servicePrincipalProfile.Id);

            tenantModel.TenantId = workspaceId;
            var result = await _tenantRepository.CreateTenant(tenantModel);

            // A result of zero or less counts as a failed insert. The workspace is deleted with
            // the profile's id, so that happens before the profile is removed.
            if (result <= 0)
            {
                await _workspaceService.DeleteWorkspace(workspaceId, servicePrincipalProfile.Id);
                await DeleteServicePrincipleProfileId(servicePrincipalProfile.Id);
                throw new Exception(MessageConstants.DATABASE_SERVICE_FAILED);
            }

            try
            {
                //add the app as a group member to be able to access it

                var pbiServicePrincipalClient =
                    await _tokenManager.GetPowerBIClient(servicePrincipalProfile.Id);
                // The client comes from GetPowerBIClient with the profile id, so the call acts as
                // the profile that owns the workspace. It grants the configured app Admin on the
                // workspace.
                var groupUser = new GroupUser
                {
                    GroupUserAccessRight = GroupUserAccessRight.Admin,
                    Identifier = _servicePrincipleObjectId,
                    PrincipalType = PrincipalType.App
                };

                await _powerBIClientWrapper.AddGroupUserAsync(pbiServicePrincipalClient,
                    workspaceId, groupUser);
            }
            catch (HttpOperationException hopsEx)
            {
                // The database row already exists here. The workspace is removed first, then
                // TenantCreationRollback deletes the profile and the row.
                await _workspaceService.DeleteWorkspace(workspaceId, servicePrincipalProfile.Id);
                await TenantCreationRollback(workspaceId, servicePrincipalProfile.Id);
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(hopsEx), null,
                    hopsEx.Response.StatusCode);
            }
            // The returned model holds the name, the new profile id, and the workspace id as
            // TenantId.
            return tenantModel;
        }

        /// <summary>
        /// Registers an existing workspace, tenantId, under tenantName. If no profile has that
        /// display name, one is created and granted Admin on the workspace. If one exists, it must
        /// already be an Admin there, or the call fails with 409 Conflict. After the row is
        /// inserted, workspace users are optionally imported as tenant-level users.
        /// </summary>
        public async Task<TenantOnboardModel> OnboardExistingTenant(string tenantName, Guid tenantId, OnboardUser onboardUser)
        {
            await _tenantRepository.CheckTenantNameExist(tenantName);
            PowerBIClient pbiClient = await _tokenManager.GetPowerBiClient();
            ServicePrincipalProfiles serviceProfiles = await _powerBIClientWrapper.GetProfilesAsync(pbiClient);
            // Takes the first profile whose display name equals tenantName exactly, using
            // case-sensitive == ; null if there is none.
            ServicePrincipalProfile? existingProfile = serviceProfiles.Value.ToList().Find(profile => profile.DisplayName == tenantName);
            // This placeholder is replaced in both branches before its Id is read.
            ServicePrincipalProfile servicePrincipalProfile = new ServicePrincipalProfile();
            TenantModel tenantDetails = new TenantModel();

            if (existingProfile == null)
            {
                servicePrincipalProfile = await CreateServicePrincipalProfile(tenantName, pbiClient);
                // The new profile is granted Admin on the workspace as an App principal, with its
                // Id as the identifier.
                WorkspaceRoleAssignmentModel pbiUserRequest = new WorkspaceRoleAssignmentModel()
                {
                    UserIdentifier = Convert.ToString(servicePrincipalProfile.Id),
                    GroupUserAccessRight = GroupUserAccessRightEnum.Admin,
                    PrincipalType = PrincipalTypeEnum.App
                };
                tenantDetails = new TenantModel()
                {
                    TenantName = tenantName,
                    TenantId = tenantId,
                    ServicePrincipalProfileId = servicePrincipalProfile.Id
                };
                try
                {
                    await _workspaceRoleAssignmentRepository.CreateWorkspacePbiUser(pbiUserRequest, pbiClient, tenantDetails);
                }
                catch (HttpRequestException hrEx)
                {
                    // Only the profile exists at this point, so only it is removed. The original
                    // message and status code are then passed on.
                    await DeleteServicePrincipleProfileId(servicePrincipalProfile.Id);
                    throw new HttpRequestException(hrEx.Message, null, hrEx.StatusCode);
                }
            }
            else
            {
                var tenantUsers = await _powerBIClientWrapper.GetGroupUsersAsync(pbiClient, tenantId);
                var users = tenantUsers.Value.ToList();
                // Profile ids are compared as strings. Users with no Profile give null from ?. and
                // so never match.
                var isUserExist = users.Any(user => user.Profile?.Id.ToString().Equals(existingProfile.Id.ToString()) == true
                                &&
                                user.GroupUserAccessRight.Equals(GroupUserAccessRight.Admin));
                if (isUserExist)
                {
                    servicePrincipalProfile = existingProfile;
                    tenantDetails = new TenantModel()
                    {
                        TenantName = tenantName,
                        TenantId = tenantId,
                        ServicePrincipalProfileId = servicePrincipalProfile.Id
                    };
                }
                else
                {
                    // A profile already carries this name but is not an Admin of this workspace,
                    // so the name is treated as taken.
                    throw new HttpRequestException(MessageConstants.TENANT_NAME_UNAVAILABLE, null, HttpStatusCode.Conflict);
                }
            }

            var result = await _tenantRepository.CreateTenant(tenantDetails);

            // A profile found by name was not created here, so it is kept. Only a profile made by
            // this call is deleted.
            if (result <= 0)
            {
                if (existingProfile == null)
                {
                    await DeleteServicePrincipleProfileId(servicePrincipalProfile.Id);
                }
                throw new Exception(MessageConstants.DATABASE_SERVICE_FAILED);
            }

            // Stays empty when users are not onboarded, which makes the returned UnOnboardedUser
            // list empty.
            DataTable invalidUsers = new DataTable();
            int successUserCount = 0;

            if (onboardUser.Equals(OnboardUser.enabled))
            {
                try
                {
                    // Uses the admin variant of the group-users call, whose entries carry the
                    // GraphId used as UserId.
                    GroupUsers tenantUsers = await _powerBIClientWrapper.GetGroupUsersAsAdminAsync(pbiClient, tenantId);
                    List<RoleModel> roles = await _roleRepository.GetRoles();

                    // Three string columns, UserId, TenantId and RoleId, read back by name when
                    // the rejected rows are parsed.
                    DataTable tenantUserRoles = new DataTable();
                    tenantUserRoles.Columns.Add("UserId", typeof(string));
                    tenantUserRoles.Columns.Add("TenantId", typeof(string));
                    tenantUserRoles.Columns.Add("RoleId", typeof(string));

                    // Only User principals are imported. Admin maps to the role named "owner",
                    // Member to "contributor", and any other right except None to the role of the
                    // same name, all compared in lower case. For example, a Viewer user maps to
                    // the role whose lowercased name is "viewer". Each target role must be in
                    // GetRoles, since RoleId is read straight from Find's result.
                    foreach (var tenantUser in tenantUsers.Value)
                    {
                        if (tenantUser.PrincipalType.Equals(PrincipalType.User))
                        {
                            if (tenantUser.GroupUserAccessRight.Equals(GroupUserAccessRight.Admin))
                            {
                                tenantUserRoles.Rows.Add(tenantUser.GraphId, Convert.ToString(tenantId), Convert.ToString(roles.Find(role => role.RoleName.ToLower().Equals("owner")).RoleId));
                            }
                            else if (tenantUser.GroupUserAccessRight.Equals(GroupUserAccessRight.Member))
                            {
                                tenantUserRoles.Rows.Add(tenantUser.GraphId, Convert.ToString(tenantId), Convert.ToString(roles.Find(role => role.RoleName.ToLower().Equals(Convert.ToString(GroupUserAccessRight.Contributor).ToLower())).RoleId));
                            }
                            else if (!tenantUser.GroupUserAccessRight.Equals(GroupUserAccessRight.None))
                            {
                                tenantUserRoles.Rows.Add(tenantUser.GraphId, Convert.ToString(tenantId), Convert.ToString(roles.Find(role => role.RoleName.ToLower().Equals(Convert.ToString(tenantUser.GroupUserAccessRight).ToLower())).RoleId));
                            }
                        }
                    }
                    // The repository returns the rows it could not insert, with the same three
                    // columns.
                    invalidUsers = await _tenantRepository.CreateTenantLevelUser(tenantUserRoles, tenantId);
                    // For example, 5 rows sent and 2 returned as invalid gives a success count of
                    // 3.
                    successUserCount = tenantUserRoles.Rows.Count - invalidUsers.Rows.Count;
                }
                catch (HttpRequestException hrEx)
                {
                    // The workspace existed before the call, so it is never deleted. A profile
                    // made here is removed along with the row; otherwise only the row is deleted.
                    await (existingProfile == null ? TenantCreationRollback(tenantId, servicePrincipalProfile.Id) : _tenantRepository.DeleteTenant(tenantId));
                    throw new HttpRequestException(hrEx.Message, null, hrEx.StatusCode);
                }
                catch (HttpOperationException hopsEx)
                {
                    await (existingProfile == null ? TenantCreationRollback(tenantId, servicePrincipalProfile.Id) : _tenantRepository.DeleteTenant(tenantId));
                    throw new HttpRequestException(ResponseHandler.GetErrorMessage(hopsEx), null, hopsEx.Response.StatusCode);
                }
            }

            // OnboardUser echoes the request. Rejected rows are parsed back to Guids only when
            // onboarding ran and at least one row came back.
            return new TenantOnboardModel
            {
                OnboardedTenant = tenantDetails,
                SuccessUserCount = successUserCount,
                OnboardUser = onboardUser,
                UnOnboardedUser = onboardUser.Equals(OnboardUser.enabled) && invalidUsers.Rows.Count > 0 ? invalidUsers.AsEnumerable().Select(row => new TenantAdminModel
                {
                    UserId = Guid.Parse(row.Field<string>("UserId")),
                    TenantId = Guid.Parse(row.Field<string>("TenantId")),
                    RoleId = Guid.Parse(row.Field<string>("RoleId"))
                }).ToList() : new List<TenantAdminModel>()
            };
        }

        /// <summary>
        /// Repeats the user import of OnboardExistingTenant for a tenant already stored. Nothing is
        /// rolled back on failure, and OnboardUser is always reported as enabled.
        /// </summary>
        public async Task<TenantOnboardModel> OnboardExistingTenantUser(Guid tenantId)
        {
            // The stored tenant is read first; it only fills OnboardedTenant in the response.
            TenantModel tenantDetails = await GetTenant(tenantId);
            DataTable invalidUsers = new DataTable();
            int successUserCount = 0;
            try
            {
                PowerBIClient pbiClient = await _tokenManager.GetPowerBiClient();

                GroupUsers tenantUsers = await _powerBIClientWrapper.GetGroupUsersAsAdminAsync(pbiClient, tenantId);
                List<RoleModel> roles = await _roleRepository.GetRoles();

                DataTable tenantUserRoles = new DataTable();
                tenantUserRoles.Columns.Add("UserId", typeof(string));
                tenantUserRoles.Columns.Add("TenantId", typeof(string));
                tenantUserRoles.Columns.Add("RoleId", typeof(string));

                foreach (var tenantUser in tenantUsers.Value)
                {
                    if (tenantUser.PrincipalType.Equals(PrincipalType.User))
                    {
                        if (tenantUser.GroupUserAccessRight.Equals(GroupUserAccessRight.Admin))
                        {
                            // Same mapping as onboarding: Admin to "owner", Member to
                            // "contributor", other non-None rights to the role of the same name.
                            tenantUserRoles.Rows.Add(tenantUser.GraphId, Convert.ToString(tenantId), Convert.ToString(roles.Find(role => role.RoleName.ToLower().Equals("owner")).RoleId));
                        }
                        else if (tenantUser.GroupUserAccessRight.Equals(GroupUserAccessRight.Member))
                        {
                            tenantUserRoles.Rows.Add(tenantUser.GraphId, Convert.ToString(tenantId), Convert.ToString(roles.Find(role => role.RoleName.ToLower().Equals(Convert.ToString(GroupUserAccessRight.Contributor).ToLower())).RoleId));
                        }
                        else if (!tenantUser.GroupUserAccessRight.Equals(GroupUserAccessRight.None))
                        {
                            tenantUserRoles.Rows.Add(tenantUser.GraphId, Convert.ToString(tenantId), Convert.ToString(roles.Find(role => role.RoleName.ToLower().Equals(Convert.ToString(tenantUser.GroupUserAccessRight).ToLower())).RoleId));
                        }
                    }
                }
                invalidUsers = await _tenantRepository.CreateTenantLevelUser(tenantUserRoles, tenantId);
                // Users sent minus users rejected, as in OnboardExistingTenant.
                successUserCount = tenantUserRoles.Rows.Count - invalidUsers.Rows.Count;
            }
            catch (HttpRequestException hrEx)
            {
                // Errors are passed on with their message and status and nothing is undone,
                // because this method creates no tenant.
                throw new HttpRequestException(hrEx.Message, null, hrEx.StatusCode);
            }
            catch (HttpOperationException hopsEx)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(hopsEx), null, hopsEx.Response.StatusCode);
            }
            return new TenantOnboardModel()
            {
                OnboardedTenant = tenantDetails,
                SuccessUserCount = successUserCount,
                OnboardUser = OnboardUser.enabled,
                UnOnboardedUser = invalidUsers.Rows.Count > 0 ? invalidUsers.AsEnumerable().Select(row => new TenantAdminModel
                {
                    UserId = Guid.Parse(row.Field<string>("UserId")),
                    TenantId = Guid.Parse(row.Field<string>("TenantId")),
                    RoleId = Guid.Parse(row.Field<string>("RoleId"))
                }).ToList() : new List<TenantAdminModel>()
            };
        }

        /// <summary>
        /// Lists workspaces that have no tenant row yet and in which the service principal's object
        /// id is an Admin. It makes one group-users request per workspace, so the number of calls
        /// grows with the workspace count.
        /// </summary>
        public async Task<List<TenantToOnboardModel>> GetTenantsForOnboard()
        {
            try
            {
                PowerBIClient pbiClient = await _tokenManager.GetPowerBiClient();
                Groups allPowerbiTenants = await _powerBIClientWrapper.GetGroupsAsync(pbiClient);
                List<Group> tenants = allPowerbiTenants.Value.ToList();
                List<TenantModel> dbTenants = (await _tenantRepository.GetTenants()).ToList();

                List<TenantToOnboardModel> availableTenants = new List<TenantToOnboardModel>();

                foreach (Group tenant in tenants)
                {
                    // Uses the non-admin group-users call, as in the onboarding profile check.
                    GroupUsers tenantUsers = await _powerBIClientWrapper.GetGroupUsersAsync(pbiClient, tenant.Id);
                    List<GroupUser> users = tenantUsers.Value.ToList();
                    // The object id from the token manager is compared as a string with each
                    // user's Identifier.
                    var servicePrincipalObjectId = _tokenManager.GetServicePrincipalObjectId();

                    if (!dbTenants.Any(dbTenant => dbTenant.TenantId == tenant.Id)
                         && users.Any(user => user.Identifier.Equals(Convert.ToString(servicePrincipalObjectId))
                         && user.GroupUserAccessRight.Equals(GroupUserAccessRight.Admin)))
                    {
                        // UserCount counts only User principals. A workspace with 3 users, 1 app
                        // and 1 group reports 3.
                        availableTenants.Add(new TenantToOnboardModel
                        {
                            TenantId = tenant.Id,
                            TenantName = tenant.Name,
                            CapacityId = tenant.CapacityId,
                            UserCount = users.Where(user => user.PrincipalType.Equals(PrincipalType.User)).Count()
                        });
                    }
                }
                return availableTenants;
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null,
                        ex.Response.StatusCode);
            }
        }

        /// <summary>
        /// Counts the workspace's User principals and how many of them already appear in the
        /// tenant's stored users, for display before onboarding.
        /// </summary>
        public async Task<UserToOnboardDetails> GetUserToOnboardDetails(Guid tenantId)
        {
            try
            {
                // The result is not read, so a missing tenant stops the count only if the
                // repository throws.
                await _tenantRepository.CheckTenantIdExist(tenantId);

                List<Guid> tenantUsers = await _tenantRepository.GetTenantUsers(tenantId);

                PowerBIClient pbiClient = await _tokenManager.GetPowerBiClient();
                GroupUsers groupUsers = await _powerBIClientWrapper.GetGroupUsersAsAdminAsync(pbiClient, tenantId);
                List<GroupUser> users = groupUsers.Value.ToList();

                int TotalUser = 0;
                int ExistingUsers = 0;

                foreach (GroupUser user in users)
                {
                    if (user.PrincipalType.Equals(PrincipalType.User))
                    {
                        TotalUser++;
                        // GraphId is parsed with Guid.Parse, so a value that is not a GUID raises
                        // FormatException, which the catch below does not handle.
                        if (tenantUsers.Contains(Guid.Parse(user.GraphId)))
                        {
                            ExistingUsers++;
                        }
                    }
                }

                // For example, 10 users of whom 4 are stored gives NewUsers = 6.
                return new UserToOnboardDetails
                {
                    TotalUsers = TotalUser,
                    ExistingUsers = ExistingUsers,
                    NewUsers = TotalUser - ExistingUsers
                };
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null,
                        ex.Response.StatusCode);
            }
        }

        /// <summary>
        /// Pre-checks the same cases as OnboardExistingTenant. An id already stored is
        /// AlreadyExists. A name with no profile is available. A profile that is an Admin of this
        /// workspace is available for reuse; any other profile makes the name AlreadyExists.
        /// </summary>
        public async Task<NameAvailability> TenantNameAvailability(Guid tenantId, string tenantName)
        {
            try
            {
                // A true result from CheckTenantIdExist is reported as AlreadyExists.
                bool isTenantIdAvailable = await _tenantRepository.CheckTenantIdExist(tenantId);
                if (isTenantIdAvailable)
                {
                    return new NameAvailability
                    {
                        TenantName = tenantName,
                        NameAvailable = false,
                        Reason = AvailabilityReasonType.AlreadyExists
                    };
                }
                PowerBIClient pbiClient = await _tokenManager.GetPowerBiClient();
                ServicePrincipalProfiles serviceProfiles = await _powerBIClientWrapper.GetProfilesAsync(pbiClient);
                ServicePrincipalProfile? existingProfile = serviceProfiles.Value.ToList().Find(profile => profile.DisplayName == tenantName);
                if (existingProfile == null)
                {
                    return new NameAvailability
                    {
                        TenantName = tenantName,
                        NameAvailable = true,
                        Reason = AvailabilityReasonType.None
                    };
                }
                else
                {
                    var tenantUsers = await _powerBIClientWrapper.GetGroupUsersAsync(pbiClient, tenantId);
                    var users = tenantUsers.Value.ToList();
                    // Same test as in OnboardExistingTenant: a profile-backed Admin whose profile
                    // id matches the named profile.
                    var isUserExist = users.Any(user => !object.Equals(user.Profile, null)
                                && user.Profile.Id.ToString().Equals(existingProfile.Id.ToString())
                                && user.GroupUserAccessRight.Equals(GroupUserAccessRight.Admin));
                    if (isUserExist)
                    {
                        return new NameAvailability
                        {
                            TenantName = tenantName,
                            NameAvailable = true,
                            Reason = AvailabilityReasonType.None
                        };
                    }
                    return new NameAvailability
                    {
                        TenantName = tenantName,
                        NameAvailable = false,
                        Reason = AvailabilityReasonType.AlreadyExists
                    };
                }
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null,
                        ex.Response.StatusCode);
            }
        }

        /// <summary>
        /// Checks a rename. The tenant's current name is reported as Invalid. Any profile that
        /// already has the new name makes it AlreadyExists, with no Admin check, unlike
        /// TenantNameAvailability.
        /// </summary>
        public async Task<NameAvailability> TenantUpdateNameAvailability(Guid tenantId, string tenantName)
        {
            try
            {
                // The stored tenant is read and its name compared with the requested one.
                TenantModel tenant = await _tenantRepository.GetTenant(tenantId);
                if (tenant.TenantName == tenantName)
                {
                    return new NameAvailability
                    {
                        TenantName = tenantName,
                        NameAvailable = false,
                        Reason = AvailabilityReasonType.Invalid
                    };
                }
                PowerBIClient pbiClient = await _tokenManager.GetPowerBiClient();
                ServicePrincipalProfiles serviceProfiles = await _powerBIClientWrapper.GetProfilesAsync(pbiClient);
                ServicePrincipalProfile? existingProfile = serviceProfiles.Value.ToList().Find(profile => profile.DisplayName == tenantName);
                if (existingProfile == null)
                {
                    return new NameAvailability
                    {
                        TenantName = tenantName,
                        NameAvailable = true,
                        Reason = AvailabilityReasonType.None
                    };
                }
                return new NameAvailability
                {
                    TenantName = tenantName,
                    NameAvailable = false,
                    Reason = AvailabilityReasonType.AlreadyExists
                };
            }
            catch (HttpOperationException ex)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex), null,
                        ex.Response.StatusCode);
            }
        }

        /// <summary>
        /// Deletes the workspace under the tenant's profile, then the profile, then the database
        /// row. The tenant id is also the workspace id.
        /// </summary>
        public async Task DeleteTenant(Guid tenantId)
        {
            TenantModel tenantModel = await GetTenant(tenantId);

            await _workspaceService.DeleteWorkspace(tenantModel.TenantId, tenantModel.ServicePrincipalProfileId);

            await TenantCreationRollback(tenantId, tenantModel.ServicePrincipalProfileId);
        }

        /// <summary>
        /// Returns every profile of the service principal, converting Power BI errors.
        /// </summary>
        public async Task<ServicePrincipalProfiles> GetAllServicePrincipleProfileId()
        {
            var pbiClient = await _tokenManager.GetPowerBiClient();
            try
            {
                var servicePrincipalProfiles = await _powerBIClientWrapper.GetProfilesAsync(pbiClient);
                return servicePrincipalProfiles;
            }
            catch (HttpOperationException hopsEx)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(hopsEx), null, hopsEx.Response.StatusCode);
            }
        }

        /// <summary>
        /// Returns true when the delete call completes. A failure is thrown as
        /// HttpRequestException, not returned as false.
        /// </summary>
        public async Task<bool> DeleteServicePrincipleProfileId(Guid servicePrincipleProfileId)
        {
            var pbiClient = await _tokenManager.GetPowerBiClient();
            try
            {
                await _powerBIClientWrapper.DeleteProfileAsync(pbiClient, servicePrincipleProfileId);
                return true;
            }
            catch (HttpOperationException hopsEx)
            {
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(hopsEx), null, hopsEx.Response.StatusCode);
            }
        }

        public async Task<Groups> GetWorkspaceForMissingDataInDB(Guid servicePrincipleProfileId)
        {
            var workspaces = await _workspaceService.GetWorkspaceForMissingDataInDB(servicePrincipleProfileId);
            return workspaces;
        }

        /// <summary>
        /// For each workspace, writes its current capacity id to the tenant row keyed by the
        /// workspace id. An HttpRequestException for one workspace is ignored so the loop goes on
        /// to the rest; other exceptions still propagate.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public async Task RefreshCapacityDetailsInTenant()
        {
            var workspaces = await _workspaceService.GetAllWorkspaces();
            foreach (Group group in workspaces.Value)
            {
                try
                {
                    await _tenantRepository.RefreshCapacityDetailsInTenant(group.Id, group.CapacityId);
                }
                catch (HttpRequestException)
                {
                    // Didn't throw an exception since this function is called by timer trigger
                }
            }
        }

        /// <summary>
        /// Refreshes one tenant. The workspace is found through the tenant's profile id, and the
        /// update is skipped when none is returned.
        /// </summary>
        public async Task RefreshCapacityDetailsInTenant(Guid tenantId)
        {
            var tenant = await _tenantRepository.GetTenant(tenantId);
            var group = await _workspaceService.GetWorkspace(tenant.ServicePrincipalProfileId);
            if (group != null)
            {
                await _tenantRepository.RefreshCapacityDetailsInTenant(group.Id, group.CapacityId);
            }
        }

        /// <summary>
        /// If the repository reports fewer than one affected row, the binding is treated as failed
        /// with a 500 status.
        /// </summary>
        public async Task BindDataset(Guid reportId, Guid datasetId, Guid tenantId)
        {
            int rowEffected = await _tenantRepository.BindDataset(reportId, datasetId, tenantId);

            if (rowEffected < 1)
            {
                throw new HttpRequestException(MessageConstants.DATASET_BIND_UNSUCCESSFUL, null, HttpStatusCode.InternalServerError);
            }
        }

        public async Task<List<BindingModelGet>> GetBindedDatasets(Guid tenantId)
        {
            return await _tenantRepository.GetBindedDatasets(tenantId);
        }

        public async Task<BindingModelGet> GetBindedDataset(Guid reportId, Guid tenantId)
        {
            return await _tenantRepository.GetBindedDataset(reportId, tenantId);
        }

        public async Task<List<TenantAdminModel>> GetTenantLevelUsers(Guid tenantId, Roles role)
        {
            return await _tenantRepository.GetTenantLevelUsers(tenantId, role);
        }

        /// <summary>
        /// The repository call returns the request model.
        /// </summary>
        public async Task<TenantAdminRequest> AssignTenantLevelAccess(Guid tenantId, Guid userId, DefaultRoles role)
        {
            return await _tenantRepository.AssignTenantLevelAccess(tenantId, userId, role);
        }

        public async Task<TenantAdminRequest> UpdateTenantLevelAccess(Guid tenantId, Guid userId, DefaultRoles role)
        {
            return await _tenantRepository.UpdateTenantLevelAccess(tenantId, userId, role);
        }

        public async Task RevokeTenantLevelAccess(Guid tenantId, Guid userId)
        {
            await _tenantRepository.RevokeTenantLevelAccess(tenantId, userId);
        }

        /// <summary>
        /// Deletes the profile and then the row keyed by the workspace id. It never removes the
        /// workspace, so callers that created one delete it first.
        /// </summary>
        private async Task TenantCreationRollback(Guid workspaceId, Guid servicePrincipalId)
        {
            await DeleteServicePrincipleProfileId(servicePrincipalId);
            await _tenantRepository.DeleteTenant(workspaceId);
        }
        
        /// <summary>
        /// Renames the tenant in three steps: the workspace, then the profile, then the database
        /// row. A failure triggers a revert of the Power BI names to the stored TenantName, as far
        /// as the flags and the returned profile show.
        /// </summary>
        public async Task<TenantModel> UpdateTenant(Guid tenantId, string displayName)
        {
            TenantModel tenant = await _tenantRepository.GetTenant(tenantId);
            PowerBIClient pbiClient = await _tokenManager.GetPowerBiClient();
            ServicePrincipalProfile? profile = null;
            TenantModel? result = null;
            bool isWorkspaceNameUpdated = false;
            try
            {
                // This should be called first, the other database calls may rollback depending on it
                await _powerBIClientWrapper.UpdateGroupAsync(pbiClient, tenant.TenantId, displayName);
                // Set only after the workspace rename succeeds, so the HttpOperationException
                // handler knows whether to restore that name.
                isWorkspaceNameUpdated = true;

                // profile stays null unless this call returns. A non-null profile means both Power
                // BI renames completed.
                profile = await _powerBIClientWrapper.UpdateProfileAsync(pbiClient, tenant.ServicePrincipalProfileId, displayName);

                result = await _tenantRepository.UpdateTenant(tenantId, displayName);
                return result;
            }
            catch (HttpRequestException)
            {
                // Both Power BI names are restored only when the profile rename returned the new
                // display name, which is the case when the repository update is what failed.
                if (profile != null && profile.DisplayName == displayName)
                {
                    await _powerBIClientWrapper.UpdateGroupAsync(pbiClient, tenant.TenantId, tenant.TenantName);
                    await _powerBIClientWrapper.UpdateProfileAsync(pbiClient, tenant.ServicePrincipalProfileId, tenant.TenantName);
                }
                throw;
            }
            catch (HttpOperationException ex)
            {
                // Only the workspace name is restored here. The thrown message joins
                // ResponseHandler's text and the exception's own message.
                if (isWorkspaceNameUpdated)
                {
                    await _powerBIClientWrapper.UpdateGroupAsync(pbiClient, tenant.TenantId, tenant.TenantName);
                }
                throw new HttpRequestException(ResponseHandler.GetErrorMessage(ex) + " - " + ex.Message, null,
                        ex.Response.StatusCode);
            }
        }

        /// <summary>
        /// Delegates to the repository, which returns the updated tenant.
        /// </summary>
        public async Task<TenantModel> UpdateDefaultTheme(Guid tenantId, Guid defaultThemeId)
        {
            return await _tenantRepository.UpdateDefaultTheme(tenantId, defaultThemeId);
        }
    }
}

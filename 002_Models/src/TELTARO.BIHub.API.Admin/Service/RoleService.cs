/*
 * Reads and changes roles through the role repository. Add and edit then reload the role by id, so
 * the caller gets the stored RoleModel rather than the input it sent. The repository hands back
 * that id as a string, and Guid.Parse throws FormatException if the string is not a GUID, before
 * any reload happens.
 */
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Service
{
    public class RoleService : IRoleService
    {
        private readonly IRoleRepository _roleRepository;

        public RoleService(IRoleRepository roleRepository)
        {
            _roleRepository = roleRepository;
        }

        public async Task<List<RoleModel>> GetRoles()
        {
            return await _roleRepository.GetRoles();
        }

        public async Task<RoleModel> AddRole(RoleView newRole)
        {
            string roleId = await _roleRepository.AddRole(newRole);
            // The role is written first and then read back. The second round trip is what makes
            // repository-filled values appear in the result.
            return await _roleRepository.GetRole(Guid.Parse(roleId));
        }

        public async Task<RoleModel> EditRole(RoleView roleToUpdate, Guid roleId)
        {
            string updatedRoleId = await _roleRepository.EditRole(roleToUpdate, roleId);
            // The role is reloaded by the id the repository returns, not by the roleId that was
            // passed in.
            return await _roleRepository.GetRole(Guid.Parse(updatedRoleId));
        }

        public async Task DeleteRole(Guid roleId)
        {
            await _roleRepository.DeleteRole(roleId);
        }
    }
}

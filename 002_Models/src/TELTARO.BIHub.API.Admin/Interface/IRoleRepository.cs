/*
 * Defines role storage operations; AddRole and EditRole return a string, whereas IRoleService
 * returns the RoleModel.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IRoleRepository
    {
        Task<List<RoleModel>> GetRoles();
        Task<RoleModel> GetRole(Guid roleId);
        Task<string> AddRole(RoleView newRole);
        Task<string> EditRole(RoleView roleToUpdate, Guid roleId);
        Task DeleteRole(Guid roleId);
    }
}

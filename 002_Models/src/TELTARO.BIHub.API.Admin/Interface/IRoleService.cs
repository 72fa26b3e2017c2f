/*
 * Role operations for callers: list, add, edit and delete, with add and edit returning RoleModel.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IRoleService
    {
        Task<List<RoleModel>> GetRoles();
        Task<RoleModel> AddRole(RoleView newRole);
        Task<RoleModel> EditRole(RoleView roleToUpdate, Guid roleId);
        Task DeleteRole(Guid roleId);
    }
}

/*
 * Reads and changes roles through a single roles stored procedure, using literal parameter names
 * and a statement type to select the operation. Reads go through ExecuteReadProcedure and map each
 * row into a RoleModel with its permission flags. Insert and update go through
 * ExecuteOutputWriteProcedure and hand back its string result, and delete uses
 * ExecuteWriteProcedure without reading anything back.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Helpers;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TELTARO.BIHub.API.Admin.Repository
{
    public class RoleRepository : IRoleRepository
    {
        private readonly IExecuteProcedure _executeProcedure;

        public RoleRepository(IExecuteProcedure iexecuteProcedure)
        {
            _executeProcedure = iexecuteProcedure;
        }

        public async Task<List<RoleModel>> GetRoles()
        {
            Dictionary<string, object> ParamList = new()
            {
                {"@StatementType",SQLConstants.SELECT}
            };
            // Only the statement type is sent, so every role is requested; no rows gives an empty
            // list.
            var dataTable = await _executeProcedure.ExecuteReadProcedure(ParamList, SQLConstants.ROLES_SP);
            List<RoleModel> lstRoles = new();
            if (dataTable.Rows.Count > 0)
            {
                foreach (DataRow destRow in dataTable.Rows)
                {
                    RoleModel roleObj = new RoleModel();
                    roleObj.RoleId = Guid.Parse(Convert.ToString(destRow["RoleId"]).ToLower());
                    roleObj.RoleName = Convert.ToString(destRow["RoleName"]);
                    // Convert.ToBoolean accepts bit values but throws InvalidCastException on
                    // DBNull, so each flag column must be non-null in every returned row.
                    roleObj.CanCreate = Convert.ToBoolean(destRow["CanCreate"]);
                    roleObj.CanEdit = Convert.ToBoolean(destRow["CanEdit"]);
                    roleObj.CanView = Convert.ToBoolean(destRow["CanView"]);
                    roleObj.CanExport = Convert.ToBoolean(destRow["CanExport"]);
                    roleObj.IsEditable = Convert.ToBoolean(destRow["IsEditable"]);
                    lstRoles.Add(roleObj);
                }
            }
            return lstRoles;
        }
        public async Task<RoleModel> GetRole(Guid roleId)
        {
            Dictionary<string, object> ParamList = new()
            {
                { "@RoleId", Convert.ToString(roleId).ToLower() },
                {"@StatementType",SQLConstants.SELECT}
            };
            // The same procedure as GetRoles, narrowed by @RoleId.
            var dataTable = await _executeProcedure.ExecuteReadProcedure(ParamList, SQLConstants.ROLES_SP);
            List<RoleModel> lstRoles = new();
            if (dataTable.Rows.Count > 0)
            {
                foreach (DataRow destRow in dataTable.Rows)
                {
                    RoleModel roleObj = new RoleModel();
                    roleObj.RoleId = Guid.Parse(Convert.ToString(destRow["RoleId"]).ToLower());
                    roleObj.RoleName = Convert.ToString(destRow["RoleName"]);
                    roleObj.CanCreate = Convert.ToBoolean(destRow["CanCreate"]);
                    roleObj.CanEdit = Convert.ToBoolean(destRow["CanEdit"]);
                    roleObj.CanView = Convert.ToBoolean(destRow["CanView"]);
                    roleObj.CanExport = Convert.ToBoolean(destRow["CanExport"]);
                    roleObj.IsEditable = Convert.ToBoolean(destRow["IsEditable"]);
                    lstRoles.Add(roleObj);
                }
                // Every matching row is mapped, but only the first is returned, so any further
                // rows are dropped.
                return lstRoles.First();
            }
            // No row returns null rather than throwing, so callers must check for null.
            return null;
        }

        public async Task<string> AddRole(RoleView newRole)
        {
            Dictionary<string, object> ParamList = new()
            {
                { "@RoleName", newRole.RoleName },
                { "@CanCreate", newRole.CanCreate },
                { "@CanEdit", newRole.CanEdit },
                { "@CanExport", newRole.CanExport },
                { "@CanView", newRole.CanView },
                {"@StatementType",SQLConstants.INSERT}

            };

            // The string from the output procedure is returned unchanged; this method does not
            // create or format a role id itself.
            string roleId = await _executeProcedure.ExecuteOutputWriteProcedure(ParamList, SQLConstants.ROLES_SP);

            return roleId;
        }


        public async Task<string> EditRole(RoleView roleToUpdate, Guid roleId)
        {
            // An empty or null RoleName is sent as null, e.g. "" becomes null, while the four
            // permission flags are always sent as given.
            Dictionary<string, object> ParamList = new()
            {
                { "@RoleId", Convert.ToString(roleId) },
                { "@RoleName", roleToUpdate.RoleName.IsNullOrEmpty() ? null : roleToUpdate.RoleName },
                { "@CanCreate", roleToUpdate.CanCreate },
                { "@CanEdit", roleToUpdate.CanEdit },
                { "@CanExport", roleToUpdate.CanExport },
                { "@CanView", roleToUpdate.CanView },
                {"@StatementType",SQLConstants.UPDATE}
             };
            string updatedRoleId = await _executeProcedure.ExecuteOutputWriteProcedure(ParamList, SQLConstants.ROLES_SP);
            return updatedRoleId;
        }

        public async Task DeleteRole(Guid roleId)
        {
            Dictionary<string, object> ParamList = new()
            {
                { "@RoleId", Convert.ToString(roleId).ToLower() },
                {"@StatementType",SQLConstants.DELETE}
            };

            // Uses the write call, which has no output; nothing reports whether a role was
            // actually deleted.
            await _executeProcedure.ExecuteWriteProcedure(ParamList, SQLConstants.ROLES_SP);
        }
    }
}

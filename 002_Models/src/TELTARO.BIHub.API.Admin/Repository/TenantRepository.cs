using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace TELTARO.BIHub.API.Admin.Repository
{

    /// <summary>
    /// Handles Database Operations related to Tenant Module
    /// </summary>
    public class TenantRepository : ITenantRepository
    {
        private readonly IExecuteProcedure _executeProcedure;
        public TenantRepository(IExecuteProcedure iexecuteProcedure)
        {
            _executeProcedure = iexecuteProcedure;
        }
        /// <summary>
        /// Method to get list of tenant details from the database
        /// </summary>
        /// <returns>List of Tenant Detail Information</returns>
        public async Task<IEnumerable<TenantModel>> GetTenants()
        {
            // Only @StatementType is sent, with no name or Id, so every row the procedure returns
            // is mapped.
            Dictionary<string, object> parameters = new()
            {
                { "@StatementType", SQLConstants.SELECT }
            };
            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.TENANTS_SP);
            List<TenantModel> objTenantList = new();

            // An empty result gives an empty list, not an exception.
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // TenantId and ServicePrincipalProfileId are required columns. A NULL there
                    // yields an empty string, and the Guid constructor then throws FormatException
                    // for the whole call.
                    TenantModel dto = new()
                    {
                        TenantId = new Guid(row["TenantId"].ToString()),
                        TenantName = row["TenantName"].ToString(),
                        ServicePrincipalProfileId = new Guid(row["ServicePrincipalProfileId"].ToString()),
                        CapacityId = string.IsNullOrEmpty(Convert.ToString(row["CapacityId"])) ? null : Guid.Parse(Convert.ToString(row["CapacityId"])),
                        DefaultThemeId = string.IsNullOrEmpty(Convert.ToString(row["DefaultThemeId"])) ? null : Guid.Parse(Convert.ToString(row["DefaultThemeId"])),
                    };
                    objTenantList.Add(dto);
                }
            }

            return objTenantList;
        }

        /// <summary>
        /// Method to get tenant details for the given tenant name
        /// </summary>
        /// <param name="tenantName">Tenant Name for which the tenant details are required</param>
        /// <returns>Tenant Detail Information</returns>
        /// <exception cref="HttpRequestException">Returns Not Found if the tenant does not exist</exception>
        public async Task<TenantModel> GetTenant(string tenantName)
        {
            // Differs from the GetTenants call only by @TenantName.
            Dictionary<string, object> parameters = new()
            {
                { "@TenantName", tenantName },
                { "@StatementType", SQLConstants.SELECT }
            };

            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.TENANTS_SP);

            if (dt.Rows.Count == 0)
            {
                throw new HttpRequestException(MessageConstants.TENANT_NAME_NOT_FOUND, null, HttpStatusCode.NotFound);
            }

            TenantModel tenantData = new();
            foreach (DataRow row in dt.Rows)
            {
                // If the procedure returns several rows for this name, each pass overwrites every
                // field, so the values of the last row are returned.
                tenantData.TenantId = new Guid(row["TenantId"].ToString());
                tenantData.TenantName = row["TenantName"].ToString();
                tenantData.ServicePrincipalProfileId = new Guid(row["ServicePrincipalProfileId"].ToString());
                // Convert.ToString turns a DBNull column into an empty string, so a NULL
                // CapacityId or DefaultThemeId becomes a null Guid? here. A non-empty value that
                // is not a Guid throws FormatException.
                tenantData.CapacityId = string.IsNullOrEmpty(Convert.ToString(row["CapacityId"])) ? null : Guid.Parse(Convert.ToString(row["CapacityId"]));
                tenantData.DefaultThemeId = string.IsNullOrEmpty(Convert.ToString(row["DefaultThemeId"])) ? null : Guid.Parse(Convert.ToString(row["DefaultThemeId"]));
            }
            return tenantData;
        }

        /// <summary>
        /// Method to get tenant details for the given tenant Id
        /// </summary>
        /// <param name="tenantId">Tenant Id for which the tenant details are required</param>
        /// <returns>Tenant Detail Information</returns>
        /// <exception cref="HttpRequestException">Returns Not Found if the tenant does not exist</exception>
        public async Task<TenantModel> GetTenant(Guid tenantId)
        {
            // The Id is sent as its string form. CheckTenantIdExist sends the Guid value itself to
            // the same procedure.
            Dictionary<string, object> parameters = new()
            {
                { "@TenantId", tenantId.ToString() },
                { "@StatementType", SQLConstants.SELECT }
            };

            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.TENANTS_SP);

            if (dt.Rows.Count == 0)
            {
                throw new HttpRequestException(MessageConstants.TENANT_ID_NOT_FOUND, null, HttpStatusCode.NotFound);
            }

            TenantModel tenantData = new();
            // Each returned row overwrites the previous one, so with several rows the last row
            // wins.
            foreach (DataRow row in dt.Rows)
            {
                tenantData.TenantId = Guid.Parse(Convert.ToString(row["TenantId"]));
                tenantData.TenantName = Convert.ToString(row["TenantName"]);
                tenantData.ServicePrincipalProfileId = Guid.Parse(Convert.ToString(row["ServicePrincipalProfileId"]));
                tenantData.CapacityId = string.IsNullOrEmpty(Convert.ToString(row["CapacityId"])) ? null : Guid.Parse(Convert.ToString(row["CapacityId"]));
                tenantData.DefaultThemeId = string.IsNullOrEmpty(Convert.ToString(row["DefaultThemeId"])) ? null : Guid.Parse(Convert.ToString(row["DefaultThemeId"]));
            }
            return tenantData;
        }

        /// <summary>
        /// Method to check whether a tenant with the given name already exists
        /// </summary>
        /// <param name="tenantName">Tenant Name to check</param>
        /// <exception cref="HttpRequestException">Returns Conflict if the tenant name exists</exception>
        public async Task CheckTenantNameExist(string tenantName)
        {
            Dictionary<string, object> parameters = new()
            {
                { "@TenantName", tenantName },
                { "@StatementType", SQLConstants.SELECT }
            };

            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.TENANTS_SP);

            // Any returned row means the name is taken. The method returns normally only when the
            // procedure returns no rows.
            if (dt.Rows.Count > 0)
            {
                throw new HttpRequestException(MessageConstants.TENANT_NAME_EXIST, null, HttpStatusCode.Conflict);
            }
        }

        /// <summary>
        /// Method to check whether a tenant with the given Id exists
        /// </summary>
        /// <param name="tenantId">Tenant Id to check</param>
        /// <returns>True if the tenant exists</returns>
        public async Task<bool> CheckTenantIdExist(Guid tenantId)
        {
            Dictionary<string, object> parameters = new()
            {
                { "@TenantId", tenantId },
                { "@StatementType", SQLConstants.SELECT }
            };

            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.TENANTS_SP);

            // True when at least one row matches. Unlike GetTenant, a missing Id gives false
            // instead of an exception.
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Method to create a new Tenant model in tenant table
        /// </summary>
        /// <param name="createTenantData">Tenant data for the model to be created</param>
        /// <returns>Number of affected rows</returns>
        public async Task<int> CreateTenant(TenantModel createTenantData)
        {
            // Only Id, name and service principal profile are sent. RefreshCapacityDetailsInTenant
            // and UpdateDefaultTheme are the methods here that write CapacityId and
            // DefaultThemeId.
            Dictionary<string, object> parameters = new()
            {
                { "@TenantID", createTenantData.TenantId.ToString() },
                { "@TenantName", createTenantData.TenantName },
                { "@ServicePrincipalProfileId", createTenantData.ServicePrincipalProfileId.ToString() },
                { "@StatementType", SQLConstants.INSERT }
            };

            return await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.TENANTS_SP);
        }

        /// <summary>
        /// Method to update Tenant details for the given tenant Id
        /// </summary>
        /// <param name="tenantId">Tenant Id for which the tenant details are updated</param>
        /// <param name="displayName">New name of the tenant</param>
        /// <returns>Updated Tenant Detail Information</returns>
        public async Task<TenantModel> UpdateTenant(Guid tenantId, string? displayName)
        {
            // displayName may be null and is placed in the parameters as is.
            Dictionary<string, object> parameters = new()
            {
                { "@TenantID", tenantId },
                { "@TenantName", displayName },
                { "@StatementType", SQLConstants.UPDATE }
            };

            // The update goes through the read path because the tenant row is mapped from the
            // table this call returns. The result is built from that returned row, not from the
            // arguments.
            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.TENANTS_SP);

            // Rows[0] throws IndexOutOfRangeException when no row comes back, for example for an
            // unknown tenant Id. No NotFound is raised here.
            DataRow tenantRow = dt.Rows[0];
            TenantModel tenantData = new()
            {
                TenantName = tenantRow["TenantName"].ToString(),
                TenantId = Guid.Parse(tenantRow["TenantId"].ToString()),
                ServicePrincipalProfileId = Guid.Parse(tenantRow["ServicePrincipalProfileId"].ToString()),
                CapacityId = string.IsNullOrEmpty(Convert.ToString(tenantRow["CapacityId"])) ? null : Guid.Parse(Convert.ToString(tenantRow["CapacityId"])),
                DefaultThemeId = string.IsNullOrEmpty(Convert.ToString(tenantRow["DefaultThemeId"])) ? null : Guid.Parse(Convert.ToString(tenantRow["DefaultThemeId"]))
            };
            return tenantData;
        }

        /// <summary>
        /// Method to update the default theme for the given tenant Id
        /// </summary>
        /// <param name="tenantId">Tenant Id for which the default theme is updated</param>
        /// <param name="defaultThemeId">Id of the new default theme</param>
        /// <returns>Updated Tenant Detail Information</returns>
        public async Task<TenantModel> UpdateDefaultTheme(Guid tenantId, Guid defaultThemeId)
        {
            Dictionary<string, object> parameters = new()
            {
                { "@TenantID", tenantId },
                { "@DefaultThemeId", defaultThemeId },
                { "@StatementType", SQLConstants.UPDATE }
            };

            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.TENANTS_SP);

            // Same as UpdateTenant: the result is mapped from the first returned row, and an empty
            // table throws IndexOutOfRangeException.
            DataRow tenantRow = dt.Rows[0];
            TenantModel tenantData = new()
            {
                TenantName = tenantRow["TenantName"].ToString(),
                TenantId = Guid.Parse(tenantRow["TenantId"].ToString()),
                ServicePrincipalProfileId = Guid.Parse(tenantRow["ServicePrincipalProfileId"].ToString()),
                CapacityId = string.IsNullOrEmpty(Convert.ToString(tenantRow["CapacityId"])) ? null : Guid.Parse(Convert.ToString(tenantRow["CapacityId"])),
                DefaultThemeId = string.IsNullOrEmpty(Convert.ToString(tenantRow["DefaultThemeId"])) ? null : Guid.Parse(Convert.ToString(tenantRow["DefaultThemeId"]))
            };
            return tenantData;
        }

        /// <summary>
        /// Method to delete the tenant with the given tenant Id
        /// </summary>
        /// <param name="tenantId">Tenant Id of the tenant to be deleted</param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public async Task DeleteTenant(Guid tenantId)
        {
            // GetTenant throws NotFound for an unknown Id, so the delete procedure is never called
            // for a missing tenant and that exception reaches the caller.
            TenantModel? tenantData = await GetTenant(tenantId);

            if (tenantData != null)
            {
                Dictionary<string, object> parameters = new()
                {
                    { "@TenantId", tenantData.TenantId.ToString() },
                    { "@StatementType", SQLConstants.DELETE }
                };

                int responseCount = await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.TENANTS_SP);

                // Zero affected rows maps to BadRequest. A negative count is raised without a
                // status code, so the exception's StatusCode is null.
                if (responseCount == 0)
                {
                    throw new HttpRequestException(MessageConstants.DELETE_INVALID_TENANT, null, HttpStatusCode.BadRequest);
                }
                else if (responseCount < 0)
                {
                    throw new HttpRequestException(MessageConstants.TENANT_DELETION_ERROR);
                }
            }
        }

        /// <summary>
        /// Method to store the capacity Id of the given tenant
        /// </summary>
        /// <param name="tenantId">Tenant Id to update</param>
        /// <param name="capacityId">Capacity Id assigned to the tenant</param>
        public async Task RefreshCapacityDetailsInTenant(Guid tenantId, Guid? capacityId)
        {
            // A null capacityId is passed through as a null parameter value. The affected row
            // count is ignored.
            Dictionary<string, object> parameters = new()
            {
                { "@TenantId", tenantId },
                { "@CapacityId", capacityId },
                { "@StatementType", SQLConstants.UPDATE }
            };

            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.TENANTS_SP);
        }

        /// <summary>
        /// Method to bind a dataset to a report of the given tenant
        /// </summary>
        /// <param name="reportId">Report Id</param>
        /// <param name="datasetId">Dataset Id</param>
        /// <param name="tenantId">Tenant Id</param>
        /// <returns>Number of affected rows</returns>
        public async Task<int> BindDataset(Guid reportId, Guid datasetId, Guid tenantId)
        {
            Dictionary<string, object> parameters = new()
            {
                { "@ReportId", Convert.ToString(reportId) },
                { "@DatasetId", Convert.ToString(datasetId) },
                { "@TenantId", Convert.ToString(tenantId) },
                { "@StatementType", SQLConstants.INSERT }
            };

            return await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.DATASET_BIND_SP);
        }

        /// <summary>
        /// Method to get all dataset bindings of the given tenant
        /// </summary>
        /// <param name="tenantId">Tenant Id</param>
        /// <returns>List of dataset bindings</returns>
        public async Task<List<BindingModelGet>> GetBindedDatasets(Guid tenantId)
        {
            Dictionary<string, object> parameters = new()
            {
                { "@TenantId", Convert.ToString(tenantId) },
                { "@StatementType", SQLConstants.SELECT }
            };

            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.DATASET_BIND_SP);

            List<BindingModelGet> bindingList = new();

            // No bindings yields an empty list. A NULL in any of the three Id columns makes
            // Guid.Parse throw.
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    bindingList.Add(new BindingModelGet
                    {
                        ReportId = Guid.Parse(Convert.ToString(row["ReportId"])),
                        DatasetId = Guid.Parse(Convert.ToString(row["DatasetId"])),
                        TenantId = Guid.Parse(Convert.ToString(row["TenantId"]))
                    });
                }

            }

            return bindingList;
        }

        /// <summary>
        /// Method to get the dataset binding of the given report
        /// </summary>
        /// <param name="reportId">Report Id</param>
        /// <param name="tenantId">Tenant Id</param>
        /// <returns>Dataset binding</returns>
        /// <exception cref="HttpRequestException">Returns Not Found if no binding exists</exception>
        public async Task<BindingModelGet> GetBindedDataset(Guid reportId, Guid tenantId)
        {
            Dictionary<string, object> parameters = new()
            {
                { "@ReportId", Convert.ToString(reportId) },
                { "@TenantId", Convert.ToString(tenantId) },
                { "@StatementType", SQLConstants.SELECT }
            };

            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.DATASET_BIND_SP);

            if (dt.Rows.Count == 0)
            {
                throw new HttpRequestException(MessageConstants.BINDED_DATASET_NOT_FOUND, null, HttpStatusCode.NotFound);
            }

            // Only the first row is used when several rows come back for the report.
            return new BindingModelGet
            {
                ReportId = Guid.Parse(Convert.ToString(dt.Rows[0]["ReportId"])),
                DatasetId = Guid.Parse(Convert.ToString(dt.Rows[0]["DatasetId"])),
                TenantId = Guid.Parse(Convert.ToString(dt.Rows[0]["TenantId"]))
            };
        }

        /// <summary>
        /// Method to get user's Users and Admin level access from the database
        /// </summary>
        /// <param name="tenantId">Tenant Id for which the users details are required</param>
        /// <param name="role">Role to filter the users by</param>
        /// <returns>List of users as Tenant Admin Model</returns>
        public async Task<List<TenantAdminModel>> GetTenantLevelUsers(Guid tenantId, Roles role)
        {
            // Convert.ToString on an enum yields the member name, and that text is what the
            // procedure receives. Renaming a Roles member changes the value sent.
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT },
                { SQLConstants.TENANT_ID, tenantId },
                { SQLConstants.ROLE_NAME, Convert.ToString(role) }
            };

            List<TenantAdminModel> result = new List<TenantAdminModel>();
            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.USER_TENANT_SP);
            if (dt.Rows.Count > 0)
            {

                foreach (DataRow row in dt.Rows)
                {
                    result.Add(new TenantAdminModel
                    {
                        TenantId = tenantId,
                        UserId = Guid.Parse(Convert.ToString(row["UserId"])),
                        RoleId = Guid.Parse(Convert.ToString(row["RoleId"]))
                    });

                }
            }
            return result;
        }

        /// <summary>
        /// Sends the whole DataTable as one parameter value alongside the tenant Id. The
        /// procedure's result table is returned unchanged.
        /// </summary>
        public async Task<DataTable> CreateTenantLevelUser(DataTable tenantUserRoles, Guid tenantId)
        {
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.TENANT_USERS, tenantUserRoles },
                { SQLConstants.TENANT_ID, Convert.ToString(tenantId) }
            };
            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.TENANT_LEVEL_USER_SP);
            return dt;
        }

        /// <summary>
        /// Writes the role for the user in the tenant and echoes the inputs back. The affected row
        /// count is discarded, so the returned object does not confirm that a row was written. The
        /// role is sent by its DefaultRoles member name.
        /// </summary>
        public async Task<TenantAdminRequest> AssignTenantLevelAccess(Guid tenantId, Guid userId, DefaultRoles role)
        {
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT },
                { SQLConstants.TENANT_ID, tenantId },
                { SQLConstants.ROLE_NAME, Convert.ToString(role) },
                { SQLConstants.USER_ID, userId }
            };
            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.USER_TENANT_SP);
            return new TenantAdminRequest() { TenantId = tenantId, UserId = userId, Role = Convert.ToString(role) };
        }

        /// <summary>
        /// Same shape as AssignTenantLevelAccess with the UPDATE statement type. The result echoes
        /// the inputs and does not reflect the row count.
        /// </summary>
        public async Task<TenantAdminRequest> UpdateTenantLevelAccess(Guid tenantId, Guid userId, DefaultRoles role)
        {
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.UPDATE },
                { SQLConstants.TENANT_ID, tenantId },
                { SQLConstants.ROLE_NAME, Convert.ToString(role) },
                { SQLConstants.USER_ID, userId }
            };
            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.USER_TENANT_SP);
            return new TenantAdminRequest() { TenantId = tenantId, UserId = userId, Role = Convert.ToString(role) };
        }

        /// <summary>
        /// No role is sent, so the removal is keyed on tenant and user only. The affected row count
        /// is not checked, so a missing assignment is not reported.
        /// </summary>
        public async Task RevokeTenantLevelAccess(Guid tenantId, Guid userId)
        {
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.DELETE },
                { SQLConstants.TENANT_ID, tenantId },
                { SQLConstants.USER_ID, userId }
            };
            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.USER_TENANT_SP);
        }

        /// <summary>
        /// Method to get all the tenant user details from the database
        /// </summary>
        /// <param name="tenantsId">Tenant Id for which the users are requested</param>
        /// <returns>A list of guids that represents user Object Ids</returns>
        public async Task<List<Guid>> GetTenantUsers(Guid tenantsId)
        {
            Dictionary<string, object> parameters = new()
            {
                { SQLConstants.TENANT_ID, Convert.ToString(tenantsId).ToLower() }
            };
            DataTable dt = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.ADMIN_USERS_ASSET_DETAILS_SP);
            // The HashSet drops duplicate user Ids when the same user appears in several rows. The
            // order of the returned list is not defined.
            var result = new HashSet<Guid>();
            foreach (DataRow row in dt.Rows)
            {
                // Rows with a NULL or empty UserId are skipped instead of making Guid.Parse throw.
                if (!string.IsNullOrEmpty(Convert.ToString(row["UserId"])))
                {
                    result.Add(Guid.Parse(Convert.ToString(row["UserId"])));
                }
            }

            return result.ToList();
        }
    }
}

/*
 * Stores and reads themes through one stored procedure, THEME_DETAILS_SP, whose action is chosen
 * by the STATEMENT_TYPE parameter: SELECT, INSERT, UPDATE or DELETE. Calls that return rows go
 * through ExecuteReadProcedure and are mapped by ToTheme, while deletes and tenant assignments go
 * through ExecuteWriteProcedure. Theme objects are kept as JSON text, serialised with Newtonsoft
 * going in and deserialised coming out. GetTheme and UpdateTheme turn an empty result into
 * HttpRequestException with 404.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;
using Newtonsoft.Json;
using System.Data;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Repository
{
    public class ThemeRepository : IThemeRepository
    {
        private readonly IExecuteProcedure _executeProcedure;

        public ThemeRepository(IExecuteProcedure executeProcedure)
        {
            _executeProcedure = executeProcedure;
        }

        public async Task<List<Theme>> GetThemes(Guid tenantId)
        {
            var parameters = new Dictionary<string, object>
            {
                { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT },
                { SQLConstants.TENANT_ID, Convert.ToString(tenantId) }
            };
            DataTable themes = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.THEME_DETAILS_SP);
            // Every returned row is mapped, so an empty table gives an empty list rather than an
            // error.
            return themes.Rows.Cast<DataRow>().Select(ToTheme).ToList();
        }

        public async Task<Theme> GetTheme(Guid tenantId, Guid themeId)
        {
            var parameters = new Dictionary<string, object>
            {
                { SQLConstants.THEME_ID, Convert.ToString(themeId) },
                { SQLConstants.TENANT_ID, Convert.ToString(tenantId) },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.SELECT }
            };
            DataTable theme = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.THEME_DETAILS_SP);
            // An empty result is reported as the theme not being assigned to that tenant; when
            // several rows come back, only the first is used.
            if (theme.Rows.Count > 0)
                return ToTheme(theme.Rows[0]);
            else
                throw new HttpRequestException($"Theme with Id '{themeId}' is not assigned to tenant with Id '{tenantId}'", null, HttpStatusCode.NotFound);
        }

        public async Task<Theme> CreateTheme(ThemeRequestBody requestBody)
        {
            var parameters = new Dictionary<string, object>
            {
                { SQLConstants.THEME_NAME, requestBody.ThemeName },
                { SQLConstants.THEME_OBJECT, JsonConvert.SerializeObject(requestBody.ThemeObject) },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.INSERT }
            };
            DataTable theme = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.THEME_DETAILS_SP);
            return ToTheme(theme.Rows[0]);
        }

        public async Task<Theme> UpdateTheme(Guid themeId, ThemeUpdateRequestBody requestBody)
        {
            var parameters = new Dictionary<string, object>
            {
                { SQLConstants.THEME_ID, Convert.ToString(themeId) },
                { SQLConstants.THEME_NAME, requestBody.ThemeName },
                { SQLConstants.THEME_OBJECT, requestBody.ThemeObject == null ? null : JsonConvert.SerializeObject(requestBody.ThemeObject) },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.UPDATE }
            };
            DataTable theme = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.THEME_DETAILS_SP);
            // No row returned is reported as a nonexistent id.
            if (theme.Rows.Count > 0)
                return ToTheme(theme.Rows[0]);
            else
                throw new HttpRequestException($"Theme with Id '{themeId}' does not exist", null, HttpStatusCode.NotFound);
        }

        public async Task DeleteTheme(Guid themeId)
        {
            var parameters = new Dictionary<string, object>
            {
                { SQLConstants.THEME_ID, Convert.ToString(themeId) },
                { SQLConstants.STATEMENT_TYPE, SQLConstants.DELETE }
            };
            // No result is inspected after the delete.
            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.THEME_DETAILS_SP);
        }

        public async Task AssignThemeToTenant(Guid tenantId, List<Guid> themeIds)
        {
            await TenantThemes(tenantId, themeIds, SQLConstants.INSERT);
        }

        public async Task UnassignThemesFromTenant(Guid tenantId, List<Guid> themeIds)
        {
            await TenantThemes(tenantId, themeIds, SQLConstants.DELETE);
        }

        /// <summary>
        /// Assign and unassign differ only in statement type. The ids travel as a one-column
        /// DataTable, so the whole list reaches the procedure in one call; e.g. three ids give a
        /// three-row table sent once, and an empty list sends an empty table.
        /// </summary>
        private async Task TenantThemes(Guid tenantId, List<Guid> themeIds, string statementType)
        {
            DataTable themeIdTable = new DataTable();
            // The ids are stored as strings, matching how single theme ids are passed elsewhere in
            // this class.
            themeIdTable.Columns.Add("ThemeId", typeof(string));
            themeIds.ForEach(themeId => themeIdTable.Rows.Add(Convert.ToString(themeId)));
            var parameters = new Dictionary<string, object>
            {
                { SQLConstants.TENANT_ID, Convert.ToString(tenantId) },
                { SQLConstants.THEME_ID_TABLE, themeIdTable },
                { SQLConstants.STATEMENT_TYPE, statementType }
            };
            await _executeProcedure.ExecuteWriteProcedure(parameters, SQLConstants.THEME_DETAILS_SP);
        }

        /// <summary>
        /// Guid.Parse throws when the ThemeId column does not hold a valid Guid; Name is read as a
        /// string, and Object is deserialised into ThemeObject.
        /// </summary>
        private static Theme ToTheme(DataRow dataRow)
        {
            return new Theme
            {
                ThemeId = Guid.Parse(Convert.ToString(dataRow["ThemeId"])),
                ThemeName = Convert.ToString(dataRow["Name"]),
                ThemeObject = JsonConvert.DeserializeObject<ThemeObject>(Convert.ToString(dataRow["Object"]))
            };
        }
    }
}

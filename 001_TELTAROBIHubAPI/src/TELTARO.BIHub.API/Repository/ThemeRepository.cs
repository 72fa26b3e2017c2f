/*
 * Loads the themes assigned to a tenant from one stored procedure and turns each row's Object
 * column from JSON into a ThemeObject with Newtonsoft.Json. The list lookup returns whatever rows
 * mapped before the first failure. The single lookup throws a NotFound HttpRequestException when
 * the tenant has no matching theme.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Data;
using System.Net;
using System.Net.Http;

namespace TELTARO.BIHub.API.Repository
{
    public class ThemeRepository:IThemeRepository
    {
        private readonly IExecuteProcedure _executeProcedure;

        public ThemeRepository(IExecuteProcedure executeProcedure)
        {
            _executeProcedure = executeProcedure;
        }

        /// <summary>
        /// Errors raised by the procedure call propagate, because it runs before the try block.
        /// Errors while mapping rows, such as a malformed ThemeId or invalid JSON, end the loop
        /// instead. For example, if the third of five rows fails, the first two themes are returned
        /// and the error is swallowed.
        /// </summary>
        public async Task<List<Theme>> GetThemes(Guid tenantId)
        {
            var parameters = new Dictionary<string, object>
            {
                {SQLConstants.STATEMENT_TYPE,SQLConstants.SELECT },
                { SQLConstants.TENANT_ID,Convert.ToString(tenantId) }
            };
            DataTable themes= await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.THEME_DETAILS_SP);
            List<Theme> themeList = new List<Theme>();
            try
            {
                foreach (DataRow dataRow in themes.Rows)
                {
                    themeList.Add(new Theme
                    {
                        ThemeId = Guid.Parse(Convert.ToString(dataRow["ThemeId"])),
                        ThemeName = Convert.ToString(dataRow["Name"]),
                        ThemeObject = JsonConvert.DeserializeObject<ThemeObject>(Convert.ToString(dataRow["Object"]))
                    });
                }
            }
            catch (Exception)
            {
                return themeList;
            }
            return themeList;
        }
        /// <summary>
        /// Filters by both theme and tenant, so a theme that exists but belongs to another tenant
        /// is also reported as not found.
        /// </summary>
        public async Task<Theme> GetTheme(Guid tenantId,Guid themeId)
        {
            var parameters = new Dictionary<string, object>
            {
                { SQLConstants.THEME_ID,Convert.ToString(themeId)},
                {SQLConstants.TENANT_ID,Convert.ToString(tenantId)},
                {SQLConstants.STATEMENT_TYPE,SQLConstants.SELECT }
            };
            DataTable theme = await _executeProcedure.ExecuteReadProcedure(parameters, SQLConstants.THEME_DETAILS_SP);
            if(theme.Rows.Count > 0 )
            {
                // Only the first row is used, even if the procedure returns more than one.
                Theme themedata= new Theme
                {
                    ThemeId = Guid.Parse(Convert.ToString(theme.Rows[0]["ThemeId"])),
                    ThemeName= Convert.ToString(theme.Rows[0]["Name"]),
                    ThemeObject = JsonConvert.DeserializeObject<ThemeObject>(Convert.ToString(theme.Rows[0]["Object"]))
                };
                return themedata;
            }
            else
                throw new HttpRequestException($"Theme with Id '{themeId}' is not assigned to tenant with Id '{tenantId}'", null, HttpStatusCode.NotFound);
        }
    }
}

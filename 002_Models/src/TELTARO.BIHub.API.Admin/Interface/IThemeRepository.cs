/*
 * Defines theme storage: per-tenant reads, create, update and delete by theme id, and assigning or
 * unassigning a list of theme ids to a tenant. Update and delete take only the theme id.
 */
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IThemeRepository
    {
        Task<List<Theme>> GetThemes(Guid tenantId);
        Task<Theme> GetTheme(Guid tenantId, Guid themeId);
        Task<Theme> CreateTheme(ThemeRequestBody requestBody);
        Task<Theme> UpdateTheme(Guid themeId, ThemeUpdateRequestBody requestBody);
        Task DeleteTheme(Guid themeId);
        Task AssignThemeToTenant(Guid tenantId, List<Guid> themeIds);
        Task UnassignThemesFromTenant(Guid tenantId, List<Guid> themeIds);
    }
}

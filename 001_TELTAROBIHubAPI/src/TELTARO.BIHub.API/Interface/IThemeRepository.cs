/*
 * Data-access contract for listing a tenant's themes or fetching one by ID.
 */
namespace TELTARO.BIHub.API.Interface
{
    public interface IThemeRepository
    {
        Task<List<Theme>> GetThemes(Guid tenantId);
        Task<Theme> GetTheme(Guid tenantId, Guid themeId);
    }
}

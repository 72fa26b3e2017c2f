/*
 * Service contract returning a tenant's themes, either all of them or one by ID.
 */
namespace TELTARO.BIHub.API.Interface
{
    public interface IThemeService
    {
        Task<List<Theme>> GetThemes(Guid tenantId);
        Task<Theme> GetTheme(Guid tenantId, Guid themeId);
    }
}

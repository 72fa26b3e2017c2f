/*
 * Read-only access to themes scoped by tenant; both methods forward to IThemeRepository and return
 * its result unchanged.
 */
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTARO.BIHub.API.Service
{
    public class ThemeService : IThemeService
    {
        private IThemeRepository _themeRepository;

        public ThemeService(IThemeRepository themeRepository)
        {
            _themeRepository = themeRepository;
        }

        public async Task<List<Theme>> GetThemes(Guid tenantId)
        {
            List<Theme> themes = await _themeRepository.GetThemes(tenantId);
            return themes;
        }
        /// <summary>
        /// The tenant ID is passed to the repository alongside the theme ID for the lookup.
        /// </summary>
        public async Task<Theme> GetTheme(Guid tenantId, Guid themeId)
        {
            Theme theme = await _themeRepository.GetTheme(tenantId, themeId);
            return theme;
        }
    }
}

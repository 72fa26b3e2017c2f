/*
 * Validates the colours in theme requests and passes theme reads, writes, deletes and tenant
 * assignments through to the theme repository. Create and update check every hex colour before the
 * repository is called. Duplicating a theme loads the source theme and stores its theme object
 * again under a new name.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;
using TELTARO.BIHub.API.Admin.Models;

namespace TELTARO.BIHub.API.Admin.Service
{
    public class ThemeService : IThemeService
    {
        /// <summary>
        /// Static, so it is shared by all ThemeService instances, and each construction replaces it
        /// with the repository passed in.
        /// </summary>
        private static IThemeRepository _themeRepository;
        public ThemeService(IThemeRepository themeRepository)
        {
            _themeRepository = themeRepository;
        }
        public async Task<List<Theme>> GetThemes(Guid tenantId)
        {
            var themes = await _themeRepository.GetThemes(tenantId);
            return themes;
        }

        public async Task<Theme> GetTheme(Guid tenantId, Guid themeId)
        {
            var theme = await _themeRepository.GetTheme(tenantId, themeId);
            return theme;
        }

        public async Task<Theme> CreateTheme(ThemeRequestBody requestBody)
        {
            // Every data colour and the three base colours are checked before anything is written,
            // so a bad value is caught before the repository call.
            requestBody.ThemeObject.DataColors.ForEach(color => Utils.ValidateHexCode(color));
            Utils.ValidateHexCode(requestBody.ThemeObject.Background);
            Utils.ValidateHexCode(requestBody.ThemeObject.Foreground);
            Utils.ValidateHexCode(requestBody.ThemeObject.TableAccent);
            
            // Text classes are optional. When present, the Callout, Header, Label and Title
            // colours are checked as well.
            if (requestBody.ThemeObject.TextClasses != null)
            {
                Utils.ValidateHexCode(requestBody.ThemeObject.TextClasses.Callout.Color);
                Utils.ValidateHexCode(requestBody.ThemeObject.TextClasses.Header.Color);
                Utils.ValidateHexCode(requestBody.ThemeObject.TextClasses.Label.Color);
                Utils.ValidateHexCode(requestBody.ThemeObject.TextClasses.Title.Color);
            }

            var theme = await _themeRepository.CreateTheme(requestBody);
            return theme;
        }

        public async Task<Theme> UpdateTheme(Guid themeId, ThemeUpdateRequestBody requestBody)
        {
            // On update the theme object is optional. When it is null the colour checks are
            // skipped and only the other fields reach the repository.
            if (requestBody.ThemeObject != null)
            {
                requestBody.ThemeObject.DataColors.ForEach(color => Utils.ValidateHexCode(color));
                Utils.ValidateHexCode(requestBody.ThemeObject.Background);
                Utils.ValidateHexCode(requestBody.ThemeObject.Foreground);
                Utils.ValidateHexCode(requestBody.ThemeObject.TableAccent);
                
                if (requestBody.ThemeObject.TextClasses != null)
                {
                    Utils.ValidateHexCode(requestBody.ThemeObject.TextClasses.Callout.Color);
                    Utils.ValidateHexCode(requestBody.ThemeObject.TextClasses.Header.Color);
                    Utils.ValidateHexCode(requestBody.ThemeObject.TextClasses.Label.Color);
                    Utils.ValidateHexCode(requestBody.ThemeObject.TextClasses.Title.Color);
                }
            }
            
            var theme = await _themeRepository.UpdateTheme(themeId, requestBody);
            return theme;
        }

        public async Task DeleteTheme(Guid themeId)
        {
            await _themeRepository.DeleteTheme(themeId);
        }

        public async Task AssignThemeToTenant(Guid tenantId, List<Guid> themeIds)
        {
            await _themeRepository.AssignThemeToTenant(tenantId, themeIds);
        }

        public async Task UnassignThemesFromTenant(Guid tenantId, List<Guid> themeIds)
        {
            await _themeRepository.UnassignThemesFromTenant(tenantId, themeIds);
        }

        public async Task<Theme> DuplicateTheme(Guid themeId, string name)
        {
            // Guid.Empty is passed as the tenant argument to look up the source theme.
            var originalTheme = await _themeRepository.GetTheme(Guid.Empty, themeId);
            // The copy reuses the source theme object with the new name and goes straight to the
            // repository, so the colour checks in CreateTheme do not run for it.
            var requestBody = new ThemeRequestBody
            {
                ThemeName = name,
                ThemeObject = originalTheme.ThemeObject
            };
            var theme = await _themeRepository.CreateTheme(requestBody);
            return theme;
        }
    }
}

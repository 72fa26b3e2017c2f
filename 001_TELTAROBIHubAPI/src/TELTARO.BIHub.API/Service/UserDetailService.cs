/*
 * Serves a user's details and preferences, reading and writing them through the user detail
 * repository and checking theme choices with the theme service. GetUser fetches the user and
 * attaches preferences from GetUserPreferences, which repairs the stored preferences as it reads
 * them: it fills a missing default tenant, drops themes the theme service rejects and resets a
 * default tenant the user no longer belongs to, saving after each repair. UpdateUserPreferences
 * merges a request into the stored preferences, saves once and maps the saved result to a view.
 */
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using System.Net;
using TELTARO.BIHub.API.Common;

namespace TELTARO.BIHub.API.Service
{
    public class UserDetailService : IUserDetailService
    {
        private readonly IUserDetailRepository userDetailRepository;
        private readonly IThemeService _themeService;

        public UserDetailService(IUserDetailRepository iuserDetailRepository, IThemeService themeService)
        {
            userDetailRepository = iuserDetailRepository;
            _themeService = themeService;
        }

        /// <summary>
        /// Method to call repository method to get user details from service layer
        /// </summary>
        /// <param name="userId">Unique identifier of user will be passed</param>
        /// <returns>User object if found or else return error result</returns>
        public async Task<UserDetailView> GetUser(Guid userId)
        {
            // A missing user becomes a 404 before any preferences are loaded.
            UserDetailView users = await userDetailRepository.GetUser(userId);

            if (users == null)
            {
                throw new HttpRequestException(MessageConstants.USER_NOT_FOUND, null, HttpStatusCode.NotFound);
            }

            users.Preferences = await GetUserPreferences(userId);

            return users;
        }

        public async Task<UserPreference> GetUserPreferences(Guid userId)
        {
            var userPreference = await userDetailRepository.GetUserPreferences(userId);
            // The user record is read here as well because its tenant list decides the default
            // tenant.
            var user = await userDetailRepository.GetUser(userId);


            if (userPreference == null)
            {
                userPreference = new UserPreference();
            }

            // Example: no stored preference gives a new object with a null DefaultTenant, which is
            // set to the first tenant id (null if the user has no tenants) and saved; the object
            // the repository returns replaces the local one.
            if (userPreference.DefaultTenant == null)
            {
                userPreference.DefaultTenant = user.Tenants.FirstOrDefault()?.TenantId;
                userPreference = await userDetailRepository.UpdateUserPreference(userId, userPreference);
            }

            if (userPreference.Theme != null)
            {
                foreach (var theme in userPreference.Theme)
                {
                    // GetTheme is called only to check that the theme exists for that tenant; an
                    // HttpRequestException removes that tenant's entry and saves the reduced
                    // preferences, while other exception types propagate to the caller.
                    try
                    {
                        if (theme.Value != null)
                        {
                            await _themeService.GetTheme(theme.Key, theme.Value ?? new Guid());
                        }
                    }
                    catch (HttpRequestException)
                    {
                        userPreference.Theme.Remove(theme.Key);
                        await userDetailRepository.UpdateUserPreference(userId, userPreference);
                    }
                }
            }

            // Runs after the earlier repairs so that a default tenant the user is no longer
            // assigned to is replaced by the first current tenant and saved again.
            if (!user.Tenants.Where(tenant => tenant.TenantId == userPreference.DefaultTenant).Any())
            {
                userPreference.DefaultTenant = user.Tenants.FirstOrDefault()?.TenantId;
                userPreference = await userDetailRepository.UpdateUserPreference(userId, userPreference);
            }
            return userPreference;
        }
        public async Task<UserPreferenceView> UpdateUserPreferences(Guid userId, UserPreferenceUpdateRequest request)
        {
            var user = await userDetailRepository.GetUser(userId);
            var oldPreference = await userDetailRepository.GetUserPreferences(userId);

            if (oldPreference == null)
            {
                oldPreference = new UserPreference();
            }

            // The user is checked for null only when a default tenant is requested; the requested
            // tenant must be one of the user's tenants, otherwise a 400 is thrown and nothing is
            // saved.
            if (request.DefaultTenant != null)
            {
                if (user == null)
                {
                    throw new HttpRequestException(MessageConstants.USER_NOT_FOUND, null, HttpStatusCode.NotFound);
                }
                if (!user.Tenants.Where(tenant => tenant.TenantId == request.DefaultTenant).Any())
                {
                    throw new HttpRequestException(MessageConstants.USER_NOT_ASSIGNED_TO_TENANT, null, HttpStatusCode.BadRequest);
                }
                oldPreference.DefaultTenant = request.DefaultTenant;
            }

            if (oldPreference.Theme == null)
            {
                oldPreference.Theme = new Dictionary<Guid, Guid?>();
            }

            if (request.Theme != null)
            {
                // Each theme is checked before it is merged, so an exception from GetTheme aborts
                // the whole update before the save. A null ThemeId skips the check and is stored
                // as a null value for that tenant. Existing keys are overwritten and new ones
                // added, so a later entry for the same tenant in the request wins.
                foreach (var theme in request.Theme)
                {
                    if (theme.ThemeId.HasValue)
                    {
                        await _themeService.GetTheme(theme.TenantId, theme.ThemeId.Value);
                    }

                    if (oldPreference.Theme.Any())
                    {
                        if (oldPreference.Theme?.ContainsKey(theme.TenantId) == false)
                        {
                            oldPreference.Theme.Add(theme.TenantId, theme.ThemeId);

                        }
                        else
                        {
                            oldPreference.Theme[theme.TenantId] = theme.ThemeId;
                        }
                    }
                    else
                    {
                        oldPreference.Theme = new Dictionary<Guid, Guid?> { { theme.TenantId, theme.ThemeId } };
                    }
                }
            }

            // One save for the whole request; the object the repository returns, not
            // oldPreference, is what gets mapped to the view.
            var newPreference = await userDetailRepository.UpdateUserPreference(userId, oldPreference);
            List<ThemeTenantMap> themeTenantMaps = new List<ThemeTenantMap>();
            newPreference.Theme ??= new Dictionary<Guid, Guid?>();

            foreach (var theme in newPreference.Theme)
            {
                themeTenantMaps.Add(new ThemeTenantMap
                {
                    TenantId = theme.Key,
                    ThemeId = theme.Value,
                });
            }

            var userPreferenceView = new UserPreferenceView()
            {
                UserId = userId,
                Theme = themeTenantMaps
            };

            // DefaultTenant on the view is set only when the saved value is non-null.
            if (newPreference.DefaultTenant != null)
            {
                userPreferenceView.DefaultTenant = newPreference.DefaultTenant;
            }

            return userPreferenceView;
        }
    }
}

/*
 * Service contract for a user's details and preferences. The update takes a request model and
 * returns a UserPreferenceView.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IUserDetailService
    {
        Task<UserDetailView> GetUser(Guid userId);
        Task<UserPreference> GetUserPreferences(Guid userId);
        Task<UserPreferenceView> UpdateUserPreferences(Guid userId, UserPreferenceUpdateRequest request);
    }
}

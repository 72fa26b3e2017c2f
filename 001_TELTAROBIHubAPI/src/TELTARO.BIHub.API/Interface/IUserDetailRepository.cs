/*
 * Data-access contract for reading a user's details and preferences, and for updating the
 * preferences, which returns a UserPreference.
 */
using TELTARO.BIHub.API.Model;

namespace TELTARO.BIHub.API.Interface
{
    public interface IUserDetailRepository
    {
        Task<UserDetailView> GetUser(Guid userId);
        Task<UserPreference> GetUserPreferences(Guid userId);
        Task<UserPreference> UpdateUserPreference(Guid userId, UserPreference userPreference);
    }
}

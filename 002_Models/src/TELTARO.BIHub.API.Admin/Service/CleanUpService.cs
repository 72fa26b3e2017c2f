/*
 * Delegates database clean-up to the clean-up repository with no logic of its own. Any exception
 * from the repository reaches the caller unchanged.
 */
using TELTARO.BIHub.API.Admin.Interface;

namespace TELTARO.BIHub.API.Admin.Service
{
    public class CleanUpService : ICleanUpService
    {
        private readonly ICleanUpRepository _cleanUpRepository;

        public CleanUpService(ICleanUpRepository cleanUpRepository)
        {
            _cleanUpRepository = cleanUpRepository;
        }

        public async Task CleanUpDatabase()
        {
            await _cleanUpRepository.CleanUpDatabase();
        }
    }
}

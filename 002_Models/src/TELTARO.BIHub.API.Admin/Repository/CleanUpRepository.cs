/*
 * Runs a database clean-up by calling a stored procedure through the injected executor, with no
 * parameters and no returned result.
 */
using TELTARO.BIHub.API.Admin.Common;
using TELTARO.BIHub.API.Admin.Interface;

namespace TELTARO.BIHub.API.Admin.Repository
{
    public class CleanUpRepository : ICleanUpRepository
    {
        private readonly IExecuteProcedure _executeProcedure;

        public CleanUpRepository(IExecuteProcedure executeProcedure)
        {
            _executeProcedure = executeProcedure;
        }

        public async Task CleanUpDatabase()
        {
            // The dictionary stays empty because the clean-up procedure is called without
            // arguments.
            var sqlParameter = new Dictionary<string, Object>();
            await _executeProcedure.ExecuteWriteProcedure(sqlParameter, SQLConstants.CLEAN_UP_SP);
        }
    }
}

/*
 * Fetches the branding record (brand name, logo URL, image extension) with a single SELECT call to
 * the branding stored procedure. Every returned row is mapped, but only the first is returned.
 * With no rows the result is null, so callers must handle a missing branding setup.
 */
using TELTARO.BIHub.API.Common;
using TELTARO.BIHub.API.Interface;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TELTARO.BIHub.API.Repository
{
    /// The constructor initializes the readonly field _executeProcedure with the provided iExecuteProcedure parameter, allowing dependency injection.
    public class BrandingDetailRepository(IExecuteProcedure iexecuteProcedure) : IBrandingDetailRepository
    {
        /// <summary>
        /// Taken from the primary-constructor parameter; being readonly, it cannot be swapped after
        /// construction.
        /// </summary>
        private readonly IExecuteProcedure _executeProcedure = iexecuteProcedure;

        /// <summary>
        /// Retrieves branding details including brand name, logo URL, and image extension.
        /// </summary>
        public async Task<BrandingModel> GetBrandingModel()
        {
            // The statement-type key is written here as a literal rather than through
            // SQLConstants.
            Dictionary<string, object> param = new() {
                { "@StatementType" ,SQLConstants.SELECT}
            };

            DataTable branding = await _executeProcedure.ExecuteReadProcedure(param, SQLConstants.BRANDING_SP);
            List<BrandingModel> DataList = [];

            if (branding.Rows.Count > 0)
            {
                foreach (DataRow row in branding.Rows)
                {
                    // A DBNull LogoUrl converts to an empty string, and an empty LogoUrl is stored
                    // as null, so a missing logo is a null check for callers; BrandName and
                    // ImageExtension keep the empty string instead.
                    BrandingModel data = new()
                    {
                        BrandName = Convert.ToString(row["BrandName"]),
                        LogoUrl = Convert.ToString(row["LogoUrl"]).IsNullOrEmpty() ? null : Convert.ToString(row["LogoUrl"]),
                        ImageExtension = Convert.ToString(row["ImageExtension"])
                    };
                    DataList.Add(data);
                }
                // All rows are still parsed before this, yet only the first one reaches the
                // caller.
                return DataList.First();
            }
            else
            {
                return null;
            }
        }
    }
}

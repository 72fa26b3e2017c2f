using Microsoft.AspNetCore.Http;
using TELTARO.BIHub.API.Repository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TELTARO.BIHub.API.Interface;
using TELTARO.BIHub.API.Model;
using TELTARO.BIHub.API.Common;

namespace TELTARO.BIHub.API.Service
{
    /// <summary>
    /// DatasetService simplifies access to the underlying dataset resource.
    /// </summary>
    public class DatasetService : IDatasetService
    {
        private readonly IDatasetRepository _datasetRepository;

        /// <summary>
        /// Constructor for DatasetService.
        /// </summary>
        /// <param name="datasetRepository">IDatasetRepository object.</param>
        public DatasetService(IDatasetRepository datasetRepository)
        {
            _datasetRepository = datasetRepository;
        }

        /// <summary>
        /// Method to get datasets from database.
        /// </summary>
        /// <param name="tenantId">Id of the tenant.</param>
        /// <param name="userId">Id of the user.</param>
        /// <returns>List of datasets.</returns>
        public async Task<List<ReportsFromDb>> GetDatasetsFromDb(Guid tenantId, Guid userId)
        {
            // Tenant and user are forwarded in that order, and the result is returned without
            // filtering. A null or empty list passes through unchanged.
            var datasetFromDatabase = await _datasetRepository.GetDatasetsFromDb(tenantId, userId);
            return datasetFromDatabase;
        }

        /// <summary>
        /// Method to get a datasets from database.
        /// </summary>
        /// <param name="userId">Id of the user.</param>
        /// <param name="datasetId">Id of the dataset.</param>
        /// <returns>Dataset object.</returns>
        public async Task<ReportsFromDb> GetDatasetFromDb(Guid userId, string datasetId)
        {
            // Dataset IDs are strings here, while dashboard IDs are Guids. The lookup is keyed by
            // user and dataset only, so any tenant scoping rests with the repository.
            var datasetFromDatabase = await _datasetRepository.GetDatasetFromDb(userId, datasetId);
            return datasetFromDatabase;
        }

        /// <summary>
        /// Method to delete a dataset from database.
        /// </summary>
        /// <param name="userId">Id of the user.</param>
        /// <param name="datasetId">Id of the dataset.</param>
        /// <param name="tenantId">Id of the tenant.</param>
        public async Task DeleteDataset(Guid userId, string datasetId, Guid tenantId)
        {
            // The repository receives the user as a UserDetails built from the ID, then the
            // dataset ID, then the tenant. Callers pass the user ID first and the tenant last.
            var userDetails = new UserDetails(userId);
            await _datasetRepository.DeleteDataset(userDetails, datasetId, tenantId);
        }

    }
}

/*
 * Wraps stored procedure calls: each method builds a SqlCommand for the named procedure, adds
 * every dictionary entry as a parameter, and hands it to an SQLConnector built from the Keyvault
 * secrets.
 */
using TELTARO.BIHub.EmailService.Interface;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace TELTARO.BIHub.EmailService.Services
{
    public class ExecuteProcedure : IExecuteProcedure
    {
        private ISQLConnector _SQLConnector;
        public ExecuteProcedure(Keyvault keyvault)
        {
            _SQLConnector = new SQLConnector(keyvault);
        }

        public async Task<DataTable> ExecuteReadProcedure(Dictionary<string, object> parameters, string spName)
        {
            using SqlCommand sql_cmnd = new SqlCommand()
            {
                CommandText = spName,
                CommandType = CommandType.StoredProcedure
            };
            foreach (var parameter in parameters)
            {
                // AddWithValue infers the SQL type from the value, so each key must be one of the
                // procedure's parameter names.
                sql_cmnd.Parameters.AddWithValue(parameter.Key, parameter.Value);
            }
            // The using declaration disposes the command only after the awaited call returns.
            return await (_SQLConnector.ExecuteReadStoredProcedure(sql_cmnd));
        }

        public async Task<int> ExecuteWriteProcedure(Dictionary<string, object> parameter, string spName)
        {
            using SqlCommand sql_cmnd = new SqlCommand()
            {
                CommandText = spName,
                CommandType = CommandType.StoredProcedure
            };
            foreach (var para in parameter)
            {
                sql_cmnd.Parameters.AddWithValue(para.Key, para.Value);
            }
            // Returns whatever integer the connector reports for the write.
            return await _SQLConnector.ExecuteWriteStoredProcedure(sql_cmnd);
        }
    }
}

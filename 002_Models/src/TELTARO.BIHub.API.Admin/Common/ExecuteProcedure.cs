/*
 * Builds a stored-procedure SqlCommand from a procedure name and a parameter dictionary and passes
 * it to the injected ISQLConnector, which runs it. The three methods differ only in which
 * connector call they make, and so in what they return: a DataTable, an int or a string. No
 * connection is set on the command here, so the connector has to supply one. The using block
 * disposes the command once the awaited connector call has finished.
 */
using Microsoft.Data.SqlClient;
using TELTARO.BIHub.API.Admin.Interface;
using System.Data;

namespace TELTARO.BIHub.API.Admin.Common
{
    public class ExecuteProcedure : IExecuteProcedure
    {
        private readonly ISQLConnector _sqlConnector;

        public ExecuteProcedure(ISQLConnector sqlConnector)
        {
            _sqlConnector = sqlConnector;
        }
        public async Task<DataTable> ExecuteReadProcedure(Dictionary<string, object> parameters, string spName)
        {
            using (SqlCommand sql_cmnd = new SqlCommand())
            {
                sql_cmnd.CommandText = spName;
                sql_cmnd.CommandType = CommandType.StoredProcedure;
                // Keys become parameter names exactly as given, so they need the prefix the server
                // expects, such as "@Id"; AddWithValue infers each SQL type from the value's
                // runtime type.
                foreach (KeyValuePair<string, dynamic> entry in parameters)
                {
                    sql_cmnd.Parameters.AddWithValue(entry.Key, entry.Value);
                }
                var dataResults = await _sqlConnector.ExecuteReadStoredProcedure(sql_cmnd);
                return dataResults;
            }
        }

        public async Task<int> ExecuteWriteProcedure(Dictionary<string, dynamic> parameters, string spName)
        {
            using (SqlCommand sql_cmnd = new SqlCommand())
            {
                sql_cmnd.CommandText = spName;
                sql_cmnd.CommandType = CommandType.StoredProcedure;
                foreach (KeyValuePair<string, dynamic> entry in parameters)
                {
                    sql_cmnd.Parameters.AddWithValue(entry.Key, entry.Value);
                }
                // The meaning of the int is set by ExecuteWriteStoredProcedure in the connector.
                var dataResults = await _sqlConnector.ExecuteWriteStoredProcedure(sql_cmnd);
                return dataResults;
            }
        }

        public async Task<string> ExecuteOutputWriteProcedure(Dictionary<string,dynamic> parameter,string spName)
        {
            using (SqlCommand sql_cmnd = new SqlCommand())
            {
                sql_cmnd.CommandText = spName;
                sql_cmnd.CommandType = CommandType.StoredProcedure;
                foreach (KeyValuePair<string, dynamic> entry in parameter)
                {
                    sql_cmnd.Parameters.AddWithValue(entry.Key, entry.Value);
                }
                // The string comes from ExecuteOutputStoredProcedure, so any output parameter has
                // to be added by the connector or be among the dictionary entries.
                var dataResults = await _sqlConnector.ExecuteOutputStoredProcedure(sql_cmnd);
                return dataResults;
            }
        }

    }
}

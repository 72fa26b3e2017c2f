/*
 * Runs named stored procedures through an ISQLConnector, with the return shape chosen by the
 * method called: rows as a DataTable, an int from a write, or a string from an output procedure.
 * Each method builds a fresh SqlCommand and copies every dictionary entry into it as a parameter.
 * It then hands the command to the connector and returns the connector's result unchanged.
 */
using TELTARO.BIHub.API.Interface;
using Microsoft.Data.SqlClient;
using System.Data;

namespace TELTARO.BIHub.API.Common
{
    public class ExecuteProcedure : IExecuteProcedure
    {
        private readonly ISQLConnector _sqlConnector;
        public ExecuteProcedure(ISQLConnector sqlConnector)
        {
            _sqlConnector = sqlConnector;
        }
        /// <summary>
        /// The using declaration disposes the command only after the awaited connector call has
        /// finished, so the connector can use it for the whole call.
        /// </summary>
        public async Task<DataTable> ExecuteReadProcedure(Dictionary<string, dynamic> parameters, string spName)
        {
            using SqlCommand sql_cmnd = new();
            sql_cmnd.CommandText = spName;
            sql_cmnd.CommandType = CommandType.StoredProcedure;

            // Keys become parameter names and the SQL type is inferred from each runtime value. An
            // empty dictionary runs the procedure with no parameters, and a null dictionary throws
            // here.
            foreach (var p in parameters)
            {
                sql_cmnd.Parameters.AddWithValue(p.Key, p.Value);
            }

            var result = await _sqlConnector.ExecuteReadStoredProcedure(sql_cmnd);

            return result;
        }

        public async Task<int> ExecuteWriteProcedure(Dictionary<string, dynamic> parameter, string spName)
        {
            using SqlCommand sql_cmnd = new();
            sql_cmnd.CommandText = spName;
            sql_cmnd.CommandType = CommandType.StoredProcedure;

            foreach (var p in parameter)
            {
                sql_cmnd.Parameters.AddWithValue(p.Key, p.Value);
            }

            var result = await _sqlConnector.ExecuteWriteStoredProcedure(sql_cmnd);

            return result;
        }

        /// <summary>
        /// Same steps as the other two methods; only the connector method and the string return
        /// type differ.
        /// </summary>
        public async Task<string> ExecuteOutputWriteProcedure(Dictionary<string, dynamic> parameter, string spName)
        {
            using SqlCommand sql_cmnd = new();
            sql_cmnd.CommandText = spName;
            sql_cmnd.CommandType = CommandType.StoredProcedure;

            foreach (var p in parameter)
            {
                sql_cmnd.Parameters.AddWithValue(p.Key, p.Value);
            }

            var result = await _sqlConnector.ExecuteOutputStoredProcedure(sql_cmnd);

            return result;
        }

    }
}

/*
 * Runs a named stored procedure with name-to-value parameters. It returns a table for reads, a row
 * count for writes, or an output string, which are the same three result shapes SQLConnector
 * produces.
 */
using System.Data;

namespace TELTARO.BIHub.API.Admin.Interface
{
    public interface IExecuteProcedure
    {
        Task<DataTable> ExecuteReadProcedure(Dictionary<string, object> parameters, string spName);
        Task<int> ExecuteWriteProcedure(Dictionary<string, object> parameters, string spName);
        Task<string> ExecuteOutputWriteProcedure(Dictionary<string, object> parameter, string spName);
    }
}

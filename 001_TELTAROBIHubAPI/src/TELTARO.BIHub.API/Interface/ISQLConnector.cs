/*
 * Runs a stored-procedure command in one of three ways: reading rows into a DataTable, writing
 * with an int result, or returning a string output.
 */
using Microsoft.Data.SqlClient;
using System.Data;

namespace TELTARO.BIHub.API.Interface
{
    public interface ISQLConnector
    {
        Task<DataTable> ExecuteReadStoredProcedure(SqlCommand sqlCommand);
        Task<int> ExecuteWriteStoredProcedure(SqlCommand sqlCommand);
        Task<string> ExecuteOutputStoredProcedure(SqlCommand sqlCommand);
    }
}

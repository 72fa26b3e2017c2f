/*
 * Runs stored procedures against SQL Server in three shapes: rows loaded into a DataTable, a write
 * that returns an affected-row count, and a write that returns an @OutputParameter string. Each
 * call opens its own connection and attaches it to the caller's SqlCommand, so the command text
 * and parameters come from the caller. Every SqlException is turned into an HttpRequestException,
 * with status and message parsed from the error text and 500 as the fallback. The finally block
 * closes the connection on success and on failure.
 */
using TELTARO.BIHub.API.Admin.Interface;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace TELTARO.BIHub.API.Admin.Common
{
    [ExcludeFromCodeCoverage]
    public class SQLConnector : ISQLConnector
    {
        public async Task<DataTable> ExecuteReadStoredProcedure(SqlCommand sqlCommand)
        {
            // A new connection is created per call and disposed by the using block, so no
            // connection state is shared between calls.
            using (SqlConnection sqlCon = new(SQLConstants.CONNECTION_STRING))
            {
                sqlCommand.Connection = sqlCon;
                await sqlCon.OpenAsync();
                try
                {
                    var dataTable = new DataTable();
                    // Load reads the whole result before the reader is disposed; a procedure that
                    // returns no rows gives a table with no rows.
                    using (SqlDataReader rd = await sqlCommand.ExecuteReaderAsync())
                    {
                        dataTable.Load(rd);
                    }
                    return dataTable;
                }
                catch (SqlException ex)
                {
                    // The error text is read as 'code;message', so '404;Not found' becomes
                    // HttpRequestException("Not found", 404). Text after a second ';' is dropped,
                    // and the code is cast without a range check, so '999;x' carries status 999.
                    // Text with no ';' or a non-numeric first part, such as 'Timeout', gives 500
                    // with the full message.
                    List<string> message = ex.Message.Split(";").ToList();

                    if (message.Count() >= 2 && int.TryParse(message[0], out int status))
                    {
                        throw new HttpRequestException(Convert.ToString(message[1]), null, (HttpStatusCode)status);
                    }
                    else
                    {
                        throw new HttpRequestException(ex.Message, null, HttpStatusCode.InternalServerError);
                    }
                }
                finally
                {
                    // This also runs after the catch rethrows, so the connection is closed on
                    // every path.
                    await sqlCon.CloseAsync();
                }
            }
        }

        public async Task<int> ExecuteWriteStoredProcedure(SqlCommand sqlCommand)
        {
            using (SqlConnection sqlCon = new(SQLConstants.CONNECTION_STRING))
            {
                sqlCommand.Connection = sqlCon;
                // The procedure's RETURN value is captured through this parameter, which is added
                // to the caller's command.
                SqlParameter returnParameter = sqlCommand.Parameters.Add("@ReturnValue", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;
                await sqlCon.OpenAsync();
                try
                {
                    // ExecuteNonQuery gives -1 when the procedure reports no row counts, for
                    // example under SET NOCOUNT ON. In that case a RETURN value of 1 is reported
                    // as 0 rows, and any other RETURN value leaves -1 as the result.
                    var rowsAffected = await sqlCommand.ExecuteNonQueryAsync();

                    #region operation on content table identified with 0 rows affected
                    //ActivityPage operation on activity and activity details table identified with rows affected as -1
                    if (rowsAffected < 0 && Convert.ToInt32(returnParameter.Value) == 1)
                        return 0;
                    #endregion

                    return rowsAffected;
                }
                catch (SqlException ex)
                {
                    // Uses the same 'code;message' to HTTP status mapping as the read method.
                    List<string> message = ex.Message.Split(";").ToList();

                    if (message.Count() >= 2 && int.TryParse(message[0], out int status))
                    {
                        throw new HttpRequestException(Convert.ToString(message[1]), null, (HttpStatusCode)status);
                    }
                    else
                    {
                        throw new HttpRequestException(ex.Message, null, HttpStatusCode.InternalServerError);
                    }
                }
                finally
                {
                    await sqlCon.CloseAsync();
                }

            }
        }

        public async Task<string> ExecuteOutputStoredProcedure(SqlCommand sqlCommand)
        {
            using (SqlConnection sqlCon = new(SQLConstants.CONNECTION_STRING))
            {
                sqlCommand.Connection = sqlCon;
                SqlParameter returnParameter = sqlCommand.Parameters.Add("@ReturnValue", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;
                // The output string is capped at 200 characters.
                SqlParameter outputParam = sqlCommand.Parameters.Add("@OutputParameter", SqlDbType.NVarChar, 200);
                outputParam.Direction = ParameterDirection.Output;
                await sqlCon.OpenAsync();
                try
                {
                    // A RETURN value of -1 stops the call with 'SQLERROR: ' plus the command's
                    // @StatementType value, such as 'SQLERROR: Insert'. That exception is not a
                    // SqlException, so it passes the catch unchanged. Reading @StatementType
                    // throws if the command has no parameter by that name.
                    var rowsAffected = await sqlCommand.ExecuteNonQueryAsync();


                    #region operation on table identified with rows affected as 0
                    //Success of datasource update implies query executed successfully
                    if (Convert.ToInt32(returnParameter.Value) == -1)
                        throw new HttpRequestException(SQLConstants.SQL_ERROR + Convert.ToString(sqlCommand.Parameters[SQLConstants.STATEMENT_TYPE].Value), null, HttpStatusCode.InternalServerError);

                    // Both branches return the output parameter as a string; an output the
                    // procedure never sets (DBNull) becomes an empty string.
                    if (rowsAffected < 0)
                    {
                        int validationStatus = Convert.ToInt32(returnParameter.Value);
                        return Convert.ToString(outputParam.Value);
                    }

                    return Convert.ToString(outputParam.Value);
                    #endregion
                }
                catch (SqlException ex)
                {
                    // Uses the same 'code;message' mapping as the other two methods.
                    List<string> message = ex.Message.Split(";").ToList();

                    if (message.Count() >= 2 && int.TryParse(message[0], out int status))
                    {
                        throw new HttpRequestException(Convert.ToString(message[1]), null, (HttpStatusCode)status);
                    }
                    else
                    {
                        throw new HttpRequestException(ex.Message, null, HttpStatusCode.InternalServerError);
                    }
                }
                finally
                {
                    await sqlCon.CloseAsync();
                }
            }
        }
    }
}

/*
 * Runs stored procedures against the database named by SQLConstants.CONNECTION_STRING: one method
 * returns a result set as a DataTable, one returns the affected row count, and one returns an
 * output string. Each call opens its own connection, attaches it to the caller's SqlCommand,
 * executes, and closes the connection in finally. All three turn a SqlException into an
 * HttpRequestException. A message shaped as "status;text" supplies the HTTP status code and
 * message; any other message gives 500 with the full text.
 */
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using System;
using TELTARO.BIHub.API.Interface;
using Microsoft.Data.SqlClient;

namespace TELTARO.BIHub.API.Common
{
    [ExcludeFromCodeCoverage]
    public class SQLConnector : ISQLConnector
    {
        /// <summary>
        /// The caller supplies the command text, command type and parameters; this method only sets
        /// the connection, so the command cannot run again once the connection has been disposed.
        /// </summary>
        public async Task<DataTable> ExecuteReadStoredProcedure(SqlCommand sqlCommand)
        {
            using (var sqlCon = new SqlConnection(SQLConstants.CONNECTION_STRING))
            {
                sqlCommand.Connection = sqlCon;
                await sqlCon.OpenAsync();

                try
                {
                    var dataTable = new DataTable();


                    using (var dr = await sqlCommand.ExecuteReaderAsync())
                    {
                        // Load reads every row before the reader is disposed, so the returned
                        // table needs no open connection.
                        dataTable.Load(dr);
                    }

                    return dataTable;
                }
                catch (SqlException e)
                {
                    // Example: "404;Report not found" gives status 404 with "Report not found".
                    // For "400;a;b" only "a" is kept. A message whose first part is not an integer
                    // falls through to 500.
                    var messageParts = e.Message.Split(";").ToList();
                    if (messageParts.Count >= 2 && int.TryParse(messageParts[0], out int status))
                    {
                        throw new HttpRequestException(messageParts[1], null, (HttpStatusCode)status);
                    }
                    else
                    {
                        throw new HttpRequestException(e.Message, null, HttpStatusCode.InternalServerError);
                    }
                }
                finally
                {
                    await sqlCon.CloseAsync();
                }
            }
        }

        /// <summary>
        /// Adds a return-value parameter to the caller's command and returns the number of rows the
        /// procedure affected.
        /// </summary>
        public async Task<int> ExecuteWriteStoredProcedure(SqlCommand sqlCommand)
        {
            using (var sqlCon = new SqlConnection(SQLConstants.CONNECTION_STRING))
            {
                sqlCommand.Connection = sqlCon;

                //Order of Return Values:
                //ROW COUNT
                //RETURN VALUE

                var returnParameter = sqlCommand.Parameters.Add("@ReturnValue", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;

                await sqlCon.OpenAsync();

                try
                {
                    // ExecuteNonQueryAsync gives -1 when the procedure reports no row count, for
                    // example under SET NOCOUNT ON.
                    var rowCount = await sqlCommand.ExecuteNonQueryAsync();

                    // The return value is available only after execution completes, which is why
                    // it is read here.
                    int Status = Convert.ToInt32(returnParameter.Value);

                    // Example: a rowCount of -1 with return value 1 gives 0. A rowCount of -1 with
                    // any other return value is passed back as -1.
                    if (rowCount < 0 && Status == 1)
                    {
                        return 0;
                    }
                    else
                    {
                        return rowCount;
                    }
                }
                catch (SqlException e)
                {
                    var messageParts = e.Message.Split(";").ToList();
                    if (messageParts.Count >= 2 && int.TryParse(messageParts[0], out int status))
                    {
                        throw new HttpRequestException(messageParts[1], null, (HttpStatusCode)status);
                    }
                    else
                    {
                        throw new HttpRequestException(e.Message, null, HttpStatusCode.InternalServerError);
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
            using (var sqlCon = new SqlConnection(SQLConstants.CONNECTION_STRING))
            {
                sqlCommand.Connection = sqlCon;

                //Order of Return Values:
                //ROW COUNT
                //RETURN VALUE
                //OUTPUT VALUE(S)

                var returnParameter = sqlCommand.Parameters.Add("@ReturnValue", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;

                // The procedure must declare @OutputParameter; its value is limited to 200
                // characters.
                var outputParam = sqlCommand.Parameters.Add("@OutputParameter", SqlDbType.NVarChar, 200);
                outputParam.Direction = ParameterDirection.Output;

                await sqlCon.OpenAsync();

                try
                {

                    var rowCount = await sqlCommand.ExecuteNonQueryAsync();

                    int Status = Convert.ToInt32(returnParameter.Value);


                    // A return value of -1 is treated as failure. The message joins
                    // SQLConstants.SQL_ERROR with the value of the command's
                    // SQLConstants.STATEMENT_TYPE parameter, so the command must carry that
                    // parameter. This exception is not a SqlException, so it skips the catch
                    // below.
                    if (Status == -1)
                    {
                        throw new HttpRequestException(SQLConstants.SQL_ERROR + Convert.ToString(sqlCommand.Parameters[SQLConstants.STATEMENT_TYPE].Value)
                        , null, HttpStatusCode.InternalServerError);
                    }
                    else
                    {
                        // Both branches return the same output value, so the row count does not
                        // change the result.
                        if (rowCount < 0)
                        {
                            int retVal = Convert.ToInt32(returnParameter.Value);
                            return Convert.ToString(outputParam.Value);
                        }
                        else
                        {
                            return Convert.ToString(outputParam.Value);
                        }
                    }
                }
                catch (SqlException e)
                {
                    var messageParts = e.Message.Split(";").ToList();
                    if (messageParts.Count >= 2 && int.TryParse(messageParts[0], out int status))
                    {
                        throw new HttpRequestException(messageParts[1], null, (HttpStatusCode)status);
                    }
                    else
                    {
                        throw new HttpRequestException(e.Message, null, HttpStatusCode.InternalServerError);
                    }
                }
                finally
                {
                    // Runs on success and on failure, so the connection is closed before the using
                    // block disposes it.
                    await sqlCon.CloseAsync();
                }
            }
        }
    }
}

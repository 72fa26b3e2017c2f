using TELTARO.BIHub.EmailService.Interface;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Net;

namespace TELTARO.BIHub.EmailService.Services
{
    public class SQLConnector : ISQLConnector
    {
        private Keyvault _keyvault;
        
        /// <summary>
        /// SQL Connection injection
        /// </summary>
        public SQLConnector(Keyvault keyvault)
        {
            _keyvault = keyvault;
        }
        
        /// <summary>
        /// This method is used to read from SQL stored procedures
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <returns></returns>
        public async Task<DataTable> ExecuteReadStoredProcedure(SqlCommand sqlCommand)
        {
            // The connection belongs to this call and is disposed when the block ends, so the
            // caller's command must not be reused on it afterwards.
            using (SqlConnection sqlCon = new SqlConnection(_keyvault.ConnectionString))
            {
                
                sqlCommand.Connection = sqlCon;
                await sqlCon.OpenAsync();
                try
                {
                    DataTable dataTable = new DataTable();
                    // executing the command passed through parameter list
                    using (SqlDataReader sqlReader = await sqlCommand.ExecuteReaderAsync())
                    {
                        // Load drains the whole reader, so the table is complete before the reader
                        // and connection close.
                        dataTable.Load(sqlReader);
                    }
                    return dataTable;
                }
                catch (SqlException ex)
                {
                    // A message shaped "status;text", e.g. "404;Not found", becomes an
                    // HttpRequestException with status 404 and message "Not found". Text after a
                    // second ';' is dropped. Any other message is passed through whole with status
                    // 500.
                    List<string> sqlMessage = ex.Message.Split(";").ToList();

                    // checking whether the exception is assigned from SQL user-defined error or not
                    if (sqlMessage.Count >= 2 && int.TryParse(sqlMessage[0], out int status))
                    {
                        throw new HttpRequestException(sqlMessage[1], null, (HttpStatusCode)status);
                    }
                    else
                    {
                        throw new HttpRequestException(ex.Message, null, HttpStatusCode.InternalServerError);
                    }
                }
                finally
                {
                    // close the connection
                    await sqlCon.CloseAsync();
                }
                
            }
        }
        
        /// <summary>
        /// This method is used to write from SQL stored procedures
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <returns></returns>
        public async Task<int> ExecuteWriteStoredProcedure(SqlCommand sqlCommand)
        {
            using (SqlConnection sqlCon = new SqlConnection(_keyvault.ConnectionString))
            {
                sqlCommand.Connection = sqlCon;
                // The procedure's RETURN value can be read only after execution completes. It is
                // used below to interpret a negative row count.
                var returnParameter = sqlCommand.Parameters.Add("@ReturnValue", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;
                await sqlCon.OpenAsync();
                try
                {
                    int rowCount = await sqlCommand.ExecuteNonQueryAsync();

                    // Validating whether the command is triggered in success or failure
                    if (rowCount < 0 && Convert.ToInt32(returnParameter.Value) == 1)
                    {
                        return 0;
                    }
                    return rowCount;
                }
                catch (SqlException ex)
                {
                    List<string> sqlMessage = ex.Message.Split(";").ToList();

                    // checking whether the exception is assigned from SQL user-defined error or not
                    if (sqlMessage.Count >= 2 && int.TryParse(sqlMessage[0], out int status))
                    {
                        throw new HttpRequestException(sqlMessage[1], null, (HttpStatusCode)status);
                    }
                    else
                    {
                        throw new HttpRequestException(ex.Message,null,HttpStatusCode.InternalServerError);
                    }
                }
                finally
                {
                    // close the connection
                    await sqlCon.CloseAsync();
                }
            }
        }
    }
}

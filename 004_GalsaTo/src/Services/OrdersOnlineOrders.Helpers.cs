using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using GalsaTo.Interfaces;
using GalsaTo.Models;
using ElraTo.Interfaces;

namespace GalsaTo.Services
{
    public partial class OrdersOnlineOrders : IOrdersOnlineOrders
    {
        /// <summary>
        /// Inserts a new local order into the BDOrders_Pdv database.
        /// </summary>
        /// <param name="orderTicket">The order ticket to insert.</param>
        /// <returns>A response indicating success or failure of the operation.</returns>
        private protected async Task<OrderResponse> InsertNewLocalOrderAsync(OrderTicket orderTicket)
        {
            OrderResponse orderResponse = new OrderResponse
            {
                Status = 500,
                Time = DateTime.Now,
                Folio = "",
                Order = orderTicket.Order
            };

            try
            {
                object requestBody = DBNull.Value;

                // Serializa la orden
                requestBody = JsonConvert.SerializeObject(orderTicket, Newtonsoft.Json.Formatting.None);

                int production = 0;
                if (orderTicket.Production)
                {
                    production = 1;
                }

                string? order = orderTicket.Order;

                // Rejected before any catalogue or database access, so an order without an order
                // value never reaches the table.
                if (string.IsNullOrEmpty(order))
                {
                    orderResponse.Msg = "Error en Datos, order no es valido!";
                    orderResponse.Status = 400;
                    orderResponse.Time = DateTime.Now;
                    _logger.LogWarning("Error on order data, order is not valid - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return orderResponse;
                }

                List<PluOrder>? plus = orderTicket.Plus;
                if (plus != null && plus.Count > 0)
                {
                    // Get Datatable in memory
                    await CatDataTable("plu");

                    foreach (PluOrder plus2 in orderTicket.Plus)
                    {
                        string? currPlu = plus2.Plu;
                        string? currDesc = plus2.Description;
                        if (currPlu != null)
                        {
                            // _idxPlu is rebuilt by the CatDataTable("plu") call above; column 1
                            // holds the main name and column 2 the alternate name. A null row
                            // yields a null name, which skips both flag checks.
                            string? name = _idxPlu!.TryGetValue(currPlu, out var r) ? r?[1].ToString() : string.Empty;
                            string? nameAlt = _idxPlu.TryGetValue(currPlu, out var r2) ? r2?[2].ToString() : string.Empty;
                            // When the PLU is not in the index, the default is 200 '0' characters,
                            // so every flag test reads false and the name stays empty rather than
                            // switching to the alternate one.
                            string? pluPromoPref = _idxPlu.TryGetValue(currPlu, out var r3) ? r3?[14].ToString() : Strings.StrDup(200, "0");

                            if (pluPromoPref != null && pluPromoPref.Length > 100) // desambiguar Nombre Largo, usar alt name
                            {
                                // Catalogue flags are read at fixed positions 21, 29, 39 and 40,
                                // plus 101 only when the string is longer than 100 characters; a
                                // set flag, a ';' in the name or a name starting with "888" makes
                                // the alternate name column replace the main name.
                                if (name != null && ((name.Contains(';')) || (pluPromoPref.Substring(21, 1) == "1") || (pluPromoPref.Substring(29, 1) == "1") || (pluPromoPref.Substring(39, 1) == "1") || (pluPromoPref.Substring(40, 1) == "1") || (pluPromoPref.Substring(101, 1) == "1") || (name.StartsWith("888"))))
                                {
                                    name = nameAlt;
                                }
                            }
                            else // desambiguar Nombre Largo, usar alt name
                            {
                                if (pluPromoPref != null && name != null)
                                {
                                    // With a flag string of 100 characters or fewer, position 101
                                    // is not checked, but Substring(40, 1) still requires at least
                                    // 41 characters; a shorter non-null string throws and the
                                    // whole insert fails with status 500.
                                    if ((name.Contains(';')) || (pluPromoPref.Substring(21, 1) == "1") || (pluPromoPref.Substring(29, 1) == "1") || (pluPromoPref.Substring(39, 1) == "1") || (pluPromoPref.Substring(40, 1) == "1") || (name.StartsWith("888")))
                                    {
                                        name = nameAlt;
                                    }
                                }
                            }

                            // A description sent with the order always wins over the catalogue
                            // name, so callers can force their own text.
                            if (!string.IsNullOrEmpty(currDesc)) // sobreescribe con Desc
                            {
                                name = currDesc;
                            }

                            plus2.Description = name;
                        }
                    }
                }

                decimal subTot = orderTicket.SubTotal;
                decimal iva = orderTicket.Tax;

                // The stored total is subtotal plus tax, e.g. 100.00 + 16.00 = 116.00; any
                // discounts in the ticket are not taken into account here.
                decimal total = subTot + iva;                

                object server = DBNull.Value;
         

                if (orderTicket.Server != null)
                {
                    server = orderTicket.Server;
                }

                object clientId = DBNull.Value;

                List<ClientOrder>? clients = orderTicket.Client;
                if (clients != null && clients.Count > 0)
                {
                    // Only the first client in the list is recorded; further clients survive only
                    // inside the serialized request body.
                    clientId = orderTicket.Client[0].ClientId;
                }

                // Serialized a second time, after the loop, so the stored request body carries the
                // descriptions just filled in; the earlier serialization is overwritten.
                requestBody = JsonConvert.SerializeObject(orderTicket, Newtonsoft.Json.Formatting.None);


                // Crear la cuenta en la tabla localorders
                string connectionString = _configuration["ConnectionStrings:MSSqlConnection"].TrimEnd(';') + ";";
                string ordersDbName = _configuration["OrdersDbName"] ?? "BDOrders_Pdv";
                connectionString = connectionString + "Database=" + ordersDbName + ";";

                string sqlCommandText = @"
INSERT INTO [localorders]
    ([production], [order], [requestid], [total], [clientid], [server], [requestbody])
OUTPUT INSERTED.id
VALUES
    (@production, @order, @requestid, @total, @clientid, @server, @requestbody)";


                await using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    await conn.OpenAsync();

                    await using (SqlCommand cmd = new SqlCommand(sqlCommandText, conn))
                    {
                        cmd.Parameters.AddWithValue("@production", production);
                        cmd.Parameters.AddWithValue("@order", order);
                        cmd.Parameters.AddWithValue("@requestid", _contextService.Guid);
                        cmd.Parameters.AddWithValue("@total", total);
                        cmd.Parameters.AddWithValue("@clientid", clientId);
                        cmd.Parameters.AddWithValue("@requestbody", requestBody);
                        cmd.Parameters.AddWithValue("@server", server);


                        await using var dt = await cmd.ExecuteReaderAsync();

                        object? id = null;
                        if (dt.Read())
                        {
                            // GetInt64 requires the id column to be bigint; another type makes
                            // this call throw and the insert report 500 even though the row was
                            // already written.
                            id = dt.GetInt64(0); // Obtiene el id generado
                        }

                        orderResponse.Msg = "Cuenta local registrada correctamente";
                        orderResponse.Status = 200;
                        orderResponse.Time = DateTime.Now;
                        orderResponse.Order = order;
                        if (id != null)
                        {
                            // Folio is the identity value padded to eight digits, e.g. id 42
                            // becomes "00000042"; longer ids are left as is. If no row is
                            // returned, Folio stays empty while the status is still 200.
                            orderResponse.Folio = id.ToString()?.PadLeft(8, '0'); // Asigna el valor generado a la respuesta
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "InsertOrder - {order} {ex} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                orderResponse.Msg = "Error al insertar orden local - " + ex.Message;
                orderResponse.Status = 500;
                orderResponse.Time = DateTime.Now;
                return orderResponse;
            }

            return orderResponse;
        }

        /// <summary>
        /// Reads a local order ticket asynchronously based on the provided unique identifier.
        /// </summary>
        /// <param name="uniqueid">The unique identifier of the local order ticket.</param>
        /// <returns>The <see cref="OrderTicket"/> associated with the provided unique identifier.</returns>
        public async Task<OrderTicket?> ReadLocalOrderTicketAsync(string uniqueid)
        {
            try
            {
                // If uniqueid is not a number, parsing fails and id stays 0, so the query looks up
                // id 0 instead of rejecting the input.
                bool parsed = long.TryParse(uniqueid, out long id);

                string sqlCommand = @"
SELECT requestbody FROM localorders WHERE id = @uniqueid;";

                string connectionString = _configuration["ConnectionStrings:MSSqlConnection"].TrimEnd(';') + ";";
                string ordersDbName = _configuration["OrdersDbName"] ?? "BDOrders_Pdv";
                connectionString = connectionString + "Database=" + ordersDbName + ";";

                await using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    await using (SqlCommand cmd = new SqlCommand(sqlCommand, conn))
                    {
                        await conn.OpenAsync();
                        cmd.CommandType = CommandType.Text;

                        cmd.Parameters.Add("@uniqueid", SqlDbType.BigInt);
                        cmd.Parameters["@uniqueid"].Value = id;

                        await using var reader = await cmd.ExecuteReaderAsync();

                        // Verificar si hay datos en el DataReader
                        if (reader.Read())
                        {
                            // Leer el valor de la primera columna como una cadena
                            string? jsonResult = reader.GetString(0);

                            // Deserializar la cadena JSON
                            var order = JsonConvert.DeserializeObject<OrderTicket>(jsonResult);

                            return order; // Devolver el objeto OrderTicket
                        }
                        else
                        {
                            return null; // Devolver nulo si no hay datos
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "ReadLocalOrderAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            }

            return null;
        }

        /// <summary>
        /// Reads the database version number asynchronously by inspecting the version vector string.
        /// </summary>
        /// <returns>
        /// The version number represented by the count of '1' characters in the version vector string.
        /// Returns 0 if no database or version information is found or if an error occurs.
        /// </returns>
        private protected async Task<int> ReadBDVersion()
        {
            int ver = 0;
            string strVec = new string('0', 100);

            // Parametrizados en el Service peronalizado

            try
            {
                // When MsSqlConn is null the result is just ";", so opening the connection throws
                // and the method returns 0.
                string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
                string dbName = _contextService.PdvDbName;
                connectionString = connectionString + "Database=" + dbName;

                await using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    await conn.OpenAsync();

                    await using (SqlCommand cmd = new SqlCommand("SELECT PdvVersion_Vector FROM PdvVersion;", conn))
                    {
                        // Asumiendo que los datos regresados son estaticos forzosamente y no se ejecuta otro metodo Non Query
                        var reader = await cmd.ExecuteReaderAsync();
                        // Only the last row read is kept; with no rows, the default of 100 '0'
                        // characters gives version 0.
                        while (await reader.ReadAsync())
                        {
                            strVec = await reader.GetFieldValueAsync<string>(0); // Leer el valor asincrónicamente                           
                        }

                        await reader.CloseAsync();
                        await conn.CloseAsync();

                        // Calculo de la variable Count, basicamente sumarle 1 cada vez que se encuentre un 1
                        for (int i = 0; i < 100; i++)
                        {
                            // Only the first 100 characters are counted; a vector shorter than 100
                            // throws in Substring and the caught error returns the partial count.
                            // Example: "1101" followed by zeros gives 3.
                            if (strVec.Substring(i, 1) == "1")
                            {
                                ver++;
                            }
                        }                       
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "ReadBDVersion - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            }

            return ver;
        }

        private protected async Task<bool> UpdatePluInv(string plu, decimal inv)
        {
            bool bolR = false;
            try
            {
                string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
                string dbName = _contextService.PdvDbName;
                connectionString = connectionString + "Database=" + dbName;

                await using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    await conn.OpenAsync();

                    // Stock is reduced by inv, not set to it; a negative inv raises the stock.
                    // Returns true only when at least one row matched the PLU.
                    await using (SqlCommand cmd = new SqlCommand("UPDATE PdvPlu SET PdvPlu_Inv = ( PdvPlu_Inv - @inv ) WHERE PdvPlu_Cve = @plu;", conn))
                    {
                        cmd.Parameters.Add("@plu", SqlDbType.VarChar);
                        cmd.Parameters["@plu"].Value = plu;
                        cmd.Parameters.Add("@inv", SqlDbType.Decimal);
                        cmd.Parameters["@inv"].Value = inv;

                        var rows = await cmd.ExecuteNonQueryAsync();
                        bolR = rows > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "UpdatePluInv - {plu} {inv} {ex} -- SessionID: {guid} ip: {ip} path: {path}", plu, inv, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            }

            return bolR;
        }

        /// <summary>
        /// Reads the database version number asynchronously by inspecting the version vector string.
        /// </summary>
        /// <returns>
        /// The version number represented by the count of '1' characters in the version vector string.
        /// Returns 0 if no database or version information is found or if an error occurs.
        /// </returns>
        private async Task<int> ReadOpenOrders()
        {
            int ver = 0;
            string strVec = new string('0', 100);

            // Parametrizados en el Service peronalizado

            try
            {
                string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
                string dbName = _contextService.PdvDbName;
                connectionString = connectionString + "Database=" + dbName;

                await using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    await conn.OpenAsync();

                    // Runs the same query and count as ReadBDVersion, so the result is the version
                    // count and not a number of orders.
                    await using (SqlCommand cmd = new SqlCommand("SELECT PdvVersion_Vector FROM PdvVersion;", conn))
                    {
                        // Asumiendo que los datos regresados son estaticos forzosamente y no se ejecuta otro metodo Non Query
                        var reader = await cmd.ExecuteReaderAsync();
                        while (await reader.ReadAsync())
                        {
                            strVec = await reader.GetFieldValueAsync<string>(0); // Leer el valor asincrónicamente                           
                        }

                        await reader.CloseAsync();
                        await conn.CloseAsync();

                        // Calculo de la variable Count, basicamente sumarle 1 cada vez que se encuentre un 1
                        for (int i = 0; i < 100; i++)
                        {
                            if (strVec.Substring(i, 1) == "1")
                            {
                                ver++;
                            }
                        }
                     
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "ReadBDVersion - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            }

            return ver;
        }

        /// <summary>
        /// Convert a list to a DataTable
        /// </summary>
        /// <param name="list">Lista de datos</param>
        /// <returns>Datatable que contiene los datos</returns>
        private protected DataTable ListOfToDatatable<T>(IList<T> list)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            for (int i = 0; i <= properties.Count - 1; i++)
            {
                PropertyDescriptor property = properties[i];
                // Nullable properties become columns of their underlying type, because DataTable
                // columns cannot be Nullable<T>; nulls are stored as DBNull.Value.
                table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            }

            // One buffer is reused for every row; this works because Rows.Add copies the values
            // into the new row.
            object[] values = new object[properties.Count];
            foreach (T? item in list)
            {
                for (int i = 0; i <= values.Length - 1; i++)
                    values[i] = properties[i].GetValue(item) ?? DBNull.Value;
                table.Rows.Add(values);
            }

            return table;
        }

        /// <summary>
        /// Asynchronously retrieves data from a specified SQL Server database table and returns it as a DataTable.
        /// </summary>
        /// <param name="dtName">The name of the database table to retrieve data from. Supported values are "plu", "emp", "pos", and "prm".</param>
        /// <returns>
        /// A <see cref="DataTable"/> containing the data from the specified table, or an empty table if <paramref name="dtName"/> is not recognized.
        /// </returns>
        private protected async Task<DataTable> CatDataTable(string dtName)
        {
            DataTable dt = new DataTable();

            // Parametrizados en el Service peronalizado

            try
            {
                string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
                string dbName = _contextService.PdvDbName;
                connectionString = connectionString + "Database=" + dbName;


                // Only the four names listed below map to a table, so user text is never
                // concatenated into the SELECT; unknown names return an empty table.
                string catTable = "";
                switch (dtName)
                {
                    case "plu":
                        catTable = "PdvPlu";
                        break;
                    case "emp":
                        catTable = "PdvEmp";
                        break;
                    case "pos":
                        catTable = "PdvPos";
                        break;
                    // "prm" is loaded and trimmed but gets no index in the switch below.
                    case "prm":
                        catTable = "PdvPrm";
                        break;
                    default:
                        return dt;
                }

                string sqlCommandText = "SELECT * FROM " + catTable;

                await using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    await using (SqlCommand cmd = new SqlCommand(sqlCommandText, conn))
                    {
                        cmd.CommandType = CommandType.Text;


                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            await Task.Run(() => sda.Fill(dt)); // Ejecutar Fill de forma asincrónica
                        }
                    }
                }

                // Elimina espacios en blaco en las columnas tipo string                
                dt = SubsFuncsGeneric.Trim_Datatable(dt);

                switch (dtName)
                {
                    case "plu":
                        // Index keyed by column 0, used by InsertNewLocalOrderAsync; a load
                        // failure leaves the previous index in place.
                        _idxPlu = SubsFuncsGeneric.BuildIndex(dt, 0); // por la primera columna
                        break;

                    case "emp":
                        _idxEmp = SubsFuncsGeneric.BuildIndex(dt, 0);// por la primera columna
                        break;

                    case "pos":
                        _idxPos = SubsFuncsGeneric.BuildIndex(dt, 0);// por la primera columna
                        break;

                    default:
                        return dt;
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "CatDataTable - {dtName} {ex} -- SessionID: {guid} ip: {ip} path: {path}", dtName, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            }

            return dt;
        }

        /// <summary>
        /// Deletes a local order asynchronously based on its unique identifier and returns the deleted order as a list of <see cref="LocalOrder"/> objects.
        /// </summary>
        /// <param name="uniqueid">The unique identifier of the local order to be retrieved and deleted.</param>
        /// <returns>A list of <see cref="LocalOrder"/> objects holding the order that was found and deleted, empty if none was found.</returns>
        public async Task<List<LocalOrder>?> RemoveLocalOrderAsync(string uniqueid)
        {
            try
            {
                string? connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
                string ordersDbName = _contextService.OrdersDbName;
                DataTable dt = new DataTable(); // crear lista de ordenes a devolver

                // Because ";" is always appended, this test never fails; a missing MsSqlConn shows
                // up as an open failure and a null result.
                if (!string.IsNullOrEmpty(connectionString))
                {
                    connectionString = connectionString + "Database=" + ordersDbName;

                    // A non-numeric uniqueid becomes id 0 and selects and deletes the row with id
                    // 0, if there is one.
                    bool parsed = long.TryParse(uniqueid, out long id);

                    // Column aliases match the LocalOrder property names used when the table is
                    // turned into the list below; a NULL requestbody becomes an empty string.
                    string sqlCommand =
                        @"SELECT id AS folio, production, [order], requestdate AS time, orderstatus, '' AS orderstatusdescription, total, [server], accepteddate AS acceptedtime, COALESCE(requestbody, '') AS requestbody FROM localorders WHERE id = @uniqueid; ";

                    await using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        await using (SqlCommand cmd = new SqlCommand(sqlCommand, conn))
                        {
                            cmd.CommandType = CommandType.Text;

                            cmd.Parameters.Add("@uniqueid", SqlDbType.BigInt);
                            cmd.Parameters["@uniqueid"].Value = id;

                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {
                                await Task.Run(() => sda.Fill(dt)); // Ejecutar Fill de forma asincrónica

                                // The row is read before it is deleted so the caller gets back
                                // what was removed; the delete uses a separate connection and no
                                // transaction, so a change in between is not reflected.
                                if (dt.Rows.Count > 0)
                                {
                                    string sqlDeleteCommand = "DELETE FROM localorders WHERE id = @uniqueid;";

                                    await using (SqlConnection connDel = new SqlConnection(connectionString))
                                    {
                                        await using (SqlCommand cmdDel = new SqlCommand(sqlDeleteCommand, connDel))
                                        {
                                            cmdDel.CommandType = CommandType.Text;
                                            cmdDel.Parameters.Add("@uniqueid", SqlDbType.BigInt).Value = id;

                                            await connDel.OpenAsync();
                                            await cmdDel.ExecuteNonQueryAsync();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Round-trips the DataTable through JSON to map columns onto LocalOrder; no
                // matching row gives an empty list, and an error gives null.
                return (JsonConvert.DeserializeObject<List<LocalOrder>>(JsonConvert.SerializeObject(dt)));

            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "RemoveLocalOrderAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                return null;
            }
        }
    }
}

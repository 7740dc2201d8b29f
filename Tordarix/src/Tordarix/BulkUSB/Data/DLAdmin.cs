/*
 * Writes and reads device administration records through MySQL stored procedures. Each public
 * method creates its own DataConnector and fills a MySqlParameter array whose names and positions
 * must match the procedure. It runs the procedure against DBConn and closes the connector in
 * finally, whether the call succeeds or throws. The four Add methods pass a result id back through
 * a ref int read from the last, output parameter. MaintainMasterByDeviceType writes master version
 * data and GetMasterByDeviceType returns a DataTable. DBConn is filled once in the constructor
 * from application settings, after the DLBase constructor has read the Bluetooth strings.
 */
using System;
using System.Text.RegularExpressions;
using Tordarix.DetectorTools.Resources;
using Tordarix.DetectorTools.Resources.Data;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data;

namespace Tordarix.BulkUSB.Data
{
    /// <summary>
    /// Inherits DLBase, so BluetoothConnUS and BluetoothConnCan are loaded before DBConn is set;
    /// none of the methods here read them.
    /// </summary>
    class DLAdmin : DLBase
    {
        #region member variable
        /// <summary>
        /// Read at the start of every call rather than cached per connector, so assigning a new
        /// string after construction redirects all later calls.
        /// </summary>
        public string DBConn { get; set; }
        #endregion
        #region constructor
        public DLAdmin()
        {            
            // Runs after the base constructor, so the ini file has already been read when a
            // settings or logging failure here escapes from new DLAdmin().
            this.DBConn = GetConnectionString();
        }
        #endregion

        #region methods

        /// <summary>
        /// AddDevice:
        /// Inserts new device and returns its Id.
        /// </summary>
        public void AddDevice(int nDeviceType, int nProductId, 
                                                        string strDeviceName, ref int Id)
        {
            // Declared outside try so finally can reach it; the null check there covers a failure
            // inside the DataConnector constructor itself.
            DataConnector dc = null;
            string sp_name = "sp_ver_AddDevice";

            try
            {
                dc = new DataConnector();
                // Four slots in procedure order: device type, product id, name, then the output
                // id, which must stay at index 3 because the result is read back from that
                // position.
                MySqlParameter[] paramArr = new MySqlParameter[4];
                paramArr[0] = dc.AddParam("n_Device",
                    nDeviceType, MySqlDbType.Int32,
                    ParameterDirection.Input);
                paramArr[1] = dc.AddParam("n_Product",
                    nProductId, MySqlDbType.Int32,
                    ParameterDirection.Input);
                paramArr[2] = dc.AddParam("v_Name",
                    strDeviceName, MySqlDbType.String,
                    ParameterDirection.Input);
                // Output parameter seeded with the caller's Id; the value the procedure sets is
                // read from this slot after execution.
                paramArr[3] = dc.AddParam("n_Rid",
                    Id, MySqlDbType.Int32,
                    ParameterDirection.Output);
                // The array is passed by ref, so the output value is read from paramArr once this
                // returns.
                dc.ExecNonQuery(this.DBConn, sp_name,
                    CommandType.StoredProcedure,
                    ref paramArr);
                // Id is overwritten only with a positive number: if the procedure yields null,
                // DBNull, 0 or a negative value, the caller's Id stays as passed in, e.g. a caller
                // starting at -1 still sees -1. A non-numeric value makes Convert.ToInt32 throw,
                // and that exception leaves the method.
                if (paramArr[3].Value != null && paramArr[3].Value != DBNull.Value && Convert.ToInt32(paramArr[3].Value) > 0)
                {
                    Id = Convert.ToInt32(paramArr[3].Value);
                }
            }
            catch (Exception ex)
            {
                // Passes the failure on to the caller; the finally block still closes the
                // connector as the exception leaves.
                throw ex;
            }
            finally
            {
                if (dc != null)
                    dc.Close();
            }
        }

        /// <summary>
        /// AddProcessor:
        /// Inserts new processor
        /// </summary>
        public void AddProcessor(string strProcessorType, ref int Id)
        {
            DataConnector dc = null;
            string sp_name = "sp_ver_AddProcessor";

            try
            {
                dc = new DataConnector();
                // Two slots: processor name in, output id at index 1, the index checked after
                // execution.
                MySqlParameter[] paramArr = new MySqlParameter[2];
                paramArr[0] = dc.AddParam("v_Name",
                    strProcessorType, MySqlDbType.String,
                    ParameterDirection.Input);
                paramArr[1] = dc.AddParam("n_Rid",
                    Id, MySqlDbType.Int32,
                    ParameterDirection.Output);
                dc.ExecNonQuery(this.DBConn, sp_name,
                    CommandType.StoredProcedure,
                    ref paramArr);
                // Same positive-only rule as AddDevice: Id keeps its input value unless the
                // procedure returns a value above 0.
                if (paramArr[1].Value != null && paramArr[1].Value != DBNull.Value && Convert.ToInt32(paramArr[1].Value) > 0)
                {
                    Id = Convert.ToInt32(paramArr[1].Value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dc != null)
                    dc.Close();
            }           
        }


        /// <summary>
        /// Runs sp_ver_AddRamModule and passes the id back the same way as AddProcessor; the input
        /// parameter here is named v_Type rather than v_Name.
        /// </summary>
        public void AddRamModule(string strModuleType, ref int Id)
        {
            DataConnector dc = null;
            string sp_name = "sp_ver_AddRamModule";

            try
            {
                dc = new DataConnector();
                MySqlParameter[] paramArr = new MySqlParameter[2];
                paramArr[0] = dc.AddParam("v_Type",
                    strModuleType, MySqlDbType.String,
                    ParameterDirection.Input);
                paramArr[1] = dc.AddParam("n_Rid",
                    Id, MySqlDbType.Int32,
                    ParameterDirection.Output);
                dc.ExecNonQuery(this.DBConn, sp_name,
                    CommandType.StoredProcedure,
                    ref paramArr);
                if (paramArr[1].Value != null && paramArr[1].Value != DBNull.Value && Convert.ToInt32(paramArr[1].Value) > 0)
                {
                    Id = Convert.ToInt32(paramArr[1].Value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dc != null)
                    dc.Close();
            }
        }

        /// <summary>
        /// AddDBType
        /// Inserts new DBType into DB.Returns Id back
        /// to caller.
        /// </summary>
        public void AddDBType(string strType, string strDesc, ref int Id)
        {
            DataConnector dc = null;
            string sp_name = "sp_def_AddDBType";

            try
            {
                dc = new DataConnector();
                // Three slots: type, description, then the output id at index 2.
                MySqlParameter[] paramArr = new MySqlParameter[3];
                paramArr[0] = dc.AddParam("v_Type",
                    strType, MySqlDbType.String,
                    ParameterDirection.Input);
                paramArr[1] = dc.AddParam("v_Desc",
                    strDesc, MySqlDbType.String,
                    ParameterDirection.Input);
                paramArr[2] = dc.AddParam("n_Rid",
                    Id, MySqlDbType.Int32,
                    ParameterDirection.Output);
                dc.ExecNonQuery(this.DBConn, sp_name,
                    CommandType.StoredProcedure,
                    ref paramArr);
                // Id changes only when the output is a positive integer, as in the other Add
                // methods.
                if(paramArr[2].Value != null && paramArr[2].Value != DBNull.Value && Convert.ToInt32(paramArr[2].Value) > 0)
                {
                    Id = Convert.ToInt32(paramArr[2].Value);
                }                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dc != null)
                    dc.Close();
            }
        }

        /// <summary>
        /// GetMasterByDeviceType
        /// </summary>
        public DataTable GetMasterByDeviceType(int nType, ref string version)
        {
            DataConnector dc = null;
            string sp_name = "sp_ver_GetMasterVersionByDevice";
            // Starts as null and is returned as ExecQuery leaves it through the ref argument.
            DataTable dt = null;

            try
            {
                dc = new DataConnector();
                MySqlParameter[] paramArr = new MySqlParameter[1];
                paramArr[0] = dc.AddParam("n_Device",
                    nType, MySqlDbType.Int32,
                    ParameterDirection.Input);
                dc.ExecQuery(this.DBConn, sp_name,
                    CommandType.StoredProcedure,
                    ref paramArr,
                    ref dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dc != null)
                    dc.Close();
            }
            return dt;
        }

        /// <summary>
        /// MaintainMasterByDeviceType:
        /// Sets the master version information for any given device type..
        /// </summary>
        public void MaintainMasterByDeviceType(int nType, string version)
        {
            DataConnector dc = null;
            string sp_name = "sp_ver_MaintainMasterVersions";

            try
            {
                dc = new DataConnector();
                // Device type and version string are the only inputs; there is no output
                // parameter, so the caller gets nothing back on success.
                MySqlParameter[] paramArr = new MySqlParameter[2];
                paramArr[0] = dc.AddParam("n_Device",
                    nType, MySqlDbType.Int32,
                    ParameterDirection.Input);
                paramArr[1] = dc.AddParam("v_Version",
                    version, MySqlDbType.String,
                    ParameterDirection.Input);
                dc.ExecNonQuery(this.DBConn, sp_name,
                    CommandType.StoredProcedure,
                    ref paramArr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dc != null)
                    dc.Close();
            }
        }

        /// <summary>
        /// GetConnectionString...
        /// </summary>
        private string GetConnectionString()
        {            
            string conn = string.Empty;

            // The string is the DBConn setting, so the server and its account are changed in the
            // application's configuration file, without a rebuild. With pooling=false, each
            // DataConnector opens a fresh server connection, and closing it really ends that
            // connection. With check parameters=false, the driver does not look up the procedure's
            // parameter list, so the names and order in each paramArr must match the procedure as
            // declared.
            conn = Properties.Settings.Default.DBConn;

            // Logs the string with each pwd= value replaced up to the next semicolon, e.g.
            // server=h;pwd=abc;database=d prints as server=h;pwd=***;database=d.
            Console.WriteLine("strConn: {0}", Regex.Replace(conn.ToString(), "pwd=[^;]*", "pwd=***"));

            return conn;
        }
        #endregion

    }
}

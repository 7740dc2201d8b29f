/*
 * Base for the data-layer classes: on construction it reads two Bluetooth connection strings from
 * DBConnection.ini. It also offers RunBaseProcedure for running a parameterless stored procedure
 * into a DataTable. The ini read never throws: a missing file or any read error leaves both
 * strings empty rather than null. MinCount and MaxCount are plain auto-properties that start at 0.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Tordarix.DetectorTools.Resources;
using Tordarix.DetectorTools.Resources.Data;

namespace Tordarix.BulkUSB.Data
{
    class DLBase
    {

        #region member variables
        public int MinCount { get; set; }
        public int MaxCount { get; set; }
        public string BluetoothConnUS { get; set; }
        public string BluetoothConnCan { get; set; }
        #endregion

        #region constructors
        public DLBase()
        {
            GetBluetoothConnectionStrings();     
        }
        #endregion
        #region methods
        /// <summary>
        /// Runs procedureName with no parameters on the given connection string and returns the
        /// table ExecQuery leaves in dt; the connector is closed in finally on success and on
        /// failure.
        /// </summary>
        public DataTable RunBaseProcedure(string connection, string procedureName)
        {
            DataConnector dc = null;
            DataTable dt = null;

            try
            {
                dc = new DataConnector();
                dc.ExecQuery(connection, procedureName,
                                    CommandType.StoredProcedure,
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

        #endregion

        #region properties        
        /// <summary>
        /// Returns 0 whether or not the assembly location lookup throws.
        /// </summary>
        int GetMinCount
        {
            get
            {
                int val = 0;

                try
                {
                    string exePath = Assembly.GetExecutingAssembly().Location;
                }
                catch (Exception)
                {
                    val = 0;
                }
                return val;
            }
        }
        int GetMaxCount
        {
            get
            {
                int val = 0;
                return val;
            }
        }
        #endregion

        /// <summary>
        /// The path is relative, so DBConnection.ini is looked up in the process's current working
        /// directory rather than beside the executable.
        /// </summary>
        void GetBluetoothConnectionStrings()
        {
            try
            {
                if(File.Exists("DBConnection.ini"))
                {
                    foreach(string strLine in File.ReadAllLines("DBConnection.ini"))
                    {
                        // Keys match case-insensitively but must open the line and be followed
                        // directly by =>, e.g. bluetoothConnectionCan=>abc sets BluetoothConnCan
                        // to abc. A later line with the same key overwrites an earlier one.
                        if(strLine.ToUpper().StartsWith("BLUETOOTHCONNECTIONCAN=>"))
                        {
                            string[] args = { "=>" };
                            // Splitting on => keeps only the text up to any second =>, so x=>a=>b
                            // yields a; the value is not trimmed, so trailing spaces stay in it.
                            string[] strArr = strLine.Split(args, StringSplitOptions.None);
                            if(strArr != null && strArr.Length > 1)
                            {
                                if(strArr[0].ToUpper().Equals("BLUETOOTHCONNECTIONCAN"))
                                {
                                    this.BluetoothConnCan = strArr[1];
                                }
                            }
                        }
                        else if(strLine.ToUpper().StartsWith("BLUETOOTHCONNECTIONUS=>"))
                        {
                            string[] args = { "=>" };
                            string[] strArr = strLine.Split(args, StringSplitOptions.None);
                            if (strArr != null && strArr.Length > 1)
                            {
                                if (strArr[0].ToUpper().Equals("BLUETOOTHCONNECTIONUS"))
                                {
                                    this.BluetoothConnUS = strArr[1];
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // Runs after the try even when the read failed, so both properties end as empty
            // strings instead of null when no matching line was found.
            if (string.IsNullOrEmpty(this.BluetoothConnUS))
                this.BluetoothConnUS = string.Empty;
            if (string.IsNullOrEmpty(this.BluetoothConnCan))
                this.BluetoothConnCan = string.Empty;
        }
    }
}

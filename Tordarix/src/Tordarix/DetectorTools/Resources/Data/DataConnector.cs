using System.Data;
using MySql.Data.MySqlClient;

namespace Tordarix.DetectorTools.Resources.Data
{
    /// <summary>
    /// Runs commands on a MySQL server. Each Exec call opens its own connection from the given
    /// connection string; Close ends the last one. Values always travel as parameters.
    /// </summary>
    public class DataConnector
    {
        private MySqlConnection connection;

        /// <summary>
        /// Builds a parameter; the caller collects them into the array it passes to an Exec call,
        /// and reads output values back from the same objects afterwards.
        /// </summary>
        public MySqlParameter AddParam(string name, object value, MySqlDbType type, ParameterDirection direction)
        {
            MySqlParameter param = new MySqlParameter(name, type);
            param.Direction = direction;
            param.Value = value;
            return param;
        }

        public int ExecNonQuery(string conn, string text, CommandType type, ref MySqlParameter[] parameters)
        {
            return CreateCommand(conn, text, type, parameters).ExecuteNonQuery();
        }

        public void ExecQuery(string conn, string text, CommandType type, ref MySqlParameter[] parameters, ref DataTable table)
        {
            MySqlDataAdapter adapter = new MySqlDataAdapter(CreateCommand(conn, text, type, parameters));
            table = new DataTable();
            adapter.Fill(table);
        }

        public void ExecQuery(string conn, string text, CommandType type, ref DataTable table)
        {
            MySqlParameter[] parameters = new MySqlParameter[0];
            ExecQuery(conn, text, type, ref parameters, ref table);
        }

        public void Close()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }

        private MySqlCommand CreateCommand(string conn, string text, CommandType type, MySqlParameter[] parameters)
        {
            Close();
            connection = new MySqlConnection(conn);
            connection.Open();

            MySqlCommand command = new MySqlCommand(text, connection);
            command.CommandType = type;
            command.Parameters.AddRange(parameters);
            return command;
        }
    }
}

/*
 * Builds ADO.NET connections, data adapters, readers and data tables for MSSQL, MySQL or Oracle.
 * Each call picks the provider from the string GlobaleVariablen.SqlDatenbankTyp. GetConnectionObj
 * and GetDataAdapterObj hand back provider objects behind the IDbConnection and IDbDataAdapter
 * interfaces, and OpenQry runs a query on a connection the caller has already opened. GetDataTable
 * and GetDataSet open and close their own connection from GlobaleVariablen.sConnectionString. Some
 * branches show errors in a message box and others let them reach the caller.
 */
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Data.OracleClient;

namespace CRRUN12
{
    class xSQL
	{
        /// <summary>
        /// Holds the last connection built. GetConnectionObj overwrites it only when the database
        /// type matches a case, so for any other type it returns the previous value, or null on a
        /// fresh instance.
        /// </summary>
        private IDbConnection _IDbConnection;
        /// <summary>
        /// Holds the last adapter built, with the same rule: an unmatched database type returns the
        /// previous adapter, or null on a fresh instance.
        /// </summary>
        private IDbDataAdapter _IDbDataAdapter;

        public xSQL()
        {

        }

        public IDbConnection GetConnectionObj()
        {
            switch (GlobaleVariablen.SqlDatenbankTyp)
            {
                case "MSSQL":
                    _IDbConnection = new SqlConnection();
                    break;
                case "MYSQL":
                    _IDbConnection = new MySqlConnection();
                    break;
                case "ORACLE":
                    try
                    {
                        _IDbConnection = new OracleConnection();
                    }
                    catch (SqlException Err)
                    {
                        MessageBox.Show(Err.Message);
                    }
                    catch (MySqlException Err)
                    {
                        MessageBox.Show(Err.Message);
                    }
                    catch (OracleException Err)
                    {
                        MessageBox.Show(Err.Message);
                    }
                    catch (System.Exception Err)
                    {
                        MessageBox.Show(Err.Message);
                    }
                    break;
            }
            return _IDbConnection;
        }

        /// <summary>
        /// The parameter _IDbConnection hides the field of the same name. The connection must be
        /// the provider class that matches the database type, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public IDbDataAdapter GetDataAdapterObj( IDbConnection _IDbConnection , string sQueryString)
        {
            switch (GlobaleVariablen.SqlDatenbankTyp)
            {
                case "MSSQL":
                    _IDbDataAdapter = new SqlDataAdapter(sQueryString, (SqlConnection)_IDbConnection);
                    // Building a command builder on the adapter attaches it, so the adapter's
                    // Update can generate insert, update and delete commands from the select
                    // query. The local variable is not read again.
                    SqlCommandBuilder MSSQLCommandBuilder = new SqlCommandBuilder((SqlDataAdapter)_IDbDataAdapter);
                    break;
                case "MYSQL":
                    _IDbDataAdapter = new MySqlDataAdapter(sQueryString, (MySqlConnection)_IDbConnection);
                    MySqlCommandBuilder MYSQLCommandBuilder = new MySqlCommandBuilder((MySqlDataAdapter)_IDbDataAdapter);
                    break;
                case "ORACLE":
                    _IDbDataAdapter = new OracleDataAdapter(sQueryString, (OracleConnection)_IDbConnection);
                    OracleCommandBuilder ORACLECommandBuilder = new OracleCommandBuilder((OracleDataAdapter)_IDbDataAdapter);
                    break;
            }
            return _IDbDataAdapter;
        }

        public IDataReader OpenQry(IDbConnection _IDbConnection, string sQueryString)
        {
            switch (GlobaleVariablen.SqlDatenbankTyp)
            {
                case "MSSQL":
                    {
                        SqlCommand QueryCommand = new SqlCommand(sQueryString, (SqlConnection)_IDbConnection);
                        SqlDataReader QueryResultReader;
                        QueryResultReader = QueryCommand.ExecuteReader();
                        // Read moves the reader onto the first row, so the caller reads that row's
                        // values without calling Read first; its next Read moves to the second
                        // row. The reader stays open and holds the connection until the caller
                        // closes it.
                        QueryResultReader.Read();
                        return QueryResultReader;
                    }                
                case "MYSQL":
                    {
                        MySqlCommand QueryCommand = new MySqlCommand(sQueryString, (MySqlConnection)_IDbConnection);
                        MySqlDataReader QueryResultReader;
                        QueryResultReader = QueryCommand.ExecuteReader();
                        QueryResultReader.Read();
                        return QueryResultReader;
                    }
                case "ORACLE":
                    try
                    {
                        OracleCommand QueryCommand = new OracleCommand(sQueryString, (OracleConnection)_IDbConnection);
                        OracleDataReader QueryResultReader;
                        QueryResultReader = QueryCommand.ExecuteReader();
                        QueryResultReader.Read();
                        return QueryResultReader;
                    }
                    catch (SqlException Err)
                    {
                        MessageBox.Show(Err.Message);
                    }
                    catch (MySqlException Err)
                    {
                        MessageBox.Show(Err.Message);
                    }
                    catch (OracleException Err)
                    {
                        MessageBox.Show(Err.Message);
                    }
                    catch (System.Exception Err)
                    {
                        MessageBox.Show(Err.Message);
                    }
                    break;
            }
            // Reached when the database type matches no case, or after an exception in the Oracle
            // branch has been shown.
            return null;
        }

        /// <summary>
        /// Reads sSelectString, whose one parameter stands as {0}sParamName ("@" marker, ":" for
        /// ORACLE), with the value oWert over a connection from GlobaleVariablen.sConnectionString.
        /// </summary>
        public DataTable GetDataTable(string sSelectString, string sParamName, object oWert)
        {
            // Oracle names parameters with a colon; the other two providers use "@".
            string sMarke = GlobaleVariablen.SqlDatenbankTyp == "ORACLE" ? ":" : "@";
            IDbConnection Conn = GetConnectionObj();
            try
            {
                Conn.ConnectionString = GlobaleVariablen.sConnectionString;
                Conn.Open();
                IDbCommand Cmd = Conn.CreateCommand();
                // The marker replaces {0}. For example, "SELECT * FROM T WHERE ID = {0}ID" becomes
                // "... = @ID" for MSSQL and "... = :ID" for ORACLE. Any other literal brace in
                // sSelectString must be doubled, or string.Format throws FormatException.
                Cmd.CommandText = string.Format(sSelectString, sMarke);
                IDbDataParameter P = Cmd.CreateParameter();
                // With "ID", the parameter is named "@ID" for MSSQL and MySQL but plain "ID" for
                // Oracle, where the colon belongs only in the command text.
                P.ParameterName = sMarke == "@" ? "@" + sParamName : sParamName;
                P.Value = oWert;
                Cmd.Parameters.Add(P);
                DataTable T = new DataTable();
                // Load consumes every row through the reader before returning. Exceptions from
                // opening or executing are not caught here; they reach the caller once the finally
                // block has closed the connection.
                T.Load(Cmd.ExecuteReader());
                return T;
            }
            finally
            {
                Conn.Close();
            }
        }

        /// <summary>
        /// Despite its name, returns a single DataTable named sDataTableName. It returns null when
        /// the database type matches none of the three cases.
        /// </summary>
        public DataTable GetDataSet(string sSelectString, string sDataTableName)
        {
            SqlDataAdapter SQLAdapter = null;
            MySqlDataAdapter MYSQLAdapter = null;
            OracleDataAdapter ORACLEAdapter = null;
            DataTable DataTable1 = null;
            if (GlobaleVariablen.SqlDatenbankTyp == "MSSQL")
            {
                SqlConnection SQLConnection = new SqlConnection(GlobaleVariablen.sConnectionString);
                SQLAdapter = new SqlDataAdapter(sSelectString, SQLConnection);
                DataTable1 = new DataTable(sDataTableName);
                try
                {
                    SQLConnection.Open();
                    // The connection is opened explicitly, so Fill leaves it open; the finally
                    // block closes it whether Fill succeeds or throws.
                    SQLAdapter.Fill(DataTable1);
                }
                catch (SqlException Err)
                {
                    // Only SqlException is caught; other exceptions, such as a malformed
                    // connection string, reach the caller. On a provider error the returned
                    // table may be empty or partly filled.
                    MessageBox.Show(Err.Message);
                }
                finally
                {
                    SQLConnection.Close();
                }
            }
            if (GlobaleVariablen.SqlDatenbankTyp == "MYSQL")
            {
                MySqlConnection MYSQLConnection = new MySqlConnection(GlobaleVariablen.sConnectionString);
                MYSQLAdapter = new MySqlDataAdapter(sSelectString, MYSQLConnection);
                DataTable1 = new DataTable(sDataTableName);
                try
                {
                    MYSQLConnection.Open();
                    MYSQLAdapter.Fill(DataTable1);
                }
                catch (MySqlException Err)
                {
                    // Only MySqlException is shown here; other exceptions reach the caller after
                    // the connection is closed.
                    MessageBox.Show(Err.Message);
                }
                finally
                {
                    MYSQLConnection.Close();
                }
            }
            if (GlobaleVariablen.SqlDatenbankTyp == "ORACLE")
            {
                OracleConnection ORACLEConnection = new OracleConnection(GlobaleVariablen.sConnectionString);
                ORACLEAdapter = new OracleDataAdapter(sSelectString, ORACLEConnection);
                DataTable1 = new DataTable(sDataTableName);
                try
                {
                    ORACLEConnection.Open();
                    ORACLEAdapter.Fill(DataTable1);
                }
                catch (OracleException Err)
                {
                    // Only OracleException is shown here; other exceptions reach the caller after
                    // the connection is closed.
                    MessageBox.Show(Err.Message);
                }
                finally
                {
                    ORACLEConnection.Close();
                }
            }

            // Each of the three branches replaces DataTable1 with a new table only when its type
            // matches, so at most one branch fills the returned table.
            return DataTable1;
        }

    }

}

/*
 * Reads and writes application parameters, print-queue rows, document links and per-user registry
 * settings, and formats values as SQL literals for the three supported database types. Parameter
 * getters take a connection from xSQL.GetConnectionObj, give it
 * GlobaleVariablen.sConnectionString, open it, run one query through xSQL.OpenQry and close it in
 * a finally block, returning the caller's default when anything fails. Writers build the full
 * statement text with the GetSQL* helpers and pick SqlClient, MySQL or OracleClient classes by
 * GlobaleVariablen.SqlDatenbankTyp ("MSSQL", "MYSQL" or "ORACLE"). GlobaleVariablen's connection
 * string, database type and user short name must be set before any database method runs. Errors
 * are shown in message boxes rather than thrown, and registry getters fall back to a default on
 * any missing or unreadable value.
 */
namespace CRRUN12.xBib
{
	#region Using

	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.OleDb;
	using System.Data.Odbc;
	using System.Data.OracleClient;
	using MySql.Data.MySqlClient;
	using System.Text;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using Microsoft.VisualBasic;

	#endregion

	internal class Biblio
	{
		#region Registry-Konstanten

		private const string RegKeyName = @"Software\Belsafen\CRRUN12\"; //für globale Einstellungen
		private const string RegKeyNamePersonal = @"Software\Belsafen\CRRUN12Personal\"; //für lokale Einstellungen pro User

		private const string RegValueNameLastUser = "LastUser";
		private const string RegValueNameLastPasswort = "LastPassword";
		private const string RegValueNameLastAuftrNr = "LastAuftr";

		private const string RegValueDatenbanktyp = "Datenbanktyp";
		private const string RegValueServer = "SQLServer";
		private const string RegValueDatabase = "SQLDatabase";
		private const string RegValueIntegratedSecurity = "SQLSecurity";
		private const string RegValueUserID = "SQLUser";
		private const string RegValuePassword = "SQLPassword";

		#endregion

		/// <summary>
		/// Each parameter getter overwrites these two fields with its own connection and reader, so
		/// between calls they hold the objects of the most recent call.
		/// </summary>
		private IDbConnection _IDbConnection;
		private IDataReader _IDataReader;
		private DataSet _dataSet = new DataSet();

		public Biblio()
		{
		}

		#region Parameter

		/// <summary>
		/// Returns true only when the reader from xSQL.OpenQry gives a PARAMNAME for the name and
		/// variant. It returns false if the connection cannot be opened, no name matches, or
		/// reading the column throws.
		/// </summary>
		public bool CheckParam(string sParamName, string sParamVariante)
		{
			xSQL xsql = new xSQL();

			_IDbConnection = xsql.GetConnectionObj();
			_IDbConnection.ConnectionString = GlobaleVariablen.sConnectionString;
			try
			{
				_IDbConnection.Open();
			}
			catch (Exception exp)
			{
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}

			if (_IDbConnection.State == ConnectionState.Open)
			{
				// The SQL filter ignores case because both the column and the argument are
				// upper-cased. QuoteSQLText doubles any single quotes, so a name such as O'X
				// becomes the literal 'O''X'.
				_IDataReader = xsql.OpenQry(_IDbConnection, "SELECT PARAMNAME,PARAMVARIANTE FROM gevparam where UPPER(PARAMNAME)=" + QuoteSQLText(sParamName.ToUpper()) + " and UPPER(PARAMVARIANTE)=" + QuoteSQLText(sParamVariante.ToUpper()));
				try
				{
					// This comparison is case-sensitive, unlike the query. A stored name "Abc"
					// checked with sParamName "ABC" is found by the query but still gives false
					// here.
					if (_IDataReader.GetString(_IDataReader.GetOrdinal("PARAMNAME")) == sParamName)
					{
						return true;
					}
				}
				catch
				{
					return false;
				}
				finally
				{
					// The finally block also runs on the return-true path, so the connection is
					// closed on every path once it has been opened.
					_IDbConnection.Close();
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the text column PARAMTEXT1 for a name and variant. Every failure, whether opening,
		/// querying or reading, shows the exception message and then falls through to sDefault.
		/// </summary>
		public string GetParamText1(string sParamName, string sParamVariante, string sDefault)
		{
			xSQL xsql = new xSQL();

			_IDbConnection = xsql.GetConnectionObj();
			_IDbConnection.ConnectionString = GlobaleVariablen.sConnectionString;
			try
			{
				_IDbConnection.Open();
			}
			catch (SqlException exp)
			{
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}
			catch (MySqlException exp)
			{
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}
			catch (OracleException exp)
			{
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}
			catch (Exception exp)
			{
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}


			// When the open failed, the user sees both the exception text from above and this
			// message before sDefault is returned.
			if (_IDbConnection.State == ConnectionState.Open)
			{
				try
				{
					_IDataReader = xsql.OpenQry(_IDbConnection, "SELECT PARAMTEXT1 FROM gevparam where UPPER(PARAMNAME)=" + QuoteSQLText(sParamName.ToUpper()) + " and UPPER(PARAMVARIANTE)=" + QuoteSQLText(sParamVariante.ToUpper()));
				}
				catch (SqlException exp)
				{
					System.Windows.Forms.MessageBox.Show(exp.Message);
				}
				catch (MySqlException exp)
				{
					System.Windows.Forms.MessageBox.Show(exp.Message);
				}
				catch (OracleException exp)
				{
					System.Windows.Forms.MessageBox.Show(exp.Message);
				}
				catch (Exception exp)
				{
					System.Windows.Forms.MessageBox.Show(exp.Message);
				}

				try
				{
					// A NULL in PARAMTEXT1 or a missing row makes GetString throw. The message box
					// then appears and the method returns sDefault instead of an empty string.
					return _IDataReader.GetString(_IDataReader.GetOrdinal("PARAMTEXT1"));
				}
				catch (SqlException exp)
				{
					System.Windows.Forms.MessageBox.Show(exp.Message);
				}
				catch (MySqlException exp)
				{
					System.Windows.Forms.MessageBox.Show(exp.Message);
				}
				catch (OracleException exp)
				{
					System.Windows.Forms.MessageBox.Show(exp.Message);
				}
				catch (Exception exp)
				{
					System.Windows.Forms.MessageBox.Show(exp.Message);
				}
				finally
				{
					_IDbConnection.Close();
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("Connection konnte nicht erstellt werden.");
			}
			return sDefault;
		}

		/// <summary>
		/// Reads PARAMTEXT from the separate table gevparamtext, where the variant is stored in
		/// KENNZ1. Any read failure returns sDefault silently, without a message box.
		/// </summary>
		public string GetParamText(string sParamName, string sParamVariante, string sDefault)
		{
			xSQL xsql = new xSQL();
			string strQry = "SELECT PARAMTEXT FROM gevparamtext where UPPER(PARAMNAME)=" + QuoteSQLText(sParamName.ToUpper());
			// An empty variant drops the KENNZ1 filter, so the text of whichever matching row the
			// reader yields is returned. sParamVariante must not be null, because Length would
			// throw before any connection is made.
			if (sParamVariante.Length > 0)
			{
				strQry += " and UPPER(KENNZ1)=" + QuoteSQLText(sParamVariante.ToUpper());
			}

			_IDbConnection = xsql.GetConnectionObj();
			_IDbConnection.ConnectionString = GlobaleVariablen.sConnectionString;
			try
			{
				_IDbConnection.Open();
			}
			catch (Exception exp)
			{
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}

			if (_IDbConnection.State == ConnectionState.Open)
			{
				_IDataReader = xsql.OpenQry(_IDbConnection, strQry);
				try
				{
					return _IDataReader.GetString(_IDataReader.GetOrdinal("PARAMTEXT"));
				}
				catch
				{
					return sDefault;
				}
				finally
				{
					_IDbConnection.Close();
				}
			}

			return sDefault;
		}

		/// <summary>
		/// Reads the integer column PARAMINT1 for a name and variant with the same open, query and
		/// close sequence as the text getters.
		/// </summary>
		public int GetParamInt1(string sParamName, string sParamVariante, int iDefault)
		{
			xSQL xsql = new xSQL();

			_IDbConnection = xsql.GetConnectionObj();
			_IDbConnection.ConnectionString = GlobaleVariablen.sConnectionString;
			try
			{
				_IDbConnection.Open();
			}
			catch (Exception exp)
			{
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}

			if (_IDbConnection.State == ConnectionState.Open)
			{
				_IDataReader = xsql.OpenQry(_IDbConnection, "SELECT PARAMINT1 FROM gevparam where UPPER(PARAMNAME)=" + QuoteSQLText(sParamName.ToUpper()) + " and UPPER(PARAMVARIANTE)=" + QuoteSQLText(sParamVariante.ToUpper()));
				try
				{
					// GetInt32 throws on a NULL column or a missing row, and the catch turns that
					// into iDefault without telling the user.
					return _IDataReader.GetInt32(_IDataReader.GetOrdinal("PARAMINT1"));
				}
				catch
				{
					return iDefault;
				}
				finally
				{
					_IDbConnection.Close();
				}
			}
			return iDefault;
		}

		/// <summary>
		/// Same flow as GetParamInt1, but it reads PARAMINT2.
		/// </summary>
		public int GetParamInt2(string sParamName, string sParamVariante, int iDefault)
		{
			xSQL xsql = new xSQL();

			_IDbConnection = xsql.GetConnectionObj();
			_IDbConnection.ConnectionString = GlobaleVariablen.sConnectionString;
			try
			{
				_IDbConnection.Open();
			}
			catch (Exception exp)
			{
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}

			if (_IDbConnection.State == ConnectionState.Open)
			{
				_IDataReader = xsql.OpenQry(_IDbConnection, "SELECT PARAMINT2 FROM gevparam where UPPER(PARAMNAME)=" + QuoteSQLText(sParamName.ToUpper()) + " and UPPER(PARAMVARIANTE)=" + QuoteSQLText(sParamVariante.ToUpper()));
				try
				{
					return _IDataReader.GetInt32(_IDataReader.GetOrdinal("PARAMINT2"));
				}
				catch
				{
					return iDefault;
				}
				finally
				{
					_IDbConnection.Close();
				}
			}
			return iDefault;
		}

		/// <summary>
		/// Same flow as GetParamInt1, but it reads PARAMINT3.
		/// </summary>
		public int GetParamInt3(string sParamName, string sParamVariante, int iDefault)
		{
			xSQL xsql = new xSQL();
			_IDbConnection = xsql.GetConnectionObj();
			_IDbConnection.ConnectionString = GlobaleVariablen.sConnectionString;
			try
			{
				_IDbConnection.Open();
			}
			catch (Exception exp)
			{
				System.Windows.Forms.MessageBox.Show(exp.Message);
			}

			if (_IDbConnection.State == ConnectionState.Open)
			{
				_IDataReader = xsql.OpenQry(_IDbConnection, "SELECT PARAMINT3 FROM gevparam where UPPER(PARAMNAME)=" + QuoteSQLText(sParamName.ToUpper()) + " and UPPER(PARAMVARIANTE)=" + QuoteSQLText(sParamVariante.ToUpper()));
				try
				{
					return _IDataReader.GetInt32(_IDataReader.GetOrdinal("PARAMINT3"));
				}
				catch
				{
					return iDefault;
				}
				finally
				{
					_IDbConnection.Close();
				}
			}
			return iDefault;
		}

		/// <summary>
		/// Updates PARAMINT1 of an existing gevparam row. It never inserts a row, so it is paired
		/// with parameters that already exist.
		/// </summary>
		public bool SetParamInt1(string sParamName, string sParamVariante, int iWert)
		{
			// GetSQLString trims the quoted text while the getters' QuoteSQLText does not. A name
			// " ABC " matches 'ABC' here but ' ABC ' when it is read back.
			string sqlStmt = "UPDATE gevparam set PARAMINT1=" +GetSQLInt(iWert) +
			                 " where UPPER(PARAMNAME)=" + GetSQLString(sParamName.ToUpper()) +
			                 " and UPPER(PARAMVARIANTE)=" + GetSQLString(sParamVariante.ToUpper());

			switch (GlobaleVariablen.SqlDatenbankTyp)
			{
				case "MSSQL":
				{
					SqlCommand sqlCommand = new SqlCommand();
					SqlConnection sqlConnection = new SqlConnection(GlobaleVariablen.sConnectionString);
					try
					{
						sqlCommand.Connection = sqlConnection;
						sqlCommand.CommandText = sqlStmt;
						sqlConnection.Open();
						sqlCommand.ExecuteNonQuery();
						// True means the statement ran without an exception. The affected-row
						// count is ignored, so an UPDATE that matches no row also returns true.
						return true;
					}
					catch (SqlException exp)
					{
						System.Windows.Forms.MessageBox.Show("Fehler beim Eintrag Parameter '" + sParamName + "/" + sParamVariante + "'\n" + exp.Message );
						return false;
					}
					catch (Exception exp)
					{
						System.Windows.Forms.MessageBox.Show(exp.Message);
						return false;
					}
					finally
					{
						sqlConnection.Close();
					}
				}
				case "MYSQL":
				{
					MySqlCommand mySqlCommand = new MySqlCommand();
					MySqlConnection mySqlConnection = new MySqlConnection(GlobaleVariablen.sConnectionString);
					try
					{
						mySqlCommand.Connection = mySqlConnection;
						mySqlCommand.CommandText = sqlStmt;
						mySqlConnection.Open();
						mySqlCommand.ExecuteNonQuery();
						return true;
					}
					catch (MySqlException exp)
					{
						System.Windows.Forms.MessageBox.Show("Fehler beim Eintrag Parameter '" + sParamName + "/" + sParamVariante + "'\n" + exp.Message);
						return false;
					}
					catch (Exception exp)
					{
						System.Windows.Forms.MessageBox.Show(exp.Message);
						return false;
					}
					finally
					{
						mySqlConnection.Close();
					}
				}
				case "ORACLE":
				{
					OracleCommand oracleCommand = new OracleCommand();
					OracleConnection oracleConnection = new OracleConnection(GlobaleVariablen.sConnectionString);
					try
					{
						oracleCommand.Connection = oracleConnection;
						oracleCommand.CommandText = sqlStmt;
						oracleConnection.Open();
						oracleCommand.ExecuteNonQuery();
						return true;
					}
					catch (OracleException exp)
					{
						System.Windows.Forms.MessageBox.Show("Fehler beim Eintrag Parameter '" + sParamName + "/" + sParamVariante + "'\n"  + exp.Message);
						return false;
					}
					catch (Exception exp)
					{
						System.Windows.Forms.MessageBox.Show(exp.Message);
						return false;
					}
					finally
					{
						oracleConnection.Close();
					}
				}
			}
			// Reached only when SqlDatenbankTyp is none of the three known values, in which case
			// nothing is written.
			return false;
		}
		#endregion Parameter

		/// <summary>
		/// Queues a print job by inserting its number, print kind and the current user's short name
		/// into PRINTJOBS, then confirms to the user. With an unknown database type the method does
		/// nothing and shows nothing.
		/// </summary>
		public void SchreibeDruckWarteSchlange(int iNummer, int iPrintArt)
		{
			string sqlStmt = "INSERT INTO PRINTJOBS (NUMMER,PRINTART,EINGANGSUSER) values (" + GetSQLInt(iNummer) + "," + GetSQLInt(iPrintArt) + "," + GetSQLString(GlobaleVariablen.sUserKurzname) + ")";
			if (GlobaleVariablen.SqlDatenbankTyp == "MSSQL")
			{
				SqlCommand sqlCommand = new SqlCommand();
				SqlConnection sqlConnection = new SqlConnection(GlobaleVariablen.sConnectionString);
				try
				{
					sqlCommand.Connection = sqlConnection;
					sqlCommand.CommandText = sqlStmt;
					sqlConnection.Open();
					sqlCommand.ExecuteNonQuery();

					// ShowMessage strips the <b> and <br> markers before display, so the user sees
					// the sentence as plain text.
					this.ShowMessage("Der Druckauftrag wurde mit der Nummer <b>" + iNummer.ToString() + "</b> in die Druckwarteschlange eingetragen."
						+ "<br><br>Wenn ein Druckservice eingerichtet ist, wird dieser ihn drucken.", 10);
				}
				catch (SqlException exp)
				{
					System.Windows.Forms.MessageBox.Show("SQL-Fehler beim Eintrag in die Druckwarteschlange:\n" + exp.Message);
				}
				catch (Exception exp)
				{
					System.Windows.Forms.MessageBox.Show("Allgemeiner Fehler beim Eintrag in die Druckwarteschlange:\n" + exp.Message);
				}
				finally
				{
					sqlConnection.Close();
				}
			}
			if (GlobaleVariablen.SqlDatenbankTyp == "MYSQL")
			{
				MySqlCommand mySqlCommand = new MySqlCommand();
				MySqlConnection mySqlConnection = new MySqlConnection(GlobaleVariablen.sConnectionString);
				try
				{
					mySqlCommand.Connection = mySqlConnection;
					mySqlCommand.CommandText = sqlStmt;
					mySqlConnection.Open();
					mySqlCommand.ExecuteNonQuery();

					this.ShowMessage("Der Druckauftrag wurde mit der Nummer <b>" + iNummer.ToString() + "</b> in die Druckwarteschlange eingetragen."
						+ "<br><br>Wenn ein Druckservice eingerichtet ist, wird dieser ihn drucken.", 10);
				}
				catch (MySqlException exp)
				{
					System.Windows.Forms.MessageBox.Show("SQL-Fehler beim Eintrag in die Druckwarteschlange:\n" + exp.Message);
				}
				catch (Exception exp)
				{
					System.Windows.Forms.MessageBox.Show("Allgemeiner Fehler beim Eintrag in die Druckwarteschlange:\n" + exp.Message);
				}
				finally
				{
					mySqlConnection.Close();
				}
			}
			if (GlobaleVariablen.SqlDatenbankTyp == "ORACLE")
			{
				OracleCommand oracleCommand = new OracleCommand();
				OracleConnection oracleConnection = new OracleConnection(GlobaleVariablen.sConnectionString);
				try
				{
					oracleCommand.Connection = oracleConnection;
					oracleCommand.CommandText = sqlStmt;
					oracleConnection.Open();
					oracleCommand.ExecuteNonQuery();

					this.ShowMessage("Der Druckauftrag wurde mit der Nummer <b>" + iNummer.ToString() + "</b> in die Druckwarteschlange eingetragen."
						+ "<br><br>Wenn ein Druckservice eingerichtet ist, wird dieser ihn drucken.", 10);
				}
				catch (OracleException exp)
				{
					System.Windows.Forms.MessageBox.Show("SQL-Fehler beim Eintrag in die Druckwarteschlange:\n" + exp.Message);
				}
				catch (Exception exp)
				{
					System.Windows.Forms.MessageBox.Show("Allgemeiner Fehler beim Eintrag in die Druckwarteschlange:\n" + exp.Message);
				}
				finally
				{
					oracleConnection.Close();
				}
			}
		}

		/// <summary>
		/// Inserts one row into the dokument table that links a file path and name to an address,
		/// order, invoice, purchase order and other reference numbers. ERFDATUM is set to today and
		/// ERFUSER to strKurzname.
		/// </summary>
		public void SchreibeDokumentVerkn(int iAdrNr
		                                  , string sAdrKurzname
		                                  , int iBezugFormular
		                                  , int iDokArt
		                                  , int iAuftrNr
		                                  , int iRechNr
		                                  , int iBestNr
		                                  , int iD_BEZUG_FER_TABKALK_KO
		                                  , int iD_BEZUG_KOTRNR
		                                  , string sDirectoryName
		                                  , string sFileName
		                                  , string sBetreff
		                                  , string sBem
		                                  , string strKurzname
		                                  , int iD_BEZUG_REPAUFTRNR)
		{
			// The VALUES list must follow this column order exactly. For example,
			// iD_BEZUG_REPAUFTRNR comes last among the integers because D_BEZUG_REPAUFTRNR is the
			// last reference column listed.
			string sqlStmt = "INSERT INTO dokument(D_BEZUG_ADRNR,D_EMPF_KURZNAME,D_BEZUG_FORMULAR,D_DOKUMENTENART"
			                 + ",D_BEZUG_AUFTRNR,D_BEZUG_RECHNNR,D_BEZUG_BESTELLNR,D_BEZUG_FER_TABKALK_KO,D_BEZUG_KOTRNR,D_BEZUG_REPAUFTRNR"
			                 + ",D_PFAD,D_DATEINAME,D_BETREFF"
			                 + ",D_BEMERKUNG"
			                 + ",ERFDATUM"
			                 + ",ERFUSER"
			                 + ") VALUES ( "
			                 + GetSQLInt(iAdrNr) + "," + GetSQLString(sAdrKurzname) + "," + GetSQLInt(iBezugFormular) + "," + GetSQLInt(iDokArt)
			                 + "," + GetSQLInt(iAuftrNr) + "," + GetSQLInt(iRechNr) + "," + GetSQLInt(iBestNr) + "," + GetSQLInt(iD_BEZUG_FER_TABKALK_KO) + "," + GetSQLInt(iD_BEZUG_KOTRNR) + "," + GetSQLInt(iD_BEZUG_REPAUFTRNR)
			                 + "," + GetSQLString(sDirectoryName) + "," + GetSQLString(sFileName) + "," + GetSQLString(sBetreff)
			                 + "," + GetSQLString(sBem)
			                 + "," + GetSQLDate(System.DateTime.Today)
			                 + "," + GetSQLString(strKurzname)
			                 + " )";

			if (GlobaleVariablen.SqlDatenbankTyp == "MSSQL")
			{
				SqlCommand sqlCommand = new SqlCommand();
				SqlConnection sqlConnection = new SqlConnection(GlobaleVariablen.sConnectionString);
				try
				{
					sqlCommand.Connection = sqlConnection;
					// GetSQLDate writes dates as dd.MM.yyyy for SQL Server, so the session is
					// switched to day-month-year order on this same connection before the INSERT
					// runs.
					sqlCommand.CommandText = "SET DATEFORMAT dmy";
					sqlConnection.Open();
					sqlCommand.ExecuteNonQuery();
					sqlCommand.CommandText = sqlStmt;
					sqlCommand.ExecuteNonQuery();
				}
				catch (SqlException exp)
				{
					System.Windows.Forms.MessageBox.Show("SQL-Fehler:\n" + exp.Message);
				}
				catch (Exception exp)
				{
					System.Windows.Forms.MessageBox.Show("Allgemeiner Fehler:\n" + exp.Message);
				}
				finally
				{
					sqlConnection.Close();
				}
			}
			if (GlobaleVariablen.SqlDatenbankTyp == "MYSQL")
			{
				MySqlCommand mySqlCommand = new MySqlCommand();
				MySqlConnection mySqlConnection = new MySqlConnection(GlobaleVariablen.sConnectionString);
				try
				{
					mySqlCommand.Connection = mySqlConnection;
					mySqlCommand.CommandText = sqlStmt;
					mySqlConnection.Open();
					mySqlCommand.ExecuteNonQuery();
				}
				catch (MySqlException exp)
				{
					// The MySQL and Oracle branches also show the full statement text in the error
					// message, which the SQL Server branch does not.
					System.Windows.Forms.MessageBox.Show("mySQL-Fehler:\n" + exp.Message + ":\n" + sqlStmt);
				}
				catch (Exception exp)
				{
					System.Windows.Forms.MessageBox.Show("Allgemeiner Fehler:\n" + exp.Message);
				}
				finally
				{
					mySqlConnection.Close();
				}
			}
			if (GlobaleVariablen.SqlDatenbankTyp == "ORACLE")
			{
				OracleCommand oracleCommand = new OracleCommand();
				OracleConnection oracleConnection = new OracleConnection(GlobaleVariablen.sConnectionString);
				try
				{
					oracleCommand.Connection = oracleConnection;
					oracleCommand.CommandText = sqlStmt;
					oracleConnection.Open();
					oracleCommand.ExecuteNonQuery();
				}
				catch (OracleException exp)
				{
					System.Windows.Forms.MessageBox.Show("Oracle-Fehler:\n" + exp.Message + ":\n" + sqlStmt);
				}
				catch (Exception exp)
				{
					System.Windows.Forms.MessageBox.Show("Allgemeiner Fehler:\n" + exp.Message);
				}
				finally
				{
					oracleConnection.Close();
				}
			}
		}

		#region Registry

		/// <summary>
		/// Reads a string value below the global settings root in HKEY_CURRENT_USER. A missing key,
		/// a missing value, an empty string or a non-string value (the cast throws) all give
		/// sDefault.
		/// </summary>
		public string GetRegistryString(string sSubKey, string sValueName, string sDefault)
		{
			string strRetVal = "";
			RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyName + sSubKey);

			if (key == null)
			{
				return sDefault;
			}
			else
			{
				try
				{
					// A DWORD stored by SetRegistryInt fails this cast and so reads back as
					// sDefault, not as its number text.
					strRetVal = (string)key.GetValue(sValueName);
					if (strRetVal == "")
					{
						strRetVal = sDefault;
					}
					if (strRetVal == null)
					{
						strRetVal = sDefault;
					}
				}

				catch (Exception)
				{
					strRetVal = sDefault;
				}

				key.Close();
			}
			return strRetVal;
		}

		/// <summary>
		/// Same as the overload above, but the caller supplies the root path. It is joined to
		/// sSubKey without a separator, so the root must end with a backslash.
		/// </summary>
		public string GetRegistryString(string sRegKeyName, string sSubKey, string sValueName, string sDefault)
		{
			string strRetVal = "";
			RegistryKey key = Registry.CurrentUser.OpenSubKey(sRegKeyName + sSubKey);

			if (key == null)
			{
				return sDefault;
			}
			else
			{
				try
				{
					strRetVal = (string)key.GetValue(sValueName);
					if (strRetVal == "")
					{
						strRetVal = sDefault;
					}
					if (strRetVal == null)
					{
						strRetVal = sDefault;
					}
				}

				catch (Exception)
				{
					strRetVal = sDefault;
				}

				key.Close();
			}
			return strRetVal;
		}

		/// <summary>
		/// CreateSubKey opens the key for writing and creates any missing path levels, so the first
		/// save of a setting needs no setup step.
		/// </summary>
		public void SetRegistryString(string sSubKey, string sValueName, string sValue)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKeyName + sSubKey);

			if (key == null)
			{
				System.Windows.Forms.MessageBox.Show("Registry konnte nicht geöffnet werden!");
				return;
			}
			key.SetValue(sValueName, sValue);
			key.Close();
		}

		public string GetRegistryStringPersonal(string sSubKey, string sValueName, string sDefault)
		{
			string strRetVal = "";
			RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyNamePersonal + sSubKey);

			if (key == null)
			{
				return sDefault;
			}
			else
			{
				try
				{
					strRetVal = (string)key.GetValue(sValueName);
					if (strRetVal == "")
					{
						strRetVal = sDefault;
					}
					if (strRetVal == null)
					{
						strRetVal = sDefault;
					}
				}

				catch (Exception)
				{
					strRetVal = sDefault;
				}

				key.Close();
			}
			return strRetVal;
		}

		public void SetRegistryStringPersonal(string sSubKey, string sValueName, string sValue)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKeyNamePersonal + sSubKey);

			if (key == null)
			{
				System.Windows.Forms.MessageBox.Show("Registry konnte nicht geöffnet werden!");
				return;
			}
			key.SetValue(sValueName, sValue);
			key.Close();
		}

		/// <summary>
		/// Deletes a whole key tree one level above RegKeyName, so sSubKey must begin with the
		/// application's own key name. Errors, including a key that does not exist, are ignored.
		/// </summary>
		public void DeleteRegistryString(string sSubKey)
		{
			try
			{
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\Belsafen\" + sSubKey);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Deletes sRegKeyName + sSubKey and all its subkeys, ignoring every error.
		/// </summary>
		public void DeleteRegistryString(string sRegKeyName, string sSubKey)
		{
			try
			{
				Registry.CurrentUser.DeleteSubKeyTree(sRegKeyName + sSubKey);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Values written by SetRegistryBool are stored as the text "True" or "False", so they come
		/// back unchanged through this string check.
		/// </summary>
		public bool GetRegistryBool(string sSubKey, string sValueName, bool bDefault)
		{
			bool bRetVal = false;
			RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyName + sSubKey);
			string sRet;

			if (key == null)
			{
				return bDefault;
			}
			else
			{
				try
				{
					// Only the exact text "False" gives false. Any other stored value gives true.
					// bDefault is used when the key or the value is missing or the read throws.
					sRet = (string)key.GetValue(sValueName);
					if (sRet == null)
					{
						bRetVal = bDefault;
					}
					else if (sRet == "False")
					{
						bRetVal = false;
					}
					else
					{
						bRetVal = true;
					}
				}
				catch (Exception)
				{
					bRetVal = bDefault;
				}
				key.Close();
			}
			return bRetVal;
		}

		/// <summary>
		/// RegistryKey.SetValue stores a bool as its string form, "True" or "False", which is the
		/// form GetRegistryBool compares against.
		/// </summary>
		public void SetRegistryBool(string sSubKey, string sValueName, bool bValue)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKeyName + sSubKey);

			if (key == null)
			{
				System.Windows.Forms.MessageBox.Show("Registry konnte nicht geöffnet werden!");
				return;
			}
			key.SetValue(sValueName, bValue);
			key.Close();
		}

		/// <summary>
		/// Reads a DWORD below the global settings root and falls back to iDefault when the key is
		/// missing.
		/// </summary>
		public int GetRegistryInt(string sSubKey, string sValueName, int iDefault)
		{
			int iRetVal = 0;
			RegistryKey key = Registry.CurrentUser.OpenSubKey(RegKeyName + sSubKey);

			if (key == null)
			{
				return iDefault;
			}
			else
			{
				try
				{
					// Unboxing succeeds only for a DWORD value. A missing value (null) or a string
					// such as "50" throws and gives iDefault.
					iRetVal = (int)key.GetValue(sValueName);
				}
				catch (Exception)
				{
					iRetVal = iDefault;
				}
				key.Close();
			}
			return iRetVal;
		}

		/// <summary>
		/// An int passed to SetValue is stored as a DWORD, which is the type GetRegistryInt can
		/// unbox.
		/// </summary>
		public void SetRegistryInt(string sSubKey, string sValueName, int iValue)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(RegKeyName + sSubKey);

			if (key == null)
			{
				System.Windows.Forms.MessageBox.Show("Registry konnte nicht geöffnet werden!");
				return;
			}
			key.SetValue(sValueName, iValue);
			key.Close();
		}

		#endregion Registry


		/// <summary>
		/// Turns text into a quoted SQL literal. Null becomes '', MySQL gets its backslashes
		/// doubled, and single quotes are doubled for every database type.
		/// </summary>
		public string GetSQLString(string sText)
		{
			string sReturn = "";
			if (sText == null)
			{
				sText = "";
			}
			if (GlobaleVariablen.SqlDatenbankTyp == "MYSQL")
			{
				sText = sText.Replace("\\", "\\\\");
			}
			sText = sText.Replace("'", "''");
			// Trimming after escaping removes only outer whitespace, so "O'Neil " becomes
			// 'O''Neil'.
			sReturn = "'" + sText.Trim() + "'";

			return sReturn;
		}

		/// <summary>
		/// Same as GetSQLString, but the text is cut to iMaxLen characters first, and a value of
		/// zero or less means no limit.
		/// </summary>
		public string GetSQLString(string sText, int iMaxLen)
		{
			string sReturn = "";
			if (sText == null)
			{
				sText = "";
			}
			// The cut applies to the raw text, so the escaped literal can be longer. "abc'def"
			// with 4 becomes "abc'" and then 'abc'''.
			if ((sText.Length > iMaxLen) && (iMaxLen > 0))
			{
				sText = sText.Substring(0, iMaxLen);
			}
			if (GlobaleVariablen.SqlDatenbankTyp == "MYSQL")
			{
				sText = sText.Replace("\\", "\\\\");
			}
			sText = sText.Replace("'", "''");
			sReturn = "'" + sText.Trim() + "'";

			return sReturn;
		}

		/// <summary>
		/// Quotes text the way GetSQLString does but keeps leading and trailing spaces. The
		/// parameter getters use it for their WHERE values.
		/// </summary>
		private string QuoteSQLText(string sText)
		{
			if (sText == null)
			{
				sText = "";
			}
			if (GlobaleVariablen.SqlDatenbankTyp == "MYSQL")
			{
				sText = sText.Replace("\\", "\\\\");
			}
			return "'" + sText.Replace("'", "''") + "'";
		}

		public string GetSQLInt(int iWert)
		{
			string sReturn = "";
			try
			{
				sReturn = iWert.ToString();
			}
			catch
			{
				sReturn = "0";
			}

			return sReturn;
		}

		/// <summary>
		/// The invariant culture always writes a dot as the decimal separator, so 1234.5 gives
		/// "1234.5" even where the current culture would write "1234,5".
		/// </summary>
		public string GetSQLFloat(double fWert)
		{
			string sReturn = "0";
			try
			{
				sReturn = fWert.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				sReturn = "0";
			}

			return sReturn;
		}

		public string GetSQLDate(System.DateTime dDatum)
		{
			string sReturn;
			// Any year before 1900, such as DateTime.MinValue, becomes an unquoted NULL literal.
			if (dDatum.Year < 1900)
			{
				sReturn = "NULL";
				return sReturn;
			}

			// MySQL gets year-first order and the other databases get day-month-year, which
			// SchreibeDokumentVerkn makes SQL Server accept with SET DATEFORMAT dmy. In a custom
			// format the slash stands for the current culture's date separator.
			if (GlobaleVariablen.SqlDatenbankTyp == "MYSQL")
				sReturn = "'" + dDatum.ToString("yyyy/MM/dd") + "'";
			else
				sReturn = "'" + dDatum.ToString("dd.MM.yyyy") + "'";
			return sReturn;
		}

		public string GetSQLAktuelleZeit()
		{
			// Gives the current time as hours and minutes on a 24-hour clock with a dot, so 14:05
			// becomes '14.05'.
			string sReturn = "'" + System.DateTime.Now.ToString("HH.mm") + "'";
			return sReturn;
		}

		/// <summary>
		/// Pads on the left with zeros up to iLaenge, so "42" with 5 gives "00042". Text already
		/// that long or longer is returned unchanged.
		/// </summary>
		public string SetzeVornullenInString(string sNummer, int iLaenge)
		{
			string sRetVal = sNummer;
			while (sRetVal.Length < iLaenge)
			{
				sRetVal = "0" + sRetVal;
			}
			return sRetVal;
		}

		/// <summary>
		/// Removes the &lt;br&gt;, &lt;b&gt; and &lt;/b&gt; markers and shows the rest in a modal
		/// message box.
		/// </summary>
		public void ShowMessage(string sMessage, int iDuration)
		{
			sMessage = sMessage.Replace("<br>", "");
			sMessage = sMessage.Replace("<b>", "");
			sMessage = sMessage.Replace("</b>", "");
			System.Windows.Forms.MessageBox.Show(sMessage);
		}

		/// <summary>
		/// Builds an identifier from at most the first five characters of the user short name,
		/// today's date as dd.MM.yyyy and "xxx". "ABCDEFG" gives "ABCDE" plus the ten-character
		/// date plus "xxx", for 18 characters.
		/// </summary>
		public string GetIDString()
		{
			string str;

			str = GlobaleVariablen.sUserKurzname.Substring(0, Math.Min(5, GlobaleVariablen.sUserKurzname.Length));
			str += System.DateTime.Now.ToString("dd.MM.yyyy");
			str += "xxx";

			return str;
		}

		/// <summary>
		/// Spaltenstrukturen eines DataGrid aus den Registry-Einträgen unter sRegistryString aufbauen
		/// </summary>
		public bool GetDataGridSpaltenStruktur(DataGridTableStyle ts, DataTable dt, DataGrid dasGrid, string sRegistryString)
		{
			bool bReturn = false;
			//Wert Feldname0 aus der Registry entnehmen
			if (GetRegistryString(sRegistryString, "Feldname0", "") != "")
			{
				//für alle Spalten in der Registry... Spaltenstruktur neu aufbauen.
				for (int i = 0; i < dt.Columns.Count; i++)
				{
					// One text-box column style is built for each column of dt, so the number of
					// columns read from the registry follows dt, not the number of stored entries.
					DataGridColumnStyle spalte = new DataGridTextBoxColumn();
					// A missing FeldnameN gives an empty mapping name, which binds the style to no
					// column of the table.
					spalte.MappingName = GetRegistryString(sRegistryString, "Feldname" + i.ToString(), "");
					// The header falls back to the field name, so a column without a TitelN entry
					// shows its field name.
					spalte.HeaderText = GetRegistryString(sRegistryString, "Titel" + i.ToString(), spalte.MappingName);
					// Widths are read as DWORDs, so a width saved as a string falls back to 50.
					spalte.Width = GetRegistryInt(sRegistryString, "Breite" + i.ToString(), 50);
					try
					{
						ts.GridColumnStyles.Add(spalte);
					}
					catch (Exception exp)
					{
						System.Windows.Forms.MessageBox.Show(exp.Message);
					}
				}
				bReturn = true;
				// The grid's existing table styles are replaced only when Feldname0 was found.
				// Otherwise the grid is left as it was and the method returns false.
				dasGrid.TableStyles.Clear();
				dasGrid.TableStyles.Add(ts);
			}
			return bReturn;
		}

		/// <summary>
		/// Counts column styles across all table styles in order and returns the running position
		/// of the first style whose mapping name matches exactly. It returns -1 when no style
		/// matches.
		/// </summary>
		public int GetDataGridSpaltenNummer(DataGrid DasGrid, string sFeldname)
		{
			int iSpalte = 0;
			foreach (DataGridTableStyle ts in DasGrid.TableStyles)
			{
				foreach (DataGridColumnStyle dgts in ts.GridColumnStyles)
				{
					if (dgts.MappingName == sFeldname)
					{
						// With several table styles the count carries on from one style to the
						// next, so the result is a position in the combined list rather than
						// within one table style.
						return iSpalte;
					}
					iSpalte++;
				}
			}
			return -1;
		}

		/// <summary>
		/// Each item must have at least as many subitems as the list view has columns, because
		/// SubItems is indexed up to the column count.
		/// </summary>
		public void CopyListViewToClipboard(ListView lv)
		{
			//Kopiert den Inhalt des ListView in den Clipboard

			// Erst die Header
			StringBuilder str = new StringBuilder();
			for (int spa = 0; spa < lv.Columns.Count; spa++)
			{
				str.Append(lv.Columns[spa].Text);
				str.Append("\t");
			}
			// Every header and row ends with "\r\n", and every cell, including the last, is
			// followed by a tab.
			str.Append("\r\n");

			// Dann der Inhalt
			for (int row = 0; row < lv.Items.Count; row++)
			{
				for (int col = 0; col < lv.Columns.Count; col++)
				{
					str.Append(lv.Items[row].SubItems[col].Text);
					str.Append("\t");
				}
				str.Append("\r\n");
			}

			// Replaces the clipboard content with the text, which can be pasted as a table into
			// programs that split on tabs and line breaks. The Windows Forms clipboard requires a
			// single-threaded apartment thread.
			Clipboard.SetText(str.ToString());
		}
	}
}

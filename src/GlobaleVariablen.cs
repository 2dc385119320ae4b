/*
 * Holds program-wide static values. Only the version is computed here, from the assembly version
 * when the class is first used; every other field starts empty or at 0 until other code assigns
 * it.
 */
namespace CRRUN12
{
	/// <summary>
	/// Programmweite Werte: Version, Programmtyp, Benutzer und die Datenbank-Anmeldung des Jobs.
	/// </summary>
	public static class GlobaleVariablen
	{
		public static string sProgVersion = typeof(GlobaleVariablen).Assembly.GetName().Version.ToString();
		public static int iProgrammTyp;
		public static string sUserKurzname = "";
		public static string sUserVorname = "";
		public static string sUserNachname = "";
		public static string SqlDatenbankTyp = "";
		public static string sSQLGetServerDate = "";
		public static string SqlAnmeldungServer = "";
		public static string SqlAnmeldungDatabase = "";
		public static string SqlAnmeldungUserID = "";
		public static string SqlAnmeldungPassword = "";
		public static string sConnectionString = "";
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using MySql.Data.MySqlClient;
using Xunit;

namespace CRRUN12.Tests
{
	/// <summary>
	/// Die Regeln, auf denen die Jobs ruhen: Zähler der Warteschlange, Verbindung, Auswahlformel, Tabellenanmeldung,
	/// Schacht, Empfängerverlauf, Signatur, Demo-Version, Biblio-Hilfen, Parameter und Fehlerpfade; verwandte Fälle je
	/// ein Test.
	/// </summary>
	public class RegelTests : TestBasis
	{
		// ---------- Warteschlange ----------

		[Fact]
		public void Warteschlange_BeginntNachErledigtUndZaehltBeimBeendenWeiter()
		{
			string rpt = Report("Table ADR");
			for (int n = 1; n <= 3; n++)
				DbJob(n, 4, rpt, "PDF/Name", Pdf(n));
			Zaehler("JOBNR_ERLEDIGT", "1");
			Starte();

			// Job 1 gilt als erledigt: nur 2 und 3 laufen, der Schlüssel von Job 1 bleibt unberührt
			Assert.False(File.Exists(Pdf(1)));
			Assert.True(File.Exists(Pdf(2)));
			Assert.True(File.Exists(Pdf(3)));
			Assert.True(Schluessel("CRRUN12_1"));
			Assert.False(Schluessel("CRRUN12_2"));
			Assert.Equal(new[] { "0", "0", "0" }, Zaehlerstand());
			Assert.Equal("1", Wert(@"CRRUN12\Ready", "Flag"));

			// Beenden eines Jobs, der nicht der letzte ist: ERLEDIGT und GELOESCHT = n, sein Schlüssel weg
			for (int n = 0; n <= 3; n++)
				Job(n, "Ausgabe/Ziel", "4");
			Zaehler("JOBNR_ERLEDIGT", "1");
			Registry("Ready", "Flag", "0");
			var f = new Form1(true);
			Rufe(f, "SetFlagDassVorgangBeendet", 2);
			Assert.Equal(new[] { "3", "2", "2" }, Zaehlerstand());
			Assert.False(Schluessel("CRRUN12_2"));
			Assert.True(Schluessel("CRRUN12_3"));
			Assert.Equal("1", Wert(@"CRRUN12\Ready", "Flag"));
		}

		[Fact]
		public void JobMitAusnahme_EineMeldungUndWarteschlangeEndet()
		{
			// PDF ohne Dateinamen: der Export wirft aus dem Job heraus bis in JobsVerarbeiten. Ohne das break dort liefe
			// derselbe Job (Schlüssel schon gelöscht) noch einmal: zweite Meldung "keine Verbindung", ERLEDIGT bliebe 1.
			DbJob(1, 4, Report("Table ADR"));
			StarteBegrenzt();

			Assert.Single(Meldungen);
			Assert.Equal(new[] { "0", "0", "0" }, Zaehlerstand());
			Assert.False(Schluessel("CRRUN12_1"));
			Assert.Equal("1", Wert(@"CRRUN12\Ready", "Flag"));
		}

		[Fact]
		public void FehlenderReportName_MeldetUndSetztWarteschlangeZurueck()
		{
			DbJob(1, 4, "", "PDF/Name", Pdf(1));
			StarteBegrenzt();

			// der Job endet bei der Meldung
			Assert.Contains("Report-Name fehlt", Assert.Single(Meldungen));
			Assert.False(File.Exists(Pdf(1)));
			Assert.Equal(new[] { "0", "0", "0" }, Zaehlerstand());
			// der nächste Job des Aufrufers (wieder Nummer 1) läuft
			DbJob(1, 4, Report("Table ADR"), "PDF/Name", Pdf(2));
			StarteBegrenzt();
			Assert.True(File.Exists(Pdf(2)));
		}

		// ---------- Verbindung und Report-Aufbau ----------

		[Fact]
		public void Verbindungszeichenfolge_JeDatenbankartUndTrustedConnection()
		{
			Assert.Equal(Verbindung, Verbindungstext());
			Assert.Equal("Server=localhost;database=crrun12;Integrated Security=true", Verbindungstext("Report/Trusted_Connection", "true"));
			// MSSQL gegen den Port von MariaDB: die Antwort ist kein TDS, die Verbindung scheitert sofort
			Assert.Equal("Server=127.0.0.1,3306;database=db1;User ID=u1;Password=p1", Verbindungstext("Report/DatenbankArt", "MSSQL",
				"Report/Server", "127.0.0.1,3306", "Report/Datenbank", "db1", "Report/User", "u1", "Report/Passwort", "p1"));
			// ORACLE: nur die Datenquelle, ohne Datenbank
			Assert.Equal("Data Source=ora1;User ID=u1;Password=p1", Verbindungstext("Report/DatenbankArt", "ORACLE",
				"Report/Server", "ora1", "Report/User", "u1", "Report/Passwort", "p1"));
			Assert.Equal("SYSDATE", GlobaleVariablen.sSQLGetServerDate);
		}

		[Fact]
		public void Auswahlformel_EigeneFormelDesReportsBleibtUndJobEintraegeKommenInKlammern()
		{
			// (ohne UseRptSelectionFormula verworfen: Job-Test ReportAufbau)
			string rpt = Report("Table ADR", "Selection {ADR.NR} = 1");
			DbJob(1, 4, rpt, "PDF/Name", Pdf(1), "Report/UseRptSelectionFormula", "true",
				"Selection/Count", "2", "Selection/0", "{ADR.ORT} = 'A'", "Selection/1", "or {ADR.ORT} = 'B'");
			DbJob(2, 4, rpt, "PDF/Name", Pdf(2), "Report/UseRptSelectionFormula", "true");
			Starte();

			Assert.Empty(Meldungen);
			Assert.Contains("Auswahlformel: {ADR.NR} = 1 and (  {ADR.ORT} = 'A' or {ADR.ORT} = 'B' )\n", File.ReadAllText(Pdf(1)));
			// ohne Einträge keine leere Klammer
			Assert.Contains("Auswahlformel: {ADR.NR} = 1\n", File.ReadAllText(Pdf(2)));
		}

		[Fact]
		public void Tabellenanmeldung_ProgrammTyp2MeldetAmServerAnUndTrustedConnectionIntegriert()
		{
			// (Alias und Präfix beim Programmtyp 0: Job-Test ReportAufbau; ORACLE scheitert hier schon an der Verbindung)
			// Programmtyp 2 meldet über den Server an, nicht über den Alias, und prüft die Verbindung nicht
			DbJob(1, 4, Report("Table ADR", "Table POS"), "PDF/Name", Pdf(1), "Report/Alias", "ALIAS1", "Report/ProgrammTyp", "2",
				"Report/Trusted_Connection", "true");
			Starte();

			string text = File.ReadAllText(Pdf(1));
			Assert.Contains("Tabelle ADR: Server=localhost; Datenbank=crrun12; Benutzer=crrun12; Tabelle=ADR; IntegratedSecurity=ja\n", text);
			Assert.Contains("Tabelle POS: Server=localhost; Datenbank=crrun12; Benutzer=crrun12; Tabelle=POS; IntegratedSecurity=ja\n", text);
		}

		[Fact]
		public void Schacht_JederIndexWirdAufSeinePapierquelleAbgebildet()
		{
			string[] quellen = { "Auto", "Upper", "Middle", "Lower", "Manual", "Cassette", "Envelope", "EnvelopeManual",
				"FormSource", "LargeCapacity", "LargeFormat", "SmallFormat", "Tractor" };
			var f = new Form1(true);
			Rufe(f, "Fill_cboSchacht_Items");
			var cbo = Feld<ComboBox>(f, "cboSchacht");
			var rd = Feld<ReportDocument>(f, "reportDocument1");
			Assert.Equal(13, cbo.Items.Count);
			// rückwärts, damit auch Auto (0) einen anderen Schacht ablöst
			for (int i = 12; i >= 0; i--)
			{
				cbo.SelectedIndex = i;
				Rufe(f, "Setze_reportDocument1_PaperSource");
				Assert.Equal(quellen[i], rd.PrintOptions.PaperSource.ToString());
			}
		}

		// ---------- E-Mail ----------

		[Fact]
		public void Empfaengerverlauf_HaeltZwanzigUndSchreibtNurNeueEintraege()
		{
			var f = new Form1(true);
			var an = Feld<ComboBox>(f, "cboEMailAn");
			for (int i = 0; i <= 20; i++)
				Rufe(f, "CheckAndInsertStringInCbo", "EMailTo", "an" + i + "@firma.de", an, 20);
			// der älteste fällt heraus, die Schlüssel 0..19 tragen die Liste
			Assert.Equal(20, an.Items.Count);
			for (int i = 0; i < 20; i++)
				Assert.Equal("an" + (i + 1) + "@firma.de", Wert(@"CRRUN12Personal\EMailTo", i.ToString()));
			Assert.Null(Wert(@"CRRUN12Personal\EMailTo", "20"));

			// ein vorhandener Eintrag schreibt die Registry nicht neu
			using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Belsafen\CRRUN12Personal\EMailTo"))
				k.SetValue("0", "alt");
			Rufe(f, "CheckAndInsertStringInCbo", "EMailTo", "an5@firma.de", an, 20);
			Assert.Equal("alt", Wert(@"CRRUN12Personal\EMailTo", "0"));
			Assert.Equal(20, an.Items.Count);

			// leerer Text speichert nichts
			var cc = Feld<ComboBox>(f, "cboEMailCC");
			Rufe(f, "CheckAndInsertStringInCbo", "EMailCC", "", cc, 20);
			Assert.Empty(cc.Items);
			Assert.False(Schluessel(@"CRRUN12Personal\EMailCC"));
		}

		[Fact]
		public void Signatur_PlatzhalterUndFilialeBeiMultiLager()
		{
			string[] namen = { "VORNAME", "NACHNAME", "TELEFON", "TELEFAX", "EMAIL", "MOBIL", "FILIALE" };
			string[] werte = { "Hans", "Muster", "0711-1", "0711-2", "hm@firma.de", "0170-3", "Nord" };
			string rtf = @"{\rtf1\ansi " + string.Concat(namen.Select(n => @"\{" + n + @"\} <" + n + @">\par ")) + "}";
			Sql("INSERT INTO gevparamtext (PARAMNAME, KENNZ1, PARAMTEXT) VALUES ('EMAILSIGN', '', @0), ('EMAILSIGN', 'F2', @1)",
				@"{\rtf1\ansi Zentrale}", rtf);
			string[] job = { "Report/MultiLager", "true", "Formel/Filiale", "F2", "Formel/UserVorname", "Hans", "Formel/UserNachname", "Muster",
				"Formel/UserTelefon", "0711-1", "Formel/UserFax", "0711-2", "Formel/UserEMail", "hm@firma.de", "Formel/UserMobil", "0170-3",
				"Formel/FilialeBezeichnung", "Nord" };

			// MultiLager: die Signatur der Filiale des Jobs, beide Schreibweisen ersetzt
			DbJob(1, 3, Report("Table ADR"), job);
			string text = Feld<RichTextBox>(Starte(), "rtextBoxEMailText").Text;
			Assert.Equal(werte.Select(w => w + " " + w), text.Split('\n').Select(z => z.Trim()).Where(z => z.Length > 0));

			// ohne MultiLager: die Signatur ohne Filialkennung
			DbJob(1, 3, Report("Table ADR"), job.Concat(new[] { "Report/MultiLager", "false" }).ToArray());
			Assert.Equal("Zentrale", Feld<RichTextBox>(Starte(), "rtextBoxEMailText").Text.Trim());
		}

		[Fact]
		public void EMail_KurzerEmpfaengerUndFehlendeAuftragsnummerWerdenAbgewiesen()
		{
			DbJob(1, 3, Report("Table ADR"), "Adresse/EMail", "a@bc", "PDF/Name", Pdf(1));
			Form1 f = Starte();
			Klick(f, "btnVorschauWeiter");
			Assert.Equal("a@bc", Feld<ComboBox>(f, "cboEMailAn").Text);

			var dialoge = new List<Form>();
			Func<Form, string, DialogResult?> antwort = (d, text) => { if (text == null) dialoge.Add(d); return DialogResult.Cancel; };
			Klick(f, "btnEMailSenden", antwort);
			Klick(f, "btnAnhangAuftrArt", antwort);

			Assert.Equal(2, Meldungen.Count);
			Assert.Contains("E-Mail-Empfänger", Meldungen[0]);
			Assert.Contains("Auftragsnummer fehlt", Meldungen[1]);
			Assert.Empty(dialoge);
			Assert.Empty(Dateien("outbox"));
			Assert.False(File.Exists(Pdf(1)));
			Assert.False(Schluessel(@"CRRUN12Personal\EMailTo"));
			Assert.Single(Feld<ListBox>(f, "lBoxEMailAnhang").Items);
		}

		// ---------- Demo-Version ----------

		[Fact]
		public void DemoVersion_DrucktNichtSondernZeigtDieVorschau()
		{
			string rpt = Report("Table ADR");
			DbJob(1, 0, rpt, "Report/DemoVersion", "true", "Drucker/Name", "Drucker1");
			Form1 f = Starte();

			Assert.Contains(Meldungen, m => m.Contains("Demo-Version"));
			Assert.Empty(Dateien("spool"));
			Assert.Contains("Report: " + rpt, Feld<Control>(f, "crViewer").Controls.Cast<Control>().First(c => c is TextBox).Text);
			Assert.Same(Feld<object>(f, "tabPageVorschau2"), Feld<dynamic>(f, "TabControlMain").SelectedPage);
		}

		// ---------- Biblio ----------

		[Fact]
		public void Biblio_RegistryBoolSqlTextUndSqlDatum()
		{
			var b = new CRRUN12.xBib.Biblio();
			Registry("Options", "Aus", "False");
			Registry("Options", "Klein", "false");
			Assert.False(b.GetRegistryBool("Options", "Aus", true));
			Assert.True(b.GetRegistryBool("Options", "Klein", false));
			Assert.False(b.GetRegistryBool("Options", "Fehlt", false));
			Assert.False(b.GetRegistryBool("GibtEsNicht", "Aus", false));
			Assert.True(b.GetRegistryBool("GibtEsNicht", "Aus", true));
			b.SetRegistryBool("Options", "Gespeichert", false);
			Assert.False(b.GetRegistryBool("Options", "Gespeichert", true));

			// Spaltenstruktur aus der Registry: jede Spalte der Tabelle, auch die letzte
			var dt = new System.Data.DataTable();
			dt.Columns.Add("A");
			dt.Columns.Add("B");
			Registry("Spalten", "Feldname0", "A");
			Registry("Spalten", "Feldname1", "B");
			var ts = new DataGridTableStyle();
			Assert.True(b.GetDataGridSpaltenStruktur(ts, dt, new DataGrid(), "Spalten"));
			Assert.Equal(new[] { "A", "B" }, ts.GridColumnStyles.Cast<DataGridColumnStyle>().Select(c => c.MappingName));

			string typ = GlobaleVariablen.SqlDatenbankTyp;
			var kultur = Thread.CurrentThread.CurrentCulture;
			try
			{
				GlobaleVariablen.SqlDatenbankTyp = "MYSQL";
				Assert.Equal(@"'O''Neil \\ x'", b.GetSQLString("  O'Neil \\ x  "));
				Assert.Equal("''", b.GetSQLString(null));
				Assert.Equal("'ab'''", b.GetSQLString("ab'cdef", 3));
				Assert.Equal("'abcdef'", b.GetSQLString("abcdef", 0));
				Assert.Equal("'2024/03/05'", b.GetSQLDate(new DateTime(2024, 3, 5)));
				Assert.Equal("NULL", b.GetSQLDate(new DateTime(1899, 12, 31)));
				GlobaleVariablen.SqlDatenbankTyp = "MSSQL";
				Assert.Equal(@"'a\b'", b.GetSQLString(@"a\b"));
				Assert.Equal("'01.01.1900'", b.GetSQLDate(new DateTime(1900, 1, 1)));
				// Zahlen mit Dezimalpunkt, auch wenn die Kultur ein Komma nimmt
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				Assert.Equal("1.5", b.GetSQLFloat(1.5));
			}
			finally
			{
				GlobaleVariablen.SqlDatenbankTyp = typ;
				Thread.CurrentThread.CurrentCulture = kultur;
			}
		}

		[Fact]
		public void Parameter_LesenSchreibenUndVariantenfilter()
		{
			Sql("INSERT INTO gevparam (PARAMNAME, PARAMVARIANTE, PARAMTEXT1, PARAMINT1) VALUES ('TestP', 'V1', 'Wert1', 42)");
			Sql("INSERT INTO gevparamtext (PARAMNAME, KENNZ1, PARAMTEXT) VALUES ('TestT', '', 'ohne'), ('TestT', 'F1', 'mit F1'), ('NurF', 'F1', 'nur F1')");
			string typ = GlobaleVariablen.SqlDatenbankTyp, con = GlobaleVariablen.sConnectionString;
			try
			{
				GlobaleVariablen.SqlDatenbankTyp = "MYSQL";
				GlobaleVariablen.sConnectionString = Verbindung;
				var b = new CRRUN12.xBib.Biblio();
				Assert.Equal("Wert1", b.GetParamText1("testp", "v1", "-"));
				string fehlt = null;
				Modal(() => fehlt = b.GetParamText1("Fehlt", "1", "-"));
				Assert.Equal("-", fehlt);
				Assert.Single(Meldungen);
				Assert.Equal(42, b.GetParamInt1("TestP", "V1", 0));
				Assert.Equal(7, b.GetParamInt1("TestP", "V2", 7));

				Assert.Equal("mit F1", b.GetParamText("TestT", "f1", "-"));
				Assert.Equal("-", b.GetParamText("TestT", "F9", "-"));
				// leere Variante: ohne Filter auf KENNZ1
				Assert.Equal("nur F1", b.GetParamText("NurF", "", "-"));

				// die Abfrage ignoriert die Schreibweise, der Vergleich des Namens nicht
				Assert.True(b.CheckParam("TestP", "v1"));
				Assert.False(b.CheckParam("TESTP", "V1"));
				Assert.False(b.CheckParam("Fehlt", "1"));

				// ein Pool mit einer Verbindung: bliebe sie nach dem Schreiben offen, bekäme das nächste Open keine
				GlobaleVariablen.sConnectionString = Verbindung + ";Max Pool Size=1;Connection Timeout=2";
				Assert.True(b.SetParamInt1("TestP", "V1", 99));
				using (var c = new MySqlConnection(GlobaleVariablen.sConnectionString))
					c.Open();
				Assert.Equal(99, b.GetParamInt1("testp", "v1", 0));
			}
			finally
			{
				GlobaleVariablen.SqlDatenbankTyp = typ;
				GlobaleVariablen.sConnectionString = con;
			}
		}

		// ---------- Hilfen ----------

		string Pdf(int n)
		{
			return Path.Combine(Ordner, "job" + n + ".pdf");
		}

		static string[] Zaehlerstand()
		{
			return new[] { "JOBNR_MAX", "JOBNR_ERLEDIGT", "JOBNR_GELOESCHT" }.Select(n => Wert(@"CRRUN12\COUNTER", n)).ToArray();
		}

		static bool Schluessel(string name)
		{
			using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Belsafen\" + name))
				return k != null;
		}

		/// <summary>Startet einen Vorschau-Job mit den Werten und gibt die gebaute Verbindungszeichenfolge zurück.</summary>
		string Verbindungstext(params string[] werte)
		{
			Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Belsafen", false);	// jeder Fall ein eigener Start, Zähler 0
			DbJob(1, 1, Report("Table ADR"), werte);
			Form1 f = Starte();
			Assert.Equal(GlobaleVariablen.sConnectionString, Feld<TextBox>(f, "textBoxConnectionString").Text);
			return GlobaleVariablen.sConnectionString;
		}

		/// <summary>
		/// Starte, aber eine Endlosschleife von Meldungen (wenn die Besserung in JobsVerarbeiten fehlt) wird abgebrochen:
		/// eine Ausnahme aus der Antwort landete nur in Application.ThreadException, daher bricht die Antwort ab der sechsten
		/// Meldung den eigenen Thread ab (Mono kann das); Modal hält den Timer im finally an, hier wird der Abbruch
		/// zurückgenommen und der Test scheitert.
		/// </summary>
		void StarteBegrenzt()
		{
			try
			{
				Starte(antwort: (d, text) =>
				{
					if (Meldungen.Count > 5)
						Thread.CurrentThread.Abort();
					return DialogResult.OK;
				});
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
				Assert.Fail("Endlosschleife: " + Meldungen.Count + " Meldungen");
			}
		}
	}
}

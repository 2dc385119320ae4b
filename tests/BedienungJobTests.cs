/*
 * Drives Form1 through its settings and operating paths. These cover a failing database login,
 * saving connection settings and testing a connection string, and how selection, logon and formula
 * values reach the report. They also cover paper tray and print dialog, the log, the queue
 * buttons, the update search, the help windows, and the window settings saved on Escape and on
 * closing. Each test queues jobs or edits controls found by field name and clicks through Klick.
 * It then checks registry values, written files, the selected tab page and the collected
 * Meldungen.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CRRUN12.Tests
{
	/// <summary>Verbindung, Konfiguration, Report-Aufbau, Bedienung des Fensters.</summary>
	public class BedienungJobTests : TestBasis
	{
		[Fact]
		public void Verbindungspruefung_MeldetFehlerUndSetztWarteschlangeZurueck()
		{
			string pdf = Path.Combine(Ordner, "nie.pdf");
			// The wrong report password makes the server check fail before any output, so the PDF
			// is never written and job 1 is removed from the queue.
			DbJob(1, 4, Report("Table ADRESSEN"), "Report/Passwort", "falsch", "Report/AdminUser", "true", "PDF/Name", pdf);
			Form1 f = Starte();

			Assert.Contains(Meldungen, m => m.Contains("keine Verbindung zum Server"));
			Assert.False(File.Exists(pdf));
			Assert.Equal("0", Wert(@"CRRUN12\COUNTER", "JOBNR_MAX"));
			Assert.Null(Wert(@"CRRUN12_1\Ausgabe", "Ziel"));
			Assert.Same(Feld<object>(f, "tabPageKonfig2"), Feld<dynamic>(f, "TabControlMain").SelectedPage);

			// ohne Admin-Rechte nennt die Meldung die Verbindungszeichenfolge mit dem Passwort nicht
			Meldungen.Clear();
			// Meldungen were cleared just above, so Assert.Single sees only this run's connection
			// message.
			DbJob(1, 4, Report("Table ADRESSEN"), "Report/Passwort", "falsch", "PDF/Name", pdf);
			Starte();
			Assert.DoesNotContain("falsch", Assert.Single(Meldungen, m => m.Contains("keine Verbindung zum Server")));
		}

		[Fact]
		public void Konfiguration_SpeichertEinstellungenUndTestetVerbindungstext()
		{
			DbJob(1, 1, Report("Table ADRESSEN"), "Report/AdminUser", "true");
			Form1 f = Starte();
			Feld<TextBox>(f, "tboxAliasName").Text = "NeuAlias";
			Feld<TextBox>(f, "tboxDatabaseName").Text = "neudb";
			Feld<TextBox>(f, "tboxSQLServerName").Text = "neuserver";
			Feld<ComboBox>(f, "cboSQLServerType").Text = "ORACLE";
			Feld<TextBox>(f, "tboxSQLUser").Text = "neuuser";
			Feld<TextBox>(f, "tboxSQLPW").Text = "geheim";
			Feld<TextBox>(f, "tboxTblPrefix").Text = "T1_";
			Feld<CheckBox>(f, "chkUseSQLUser").Checked = true;
			Klick(f, "btnKonfigTest");

			// Pairs of registry value name and expected content, read two at a time by the loop;
			// the ticked chkUseSQLUser is stored as Trusted_Connection "true".
			string[] erwartet = { "Alias", "NeuAlias", "Datenbank", "neudb", "Server", "neuserver", "DatenbankArt", "ORACLE",
				"User", "neuuser", "Passwort", "geheim", "TablePrefix", "T1_", "Trusted_Connection", "true" };
			for (int i = 0; i < erwartet.Length; i += 2)
				Assert.Equal(erwartet[i + 1], Wert(@"CRRUN12\Report", erwartet[i]));

			// gute Verbindung: angehakt, keine Meldung
			Feld<TextBox>(f, "textBoxConnectionString").Text = Verbindung;
			Klick(f, "btnConnect");
			Assert.True(Feld<CheckBox>(f, "chkConnected").Checked);
			Assert.Empty(Meldungen);

			// falsches Passwort: nicht angehakt, Meldung, Konfigurationsseite
			Feld<TextBox>(f, "textBoxConnectionString").Text = Verbindung.Replace("Password=crrun12", "Password=falsch");
			// This tests a failure only if Verbindung contains Password=crrun12, since Replace
			// otherwise leaves the good text unchanged and the box would stay ticked.
			Klick(f, "btnConnect");
			Assert.False(Feld<CheckBox>(f, "chkConnected").Checked);
			Assert.Contains(Meldungen, m => m.Contains("keine Verbindung zum Server"));
			Assert.Same(Feld<object>(f, "tabPageKonfig2"), Feld<dynamic>(f, "TabControlMain").SelectedPage);
		}

		[Fact]
		public void ReportAufbau_UebergibtAuswahlAnmeldungUndFormeln()
		{
			Sql("INSERT INTO gevparam (PARAMNAME, PARAMVARIANTE, PARAMTEXT1) VALUES ('FirmaName1', '1', 'Muster GmbH')");
			string pdf = Path.Combine(Ordner, "aufbau.pdf");
			// The report's own selection {ADRESSEN.ALT} = 1 is not in the expected line. Instead
			// Selection/0 and Selection/1 are joined with a space, and the double space after the
			// colon belongs to the expected text.
			DbJob(1, 4, Report("Table ADRESSEN", "Formula Titel", "Formula Filter", "Formula FirmaName1", "Selection {ADRESSEN.ALT} = 1"),
				"PDF/Name", pdf, "Report/Alias", "MeinAlias", "Report/TablePrefix", "T1_",
				"Selection/Count", "2", "Selection/0", "{ADRESSEN.ADRNR} = 5", "Selection/1", "and {ADRESSEN.ORT} = 'Ulm'",
				"Formel/Titel", "Kunden", "Formel/Filter", "Nur aktive", "Formel/UserKurzname", "ABC");
			Starte();

			string[] zeilen = File.ReadAllLines(pdf);
			Assert.Contains("Auswahlformel:  {ADRESSEN.ADRNR} = 5 and {ADRESSEN.ORT} = 'Ulm'", zeilen);
			// Report/Alias stands as the server, and the TablePrefix T1_ goes before the table
			// name, giving T1_ADRESSEN.
			Assert.Contains("Tabelle ADRESSEN: Server=MeinAlias; Datenbank=crrun12; Benutzer=crrun12; Tabelle=T1_ADRESSEN; IntegratedSecurity=nein", zeilen);
			Assert.Contains("Formel Titel: \"Kunden\"", zeilen);
			Assert.Contains("Formel Filter: \"Nur aktive\"", zeilen);
			// FirmaName1 takes its value from gevparam variant 1, since the job itself sets no
			// such formula.
			Assert.Contains("Formel FirmaName1: \"Muster GmbH\"", zeilen);
			Assert.Empty(Meldungen);
		}

		[Fact]
		public void SchachtUndDruckdialog_ErreichenDieDruckoptionen()
		{
			DbJob(1, 1, Report("Table ADRESSEN"));
			Form1 f = Starte();
			dynamic report = Feld<dynamic>(f, "reportDocument1");
			// The tray defaults to Auto; index 3 of cboSchacht gives Lower, the same tray that
			// Drucker/Schacht 3 gives in the print test.
			Assert.Equal("Auto", report.PrintOptions.PaperSource.ToString());

			Feld<ComboBox>(f, "cboSchacht").SelectedIndex = 3;
			Assert.Equal("Lower", report.PrintOptions.PaperSource.ToString());

			// Druckdialog mit OK: Drucker und Ausrichtung des Dialogs gehen an den Report, die Vorschau wird neu gezeigt
			var dialoge = new System.Collections.Generic.List<string>();
			// The handler records each dialog title and answers OK, and exactly one dialog must
			// appear for the button.
			Klick(f, "btnQuerformat", (x, t) => { dialoge.Add(x.Text); return DialogResult.OK; });
			string drucker = Feld<PrintDialog>(f, "printDialog1").PrinterSettings.PrinterName;
			string text = Feld<Control>(f, "crViewer").Controls.Cast<Control>().First(c => c is TextBox).Text;
			Assert.Single(dialoge);
			Assert.Empty(Meldungen);
			// The printer name is read from the print dialog after OK, so it must not be empty and
			// must match both the report and the preview text, along with the dialog's Portrait
			// orientation.
			Assert.False(string.IsNullOrEmpty(drucker));
			Assert.Equal(drucker, (string)report.PrintOptions.PrinterName);
			Assert.Contains("Drucker: " + drucker, text);
			Assert.Contains("Ausrichtung: Portrait", text);
		}

		[Fact]
		public void Protokoll_ZeigtJobUndKopiertInZwischenablage()
		{
			DbJob(1, 1, Report("Table ADRESSEN"));
			Form1 f = Starte();
			Assert.Contains(Feld<ListView>(f, "listViewProt").Items.Cast<ListViewItem>(), i => i.Text.EndsWith("-Registry eingelesen!"));

			// The clipboard is set to "leer" first, so text left from earlier runs cannot satisfy
			// the checks.
			Clipboard.SetText("leer");
			Klick(f, "btnProtokollCopy");
			string ablage = Clipboard.GetText();
			// The copy begins with a "Protokoll" header, and both checked entries are followed by
			// a tab.
			Assert.StartsWith("Protokoll\t", ablage);
			Assert.Contains("-Registry eingelesen!\t", ablage);
			Assert.Contains("-Vorschau fertig\t", ablage);
		}

		[Fact]
		public void Warteschlange_ZuruecksetzenUndAktualisierenArbeitetJobsDerReiheNachAb()
		{
			// Starte(true) leaves the form open without running the queue, so each reset button
			// faces a queued job 1.
			Form1 f = Starte(true);
			foreach (string knopf in new[] { "btnDeleteJobs", "druckjobResetToolStripMenuItem" })
			{
				DbJob(1, 4, Report("Table ADRESSEN"));
				Zaehler("JOBNR_ERLEDIGT", "0");
				Klick(f, knopf);
				Assert.Equal("0", Wert(@"CRRUN12\COUNTER", "JOBNR_MAX"));
				Assert.Null(Wert(@"CRRUN12_1\Ausgabe", "Ziel"));
			}

			// Two PDF jobs, each with its own report, let every output file be matched to its job.
			string a = Path.Combine(Ordner, "a.pdf"), b = Path.Combine(Ordner, "b.pdf");
			string ra = Report("Table A"), rb = Report("Table B");
			DbJob(1, 4, ra, "PDF/Name", a);
			DbJob(2, 4, rb, "PDF/Name", b);
			Klick(f, "aktualisierenToolStripMenuItem");

			Assert.Contains("Report: " + ra, File.ReadAllText(a));
			Assert.Contains("Report: " + rb, File.ReadAllText(b));
			// Write times show that job 1 finished no later than job 2, so the queue was worked in
			// job order; equal times are allowed.
			Assert.True(File.GetLastWriteTimeUtc(a) <= File.GetLastWriteTimeUtc(b));
			foreach (string z in new[] { "JOBNR_MAX", "JOBNR_ERLEDIGT", "JOBNR_GELOESCHT" })
				Assert.Equal("0", Wert(@"CRRUN12\COUNTER", z));
			Assert.Equal("1", Wert(@"CRRUN12\Ready", "Flag"));
			// Job 2's queue entry is gone as well, and all three counters are back at 0.
			Assert.Null(Wert(@"CRRUN12_2\Ausgabe", "Ziel"));
			Assert.Empty(Meldungen);
		}

		[Fact]
		public void UpdateSuche_MeldetOrdnerVersionUndFragtBeiNeuererVersion()
		{
			// kein AUTOUP.EXE im Ordner: ein Start würde werfen, statt den Testprozess zu ersetzen
			string ordner = Path.Combine(Ordner, "update");
			// With no update path configured, the search only reports that none is given.
			Klick(Starte(true), "nachUpdateSuchenToolStripMenuItem");
			Assert.Contains("nicht angegeben", Assert.Single(Meldungen));

			DbJob(1, 1, Report("Table ADRESSEN"), "Report/UpdatePath", ordner);
			Form1 f = Starte();
			Assert.Single(Meldungen);

			Klick(f, "nachUpdateSuchenToolStripMenuItem");
			Assert.Contains("nicht vorhanden", Meldungen.Last());

			Directory.CreateDirectory(ordner);
			Klick(f, "nachUpdateSuchenToolStripMenuItem");
			Assert.Contains("keine neuere Version", Meldungen.Last());

			// A file named like the running executable and dated one day later counts as a newer
			// version.
			string neu = Path.Combine(ordner, Path.GetFileName(Application.ExecutablePath));
			File.WriteAllText(neu, "neu");
			File.SetLastWriteTime(neu, File.GetLastWriteTime(Application.ExecutablePath).AddDays(1));
			string titel = null;
			// Answering No to "Update vorhanden!" must leave the form open and the folder holding
			// only the new file.
			Klick(f, "nachUpdateSuchenToolStripMenuItem", (x, t) => { titel = x.Text; return DialogResult.No; });
			Assert.Equal("Update vorhanden!", titel);
			Assert.Contains("Es gibt eine neuere Version", Meldungen.Last());
			Assert.False(f.IsDisposed);
			Assert.True(f.Visible);
			Assert.Equal(new[] { neu }, Directory.GetFiles(ordner));
		}

		[Fact]
		public void Hilfe_ZeigtDasThemaJeKnopf()
		{
			Form1 f = Starte(true);
			Assert.StartsWith("Hilfe - CRRUN12\nCRRUN12 führt Report-Aufträge aus", Hilfe(f, "btnHilfe"));
			Assert.StartsWith("Hilfe - E-Mail-Optionen\nE-Mail-Optionen", Hilfe(f, "btnHilfeEMailOptionen"));
			Assert.StartsWith("Hilfe - Fax\nFax-Versand", Hilfe(f, "btnHilfeFax"));
		}

		/// <summary>Klickt den Knopf und liefert Titel und Text des Hilfe-Fensters.</summary>
		string Hilfe(Form1 f, string knopf)
		{
			string s = null;
			Klick(f, knopf, (x, t) =>
			{
				// Title and help text are joined with "\n", which is the form the StartsWith
				// checks above expect.
				s = x.Text + "\n" + x.Controls.Find("tboxHilfe", true)[0].Text;
				return DialogResult.OK;
			});
			return s;
		}

		[Fact]
		public void Einstellungen_BeimSchliessenGespeichertEscapeUndMailOptionen()
		{
			DbJob(1, 1, Report("Table ADRESSEN"), "Report/NichtCloseWennFertig", "true");
			Form1 f = Starte();

			// Klick auf die Überschrift klappt die Mail-Optionen auf und zu
			Panel pan = Feld<Panel>(f, "panMailOptionen");
			// The mail options panel switches between 70 and 150 pixels on each click of its
			// heading.
			Assert.Equal(70, pan.Height);
			Klick(f, "labMailOptionen");
			Assert.Equal(150, pan.Height);
			Klick(f, "labMailOptionen");
			Assert.Equal(70, pan.Height);

			// Escape bei "nicht schließen, wenn fertig": speichert Größe, Zoom (DWORD) und "Tabellen anpassen"
			// ("True"/"False"), das Fenster wird nur verborgen
			f.Width = 900;
			f.Height = 650;
			Feld<dynamic>(f, "crViewer").Zoom(130);
			Feld<CheckBox>(f, "chkTabellenAnpassen").Checked = false;
			Modal(() => Rufe(f, "Form1_KeyDown", f, new KeyEventArgs(Keys.Escape)));
			Assert.False(f.Visible);
			Assert.False(f.IsDisposed);
			// Expected order: Width, Height, Zoom, then chkTabellenAnpassen, the same order
			// Einstellungen() reads them in.
			Assert.Equal(new object[] { 900, 650, 130, "False" }, Einstellungen());

			// Beenden im Infobereich-Menü schließt; FormClosing speichert ebenso (vorher die Nachrichten
			// abarbeiten wie die Nachrichtenschleife, sonst meldet Mono nach dem Neuanlegen des Fensters kein FormClosing)
			f.Width = 950;
			Feld<CheckBox>(f, "chkTabellenAnpassen").Checked = true;
			Application.DoEvents();
			Klick(f, "beendenToolStripMenuItem");
			Assert.True(f.IsDisposed);
			// Only Width and the checkbox changed, so 950 and "True" replace 900 and "False" while
			// Height and Zoom stay.
			Assert.Equal(new object[] { 950, 650, 130, "True" }, Einstellungen());

			// Escape sonst: Programmende (alle Fenster zu)
			Form1 g = Starte(true);
			Modal(() => Rufe(g, "Form1_KeyDown", g, new KeyEventArgs(Keys.Escape)));
			// die Beenden-Nachricht von Application.Exit abholen, sonst bricht sie den nächsten modalen Dialog ab
			Application.DoEvents();
			Assert.True(g.IsDisposed);
			Assert.Empty(Application.OpenForms);
		}

		static object[] Einstellungen()
		{
			const string s = @"HKEY_CURRENT_USER\Software\Belsafen\CRRUN12\";
			// Registry.GetValue gives the default null when the key or value is missing, so a
			// setting that was never written shows up as null in the array.
			return new[] { "Width", "Height", "Zoom" }.Select(n => Microsoft.Win32.Registry.GetValue(s + "WindowState", n, null))
				.Concat(new[] { Microsoft.Win32.Registry.GetValue(s + "Options", "chkTabellenAnpassen", null) }).ToArray();
		}
	}
}

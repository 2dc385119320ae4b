/*
 * Runs each output target of a queued job end to end through Form1. DbJob writes a job with a
 * target number: 0 print, 1 preview, 2 export, 3 and 13 mail, 4 PDF, as these tests use them.
 * Starte then opens the form, and the tests read what the run left behind: spool and PDF files,
 * rows of the dokument table, mail files in the outbox, registry counters and the collected
 * Meldungen. Dialogs are answered by a handler that gets each shown form and its text and returns
 * a DialogResult, or null where it pressed the dialog's button itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CRRUN12.Tests
{
	/// <summary>Ein kurzer Test je Ausgabe-Job (Start, Drucker, Vorschau, Export, E-Mail, PDF, universelle Reports), durch Form1 auf einem Job aus der Registry.</summary>
	public class AusgabeJobTests : TestBasis
	{
		// ---------- Start ----------

		[Fact]
		public void NurStarten_BleibtVerborgenMitMenueUndLaesstJobLiegen()
		{
			DbJob(1, 1, Report("Table ADRESSEN"));
			Form1 f = Starte(true);

			Assert.False(f.Visible);
			// Starte(true) only starts the form, so job 1 is still queued: JOBNR_MAX stays 1 and
			// its target value 1 is still under CRRUN12_1\Ausgabe.
			Assert.Equal("1", Wert(@"CRRUN12\COUNTER", "JOBNR_MAX"));
			Assert.Equal("1", Wert(@"CRRUN12_1\Ausgabe", "Ziel"));
			// The tray icon's menu is checked by item text only, so the order of items and any
			// extra items do not matter.
			var menue = Feld<NotifyIcon>(f, "notifyIcon1").ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList();
			foreach (string punkt in new[] { "Öffnen", "Aktualisieren", "Druckjob reset", "Hilfe", "Nach Update suchen", "Beenden" })
				Assert.Contains(punkt, menue);
		}

		// ---------- Druck ----------

		[Fact]
		public void Druckjob_SchreibtSpoolMitKopienSeitenSchachtUndDokument()
		{
			string pdf = Path.Combine(Ordner, "dok", "rechnung.pdf"), erster = Report("Table ADRESSEN");
			// Worked values for the first job: VonSeite 1 and BisSeite 3 appear as "Seiten: 1-3",
			// Schacht 3 as "Schacht: Lower", and QuerFormat true as Landscape. Dokument/Erzeugen
			// together with PDF/Name also writes the PDF and one dokument row for address 42.
			DbJob(1, 0, erster, "Drucker/Name", "HP Buero", "Drucker/AnzahlKopien", "2",
				"Drucker/VonSeite", "1", "Drucker/BisSeite", "3", "Drucker/Schacht", "3", "Drucker/QuerFormat", "true",
				"Dokument/Erzeugen", "true", "PDF/Name", pdf, "Adresse/AdrNr", "42");
			// ein zweiter Druckjob hochkant in derselben Warteschlange: die Ausrichtung des Reports, nicht die des ersten
			string zweiter = Report("Table ADRESSEN");
			DbJob(2, 0, zweiter, "Drucker/Name", "HP Buero", "Dokument/Erzeugen", "false");
			// ein dritter mit Dokument, aber ohne Dateinamen: gedruckt, eine Meldung, der Job endet dort
			DbJob(3, 0, Report("Table ADRESSEN"), "Drucker/Name", "HP Buero");
			Starte();

			// One spool file is expected per print job, and each is told apart by the report path
			// it contains, which is why every job gets its own Report.
			string[] spools = Dateien("spool").Select(File.ReadAllText).ToArray();
			Assert.Equal(3, spools.Length);
			Assert.Contains("Ausrichtung: DefaultPaperOrientation", Assert.Single(spools, s => s.Contains(zweiter)));
			string spool = Assert.Single(spools, s => s.Contains(erster));
			Assert.Contains("Format: Druck", spool);
			Assert.Contains("Kopien: 2", spool);
			Assert.Contains("Seiten: 1-3", spool);
			Assert.Contains("Schacht: Lower", spool);
			Assert.Contains("Ausrichtung: Landscape", spool);
			Assert.Contains("Drucker: HP Buero", spool);
			Assert.Contains("Format: PortableDocFormat", File.ReadAllText(pdf));
			// Only the first job adds a dokument row, because the second turns documents off and
			// the third stops at the missing file name. The row keeps the bare file name, not the
			// path.
			object[] zeile = Assert.Single(Sql("SELECT D_BEZUG_ADRNR, D_DATEINAME FROM dokument"));
			Assert.Equal(42, Convert.ToInt32(zeile[0]));
			Assert.Equal("rechnung.pdf", zeile[1]);
			Assert.Contains("Dateiname dazu fehlt", Assert.Single(Meldungen));
			// After all three jobs the queue counter is back at 0, even though the third one ended
			// with a message.
			Assert.Equal("0", Wert(@"CRRUN12\COUNTER", "JOBNR_MAX"));
		}

		// ---------- Vorschau ----------

		[Fact]
		public void Vorschau_ZeigtReportAnStartseiteUndZoom()
		{
			// Zoom 75 stored under WindowState shows up as "Zoom 75%", and VonSeite 2 makes the
			// preview begin at page 2.
			Registry("WindowState", "Zoom", 75);
			DbJob(1, 1, Report("Table ADRESSEN", "Formula Titel"), "Formel/Titel", "Kunden", "Drucker/VonSeite", "2");
			Form1 f = Starte();

			string text = Anzeige(f);
			Assert.Contains("Seite 2", text);
			Assert.Contains("Zoom 75%", text);
			Assert.Contains("Formel Titel: \"Kunden\"", text);
			// TabControlMain is read as dynamic, so SelectedPage is resolved at run time;
			// Assert.Same compares it with the preview page object itself.
			Assert.Same(Feld<object>(f, "tabPageVorschau2"), Feld<dynamic>(f, "TabControlMain").SelectedPage);
			Assert.Equal("0", Wert(@"CRRUN12\COUNTER", "JOBNR_MAX"));
		}

		// ---------- Export ----------

		[Fact]
		public void Export_SchreibtGewaehltesFormatInGewaehlteDatei()
		{
			string vorschlag = null, csv = Path.Combine(Ordner, "liste.csv");
			DbJob(1, 2, Report("Table ADRESSEN"), "PDF/Name", Path.Combine(Ordner, "liste"));
			// The handler answers every other dialog with OK and edits only the export dialog: it
			// records the proposed file name, then picks format index 9 and the CSV path.
			Starte(antwort: (f, text) =>
			{
				var d = f as DExportOptions;
				if (d == null) return DialogResult.OK;
				vorschlag = d.tboxDateiName.Text;
				d.cboExportFormat.SelectedIndex = 9;
				d.tboxDateiName.Text = csv;
				return DialogResult.OK;
			});

			// PDF/Name "liste" has no extension and is proposed as "liste.pdf"; format index 9,
			// picked afterwards, gives CSV output.
			Assert.Equal(Path.Combine(Ordner, "liste.pdf"), vorschlag);
			Assert.Contains("Format: CharacterSeparatedValues", File.ReadAllText(csv));
			Assert.Equal("0", Wert(@"CRRUN12\COUNTER", "JOBNR_MAX"));
			Assert.Empty(Meldungen);
		}

		// ---------- E-Mail ----------

		[Fact]
		public void EMail_WeiterZeigtMailseiteUndOutlookSendetPdfMitDokument()
		{
			// The signature is stored as RTF with a <VORNAME> placeholder. Formel/UserVorname
			// "Anna" replaces it, and the RichTextBox's Text property gives the plain text checked
			// below.
			Sql("INSERT INTO gevparamtext (PARAMNAME, KENNZ1, PARAMTEXT) VALUES ('EMAILSIGN', '', @0)", @"{\rtf1\ansi Gruss\par <VORNAME>}");
			Form1 f = MailJob(3, "Formel/UserVorname", "Anna");

			Assert.Same(Feld<object>(f, "tabPageEMail2"), Feld<dynamic>(f, "TabControlMain").SelectedPage);
			Assert.Equal("kunde@example.com", Feld<ComboBox>(f, "cboEMailAn").Text);
			Assert.Equal("Angebot 4711", Feld<TextBox>(f, "tboxEMailBetreff").Text);
			string signatur = Feld<RichTextBox>(f, "rtextBoxEMailText").Text;
			Assert.Contains("Gruss", signatur);
			Assert.Contains("Anna", signatur);
			Assert.DoesNotContain("VORNAME", signatur);
			Assert.True(Feld<RadioButton>(f, "rbOutlook").Checked);
			Assert.False(Feld<CheckBox>(f, "chkMailAnzeigen").Checked);

			// CC is typed only after the mail page is shown, so the mail file proves the field is
			// read when sending.
			Feld<ComboBox>(f, "cboEMailCC").Text = "chef@example.com";
			Klick(f, "btnEMailSenden");

			Assert.Contains("Format: PortableDocFormat", File.ReadAllText(Pdf));
			object[] zeile = Assert.Single(Sql("SELECT D_BEZUG_ADRNR, D_DATEINAME, D_BETREFF FROM dokument"));
			Assert.Equal(42, Convert.ToInt32(zeile[0]));
			Assert.Equal("angebot.pdf", zeile[1]);
			Assert.Equal("Angebot 4711", zeile[2]);
			// The outlook- prefix matches the file that the Outlook stub's Send writes into the
			// outbox.
			string mail = File.ReadAllText(Assert.Single(Dateien("outbox"), d => Path.GetFileName(d).StartsWith("outlook-")));
			Assert.Contains("An: kunde@example.com\n", mail);
			Assert.Contains("CC: chef@example.com\n", mail);
			Assert.Contains("Betreff: Angebot 4711\n", mail);
			Assert.Contains("Anhang: " + Pdf + "\n", mail);
			// The recipient is kept in the personal registry key under the value name "0".
			Assert.Equal("kunde@example.com", Wert(@"CRRUN12Personal\EMailTo", "0"));
		}

		[Fact]
		public void EMail_MapiSendetMitKopieBlindkopieUndAnhangOhneDialog()
		{
			// PDF/Name ohne ".pdf": angehängt wird die Datei, die das Senden schreibt
			Form1 f = MailJob(3, "PDF/Name", Path.ChangeExtension(Pdf, null));
			// Choosing MAPI instead of Outlook gives an outbox file starting with mapi-, and
			// "Dialog: nein" in it shows the mail went out without a dialog.
			Klick(f, "rbMAPI");
			Feld<ComboBox>(f, "cboEMailCC").Text = "chef@example.com";
			Feld<ComboBox>(f, "cboEMailBCC").Text = "archiv@example.com";
			Klick(f, "btnEMailSenden");

			// Assert.Single over the whole outbox also proves that no Outlook file was written for
			// this job.
			string datei = Assert.Single(Dateien("outbox"));
			Assert.StartsWith("mapi-", Path.GetFileName(datei));
			string mail = File.ReadAllText(datei);
			Assert.Contains("An: kunde@example.com\n", mail);
			Assert.Contains("CC: chef@example.com\n", mail);
			Assert.Contains("BCC: archiv@example.com\n", mail);
			Assert.Contains("Betreff: Angebot 4711\n", mail);
			Assert.Contains("Anhang: " + Pdf + "\n", mail);
			Assert.Contains("Dialog: nein\n", mail);
			Assert.Empty(Meldungen);
		}

		// ---------- Adresssuche ----------

		[Fact]
		public void Adresssuche_UebernimmtEMailUndImFaxModusDieFaxnummer()
		{
			// Address 43's contact is there to prove that the search filters by the job's address
			// 42, so two rows are expected.
			Sql("INSERT INTO ansprechpartner (ADRNR, NAME, EMAIL, FAX) VALUES (42, 'Meier', 'meier@example.com', '0711-1'),"
				+ " (42, 'Schulz', 'schulz@example.com', '0711-2'), (43, 'Fremd', 'fremd@example.com', '0711-3')");
			int zeilen = -1;
			Func<Form, string, DialogResult?> waehleSchulz = (d, text) =>
			{
				var s = d as DSuchenAdrAnspr;
				if (s == null) return DialogResult.OK;
				zeilen = s.dataGridView1.Rows.Count;
				// The second row is picked, which the assertions show is Schulz; the handler
				// presses OK itself and therefore hands back null.
				s.dataGridView1.CurrentCell = s.dataGridView1.Rows[1].Cells[0];
				Druecke(s.Controls.Find("btnOK", true)[0]);
				return null;
			};

			Form1 f = MailJob(3);
			Klick(f, "btnEMailAnAdrSuchen", waehleSchulz);
			Assert.Equal(2, zeilen);
			Assert.Equal("schulz@example.com", Feld<ComboBox>(f, "cboEMailAn").Text);

			// Target 13 is the fax mode: the fax group box is visible, and a contact picked for CC
			// yields his fax number in the form [FAX:number] instead of his mail address.
			Form1 fax = MailJob(13);
			Assert.True(Feld<GroupBox>(fax, "groupBoxFax").Visible);
			Klick(fax, "btnEMailCCAdrSuchen", waehleSchulz);
			Assert.Equal("[FAX:0711-2]", Feld<ComboBox>(fax, "cboEMailCC").Text);
		}

		// ---------- Anhänge ----------

		[Fact]
		public void Anhaenge_AuftragsdokumenteHinzuUndMarkierteEntfernen()
		{
			// Order 500 has kind SERV with two documents; c.pdf belongs to ANDERS and must not
			// appear. Path and file name are joined as stored, "/dok/" plus "a.pdf".
			Sql("INSERT INTO auftrag (AUFTRNR, AUFTRART) VALUES (500, 'SERV'), (501, 'ANDERS')");
			Sql("INSERT INTO auftrartdok (AUFTRART, PFADNAME, DATEINAME) VALUES ('SERV', '/dok/', 'a.pdf'), ('SERV', '/dok/', 'b.pdf'), ('ANDERS', '/x/', 'c.pdf')");
			Form1 f = MailJob(3, "Adresse/AuftrNr", "500");
			ListBox anhang = Feld<ListBox>(f, "lBoxEMailAnhang");

			int zeilen = -1;
			Klick(f, "btnAnhangAuftrArt", (d, text) =>
			{
				var v = d as DAuftrArtDokView;
				if (v == null) return DialogResult.OK;
				zeilen = v.dataGridView1.Rows.Count;
				// All offered rows are selected before OK, so both documents are added next to the
				// job's own PDF.
				foreach (DataGridViewRow r in v.dataGridView1.Rows)
					r.Selected = true;
				return DialogResult.OK;
			});
			Assert.Equal(2, zeilen);
			Assert.Equal(Sortiert(new[] { Pdf, "/dok/a.pdf", "/dok/b.pdf" }), Sortiert(anhang.Items));

			string datei = Path.Combine(Ordner, "plus.txt");
			File.WriteAllText(datei, "x");
			OpenFileDialog ofd = Feld<OpenFileDialog>(f, "openFileDialog1");
			Klick(f, "btnAnhangPlus", (d, text) =>
			{
				// Monos Dateidialog: Namensfeld füllen, Öffnen drücken
				Func<string, Control> teil = n => (Control)typeof(FileDialog).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ofd);
				teil("fileNameComboBox").Text = datei;
				Druecke(teil("openSaveButton"));
				return null;
			});
			Assert.Contains(datei, anhang.Items.Cast<string>());

			// Two of the four entries are selected. The confirmation question is recorded in
			// Meldungen, and the remaining list shows that both were removed.
			anhang.ClearSelected();
			anhang.SetSelected(anhang.Items.IndexOf(Pdf), true);
			anhang.SetSelected(anhang.Items.IndexOf("/dok/a.pdf"), true);
			Klick(f, "btnAnhangMinus");
			Assert.Contains("2 markierte Anhänge wirklich entfernen?", Meldungen);
			Assert.Equal(Sortiert(new[] { "/dok/b.pdf", datei }), Sortiert(anhang.Items));
		}

		// ---------- PDF ----------

		[Fact]
		public void PdfJob_SchreibtPdfUndEineDokumentZeileFuerKalkulationUndKostentraeger()
		{
			string pdf = Path.Combine(Ordner, "kalk.pdf");
			// FertKalkNrID 7 and KoTrNr 9 land in D_BEZUG_FER_TABKALK_KO and D_BEZUG_KOTRNR of the
			// single row. The values are converted with Convert.ToInt32 so the comparison holds
			// whatever integer type the driver returns.
			DbJob(1, 4, Report("Table ADRESSEN"), "PDF/Name", pdf, "Adresse/AdrNr", "42", "Adresse/FertKalkNrID", "7", "Adresse/KoTrNr", "9");
			Starte();

			Assert.Contains("Format: PortableDocFormat", File.ReadAllText(pdf));
			object[] z = Assert.Single(Sql("SELECT D_BEZUG_ADRNR, D_BEZUG_FER_TABKALK_KO, D_BEZUG_KOTRNR, D_DATEINAME FROM dokument"));
			Assert.Equal(new object[] { 42, 7, 9, "kalk.pdf" }, new object[] { Convert.ToInt32(z[0]), Convert.ToInt32(z[1]), Convert.ToInt32(z[2]), z[3] });
			Assert.Equal("0", Wert(@"CRRUN12\COUNTER", "JOBNR_MAX"));
		}

		// ---------- Universelle Reports ----------

		[Fact]
		public void UniverselleReports_ListetRptUndStartetGewaehltenInDerVorschau()
		{
			// A second .rpt file and a non-report .txt lie in the same folder: the list must hold
			// both .rpt files, the job's own report included, and not the text file.
			File.WriteAllLines(Path.Combine(Ordner, "umsatz.rpt"), new[] { "Table UMSATZ", "Formula Universell" });
			File.WriteAllText(Path.Combine(Ordner, "notiz.txt"), "kein Report");
			string erster = Report("Table ADRESSEN");
			DbJob(1, 1, erster, "Ausgabe/UniverselleReports", "true");
			Form1 f = Starte();

			ListBox liste = Feld<ListBox>(f, "listBoxReports");
			Assert.Equal(Sortiert(new[] { Path.GetFileName(erster), "umsatz.rpt" }), Sortiert(liste.Items));
			// Ready Flag is set to 0 first, so the later check proves that the universal run sets
			// it back to 1.
			Registry("Ready", "Flag", "0");
			liste.SelectedItem = "umsatz.rpt";
			Klick(f, "btnUniversellStarten");

			string text = Anzeige(f);
			Assert.Contains("umsatz.rpt", text);
			Assert.Contains("Tabelle UMSATZ:", text);
			Assert.Contains("Formel Universell:", text);
			Assert.Equal("1", Wert(@"CRRUN12\Ready", "Flag"));
			Assert.Empty(Meldungen);
		}

		// ---------- Hilfen ----------

		string Pdf { get { return Path.Combine(Ordner, "dok", "angebot.pdf"); } }

		/// <summary>Ein Mail-Job (Ziel 3 oder 13) an Adresse 42, gestartet und mit Weiter auf der Mailseite.</summary>
		Form1 MailJob(int ziel, params string[] werte)
		{
			// The fixed keys come first and werte is appended, so callers add keys this way; the
			// MAPI test passes PDF/Name a second time.
			DbJob(1, ziel, Report("Table ADRESSEN"), new[] { "PDF/Name", Pdf, "Adresse/AdrNr", "42", "Adresse/EMail", "kunde@example.com",
				"EMail/Betreff", "Angebot 4711" }.Concat(werte).ToArray());
			Form1 f = Starte();
			// A mail job first stops in the preview with Weiter visible, and only the click on
			// Weiter moves it to the mail page.
			Assert.True(Feld<Button>(f, "btnVorschauWeiter").Visible);
			Klick(f, "btnVorschauWeiter");
			return f;
		}

		static string[] Sortiert(System.Collections.IEnumerable liste)
		{
			// Items are turned into strings and sorted ordinally, so two lists compare equal
			// regardless of their order.
			return liste.Cast<object>().Select(o => o.ToString()).OrderBy(s => s, StringComparer.Ordinal).ToArray();
		}

		static string Anzeige(Form1 f)
		{
			// The viewer shows the report as text in its first TextBox child; First throws if
			// there is none.
			return Feld<Control>(f, "crViewer").Controls.OfType<TextBox>().First().Text;
		}

		static void Druecke(Control knopf)
		{
			// Calls the protected OnClick through reflection, which raises Click directly on any
			// control, for example a button inside a modal dialog.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(knopf, new object[] { EventArgs.Empty });
		}
	}
}

/*
 * Shows one of three fixed help texts in a read-only, scrollable text box that fills a resizable
 * window, with a Schließen button on a bottom panel. The topic comes from the public field sThema,
 * which is read only in the Load handler, so it has to be set before the window is shown and later
 * changes are not displayed. Any value other than the two recognised topic names, null included,
 * gives the general program help.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CRRUN12
{
	/// <summary>
	/// Zeigt die Hilfe zum Thema sThema: "" das Programm, "EMailOptionen" die E-Mail-Optionen,
	/// "Fax" den Fax-Versand.
	/// </summary>
	public class DHilfe : Form
	{
		/// <summary>
		/// The value is compared with == in DHilfe_Load, so the match is ordinal and
		/// case-sensitive: "fax" would show the general help, not the fax help.
		/// </summary>
		public string sThema = "";

		private TextBox tboxHilfe;

		public DHilfe()
		{
			this.Text = "Hilfe";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(560, 380);

			tboxHilfe = new TextBox();
			tboxHilfe.Name = "tboxHilfe";
			tboxHilfe.Multiline = true;
			tboxHilfe.ReadOnly = true;
			tboxHilfe.ScrollBars = ScrollBars.Vertical;
			tboxHilfe.Dock = DockStyle.Fill;

			Panel panUnten = new Panel();
			panUnten.Dock = DockStyle.Bottom;
			panUnten.Size = new Size(560, 40);
			Button btnSchliessen = new Button();
			btnSchliessen.Name = "btnSchliessen";
			btnSchliessen.Text = "Schließen";
			// The bottom panel stretches with the window, and this anchor keeps the button at the
			// panel's right edge when the window is resized.
			btnSchliessen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			// The same button serves as both AcceptButton and CancelButton, so Enter and Escape
			// both close the window with DialogResult.OK.
			btnSchliessen.DialogResult = DialogResult.OK;
			btnSchliessen.SetBounds(475, 8, 75, 25);
			panUnten.Controls.Add(btnSchliessen);

			// The fill text box is added before the bottom panel. WinForms docks from the end of
			// the collection, so the panel takes its 40 pixels first and the text box fills the
			// rest without lying under the panel.
			this.Controls.Add(tboxHilfe);
			this.Controls.Add(panUnten);
			this.AcceptButton = btnSchliessen;
			this.CancelButton = btnSchliessen;
			this.Load += new EventHandler(DHilfe_Load);
		}

		private void DHilfe_Load(object sender, EventArgs e)
		{
			string[] sZeilen;
			if (sThema == "EMailOptionen")
			{
				this.Text = "Hilfe - E-Mail-Optionen";
				sZeilen = new string[] {
					"E-Mail-Optionen",
					"",
					"Outlook: Die E-Mail wird mit Outlook erstellt (Standardprofil, ohne Anmeldedialog) und über Outlook versendet.",
					"MAPI: Die E-Mail wird über MAPI an das Standard-E-Mail-Programm des Systems übergeben.",
					"",
					"E-Mail anzeigen: Ist dieses Feld angekreuzt, wird die E-Mail vor dem Versand im Fenster des E-Mail-Programms angezeigt; dort kann sie geändert und gesendet werden. Sonst wird sie ohne Rückfrage direkt versendet.",
					"",
					"Schaltflächen oben / unten: Legt fest, ob die Schaltflächenleiste der E-Mail-Seite oben, unten oder an beiden Stellen angezeigt wird. Mindestens eine Leiste bleibt sichtbar.",
					"",
					"Die Einstellungen werden beim Senden gespeichert und beim nächsten Mal wieder verwendet. Ein Klick auf die Überschrift der Optionen klappt den Bereich auf oder zu."
				};
			}
			else if (sThema == "Fax")
			{
				this.Text = "Hilfe - Fax";
				sZeilen = new string[] {
					"Fax-Versand",
					"",
					"Im Fax-Modus wird der Report wie eine E-Mail versendet: erst die Vorschau, dann mit \"Weiter\" die E-Mail-Seite.",
					"Als Empfänger wird statt einer E-Mail-Adresse die Faxnummer in der Form [FAX:nummer] eingetragen, z. B. [FAX:0711123456].",
					"Über die Suche-Schaltflächen bei An, CC und BCC werden die Ansprechpartner der Adresse angezeigt; nach OK wird die Faxnummer des gewählten Ansprechpartners in dieser Form übernommen.",
					"Der Report wird als PDF-Datei gespeichert und als Anhang mitgesendet."
				};
			}
			else
			{
				this.Text = "Hilfe - CRRUN12";
				sZeilen = new string[] {
					"CRRUN12 führt Report-Aufträge aus, die das aufrufende Programm in die Registry schreibt. Beim Start werden alle offenen Aufträge der Reihe nach abgearbeitet.",
					"",
					"Jeder Auftrag nennt den Report, die Auswahl, die Formelwerte und das Ausgabeziel:",
					"- Drucker: Druck mit Drucker, Kopien, Seitenbereich, Schacht und Querformat",
					"- Vorschau: Anzeige des Reports im Fenster",
					"- Export: Format und Dateiname werden im Export-Dialog gewählt",
					"- E-Mail / Fax: Vorschau, dann mit \"Weiter\" die E-Mail-Seite mit Empfänger, Betreff, Text, Signatur und Anhängen; versendet wird über Outlook oder MAPI",
					"- PDF: Der Report wird als PDF-Datei gespeichert",
					"",
					"Über das Symbol im Infobereich: Öffnen, Aktualisieren (neue Aufträge abarbeiten), Druckjob reset (Warteschlange löschen), Hilfe, Update (nach neuer Version suchen) und Beenden.",
					"",
					"Kann keine Verbindung zur Datenbank hergestellt werden, erscheint eine Meldung; die Verbindungsdaten werden auf der Seite Konfiguration geprüft.",
					"Mit Escape wird das Fenster geschlossen bzw. minimiert. Fenstergröße, Position und Zoom werden dabei gespeichert."
				};
			}
			// A multiline TextBox breaks lines only at CRLF, so the lines are joined with "\r\n".
			// The empty strings in the arrays become blank lines between paragraphs.
			tboxHilfe.Text = string.Join("\r\n", sZeilen);
			// Puts the caret at the very start with nothing highlighted, so the text is shown from
			// its first line.
			tboxHilfe.SelectionStart = 0;
			tboxHilfe.SelectionLength = 0;
		}
	}
}

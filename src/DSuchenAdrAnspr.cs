/*
 * Lists the contacts of one address in the shared grid dialog and, on OK, copies the e-mail and
 * fax of the chosen row into two public fields. The address number is taken from the text of
 * labAdrNr, which must be filled before the form loads.
 */
using System;
using System.Windows.Forms;

namespace CRRUN12
{
	/// <summary>
	/// Auswahl eines Ansprechpartners der Adresse, deren Nummer labAdrNr zeigt; OK übernimmt
	/// E-Mail und Fax der gewählten Zeile.
	/// </summary>
	public class DSuchenAdrAnspr : DTabellenAuswahl
	{
		public Label labAdrNr;
		public string sEMailAdresseAusgewaehlt = "";
		public string sFaxAusgewaehlt = "";

		public DSuchenAdrAnspr() : base("Ansprechpartner suchen", 560)
		{
			Panel panOben = new Panel();
			panOben.Dock = DockStyle.Top;
			panOben.Height = 30;
			Label labText = new Label();
			labText.Text = "Adresse Nr.:";
			labText.SetBounds(8, 8, 80, 20);
			labAdrNr = new Label();
			labAdrNr.Name = "labAdrNr";
			labAdrNr.SetBounds(90, 8, 200, 20);
			panOben.Controls.AddRange(new Control[] { labText, labAdrNr });
			// Added after the base form's grid and panel, so this top panel is docked first and
			// the grid fills the space below it.
			this.Controls.Add(panOben);

			dataGridView1.MultiSelect = false;
			// OK schließt erst, wenn eine Zeile gewählt ist.
			btnOK.DialogResult = DialogResult.None;
			btnOK.Click += new EventHandler(btnOK_Click);
			this.Load += new EventHandler(DSuchenAdrAnspr_Load);
		}

		private void DSuchenAdrAnspr_Load(object sender, EventArgs e)
		{
			int iAdrNr;
			// Text that is not a number leaves iAdrNr at 0, so the query runs with ADRNR = 0
			// instead of failing.
			int.TryParse(labAdrNr.Text, out iAdrNr);
			TabelleLaden("SELECT NAME, EMAIL, FAX FROM ansprechpartner WHERE ADRNR = {0}ADRNR ORDER BY NAME",
				"ADRNR", iAdrNr, "Fehler beim Lesen der Ansprechpartner:");
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Uses the first selected row and falls back to the row of the current cell. R is null
			// only when the grid has no current row, for example when it is empty.
			DataGridViewRow R = dataGridView1.SelectedRows.Count > 0 ? dataGridView1.SelectedRows[0] : dataGridView1.CurrentRow;
			if (R == null)
			{
				MessageBox.Show("Bitte einen Ansprechpartner auswählen!");
				return;
			}
			// A NULL database value arrives as DBNull, and Convert.ToString turns it into "", so a
			// missing e-mail or fax becomes an empty string.
			sEMailAdresseAusgewaehlt = Convert.ToString(R.Cells["EMAIL"].Value).Trim();
			sFaxAusgewaehlt = Convert.ToString(R.Cells["FAX"].Value).Trim();
			this.DialogResult = DialogResult.OK;
		}
	}
}

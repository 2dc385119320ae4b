using System;
using System.Drawing;
using System.Windows.Forms;

namespace CRRUN12
{
	/// <summary>
	/// Auswahl eines Ansprechpartners der Adresse, deren Nummer labAdrNr zeigt; OK übernimmt
	/// E-Mail und Fax der gewählten Zeile.
	/// </summary>
	public class DSuchenAdrAnspr : Form
	{
		public Label labAdrNr;
		public string sEMailAdresseAusgewaehlt = "";
		public string sFaxAusgewaehlt = "";

		public DataGridView dataGridView1;

		public DSuchenAdrAnspr()
		{
			this.Text = "Ansprechpartner suchen";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(560, 320);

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

			dataGridView1 = new DataGridView();
			dataGridView1.Name = "dataGridView1";
			dataGridView1.Dock = DockStyle.Fill;
			dataGridView1.ReadOnly = true;
			dataGridView1.AllowUserToAddRows = false;
			dataGridView1.AllowUserToDeleteRows = false;
			dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			dataGridView1.MultiSelect = false;
			dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

			Panel panUnten = new Panel();
			panUnten.Dock = DockStyle.Bottom;
			panUnten.Size = new Size(560, 40);
			Button btnOK = new Button();
			btnOK.Name = "btnOK";
			btnOK.Text = "OK";
			btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnOK.SetBounds(392, 8, 75, 25);
			btnOK.Click += new EventHandler(btnOK_Click);
			Button btnAbbrechen = new Button();
			btnAbbrechen.Name = "btnAbbrechen";
			btnAbbrechen.Text = "Abbrechen";
			btnAbbrechen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnAbbrechen.DialogResult = DialogResult.Cancel;
			btnAbbrechen.SetBounds(475, 8, 75, 25);
			panUnten.Controls.AddRange(new Control[] { btnOK, btnAbbrechen });

			this.Controls.Add(dataGridView1);
			this.Controls.Add(panOben);
			this.Controls.Add(panUnten);
			this.AcceptButton = btnOK;
			this.CancelButton = btnAbbrechen;
			this.Load += new EventHandler(DSuchenAdrAnspr_Load);
		}

		private void DSuchenAdrAnspr_Load(object sender, EventArgs e)
		{
			int iAdrNr;
			int.TryParse(labAdrNr.Text, out iAdrNr);
			try
			{
				dataGridView1.DataSource = new xSQL().GetDataTable("SELECT NAME, EMAIL, FAX FROM ansprechpartner WHERE ADRNR = {0}ADRNR ORDER BY NAME", "ADRNR", iAdrNr);
			}
			catch (Exception exp)
			{
				MessageBox.Show("Fehler beim Lesen der Ansprechpartner:\n" + exp.Message);
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			DataGridViewRow R = dataGridView1.SelectedRows.Count > 0 ? dataGridView1.SelectedRows[0] : dataGridView1.CurrentRow;
			if (R == null)
			{
				MessageBox.Show("Bitte einen Ansprechpartner auswählen!");
				return;
			}
			sEMailAdresseAusgewaehlt = Convert.ToString(R.Cells["EMAIL"].Value).Trim();
			sFaxAusgewaehlt = Convert.ToString(R.Cells["FAX"].Value).Trim();
			this.DialogResult = DialogResult.OK;
		}
	}
}

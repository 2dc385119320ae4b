using System;
using System.Drawing;
using System.Windows.Forms;

namespace CRRUN12
{
	/// <summary>
	/// Zeigt die Dokumente der Auftragsart des Auftrags iAuftrNr; die markierten Zeilen
	/// (Spalten PFADNAME und DATEINAME) übernimmt der Aufrufer nach OK als Anhänge.
	/// </summary>
	public class DAuftrArtDokView : Form
	{
		public int iAuftrNr;
		public DataGridView dataGridView1;

		public DAuftrArtDokView()
		{
			this.Text = "Dokumente der Auftragsart";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(600, 320);

			dataGridView1 = new DataGridView();
			dataGridView1.Name = "dataGridView1";
			dataGridView1.Dock = DockStyle.Fill;
			dataGridView1.ReadOnly = true;
			dataGridView1.AllowUserToAddRows = false;
			dataGridView1.AllowUserToDeleteRows = false;
			dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			dataGridView1.MultiSelect = true;
			dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

			Panel panUnten = new Panel();
			panUnten.Dock = DockStyle.Bottom;
			panUnten.Size = new Size(600, 40);
			Button btnOK = new Button();
			btnOK.Name = "btnOK";
			btnOK.Text = "OK";
			btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(432, 8, 75, 25);
			Button btnAbbrechen = new Button();
			btnAbbrechen.Name = "btnAbbrechen";
			btnAbbrechen.Text = "Abbrechen";
			btnAbbrechen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnAbbrechen.DialogResult = DialogResult.Cancel;
			btnAbbrechen.SetBounds(515, 8, 75, 25);
			panUnten.Controls.AddRange(new Control[] { btnOK, btnAbbrechen });

			this.Controls.Add(dataGridView1);
			this.Controls.Add(panUnten);
			this.AcceptButton = btnOK;
			this.CancelButton = btnAbbrechen;
			this.Load += new EventHandler(DAuftrArtDokView_Load);
		}

		private void DAuftrArtDokView_Load(object sender, EventArgs e)
		{
			this.Text = "Dokumente der Auftragsart zu Auftrag " + iAuftrNr.ToString();
			try
			{
				dataGridView1.DataSource = new xSQL().GetDataTable("SELECT auftrartdok.PFADNAME, auftrartdok.DATEINAME FROM auftrag INNER JOIN auftrartdok ON auftrartdok.AUFTRART = auftrag.AUFTRART WHERE auftrag.AUFTRNR = {0}AUFTRNR ORDER BY auftrartdok.DATEINAME", "AUFTRNR", iAuftrNr);
			}
			catch (Exception exp)
			{
				MessageBox.Show("Fehler beim Lesen der Dokumente:\n" + exp.Message);
			}
		}
	}
}

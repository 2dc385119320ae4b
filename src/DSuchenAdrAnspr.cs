using System;
using System.Data;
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
			panUnten.Height = 40;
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
			string sMarke = GlobaleVariablen.SqlDatenbankTyp == "ORACLE" ? ":" : "@";

			IDbConnection Conn = new xSQL().GetConnectionObj();
			try
			{
				Conn.ConnectionString = GlobaleVariablen.sConnectionString;
				Conn.Open();
				IDbCommand Cmd = Conn.CreateCommand();
				Cmd.CommandText = "SELECT NAME, EMAIL, FAX FROM ansprechpartner WHERE ADRNR = " + sMarke + "ADRNR ORDER BY NAME";
				IDbDataParameter P = Cmd.CreateParameter();
				P.ParameterName = (sMarke == "@" ? "@" : "") + "ADRNR";
				P.DbType = DbType.Int32;
				P.Value = iAdrNr;
				Cmd.Parameters.Add(P);
				DataTable T = new DataTable("ansprechpartner");
				T.Load(Cmd.ExecuteReader());
				dataGridView1.DataSource = T;
			}
			catch (Exception exp)
			{
				MessageBox.Show("Fehler beim Lesen der Ansprechpartner:\n" + exp.Message);
			}
			finally
			{
				if (Conn != null) Conn.Close();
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

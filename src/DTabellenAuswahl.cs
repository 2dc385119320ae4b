/*
 * Base form for read-only pick lists. The constructor builds a full-row-select grid and an
 * OK/Abbrechen bar sized to the given width. Derived dialogs fill the grid by calling TabelleLaden
 * from their Load handlers. btnOK is protected, so a subclass can take OK's closing over.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CRRUN12
{
	/// <summary>
	/// Auswahldialog mit einer Tabelle (dataGridView1, ganze Zeilen) und den Knöpfen OK und Abbrechen;
	/// die Grundlage von DSuchenAdrAnspr und DAuftrArtDokView.
	/// </summary>
	public class DTabellenAuswahl : Form
	{
		public DataGridView dataGridView1;
		protected Button btnOK;

		public DTabellenAuswahl(string sTitel, int iBreite)
		{
			this.Text = sTitel;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(iBreite, 320);

			dataGridView1 = new DataGridView();
			dataGridView1.Name = "dataGridView1";
			dataGridView1.Dock = DockStyle.Fill;
			dataGridView1.ReadOnly = true;
			dataGridView1.AllowUserToAddRows = false;
			dataGridView1.AllowUserToDeleteRows = false;
			dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

			Panel panUnten = new Panel();
			panUnten.Dock = DockStyle.Bottom;
			panUnten.Size = new Size(iBreite, 40);
			btnOK = new Button();
			btnOK.Name = "btnOK";
			btnOK.Text = "OK";
			btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnOK.DialogResult = DialogResult.OK;
			// The buttons keep to the right edge for any width. With iBreite 600, OK sits at 432
			// to 507 and Abbrechen at 515 to 590, leaving an 8-pixel gap between them and 10
			// pixels to the edge.
			btnOK.SetBounds(iBreite - 168, 8, 75, 25);
			Button btnAbbrechen = new Button();
			btnAbbrechen.Name = "btnAbbrechen";
			btnAbbrechen.Text = "Abbrechen";
			btnAbbrechen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnAbbrechen.DialogResult = DialogResult.Cancel;
			btnAbbrechen.SetBounds(iBreite - 85, 8, 75, 25);
			panUnten.Controls.AddRange(new Control[] { btnOK, btnAbbrechen });

			// The grid is added before the bottom panel, so docking gives the panel its 40 pixels
			// first and the grid fills the remaining height.
			this.Controls.Add(dataGridView1);
			this.Controls.Add(panUnten);
			this.AcceptButton = btnOK;
			this.CancelButton = btnAbbrechen;
		}

		/// <summary>Füllt die Tabelle aus sSelect mit seinem einen Parameter; ein Fehler wird gemeldet.</summary>
		protected void TabelleLaden(string sSelect, string sParamName, object oWert, string sFehler)
		{
			try
			{
				// Binding a table lets the grid generate one column per result column, named after
				// it. This is what lets derived dialogs read cells by name, such as "EMAIL".
				dataGridView1.DataSource = new xSQL().GetDataTable(sSelect, sParamName, oWert);
			}
			catch (Exception exp)
			{
				// After a failure the grid keeps whatever it showed before, which is empty on
				// first load, and the dialog stays open.
				MessageBox.Show(sFehler + "\n" + exp.Message);
			}
		}
	}
}

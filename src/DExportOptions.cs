/*
 * Builds a fixed-size dialog entirely in code. It shows the report name read-only, takes an
 * editable target file name and offers ten export formats in a drop-down list. The three input
 * controls are public fields. OK and Abbrechen close the dialog through their DialogResult, and
 * Enter and Escape press them through AcceptButton and CancelButton.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CRRUN12
{
	/// <summary>
	/// Dialog für den Export (Ziel 2): Report, Dateiname und Format. Die Reihenfolge der Formate
	/// entspricht dem Index, den ReportLadenUndVerarbeiten auswertet; PDF (6) ist vorgewählt.
	/// </summary>
	public class DExportOptions : Form
	{
		public TextBox tboxReport;
		public TextBox tboxDateiName;
		public ComboBox cboExportFormat;

		public DExportOptions()
		{
			this.Text = "Export-Optionen";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(520, 150);

			tboxReport = new TextBox();
			tboxReport.Name = "tboxReport";
			tboxReport.ReadOnly = true;
			tboxReport.SetBounds(100, 12, 408, 20);

			tboxDateiName = new TextBox();
			tboxDateiName.Name = "tboxDateiName";
			tboxDateiName.SetBounds(100, 42, 408, 20);

			cboExportFormat = new ComboBox();
			cboExportFormat.Name = "cboExportFormat";
			// DropDownList stops the user from typing free text, so SelectedIndex always points at
			// one of the listed entries.
			cboExportFormat.DropDownStyle = ComboBoxStyle.DropDownList;
			cboExportFormat.SetBounds(100, 72, 200, 21);
			// Each entry's position is the index the caller sees, from 0 for Crystal Report to 9
			// for CSV, so inserting or moving an entry shifts every index after it.
			cboExportFormat.Items.AddRange(new object[] {
				"Crystal Report", "Excel", "Excel nur Daten", "HTML 3.2", "HTML 4.0",
				"kein Format", "PDF", "Rich Text", "Word", "CSV" });
			cboExportFormat.SelectedIndex = 6;

			Button btnOK = new Button();
			btnOK.Name = "btnOK";
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(352, 112, 75, 25);

			Button btnAbbrechen = new Button();
			btnAbbrechen.Name = "btnAbbrechen";
			btnAbbrechen.Text = "Abbrechen";
			btnAbbrechen.DialogResult = DialogResult.Cancel;
			btnAbbrechen.SetBounds(433, 112, 75, 25);

			this.Controls.AddRange(new Control[] {
				NeuesLabel("Report:", 15), tboxReport,
				NeuesLabel("Dateiname:", 45), tboxDateiName,
				NeuesLabel("Format:", 75), cboExportFormat,
				btnOK, btnAbbrechen });
			this.AcceptButton = btnOK;
			this.CancelButton = btnAbbrechen;
		}

		/// <summary>
		/// Makes an 85-pixel label in the left column. Each iTop is three pixels below its text box
		/// (15 against 12, 45 against 42, 75 against 72), so the label texts line up with the box
		/// texts.
		/// </summary>
		private static Label NeuesLabel(string sText, int iTop)
		{
			Label L = new Label();
			L.Text = sText;
			L.SetBounds(12, iTop, 85, 20);
			return L;
		}
	}
}

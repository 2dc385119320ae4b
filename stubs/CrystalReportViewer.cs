// Stand-in for the report engine's viewer control, which cannot be had here. It shows the report's
// text rendering (the same as export and print) below two status lines "Seite n" and "Zoom n%";
// a rendering that fails shows "Fehler: <message>" instead.
using System;
using System.Drawing;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;

namespace CrystalDecisions.Windows.Forms
{
	public class ZoomEventArgs : EventArgs
	{
		public ZoomEventArgs(int iZoom) { NewZoomFactor = iZoom; }
		public int NewZoomFactor { get; private set; }
	}

	public delegate void ZoomEventHandler(object source, ZoomEventArgs e);

	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(Exception ex) { Exception = ex; }
		public Exception Exception { get; private set; }
	}

	public delegate void ExceptionEventHandler(object source, ExceptionEventArgs e);

	public class CrystalReportViewer : UserControl
	{
		private TextBox tboxReport;
		private object oReportSource;
		private string sSelectionFormula = "";
		private int iSeite = 1;
		private int iZoom = 100;

		public event ZoomEventHandler ViewZoom;
		public event ExceptionEventHandler Error;

		public CrystalReportViewer()
		{
			tboxReport = new TextBox();
			tboxReport.Multiline = true;
			tboxReport.ReadOnly = true;
			tboxReport.ScrollBars = ScrollBars.Both;
			tboxReport.WordWrap = false;
			tboxReport.Font = new Font(FontFamily.GenericMonospace, 9F);
			tboxReport.Dock = DockStyle.Fill;
			Controls.Add(tboxReport);
		}

		/// <summary>Der anzuzeigende Report (ein ReportDocument); das Zuweisen zeigt ihn an.</summary>
		public object ReportSource
		{
			get { return oReportSource; }
			set { oReportSource = value; Anzeigen(true); }
		}

		public bool ShowParameterPanelButton { get; set; }

		/// <summary>Die Auswahlformel gilt für den angezeigten Report.</summary>
		public string SelectionFormula
		{
			get { return sSelectionFormula; }
			set
			{
				sSelectionFormula = value ?? "";
				ReportDocument oReport = oReportSource as ReportDocument;
				if (oReport != null) oReport.DataDefinition.RecordSelectionFormula = sSelectionFormula;
				Anzeigen(false);
			}
		}

		public void ShowNthPage(int pageNumber)
		{
			iSeite = pageNumber;
			Anzeigen(false);
		}

		public void ShowFirstPage()
		{
			ShowNthPage(1);
		}

		public void Zoom(int zoomFactor)
		{
			iZoom = zoomFactor;
			Anzeigen(false);
			if (ViewZoom != null) ViewZoom(this, new ZoomEventArgs(zoomFactor));
		}

		/// <summary>Stellt den Report neu dar, mit den aktuellen Druckoptionen.</summary>
		public void RefreshReport()
		{
			Anzeigen(true);
		}

		// Ein Fehler beim Darstellen wird nur beim Zuweisen der Quelle und beim Aktualisieren als Error gemeldet,
		// Seite, Zoom und Auswahlformel zeigen ihn nur im Text.
		private void Anzeigen(bool bFehlerMelden)
		{
			string sText = "";
			try
			{
				if (oReportSource != null)
				{
					ReportDocument oReport = oReportSource as ReportDocument;
					if (oReport == null) throw new ArgumentException("Die Report-Quelle ist kein Report: " + oReportSource);
					sText = oReport.Darstellung("Vorschau");
				}
			}
			catch (Exception ex)
			{
				sText = "Fehler: " + ex.Message + "\n";
				if (bFehlerMelden && Error != null) Error(this, new ExceptionEventArgs(ex));
			}
			tboxReport.Lines = ("Seite " + iSeite + "\nZoom " + iZoom + "%\n\n" + sText).TrimEnd('\n').Split('\n');
		}
	}
}

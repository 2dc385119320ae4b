// Stand-in for the report engine (ReportDocument and its shared types), which cannot be had here.
// A report file for it is plain text, one entry a line:
//   Table NAME / Formula NAME / Parameter NAME / Selection FORMULA
// Export, print and viewer all show the same text rendering (ReportDocument.Darstellung).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
	public class ReportDocument
	{
		private string sDatei;
		private DataDefinition oDataDefinition = new DataDefinition();
		private Database oDatabase = new Database();
		private ParameterFields oParameterFields = new ParameterFields();
		private PrintOptions oPrintOptions = new PrintOptions();

		public DataDefinition DataDefinition { get { return oDataDefinition; } }
		public Database Database { get { return oDatabase; } }
		public ParameterFields ParameterFields { get { return oParameterFields; } }
		// Schacht und Drucker bleiben beim Laden eines anderen Reports erhalten (sie werden vor dem Laden gesetzt);
		// die Ausrichtung wird die im Report gespeicherte (das Textformat speichert keine: DefaultPaperOrientation).
		public PrintOptions PrintOptions { get { return oPrintOptions; } }

		/// <summary>Lädt die Report-Datei; eine fehlende Datei wirft, der Report ist dann nicht geladen.</summary>
		public string FileName
		{
			get { return sDatei ?? ""; }
			set
			{
				sDatei = null;
				oDataDefinition = new DataDefinition();
				oDatabase = new Database();
				oParameterFields = new ParameterFields();
				oPrintOptions.PaperOrientation = PaperOrientation.DefaultPaperOrientation;
				if (!File.Exists(value))
				{
					throw new FileNotFoundException("Laden des Reports fehlgeschlagen: Datei '" + value + "' nicht gefunden.", value);
				}
				foreach (string sZeile in File.ReadAllLines(value))
				{
					string s = sZeile.Trim();
					int iLeer = s.IndexOf(' ');
					if (iLeer < 0) continue;
					string sArt = s.Substring(0, iLeer);
					string sWert = s.Substring(iLeer + 1).Trim();
					if (sArt == "Table") oDatabase.Tables.Add(new Table(sWert));
					else if (sArt == "Formula") oDataDefinition.FormulaFields.Add(new FormulaFieldDefinition(sWert));
					else if (sArt == "Parameter") oParameterFields.Add(new ParameterField(sWert));
					else if (sArt == "Selection") oDataDefinition.RecordSelectionFormula = sWert;
				}
				sDatei = value;
			}
		}

		public void ExportToDisk(ExportFormatType formatType, string fileName)
		{
			// This stub writes the same plain-text rendering for every format, with the format
			// name in its header line. The report engine instead writes a real file in the chosen
			// format, such as a PDF for PortableDocFormat.
			File.WriteAllText(fileName, Darstellung(formatType.ToString()));
		}

		/// <summary>Schreibt die Darstellung als neue Datei in $PRINTER_SPOOL (sonst den Temp-Ordner).</summary>
		public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
		{
			// Nothing reaches a printer in this stub, unlike the report engine, whose
			// PrintToPrinter prints the report. Here collated is ignored, and the copy count and
			// page range only appear as text lines.
			string sText = Darstellung("Druck") + "Kopien: " + nCopies + "\nSeiten: " + startPageN + "-" + endPageN + "\n";
			string sOrdner = Environment.GetEnvironmentVariable("PRINTER_SPOOL");
			if (string.IsNullOrEmpty(sOrdner)) sOrdner = Path.GetTempPath();
			Directory.CreateDirectory(sOrdner);
			string sName = "druck-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt";
			File.WriteAllText(Path.Combine(sOrdner, sName), sText);
		}

		/// <summary>Die Textdarstellung des Reports für Export, Druck und Vorschau (ohne Passwörter).</summary>
		internal string Darstellung(string sFormat)
		{
			if (sDatei == null) throw new InvalidOperationException("Es ist kein Report geladen.");
			StringBuilder sb = new StringBuilder();
			sb.Append("Report: " + sDatei + "\n");
			sb.Append("Format: " + sFormat + "\n");
			sb.Append("Auswahlformel: " + oDataDefinition.RecordSelectionFormula + "\n");
			foreach (FormulaFieldDefinition f in oDataDefinition.FormulaFields)
				sb.Append("Formel " + f.Name + ": " + f.Text + "\n");
			foreach (Table t in oDatabase.Tables)
			{
				TableLogOnInfo i = t.LogOnInfo;
				ConnectionInfo c = i.ConnectionInfo;
				sb.Append("Tabelle " + t.Name + ": Server=" + c.ServerName + "; Datenbank=" + c.DatabaseName + "; Benutzer=" + c.UserID
					+ "; Tabelle=" + i.TableName + "; IntegratedSecurity=" + (c.IntegratedSecurity ? "ja" : "nein") + "\n");
			}
			foreach (ParameterField p in oParameterFields)
				sb.Append("Parameter " + p.Name + "\n");
			sb.Append("Drucker: " + oPrintOptions.PrinterName + "\n");
			sb.Append("Ausrichtung: " + oPrintOptions.PaperOrientation + "\n");
			sb.Append("Schacht: " + oPrintOptions.PaperSource + "\n");
			return sb.ToString();
		}
	}

	public class DataDefinition
	{
		private string sAuswahl = "";
		private FormulaFieldDefinitions oFormeln = new FormulaFieldDefinitions();
		private SQLExpressionFieldDefinitions oSqlAusdruecke = new SQLExpressionFieldDefinitions();

		public string RecordSelectionFormula { get { return sAuswahl; } set { sAuswahl = value ?? ""; } }
		public FormulaFieldDefinitions FormulaFields { get { return oFormeln; } }
		public SQLExpressionFieldDefinitions SQLExpressionFields { get { return oSqlAusdruecke; } }
	}

	public class FormulaFieldDefinition
	{
		private string sText = "";
		public FormulaFieldDefinition(string sName) { Name = sName; }
		public string Name { get; private set; }
		public string Text { get { return sText; } set { sText = value ?? ""; } }
	}

	public class FormulaFieldDefinitions : List<FormulaFieldDefinition>
	{
		/// <summary>Ein Formelname, den der Report nicht hat, wirft.</summary>
		public FormulaFieldDefinition this[string fieldName]
		{
			get
			{
				FormulaFieldDefinition f = Find(x => string.Equals(x.Name, fieldName, StringComparison.OrdinalIgnoreCase));
				if (f == null) throw new IndexOutOfRangeException("Ungültiger Index: Formel '" + fieldName + "' ist im Report nicht vorhanden.");
				return f;
			}
		}
	}

	public class SQLExpressionFieldDefinitions : List<object>
	{
	}

	public class Database
	{
		private Tables oTabellen = new Tables();
		public Tables Tables { get { return oTabellen; } }
	}

	public class Tables : List<Table>
	{
	}

	public class Table
	{
		private TableLogOnInfo oLogOn = new TableLogOnInfo();

		public Table(string sName)
		{
			Name = sName;
			oLogOn.TableName = sName;
		}

		public string Name { get; private set; }
		public TableLogOnInfo LogOnInfo { get { return oLogOn; } }

		public void ApplyLogOnInfo(TableLogOnInfo logonInfo)
		{
			oLogOn = (TableLogOnInfo)logonInfo.Clone();
		}
	}

	public class PrintOptions
	{
		private string sDrucker = "";

		public PrintOptions()
		{
			PaperOrientation = PaperOrientation.DefaultPaperOrientation;
			PaperSource = PaperSource.Auto;
			PageMargins = new PageMargins();
		}

		public PaperOrientation PaperOrientation { get; set; }
		public PaperSource PaperSource { get; set; }
		public string PrinterName { get { return sDrucker; } set { sDrucker = value ?? ""; } }
		public PageMargins PageMargins { get; set; }

		/// <summary>Übernimmt Drucker, Ausrichtung und Schacht aus den Einstellungen eines Druckdialogs.</summary>
		public void CopyFrom(System.Drawing.Printing.PrinterSettings printer, System.Drawing.Printing.PageSettings page)
		{
			PaperOrientation eAusrichtung = page.Landscape ? PaperOrientation.Landscape : PaperOrientation.Portrait;
			PaperSource eSchacht = PaperSource.Auto;
			if (page.PaperSource != null && Enum.IsDefined(typeof(PaperSource), (int)page.PaperSource.Kind))
				eSchacht = (PaperSource)(int)page.PaperSource.Kind;
			PrinterName = printer.PrinterName;
			PaperOrientation = eAusrichtung;
			PaperSource = eSchacht;
		}
	}
}

namespace CrystalDecisions.Shared
{
	public class ConnectionInfo
	{
		public string ServerName { get; set; } = "";
		public string DatabaseName { get; set; } = "";
		public string UserID { get; set; } = "";
		public string Password { get; set; } = "";
		public bool IntegratedSecurity { get; set; }
	}

	public class TableLogOnInfo
	{
		public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
		public string TableName { get; set; } = "";

		public object Clone()
		{
			TableLogOnInfo o = new TableLogOnInfo();
			o.TableName = TableName;
			o.ConnectionInfo = new ConnectionInfo
			{
				ServerName = ConnectionInfo.ServerName,
				DatabaseName = ConnectionInfo.DatabaseName,
				UserID = ConnectionInfo.UserID,
				Password = ConnectionInfo.Password,
				IntegratedSecurity = ConnectionInfo.IntegratedSecurity
			};
			return o;
		}
	}

	public class ParameterField
	{
		public ParameterField(string sName) { Name = sName; }
		public string Name { get; set; }
	}

	public class ParameterFields : List<ParameterField>
	{
	}

	public struct PageMargins
	{
		public int leftMargin;
		public int topMargin;
		public int rightMargin;
		public int bottomMargin;
	}

	public class ExportOptions
	{
		public ExportDestinationType ExportDestinationType { get; set; }
		public ExportFormatType ExportFormatType { get; set; }
	}

	public enum ExportDestinationType { DiskFile }

	public enum ExportFormatType
	{
		NoFormat, CrystalReport, RichText, WordForWindows, Excel, PortableDocFormat, HTML32, HTML40, ExcelRecord, CharacterSeparatedValues
	}

	public enum PaperOrientation { DefaultPaperOrientation, Portrait, Landscape }

	// Die Zahlen sind die Schacht-Nummern des Druckertreibers, wie System.Drawing.Printing.PaperSourceKind.
	public enum PaperSource
	{
		Upper = 1, Lower = 2, Middle = 3, Manual = 4, Envelope = 5, EnvelopeManual = 6, Auto = 7, Tractor = 8,
		SmallFormat = 9, LargeFormat = 10, LargeCapacity = 11, Cassette = 14, FormSource = 15
	}
}

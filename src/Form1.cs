/*
 * Declares the state of the application's main Windows Forms window, and releases its component
 * container on disposal. The state falls into two groups. The first is control references: a
 * Crystal Reports viewer and report document, panels, text and combo boxes, dialogs, a tray
 * NotifyIcon with its menu, and tab pages from the LidorSystems IntegralUI container library. The
 * second is plain fields for report and print settings, window geometry, database connection,
 * user, recipient and company values, plus Outlook interop handles. Fields without an initializer
 * start at the CLR defaults: null for strings and references, 0 for ints and false for bools.
 * Dispose frees the container when called with disposing true, then always defers to the base
 * Form.
 */
using System.ComponentModel;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CrystalDecisions.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Data.OleDb;
using System.Data.OracleClient;

using Microsoft.Win32;

using Microsoft.Office.Interop.Outlook; // Outlook



namespace CRRUN12
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Container that Dispose releases; it stays null until assigned, which is why Dispose
		/// checks it before use.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Windows Forms viewer control from the Crystal Reports library; it shows a report object
		/// in the window rather than printing it.
		/// </summary>
		private CrystalDecisions.Windows.Forms.CrystalReportViewer crViewer;
		private System.Windows.Forms.Panel panel2;

		private System.Windows.Forms.Panel panVorschauButtons;
		private System.Windows.Forms.Button btnVorschauWeiter;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Button btnKonfigZurueck;
		private System.Windows.Forms.Panel panMessage;
		private System.Windows.Forms.Label labMessage;
		private System.Windows.Forms.Panel panKonfiguration;
		private System.Windows.Forms.TextBox tboxReportName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tboxSQLUser;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox tboxDatabaseName;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tboxSQLServerName;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tboxSQLPW;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox tboxAliasName;
		private System.Windows.Forms.Label label9;
		/// <summary>
		/// Combo box whose selection is a string; sSQLServerType is the matching string field, but
		/// nothing shown links the two.
		/// </summary>
		private System.Windows.Forms.ComboBox cboSQLServerType;
		private System.Windows.Forms.CheckBox chkUseSQLUser;
		private System.Windows.Forms.Button btnKonfigTest;
		private System.Windows.Forms.Label labKonfigTest1;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label labKonfigTest;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label13;

		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label11;

		private System.Windows.Forms.Panel panEMailEingabeBtns;
		private System.Windows.Forms.Button btnEMailSenden;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.TextBox tboxEMailBetreff;
		private System.Windows.Forms.ComboBox cboEMailBCC;
		private System.Windows.Forms.ComboBox cboEMailCC;
		private System.Windows.Forms.ComboBox cboEMailAn;
		/// <summary>
		/// List box of attachment entries; its items are objects, so callers must know what type
		/// was added before reading them back.
		/// </summary>
		private System.Windows.Forms.ListBox lBoxEMailAnhang;
		private System.Windows.Forms.Button btnEMailAnAdrSuchen;
		private System.Windows.Forms.Button btnEMailBCCAdrSuchen;
		private System.Windows.Forms.Button btnEMailCCAdrSuchen;
		private System.Windows.Forms.RichTextBox rtextBoxEMailText;
		private System.Windows.Forms.Button btnAnhangAuftrArt;
		private System.Windows.Forms.Button btnAnhangMinus;
		private System.Windows.Forms.Button btnAnhangPlus;
		/// <summary>
		/// File dialog that returns selected paths only when ShowDialog reports OK; a cancelled
		/// dialog leaves its FileName unchanged.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem eMailAnSuchenToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem eMailKopieSuchenToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem eMailBlindKopieSuchenToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem anhangHinzufügenToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem anhangEntfernenToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem anhangAusAuftragsdokumentenSuchenToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem eMailSendenToolStripMenuItem;
		private System.Windows.Forms.Panel panEMailMessage;
		private System.Windows.Forms.ListBox lboxEMailMessage;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rbMAPI;
		private System.Windows.Forms.RadioButton rbOutlook;

		private System.Windows.Forms.Panel panEMailEingabe;
		private System.Windows.Forms.Panel panEMailAdressen;
		private System.Windows.Forms.Panel panEMailAnhang;
		private System.Windows.Forms.Panel panEMailText;
		private System.Windows.Forms.Panel panel7;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Panel panel8;
		private System.Windows.Forms.CheckBox chkMailAnzeigen;
		private System.Windows.Forms.Label labVersion;
		/// <summary>
		/// Engine-side report object, separate from the viewer field; the viewer displays a report
		/// only once one is assigned to its ReportSource.
		/// </summary>
		private CrystalDecisions.CrystalReports.Engine.ReportDocument reportDocument1;
		private System.Windows.Forms.Label labBetaVersion;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Button btnHilfe;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
		private System.Windows.Forms.ToolStripMenuItem menHilfe;
		private System.Windows.Forms.Panel panMailOptionen;
		private System.Windows.Forms.Label labMailOptionen;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button btnHilfeEMailOptionen;
		private System.Windows.Forms.ComboBox cboSchacht;
		private System.Windows.Forms.Panel panel10;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.TextBox textBoxConnectionString;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.CheckBox chkConnected;
		private System.Windows.Forms.Label label21;

		/// <summary>
		/// Expander container from the IntegralUI library; its child controls are hosted inside it
		/// rather than directly on the form.
		/// </summary>
		private LidorSystems.IntegralUI.Containers.Expander expanderRpExecuter;
		private System.Windows.Forms.ListBox listBoxReports;
		private System.Windows.Forms.Button btnUniversellStarten;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.TextBox tboxTblPrefix;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Button btnProtokollCopy;
		/// <summary>
		/// Standard print dialog whose PrinterSettings object can be passed on to set printer,
		/// copies and page range.
		/// </summary>
		private System.Windows.Forms.PrintDialog printDialog1;
		private System.Windows.Forms.CheckBox chkTabellenAnpassen;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Panel panel11;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.ListView listViewProt;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ToolStripMenuItem aktualisierenToolStripMenuItem;
		private System.Windows.Forms.Button btnCloseMinimize;
		private System.Windows.Forms.Button btnCloseMinimize2;
		private System.Windows.Forms.Button btnCloseMinimize3;
		private System.Windows.Forms.Panel panel12;
		private System.Windows.Forms.Button btnCloseMinimize4;
		private System.Windows.Forms.Button button8;
		/// <summary>
		/// IntegralUI tab control; the five tab pages declared after it are separate fields, so
		/// adding or removing a page needs both a field and a page entry.
		/// </summary>
		private LidorSystems.IntegralUI.Containers.TabControl TabControlMain;
		private LidorSystems.IntegralUI.Containers.TabPage tabPageWelcome2;
		private LidorSystems.IntegralUI.Containers.TabPage tabPageVorschau2;
		private LidorSystems.IntegralUI.Containers.TabPage tabPageEMail2;
		private LidorSystems.IntegralUI.Containers.TabPage tabPageKonfig2;
		private LidorSystems.IntegralUI.Containers.TabPage tabPageExport;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem beendenToolStripMenuItem;
		private System.Windows.Forms.GroupBox groupBoxFax;
		private System.Windows.Forms.Button btnHilfeFax;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.ToolStripMenuItem nachUpdateSuchenToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
		private System.Windows.Forms.Label labUniReports;
		private System.Windows.Forms.ImageList imageList16;
		private System.Windows.Forms.ContextMenuStrip menNotifyIcon;
		private System.Windows.Forms.ToolStripMenuItem menNotifyIconCaption;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem popAppClose;
		/// <summary>
		/// Icon shown in the Windows notification area; it stays visible there until it is hidden
		/// or disposed, even when the form is hidden.
		/// </summary>
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.ToolStripMenuItem popNotifyIconHelp;
		private System.Windows.Forms.Button btnQuerformat;
		private System.Windows.Forms.HelpProvider helpProvider2;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.Button btnDeleteJobs;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
		private System.Windows.Forms.ToolStripMenuItem druckjobResetToolStripMenuItem;
		private System.Windows.Forms.Button button5;
		private System.Windows.Forms.Panel panMailButtonsUnten;
		private System.Windows.Forms.Button button6;
		private System.Windows.Forms.Button button10;
		private System.Windows.Forms.Panel panel14;
		private System.Windows.Forms.Panel panel15;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox chkMailButtonsUnten;
		private System.Windows.Forms.CheckBox chkMailButtonsOben;
		private System.Windows.Forms.Button button7;
		private System.Windows.Forms.Panel panel9;

		/// <summary>
		/// Declared without an initializer, so it is null until assigned and any call through it
		/// before then throws NullReferenceException.
		/// </summary>
		Mapi mapi;

		// Globale
		bool // globale Boolsche Variablen
			bNurStarten=false,
			bParameterFieldsEnthalten=false;

		/// <summary>
		/// Window position, size, state and zoom values, all explicitly set to 0; a width or height
		/// of 0 is a valid int but not a usable window size.
		/// </summary>
		int
			iFensterLeft=0,
			iFensterTop=0,
			iFensterWidth=0,
			iFensterHeight=0,
			iFensterMaximized=0,
			iFensterZoom=0,
			iZiel=0;
		/// <summary>
		/// Explicitly false here; without the initializers they would still be false, so the values
		/// only spell out the starting state.
		/// </summary>
		bool bUniverselleReports=false,
			bUseRptSelectionFormula=false,
			bNichtCloseWennFertig=false;
		/// <summary>
		/// Unlike sUpdatePath, these strings start as null, not empty, so string methods called on
		/// them before assignment throw.
		/// </summary>
		string
			sReportName,
			sReportPfad,
			sDrucker,
			sTitel,
			sFilterText;
		/// <summary>
		/// No initializer, so this starts false.
		/// </summary>
		bool bQuerFormat;
		/// <summary>
		/// Copy count, page range and tray index all start at 0; a start and stop page of 0 do not
		/// name a real page.
		/// </summary>
		int
			iKopien,
			iStartPage,
			iStopPage,
			iSchacht;
		/// <summary>
		/// Both explicitly false at construction.
		/// </summary>
		bool
			bPromtBeforePrint=false,
			bEintragInDok=false;

		/// <summary>
		/// Numeric keys that all start at 0; since 0 is also an ordinary int, it cannot be told
		/// apart from a value that was really set.
		/// </summary>
		int
			iBezugFormular,
			iAdrNr,
			iAuftrNr,
			iRechNr,
			iBestNr,
			iD_BEZUG_FER_TABKALK_KO,
			iD_BEZUG_KOTRNR,
			iD_BEZUG_REPAUFTRNR;
		/// <summary>
		/// All null until assigned; an export file name that is still null cannot be passed where a
		/// path is required.
		/// </summary>
		string
			sAdrKurzname,
			sBetreff,
			sExportFileName;
		/// <summary>
		/// Explicitly 0, the same default iSchacht gets implicitly.
		/// </summary>
		int iSchachtErsteSeite=0;
		/// <summary>
		/// Every string in this block starts as null; concatenation treats null as empty, but
		/// member calls such as Trim or Length on an unset field throw.
		/// </summary>
		string
			strKurzname,
			strLangname,
			strVorname,
			strNachname,
			strUserTelefon,
			strUserMobil,
			strUserFax,
			strUserEMail,
			strUserDurchwahl,
			strAbteilung,
			strAbteilungKennz1,
			strAbteilungKennz2,
			strAbteilungTel,
			strUniText,
			strEmpf_Adresse,
			strEmpf_Abt,
			strEmpf_Str,
			strEmpf_PLZ,
			strEmpf_Ort,
			strRechAnschr_Adresse,
			strRechAnschr_Abt,
			strRechAnschr_Str,
			strRechAnschr_PLZ,
			strRechAnschr_Ort,
			strTitel,
			strFussText,
			strDatumVon,
			strDatumBis,
			strDruckAusleih,
			strDruckRechAn,
			strUserProfile,
			strFilialeBezeichnung,
			strTblPrefix,
			sSQLUser,
			sSQLPW,
			sSQLServerType,
			strSQLServerName;
		/// <summary>
		/// Neither has an initializer, so both start false.
		/// </summary>
		bool
			bUseSQLUser,
			bUserIstAdmin;
		/// <summary>
		/// Database and alias names, null until assigned.
		/// </summary>
		string
			strDatabaseName,
			strAliasName;
		/// <summary>
		/// Both start null.
		/// </summary>
		string sEMailAnsprPartner, sEMailAdresse;
		/// <summary>
		/// Explicitly false at construction.
		/// </summary>
		bool
			bDemoVersion=false;
		/// <summary>
		/// All thirteen strings start as null, including the version text.
		/// </summary>
		string
			sProgVersion,
			sEinzScheinTeilnr,
			sEinzScheinKodierzeile,
			sEinzScheinReferenznummer,
			sEinzScheinFrank,
			sEinzScheinCent,
			sEinzScheinReferenznummer2,
			sFormelJahr,
			sFormelJahrVon,
			sFormelJahrBis,
			sFormelMonat,
			sFormelMonatVon,
			sFormelMonatBis;

		/// <summary>
		/// The only string field given an empty-string initializer, so Length, Trim and path checks
		/// on it do not throw before it is set.
		/// </summary>
		string sUpdatePath = "";
		/// <summary>
		/// bNachUpdatenGefragt starts as false. sUpdatePath starts empty until a job reads it.
		/// </summary>
		bool bNachUpdatenGefragt;

		// Mandant
		bool bMultiLager=false;
		/// <summary>
		/// Every string in this block starts as null, so building text by concatenation yields
		/// empty parts for unset fields, while method calls on them throw.
		/// </summary>
		string
			sFirmaName1,
			sFirmaName2,
			sFirmaName3,
			sFirmaStr,
			sFirmaLand,
			sFirmaPLZ,
			sFirmaOrt,
			sFirmaAbsenderZeile,
			sFirmaTel,
			sFirmaFax,
			sFirmaInternet,
			sFirmaEMail,
			sFirmaFuss1,
			sFirmaFuss2,
			sFirmaFuss3,
			sFirmaFuss4,
			sFirmaFuss5,
			sFirmaFuss6,
			sFirmaFuss7,
			sFirmaFuss8,
			sFirmaFuss9,
			sFirmaFuss10;


		/// <summary>
		/// Starts null.
		/// </summary>
		string sIDNummer;
		/// <summary>
		/// Starts null.
		/// </summary>
		string sFiliale;

		/// <summary>
		/// Outlook object model root; all three Outlook handles start null and are COM objects
		/// reached through interop.
		/// </summary>
		Microsoft.Office.Interop.Outlook.Application oApp;
		/// <summary>
		/// In the Outlook object model a namespace is obtained from an Application, so this handle
		/// depends on oApp being set first.
		/// </summary>
		Microsoft.Office.Interop.Outlook._NameSpace oNameSpace;
		/// <summary>
		/// A folder handle is obtained through a namespace, so this is the last link of the oApp,
		/// oNameSpace, oOutboxFolder chain.
		/// </summary>
		Microsoft.Office.Interop.Outlook.MAPIFolder oOutboxFolder;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// True only when called through the public Dispose path, not from a finalizer; only
			// then is it correct to touch other managed objects.
			if( disposing )
			{
				// Guards the case where no container was ever created, where calling Dispose would
				// throw NullReferenceException.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// Runs whether disposing is true or false, so the base Form can release its window
			// handle and child controls in both paths.
			base.Dispose( disposing );
		}
	}
}

/*
 * Runs one queued report job from start to end. It reads that job's settings from its own registry
 * key into form fields and the shared GlobaleVariablen, restores the window layout and mail
 * options, and checks the database connection. It then loads the Crystal Reports document, adds
 * the configured selection formulas, points every table at the configured server and passes in the
 * formula values. Based on the output target it prints, previews, exports through a dialog, shows
 * the mail/fax preview or writes a PDF, and may record a document link. The window then either
 * minimises or closes, and it closes only when the current job number equals iJOBNR_MAX.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CRRUN12.xBib;
using CrystalDecisions.CrystalReports.Engine; 
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.Shared; 
using System.IO;
using MySql.Data.MySqlClient;
using System.Data.OracleClient;
using Microsoft.Office.Interop.Outlook;

namespace CRRUN12
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Report-Download, Verarbeitung etc.
		/// </summary>
		private void ReportLadenUndVerarbeiten(int iJOBNR_Aktuell,int iJOBNR_MAX)
		{
			// Shared loop counter, reused for the report file scan, the selection entries and the
			// parameter field scan further down.
			int                       i       = 0;
            string sTemp;
            Boolean bReportStartOk;
            xBib.Biblio cl_blio;

            // This one helper object serves every registry read, the connection probe and the
            // document link writes for the whole job.
            cl_blio = new CRRUN12.xBib.Biblio();

            // Only the failed connection probe sets this to false, and that path returns at once.
            bReportStartOk = true;

            // Protokollblätter ausblenden
            TabControlMain.SelectedPage = tabPageVorschau2;

			// The protocol list is cleared for each job, so it only shows the entries of the job
			// now running.
			listViewProt.Items.Clear();  // Protokolleinträge zurücksetzen
		    listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString()+ "-Protokoll-Start: Report laden und verarbeiten");

			cboEMailCC.Text = "";
			cboEMailBCC.Text = "";

			cl_blio.SetRegistryString("Ready","Flag","0");

			// A stored left edge that is negative or past the primary screen's working width falls
			// back to 0. For example, 2500 on a 1920-pixel-wide screen becomes 0.
			iFensterLeft = cl_blio.GetRegistryInt("WindowState","Left",0);
			if (iFensterLeft < 0)
			{
				iFensterLeft = 0;
			}
			if (iFensterLeft > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
			{
				iFensterLeft = 0;
			}
			// The top edge is only checked for negative values; there is no upper bound against
			// the screen height.
			iFensterTop  = cl_blio.GetRegistryInt("WindowState","Top",0);
			if (iFensterTop < 0)
			{
				iFensterTop = 0;
			}
			// Width and height below 200 pixels count as unusable and fall back to 1024 x 768. For
			// example, a stored width of 150 becomes 1024.
			iFensterWidth = cl_blio.GetRegistryInt("WindowState","Width",1024);
			if (iFensterWidth < 200)
			{
				iFensterWidth = 1024;
			}
			iFensterHeight = cl_blio.GetRegistryInt("WindowState","Height",768);
			if (iFensterHeight < 200)
			{
				iFensterHeight = 768;
			}
			// Any value above 0 means maximized. Zoom is not used for the window; it is passed to
			// crViewer.Zoom when a viewer is shown later.
			iFensterMaximized = cl_blio.GetRegistryInt("WindowState","Maximized",0);
			iFensterZoom = cl_blio.GetRegistryInt("WindowState","Zoom",100);

			// The stored bounds are applied before maximizing, so they become the normal-state
			// rectangle the window returns to when restored.
			this.Left = iFensterLeft;
			this.Top = iFensterTop;
			this.Width = iFensterWidth;
			this.Height = iFensterHeight;
			
			if (iFensterMaximized > 0)
			{
				this.WindowState = FormWindowState.Maximized;
			}
			
			// Unlike the mail settings below, this option is read as a bool through
			// GetRegistryBool, with true as the fallback.
			chkTabellenAnpassen.Checked= cl_blio.GetRegistryBool("Options","chkTabellenAnpassen",true);

			// The personal settings are stored as text, and only "1" counts as checked; any other
			// value, including an empty one, leaves the box unchecked.
			chkMailAnzeigen.Checked = cl_blio.GetRegistryStringPersonal("Standard", "chkMailAnzeigen", "0") == "1";
			rbOutlook.Checked       = cl_blio.GetRegistryStringPersonal("Standard", "rbOutlook", "0") == "1";
			rbMAPI.Checked          = cl_blio.GetRegistryStringPersonal("Standard", "rbMAPI", "0") == "1";

			// At least one send method must be selected, so Outlook is chosen when the stored
			// settings enable neither.
			if (!rbOutlook.Checked & !rbMAPI.Checked)
			{
				rbOutlook.Checked = true;
			}
			chkMailButtonsOben.Checked = cl_blio.GetRegistryStringPersonal("chkMailButtons", "Oben", "1") == "1";
			chkMailButtonsUnten.Checked = cl_blio.GetRegistryStringPersonal("chkMailButtons", "Unten", "0") == "1";
			// Same rule for the mail button panels: if neither top nor bottom is set, the top
			// panel is used.
			if (!chkMailButtonsOben.Checked & !chkMailButtonsUnten.Checked)
			{
				chkMailButtonsOben.Checked = true;
			}

			panMailButtonsUnten.Visible = chkMailButtonsUnten.Checked;
			panEMailEingabeBtns.Visible = chkMailButtonsOben.Checked;
			// The mail options panel height comes from a global key, not the per-job key; 70 is
			// the fallback.
			panMailOptionen.Height = cl_blio.GetRegistryInt("panMailOptionen", "Height", 70);

			// Each job has its own key, so job 3 reads from Software\Belsafen\CRRUN12_3\.
			string path_ini = "Software\\Belsafen\\CRRUN12_" + iJOBNR_Aktuell.ToString() + "\\";

			// Output target code. Per the protocol lines further down: 0 printer, 1 preview, 2
			// export, 3 e-mail, 4 PDF file; 13 also shows the fax group box.
			sTemp = cl_blio.GetRegistryString(path_ini,"Ausgabe","Ziel","0");
			// A non-numeric value makes Convert.ToInt32 throw here, and nothing in this method
			// catches it at this point.
			iZiel = Convert.ToInt32(sTemp);

            // A printer job (target 0) does not bring the window up here; the printer block later
            // only minimises it.
            if (iZiel > 0)
			{
				ShowWindow();
                this.Refresh(); 
			}

			// EMail-Panel nur anzeigen wenn Email-Ziel
			// und nach Vorschau dieses Panel verbergen
			groupBoxFax.Visible = false;
			// Only the mail targets 3 and 13 get the preview buttons and the e-mail tab; 13
			// additionally shows the fax group box.
			if (iZiel == 3 | iZiel == 13)
			{
				this.panVorschauButtons.Visible = true;
				this.tabPageEMail2.Visible = true; 
                if (iZiel == 13) { groupBoxFax.Visible = true; }
			}
			else
			{
				this.panVorschauButtons.Visible = false;
				this.tabPageEMail2.Visible = false; 

			}

			// The export target opens on its own tab; every other target hides it.
			if (iZiel == 2)
			{
				tabPageExport.Visible=true;
				TabControlMain.SelectedPage  = tabPageExport;
			}

			else
			{
				tabPageExport.Visible=false;
			}

			// -----------------------------------------------------------------------------------
			sTemp = cl_blio.GetRegistryString(path_ini,"Ausgabe","UniverselleReports","false");
			// Boolean registry values are compared after ToLower, so "True" and "TRUE" both count
			// and any other text means false. The same pattern is used for every flag below.
			if (sTemp.ToLower() == "true")
			{
				bUniverselleReports = true;
				expanderRpExecuter.Visible = true;
			}
			else
			{
				bUniverselleReports = false;
			}



			// -----------------------------------------------------------------------------------
			sTemp = cl_blio.GetRegistryString(path_ini,"Report","ProgrammTyp","0");
			// The program type is kept globally. Value 2 skips the connection probe and the
			// signature and logs tables on by server name instead of alias. Value 0 allows the
			// document link after printing.
			GlobaleVariablen.iProgrammTyp = Convert.ToInt32(sTemp);

			sProgVersion = cl_blio.GetRegistryString(path_ini,"Report","ReflexVersion","");
			sUpdatePath = cl_blio.GetRegistryString(path_ini,"Report","UpdatePath","");

			// The update check runs at most once per form instance; the flag stays set for every
			// later job in the same window.
			if (!bNachUpdatenGefragt)
			{
				NachUpdateSuchen(false);
				bNachUpdatenGefragt = true;
			}

			sReportName = cl_blio.GetRegistryString(path_ini,"Report","DateiName","");
			// Without a report file name nothing can be loaded. The jobs are reset and the method
			// returns without calling SetFlagDassVorgangBeendet, minimising instead of closing
			// when NichtCloseWennFertig was set by an earlier job.
			if (sReportName.Length == 0)
			{
				MessageBox.Show("Fehler: Der Report-Name fehlt!\nStellen Sie sicher, dass Sie mit der richtigen Programm-Version\n(ab Release 110420) arbeiten.");
				ResetRegistryJobs();
				if (bNichtCloseWennFertig)
				{
					MinimizeWindow();
				}
				else
				{
					// Close is only reached for the last job number, so the earlier jobs of a
					// batch leave the form open for the next one.
					if (iJOBNR_Aktuell == iJOBNR_MAX)
					{
						Close();
					}
				}
				return;
			}

			// These connection values are used three times: in the connection string for the
			// probe, in each report table's logon info, and on the configuration tab.
			strAliasName = cl_blio.GetRegistryString(path_ini,"Report","Alias","");
			strDatabaseName = cl_blio.GetRegistryString(path_ini,"Report","Datenbank","");
			strSQLServerName = cl_blio.GetRegistryString(path_ini,"Report","Server","");
            sSQLServerType = cl_blio.GetRegistryString(path_ini, "Report", "DatenbankArt", "");
			sSQLUser = cl_blio.GetRegistryString(path_ini,"Report","User","");
			sSQLPW = cl_blio.GetRegistryString(path_ini,"Report","Passwort","");
			strTblPrefix = cl_blio.GetRegistryString(path_ini,"Report","TablePrefix","");

			// Trusted_Connection true means no SQL user. The connection string then gets
			// Integrated Security and the table logon sets IntegratedSecurity.
			sTemp = cl_blio.GetRegistryString(path_ini,"Report","Trusted_Connection","false");
			if (sTemp.ToLower() == "true")
			{
				bUseSQLUser=false;
			}
			else
			{
				bUseSQLUser=true;
			}

			// Admin rights decide whether the configuration tab is visible and whether its fields
			// and test button can be used, and which connection-failure message is shown.
			sTemp = cl_blio.GetRegistryString(path_ini,"Report","AdminUser","false");
			if (sTemp.ToLower() == "true")
			{
				bUserIstAdmin=true;
			}
			else
			{
				bUserIstAdmin=false;
			}

			// In the demo version a print target is turned into a preview further down.
			sTemp = cl_blio.GetRegistryString(path_ini,"Report","DemoVersion","false");
			if (sTemp.ToLower() == "true")
			{
				bDemoVersion=true;
			}
			else
			{
				bDemoVersion=false;
			}

			// MultiLager decides whether a Filiale value is read at all; without it sFiliale stays
			// empty.
			sTemp = cl_blio.GetRegistryString(path_ini,"Report","MultiLager","false");
			if (sTemp.ToLower() == "true")
			{
				bMultiLager=true;
			}
			else
			{
				bMultiLager=false;
			}

			listViewProt.Items.Add("AliasName:" + strAliasName);
			listViewProt.Items.Add("DatabaseName:" + strDatabaseName);
			listViewProt.Items.Add("SQLServerName:" + strSQLServerName);
            listViewProt.Items.Add("SQLServerType:" + sSQLServerType);
            listViewProt.Items.Add("SQLUser:" + sSQLUser);
			// The password is masked in the protocol; an empty password logs nothing after the
			// colon.
			listViewProt.Items.Add("SQLPW:" + (string.IsNullOrEmpty(sSQLPW) ? "" : "********"));
			listViewProt.Items.Add("TblPrefix:" + strTblPrefix);
			listViewProt.Items.Add("UseSQLUser:" + bUseSQLUser);
			listViewProt.Items.Add("bUserIstAdmin:" + bUserIstAdmin);
			listViewProt.Items.Add("bDemoVersion:" + bDemoVersion);
			listViewProt.Items.Add("bMultiLager:" + bMultiLager);

			// sTitel may later be replaced by the Adresse/Art value when that entry is filled.
			sTitel = cl_blio.GetRegistryString(path_ini,"Formel","Titel","");
			strKurzname = cl_blio.GetRegistryString(path_ini,"Formel","UserKurzname","");
			strVorname = cl_blio.GetRegistryString(path_ini,"Formel","UserVorname","");
			strNachname = cl_blio.GetRegistryString(path_ini,"Formel","UserNachname","");
			strUserTelefon = cl_blio.GetRegistryString(path_ini,"Formel","UserTelefon","");
			strUserFax = cl_blio.GetRegistryString(path_ini,"Formel","UserFax","");
			strUserEMail = cl_blio.GetRegistryString(path_ini,"Formel","UserEMail","");
			strUserMobil = cl_blio.GetRegistryString(path_ini,"Formel","UserMobil","");
			strUserDurchwahl = cl_blio.GetRegistryString(path_ini,"Formel","UserDurchwahl","");
			strAbteilung = cl_blio.GetRegistryString(path_ini,"Formel","Abteilung","");
			strAbteilungKennz1 = cl_blio.GetRegistryString(path_ini,"Formel","AbteilungKennz1","");
			strAbteilungKennz2 = cl_blio.GetRegistryString(path_ini,"Formel","AbteilungKennz2","");
			strAbteilungTel = cl_blio.GetRegistryString(path_ini,"Formel","AbteilungTel","");
			strUniText = cl_blio.GetRegistryString(path_ini,"Formel","UniText","");
			strFilialeBezeichnung = cl_blio.GetRegistryString(path_ini,"Formel","FilialeBezeichnung","");
			sFilterText = cl_blio.GetRegistryString(path_ini,"Formel","Filter","");

			// Only these three user name values are copied into the shared GlobaleVariablen; the
			// other Formel values stay on the form.
			GlobaleVariablen.sUserKurzname		= strKurzname;
			GlobaleVariablen.sUserVorname		= strVorname;
			GlobaleVariablen.sUserNachname		= strNachname;

			listViewProt.Items.Add("sFilterText:" + sFilterText);
			// Filiale wird nur benötigt bei Hausportal
			// beim BibPort gibt es keine Filialen
			// und die Parameterübergabe an den Report
			// bricht im Report ab, wenn darin keine
			// sStandort-Variable existiert, siehe
			// auch SchreibeFormelnInReport(clBlio);

			if (bMultiLager)
			{
				sFiliale = cl_blio.GetRegistryString(path_ini,"Formel","Filiale","");
			}
			else
			{
				sFiliale = "";
			}
			listViewProt.Items.Add("sFiliale:'" + sFiliale + "'");

			//-------------------------------------------------------------------------------
			sFirmaName1 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaName1","");
			// Company, payment slip, period, recipient and billing values are only stored in form
			// fields here; SchreibeFormelnInReport is the step that later hands formula values to
			// the loaded report.
			sFirmaName2 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaName2","");
			sFirmaName3 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaName3","");
			sFirmaStr = cl_blio.GetRegistryString(path_ini,"Formel","FirmaStr","");
			sFirmaLand = cl_blio.GetRegistryString(path_ini,"Formel","FirmaLand","");
			sFirmaPLZ = cl_blio.GetRegistryString(path_ini,"Formel","FirmaPLZ","");
			sFirmaOrt = cl_blio.GetRegistryString(path_ini,"Formel","FirmaOrt","");
			sFirmaAbsenderZeile = cl_blio.GetRegistryString(path_ini,"Formel","FirmaAbsenderZeile","");
			sFirmaTel = cl_blio.GetRegistryString(path_ini,"Formel","FirmaTel","");
			sFirmaFax = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFax","");
			sFirmaInternet = cl_blio.GetRegistryString(path_ini,"Formel","FirmaInternet","");
			sFirmaEMail = cl_blio.GetRegistryString(path_ini,"Formel","FirmaEMail","");
			sFirmaFuss1 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss1","");
			sFirmaFuss2 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss2","");
			sFirmaFuss3 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss3","");
			sFirmaFuss4 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss4","");
			sFirmaFuss5 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss5","");
			sFirmaFuss6 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss6","");
			sFirmaFuss7 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss7","");
			sFirmaFuss8 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss8","");
			sFirmaFuss9 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss9","");
			sFirmaFuss10 = cl_blio.GetRegistryString(path_ini,"Formel","FirmaFuss10","");

			sIDNummer = cl_blio.GetRegistryString(path_ini,"Formel","IDNummer","");
			sEinzScheinTeilnr = cl_blio.GetRegistryString(path_ini,"Formel","Teilnr","");
			sEinzScheinKodierzeile = cl_blio.GetRegistryString(path_ini,"Formel","Kodierzeile","");
			sEinzScheinReferenznummer = cl_blio.GetRegistryString(path_ini,"Formel","Referenznummer","");
			sEinzScheinFrank = cl_blio.GetRegistryString(path_ini,"Formel","Frank","");
			sEinzScheinCent = cl_blio.GetRegistryString(path_ini,"Formel","Cent","");
			sEinzScheinReferenznummer2 = cl_blio.GetRegistryString(path_ini,"Formel","Referenznummer2","");

			sFormelJahr = cl_blio.GetRegistryString(path_ini,"Formel","Jahr","");
			sFormelJahrVon = cl_blio.GetRegistryString(path_ini,"Formel","JahrVon","");
			sFormelJahrBis = cl_blio.GetRegistryString(path_ini,"Formel","JahrBis","");
			sFormelMonat = cl_blio.GetRegistryString(path_ini,"Formel","Monat","");
			sFormelMonatVon = cl_blio.GetRegistryString(path_ini,"Formel","MonatVon","");
			sFormelMonatBis = cl_blio.GetRegistryString(path_ini,"Formel","MonatBis","");

			strEmpf_Adresse = cl_blio.GetRegistryString(path_ini,"SaRe","Empf_Adresse","");
			strEmpf_Abt = cl_blio.GetRegistryString(path_ini,"SaRe","Empf_Abt","");
			strEmpf_Str = cl_blio.GetRegistryString(path_ini,"SaRe","Empf_Str","");
			strEmpf_PLZ = cl_blio.GetRegistryString(path_ini,"SaRe","Empf_PLZ","");
			strEmpf_Ort = cl_blio.GetRegistryString(path_ini,"SaRe","Empf_Ort","");

			strRechAnschr_Adresse = cl_blio.GetRegistryString(path_ini,"SaRe","RechAnschr_Adresse","");
			strRechAnschr_Abt = cl_blio.GetRegistryString(path_ini,"SaRe","RechAnschr_Abt","");
			strRechAnschr_Str = cl_blio.GetRegistryString(path_ini,"SaRe","RechAnschr_Str","");
			strRechAnschr_PLZ = cl_blio.GetRegistryString(path_ini,"SaRe","RechAnschr_PLZ","");
			strRechAnschr_Ort = cl_blio.GetRegistryString(path_ini,"SaRe","RechAnschr_Ort","");

			strTitel = cl_blio.GetRegistryString(path_ini,"SaRe","Titel","");
			strFussText = cl_blio.GetRegistryString(path_ini,"SaRe","FussText","");
			
			strDatumVon = cl_blio.GetRegistryString(path_ini,"SaRe","DatumVon","");
			strDatumBis = cl_blio.GetRegistryString(path_ini,"SaRe","DatumBis","");

			// These two print switches are kept as text with "0" as the fallback, not turned into
			// bools.
			strDruckAusleih = cl_blio.GetRegistryString(path_ini,"SaRe","DruckAusleih","0");
			strDruckRechAn  = cl_blio.GetRegistryString(path_ini,"SaRe","DruckRechAn","0");

			// When this is false, the selection formula stored in the .rpt file is cleared after
			// loading, so only the registry selection entries apply.
			sTemp = cl_blio.GetRegistryString(path_ini,"Report","UseRptSelectionFormula","false");
			if (sTemp.ToLower() == "true")
			{
				bUseRptSelectionFormula = true;
			}
			else
			{
				bUseRptSelectionFormula = false;
			}
			listViewProt.Items.Add("bUseRptSelectionFormula:" + bUseRptSelectionFormula);
			
			// Keeping the window open after the job shows all four minimise buttons and removes
			// the control box. At every finishing point the window is minimised instead of closed.
			sTemp = cl_blio.GetRegistryString(path_ini,"Report","NichtCloseWennFertig","false");
			if (sTemp.ToLower() == "true")
			{
				bNichtCloseWennFertig = true;
			}
			else
			{
				bNichtCloseWennFertig = false;
			}

			btnCloseMinimize.Visible = bNichtCloseWennFertig;
			btnCloseMinimize2.Visible = bNichtCloseWennFertig;
            btnCloseMinimize3.Visible = bNichtCloseWennFertig;
            btnCloseMinimize4.Visible = bNichtCloseWennFertig;
			this.ControlBox = !bNichtCloseWennFertig;

			//---------------------------
			sDrucker = cl_blio.GetRegistryString(path_ini,"Drucker","Name","");
			listViewProt.Items.Add("Drucker: " + sDrucker);

			// Copy count and page range are passed straight to PrintToPrinter. A start page above
			// 0 also selects the first page shown in the viewer.
			sTemp = cl_blio.GetRegistryString(path_ini,"Drucker","AnzahlKopien","0");
			iKopien = Convert.ToInt32(sTemp);
			sTemp = cl_blio.GetRegistryString(path_ini,"Drucker","VonSeite","0");
			iStartPage = Convert.ToInt32(sTemp);
			sTemp = cl_blio.GetRegistryString(path_ini,"Drucker","BisSeite","0");
			iStopPage = Convert.ToInt32(sTemp);

			sTemp = cl_blio.GetRegistryString(path_ini,"Drucker","Schacht","0");
			iSchacht = Convert.ToInt32(sTemp);

			// The tray index is applied before Fill_cboSchacht_Items runs further down, so it must
			// fit the items the combo already holds; WinForms throws ArgumentOutOfRangeException
			// for an index past the item count.
			cboSchacht.SelectedIndex = iSchacht;

			// The first-page tray is only stored in a field here and is not used again in this
			// method.
			sTemp = cl_blio.GetRegistryString(path_ini,"Drucker","SchachtErsteSeite","0");
			iSchachtErsteSeite = Convert.ToInt32(sTemp);

			sTemp = cl_blio.GetRegistryString(path_ini,"Drucker","QuerFormat","false");
			if (sTemp.ToLower() == "true")
			{
				bQuerFormat = true;
			}
			else
			{
				bQuerFormat = false;
			}
			
			// The printer dialog setting is stored in bPromtBeforePrint and is not read again in
			// this method.
			sTemp = cl_blio.GetRegistryString(path_ini,"Drucker","DruckerDialog","false");
			if (sTemp.ToLower() == "true")
			{
				bPromtBeforePrint = true;
			}
			else
			{
				bPromtBeforePrint = false;
			}

			// This one file name is used in several places: the PDF target, the document export
			// after printing, the default name in the export dialog, and the only mail attachment
			// entry.
			sExportFileName = cl_blio.GetRegistryString(path_ini,"PDF","Name","");

			//---------------------------
			sTemp = cl_blio.GetRegistryString(path_ini,"Dokument","Erzeugen","true");
			// Document creation defaults to true, so a printer job also writes a PDF copy unless
			// the registry turns it off.
			if (sTemp.ToLower() == "true")
			{
				bEintragInDok = true;
			}
			else
			{
				bEintragInDok = false;
			}
			// The reference type is only passed on to SchreibeDokumentVerkn when a document link
			// is written.
			sTemp = cl_blio.GetRegistryString(path_ini,"Dokument","Bezug","1");
			iBezugFormular = Convert.ToInt32(sTemp);

			//---------------------------
			sTemp = cl_blio.GetRegistryString(path_ini,"Adresse","AdrNr","0");
			// The reference numbers default to 0. After printing, a link is written when any of
			// them is above 0; after a PDF export, only the costing or cost-unit reference counts.
			iAdrNr = Convert.ToInt32(sTemp);
			sAdrKurzname = cl_blio.GetRegistryString(path_ini,"Adresse","Kurzname","");
			sTitel = cl_blio.GetRegistryString(path_ini, "Adresse", "Art", sTitel); // Titel mit "Art" überschreiben, wenn Art in den Registry-Infos gefüllt ist
			sEMailAdresse = cl_blio.GetRegistryString(path_ini,"Adresse", "EMail","");
			sEMailAnsprPartner = cl_blio.GetRegistryString(path_ini,"Adresse", "AnsprechPartner","");

			sTemp = cl_blio.GetRegistryString(path_ini,"Adresse","AuftrNr","0");
			iAuftrNr = Convert.ToInt32(sTemp);
			sTemp = cl_blio.GetRegistryString(path_ini,"Adresse","RechNr","0");
			iRechNr = Convert.ToInt32(sTemp);
			sTemp = cl_blio.GetRegistryString(path_ini,"Adresse","BestNr","0");
			iBestNr = Convert.ToInt32(sTemp);

			sTemp = cl_blio.GetRegistryString(path_ini,"Adresse","FertKalkNrID","0");
			iD_BEZUG_FER_TABKALK_KO = Convert.ToInt32(sTemp);
			sTemp = cl_blio.GetRegistryString(path_ini,"Adresse","KoTrNr","0");
			iD_BEZUG_KOTRNR = Convert.ToInt32(sTemp);
			sTemp = cl_blio.GetRegistryString(path_ini,"Adresse","RepAuftrNr","0");
			iD_BEZUG_REPAUFTRNR = Convert.ToInt32(sTemp);

			// Bearbeiter and the user directory are only stored in fields here.
			strLangname = cl_blio.GetRegistryString(path_ini,"Adresse","Bearbeiter","");
			strUserProfile = cl_blio.GetRegistryString(path_ini,"Adresse","UserVerzeichnis","");

			//---------------------------
			sBetreff = cl_blio.GetRegistryString(path_ini,"EMail","Betreff","");
			// The subject goes into the mail subject box and is also stored in document links.
			tboxEMailBetreff.Text = sBetreff;

			//---------------------------
			tabPageKonfig2.Visible = bUserIstAdmin;

			// From here on the job works with the values read above; the registry is read again
			// only for the selection entries and the database type.
			listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Registry eingelesen!");
			listViewProt.Items.Add("");

			// Sql-Datenbank-Typ wird gebraucht für Datumsabfragen etc.
			GlobaleVariablen.SqlDatenbankTyp = sSQLServerType;
			// The server-date expression depends on the database type. MYSQL gets curdate(), MSSQL
			// gets GETDATE(), ORACLE gets SYSDATE, and any other type leaves the previous value in place.
			if (GlobaleVariablen.SqlDatenbankTyp == "MSSQL")
			{
				// Each database type gets its own expression for the current server date, stored
				// globally for date queries. The comparisons are case-sensitive, so "mssql" would
				// match none of them.
				GlobaleVariablen.sSQLGetServerDate = "GETDATE()";
			}
			if (GlobaleVariablen.SqlDatenbankTyp == "ORACLE")
			{
                GlobaleVariablen.sSQLGetServerDate = "SYSDATE";
			}
			if (GlobaleVariablen.SqlDatenbankTyp == "MYSQL")
			{
				GlobaleVariablen.sSQLGetServerDate = "curdate()";
			}

			// Server- und Dtbkname für SQL-Abfrage
			GlobaleVariablen.SqlAnmeldungServer   = strSQLServerName;
			// Example: server "srv" and database "db" with a trusted connection give
			// "Server=srv;database=db;Integrated Security=true".
			GlobaleVariablen.SqlAnmeldungDatabase = strDatabaseName;
			GlobaleVariablen.SqlAnmeldungUserID   = sSQLUser;
			GlobaleVariablen.SqlAnmeldungPassword = sSQLPW;
			if (GlobaleVariablen.SqlDatenbankTyp == "ORACLE")
			{
				// Oracle connects by data source alone, so the database name is not part of its
				// string. For example, "Data Source=srv;User ID=u;Password=p".
				GlobaleVariablen.sConnectionString = "Data Source=" + GlobaleVariablen.SqlAnmeldungServer;
			}
			else
			{
				GlobaleVariablen.sConnectionString = "Server=" + GlobaleVariablen.SqlAnmeldungServer + ";database=" + GlobaleVariablen.SqlAnmeldungDatabase;
			}


			if (bUseSQLUser == false)
			{
				GlobaleVariablen.sConnectionString = GlobaleVariablen.sConnectionString + ";Integrated Security=true";
			}
			else
			{
				GlobaleVariablen.sConnectionString = GlobaleVariablen.sConnectionString + ";User ID=" + GlobaleVariablen.SqlAnmeldungUserID + ";Password=" + GlobaleVariablen.SqlAnmeldungPassword;
			}

			// The configuration tab shows the built string so an admin can check what the probe
			// used.
			textBoxConnectionString.Text = GlobaleVariablen.sConnectionString;


			try
			{
				labMessage.Text = "Verbindung zum Server wird aufgebaut...";
				listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Verbindung zum Server wird aufgebaut...");

				// The probe only needs a readable parameter value; "-" is passed as the fallback
				// and is treated as "no connection" below.
				if (GlobaleVariablen.iProgrammTyp != 2)	// beim Hausportal nicht abfragen
				{
					sTemp = cl_blio.GetParamText1("Sprache","1","-");
				} 
			}
			catch 
			{	
				// Any exception from the probe is turned into the same "-" result, so connection
				// errors and other failures take the same path.
				sTemp = "-";
			}
			// With program type 2 the probe is skipped, and sTemp still holds the RepAuftrNr text
			// read above. That text already passed Convert.ToInt32, so it cannot be "-" and the
			// check passes.
			if (sTemp == "-")
			{
				bReportStartOk = false;
				// Admins get the connection string in the message and are sent to the
				// configuration tab; other users get a shorter message. In both cases the window
				// stays open.
				if (bUserIstAdmin)
				{
					MessageBox.Show("CRRUN12 Version " + GlobaleVariablen.sProgVersion + " meldet einen Fehler:\n\nEs konnte keine Verbindung zum Server hergestellt werden,\nder Report kann nicht ausgeführt werden!\nBitte im Programm (Datei-->Admin-Option-->Datenbank-Parameter) prüfen.\n\nSie können nun im Fenster der Konfiguration die aktuellen Einstellungen kontrollieren.\n\nConnectionString:\n" + GlobaleVariablen.sConnectionString);
					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Verbindung zum Server fehlgeschlagen... ");

					TabControlMain.SelectedPage = tabPageKonfig2;
				}
				else
				{
					MessageBox.Show("CRRUN12 Version " + GlobaleVariablen.sProgVersion + " meldet einen Fehler:\n\nEs konnte keine Verbindung zum Server hergestellt werden,\nder Report kann nicht ausgeführt werden!\nBitte vom Adminstrator im Programm (Datei-->Admin-Option-->Datenbank-Parameter) prüfen lassen.");
				}
				// The jobs are reset and the job is marked finished before returning, so nothing
				// below, including the report load, runs.
				ResetRegistryJobs();
				SetFlagDassVorgangBeendet(iJOBNR_Aktuell);
				return;
			}
			
			// In universal mode the report is not loaded; instead the files next to it are listed
			// for the user to pick from.
			if (bUniverselleReports)
			{
				try
				{
                    // A report name without a directory gives an empty path here, and
                    // DirectoryInfo then throws; the catch below reports it and the normal load
                    // continues.
                    sReportPfad = Path.GetDirectoryName(sReportName);
                    DirectoryInfo di = new DirectoryInfo(sReportPfad);
                    FileInfo[] rgFiles = di.GetFiles();

                    for (i = 0;i < rgFiles.Length;i++)
                    {
                        // The check is a substring test, so a name such as "x.rpt.bak" is also
                        // listed.
                        if (rgFiles[i].Name.Contains(".rpt"))
                        {
                            this.listBoxReports.Items.Add(rgFiles[i].Name);
                        }                      
                    }
                    labUniReports.Text = "Reports in " + sReportPfad;
                    expanderRpExecuter.Visible = true;
					panVorschauButtons.Visible = false;
					this.tabPageEMail2.Visible = false; 

					panMessage.BackColor = Color.White;
					labMessage.Text = "";
					this.Cursor = Cursors.Default;
					// On success this returns before the load, without marking the job finished.
					return;
				}
				catch (System.Exception err1)
				{
					MessageBox.Show(err1.Message, "CRRUN12");
				}
			}
			else
			{
				// Outside universal mode the report list expander is always hidden.
				expanderRpExecuter.Visible = false;	// bei Hausportal immer nicht anzeigen
			}


			if (bReportStartOk)
			{
				listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Verbindung zum Server wurde aufgebaut...");

				// The gold message bar and wait cursor stay until the reset at the very end of the
				// method.
				labMessage.Text = sReportName + " wird geladen, bitte warten...";
				this.Cursor = Cursors.WaitCursor;

				panMessage.BackColor = Color.Gold;
				labMessage.Refresh();


				try 
				{
					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Paperquelle festlegen...");

					// Papierquelle setzen
					try 
					{
						// Setting the paper source runs before FileName is set below. A failure
						// here is only reported and loading continues.
						Setze_reportDocument1_PaperSource();
					}
					catch (System.Exception err1)
					{
						MessageBox.Show("Papierquelle konnte nicht gesetzt werden. Fehler: " + err1.Message, "CRRUN12");
					}

					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Papierquelle festgelegt!");


					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Report laden...");
					// Setting FileName loads the report; every later step that reads
					// DataDefinition, Database or PrintOptions works on this loaded document.
					reportDocument1.FileName = sReportName;

					if (bUseRptSelectionFormula == false)
					{
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-SelectionFormula leeren!");
						reportDocument1.DataDefinition.RecordSelectionFormula = "";
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-SelectionFormula geleert!");
					}

					// The selection entries are stored under keys "0", "1", and so on, and Count
					// says how many to read.
					sTemp = cl_blio.GetRegistryString(path_ini,"Selection","Count","0");
					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-SelectionCount=" + sTemp);

					int iAnzahl = Convert.ToInt32(sTemp);

					bool bAddKlammer = false;

					// Example: a stored formula "{A.x}=1" with the entries "{B.y}>0" and "or
					// {C.z}=3" becomes "{A.x}=1 and (  {B.y}>0 or {C.z}=3 )". Each entry must
					// bring its own connecting operators.
					if (iAnzahl > 0)
					{
						// With an empty formula no parentheses are added, and the entries are
						// simply joined with spaces, such as " {B.y}>0 or {C.z}=3".
						if (reportDocument1.DataDefinition.RecordSelectionFormula.Length > 0)
						{
							reportDocument1.DataDefinition.RecordSelectionFormula = reportDocument1.DataDefinition.RecordSelectionFormula + " and ( ";
							bAddKlammer = true;
						}
					}

					for (i = 0;i < iAnzahl;i++)
					{
						sTemp = cl_blio.GetRegistryString(path_ini,"Selection",Convert.ToString(i),"");

						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-SelectionFormular " + sTemp + " übergeben...");

						try
						{
							// A rejected entry is reported and skipped, and the remaining entries
							// are still added.
							reportDocument1.DataDefinition.RecordSelectionFormula = reportDocument1.DataDefinition.RecordSelectionFormula + " " + sTemp;
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-SelectionFormular " + sTemp + " wurde übergeben!");
						}
						catch 
						{
							MessageBox.Show("Fehler bei der Übergabe der SelectionFormula!", "CRRUN12");
						}
					}

					// The closing bracket is only added when the opening one was added above.
					if(bAddKlammer && iAnzahl >0)
					{
						reportDocument1.DataDefinition.RecordSelectionFormula = reportDocument1.DataDefinition.RecordSelectionFormula + " )";
					}

					listViewProt.Items.Add("RecordSelectionFormula='" + reportDocument1.DataDefinition.RecordSelectionFormula + "'");

					//---------------------------------------------------------
                    sSQLServerType = cl_blio.GetRegistryString(path_ini,"Report","DatenbankArt","");     // beim Hausportal wird hier SQLServer ausgelesen

					// Each table's current logon info is cloned, changed and applied back, so
					// settings not touched here keep their values from the report.
					foreach (CrystalDecisions.CrystalReports.Engine.Table crTable in reportDocument1.Database.Tables)
					{
						TableLogOnInfo crTableLogonInfo = (TableLogOnInfo)crTable.LogOnInfo.Clone();	// so brauche ich die Integrated-Security nicht zu berücksichtigen

						if (GlobaleVariablen.SqlDatenbankTyp != "ORACLE")
						{
							// Outside Oracle, program type 2 logs on by server name; the other
							// types use the alias name.
							if (GlobaleVariablen.iProgrammTyp == 2)
							{
								crTableLogonInfo.ConnectionInfo.ServerName = strSQLServerName;	
							}
							else
							{
								crTableLogonInfo.ConnectionInfo.ServerName = strAliasName;
							}
							crTableLogonInfo.ConnectionInfo.DatabaseName = strDatabaseName;

							// A table prefix is put in front of the report's table name. For
							// example, prefix "dbo." and table "Kunden" give "dbo.Kunden".
							if (strTblPrefix.Length > 0)
							{
								crTableLogonInfo.TableName = strTblPrefix + crTable.Name;
							}				
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "--Table '" + crTable.Name + "'");
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "--Servername '" + strAliasName + "'");
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "--Datenbankname '" + strDatabaseName + "'");
						}
						else
						{
							crTableLogonInfo.ConnectionInfo.ServerName = strSQLServerName;	

							crTableLogonInfo.ConnectionInfo.DatabaseName = strDatabaseName;

							if (strTblPrefix.Length > 0)
							{
								crTableLogonInfo.TableName = strTblPrefix + crTable.Name;
							}
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "--Datenbankname '" + strDatabaseName + "'");
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "--Servername '" + strSQLServerName + "'");
						}
						// User, password and integrated security are set the same way for every
						// database type; the integrated flag is the opposite of bUseSQLUser.
						crTableLogonInfo.ConnectionInfo.UserID = sSQLUser;
						crTableLogonInfo.ConnectionInfo.Password = sSQLPW;
						crTableLogonInfo.ConnectionInfo.IntegratedSecurity = !bUseSQLUser;

						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Username '" + sSQLUser + "'");
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Table-Name '" + crTableLogonInfo.TableName + "'");

						// Logon info only affects the report once it is applied to the table,
						// which is why every table is handled inside the loop.
						crTable.ApplyLogOnInfo(crTableLogonInfo);
					}
				
					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Datenbankparameter wurden festgelegt...");
					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Formeln an Report übergeben...");

					// Formula values are passed after the tables are logged on and before any
					// output is produced.
					SchreibeFormelnInReport(cl_blio);

					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Formeln wurden an Report übergeben!");
				
					// -------------------------------------------------------
					// für HausPortal
					if (GlobaleVariablen.iProgrammTyp != 2)
					{
						// The signature is read for every program type except 2.
						GetSignatur();
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Signatur wurde eingelesen...");
					}

					// The attachment list is rebuilt for each job with the export file name as its
					// only entry.
					lBoxEMailAnhang.Items.Clear();
					lBoxEMailAnhang.Items.Add(sExportFileName);
					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Anhang wurde eingetragen...");

					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Anzahl Kopien: " + Convert.ToString(iKopien));
				}
				catch (System.Exception err1)
				{
					// A failure anywhere in loading is reported and the jobs are reset. The method
					// still goes on to the output blocks below with the report in whatever state
					// it reached.
					MessageBox.Show(err1.Message, "CRRUN12");
					ResetRegistryJobs();
				}
			}

			// The tray list is filled after the report is loaded.
			listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Druckerschächte abrufen...");
			// The trays are filled before the change handler is attached, so filling the combo
			// does not trigger it; a handler from an earlier job in this window is removed first.
			cboSchacht.SelectedIndexChanged -= new System.EventHandler(cboSchacht_SelectedIndexChanged);
			Fill_cboSchacht_Items();
			cboSchacht.SelectedIndexChanged +=new System.EventHandler(cboSchacht_SelectedIndexChanged);
			listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Druckerschächte abgerufen...");


			// Paramterfeld 'Query' ergänzen, damit immer der aktuelle Name des Reports angezeigt wird:
			tboxReportName.Text = sReportName;

			// The configuration tab is filled with the values this job used. The integrated
			// security box is the opposite of bUseSQLUser.
			cboSQLServerType.Text = sSQLServerType;
			tboxSQLServerName.Text = strSQLServerName;
			tboxDatabaseName.Text = strDatabaseName;
			tboxAliasName.Text = strAliasName;
			tboxSQLUser.Text = sSQLUser;
			tboxSQLPW.Text = sSQLPW;
			tboxTblPrefix.Text = strTblPrefix;
			chkUseSQLUser.Checked = ! bUseSQLUser;

			// Every connection field can only be edited by admins.
			tboxReportName.Enabled = this.bUserIstAdmin;
			cboSQLServerType.Enabled = this.bUserIstAdmin;
			tboxSQLServerName.Enabled = this.bUserIstAdmin;
			tboxDatabaseName.Enabled = this.bUserIstAdmin;
			tboxAliasName.Enabled = this.bUserIstAdmin;
			tboxSQLUser.Enabled = this.bUserIstAdmin;
			tboxSQLPW.Enabled = this.bUserIstAdmin;
			tboxTblPrefix.Enabled = this.bUserIstAdmin;
			chkUseSQLUser.Enabled = this.bUserIstAdmin;
			
			// The connection test controls are only shown to admins.
			btnKonfigTest.Visible = this.bUserIstAdmin;
			labKonfigTest.Visible = this.bUserIstAdmin;
			labKonfigTest1.Visible = this.bUserIstAdmin;

			listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Report wird ausgeführt...");


			// Only targets 0 to 4 get a protocol line here; target 13 writes none.
			if (iZiel == 0)
			{
				listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Ziel der Ausgabe (" + Convert.ToString(iZiel) + ") Drucker: " + sDrucker);
			}
			if (iZiel == 1)
			{
				listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Ziel der Ausgabe (" + Convert.ToString(iZiel) + ") Vorschau mit Format des Druckers " + sDrucker);
			}
			if (iZiel == 2)
			{
				listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Ziel der Ausgabe (" + Convert.ToString(iZiel) + ") Export");
			}
			if (iZiel == 3)
			{
				listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Ziel der Ausgabe (" + Convert.ToString(iZiel) + ") E-Mail");
			}
			if (iZiel == 4)
			{
				listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Ziel der Ausgabe (" + Convert.ToString(iZiel) + ") PDF-Datei " + sExportFileName);
			}

			listViewProt.Items.Add("ExportFileName:" + sExportFileName);
			listViewProt.Items.Add("TblPrefix: " + strTblPrefix);
			// These two property reads are only for the protocol, so any error they raise is
			// ignored.
			try 
			{
				listViewProt.Items.Add("SelectionFormula:" + reportDocument1.DataDefinition.RecordSelectionFormula);
				listViewProt.Items.Add("SQLExpressionFields:" + reportDocument1.DataDefinition.SQLExpressionFields);
			}
			catch 
			{ }

			listViewProt.Items.Add("");
			// The reference numbers are written to the protocol for checking afterwards.
			listViewProt.Items.Add("Adr.Nr.:" + Convert.ToString(iAdrNr));
			listViewProt.Items.Add("Adr.Kurzname:" + sAdrKurzname);
			listViewProt.Items.Add("Ansprechpartner:" + sEMailAnsprPartner);
			listViewProt.Items.Add("E-Mail-Adresse:" + sEMailAdresse);
			listViewProt.Items.Add("Auftr.Nr.:" + Convert.ToString(iAuftrNr));
			listViewProt.Items.Add("Rech.Nr.:" + Convert.ToString(iRechNr));
			listViewProt.Items.Add("Best.Nr.:" + Convert.ToString(iBestNr));
			listViewProt.Items.Add("Fert.Kalk.ID:" + Convert.ToString(iD_BEZUG_FER_TABKALK_KO));
			listViewProt.Items.Add("Projekt/KoTr.:" + Convert.ToString(iD_BEZUG_KOTRNR));
			listViewProt.Items.Add("Werkstatt-AuftrNr.:" + Convert.ToString(iD_BEZUG_REPAUFTRNR));

			if (bReportStartOk)
			{
				// 13.07.2010: in einem Report, welcher Crystal-Formeln besitzt, machts sonst Probleme:

				bParameterFieldsEnthalten = false;

				// A parameter field whose name does not contain "Pm-" marks the report as needing
				// user input. For example, fields "Pm-Kunde" and "Datum" set the flag, while
				// fields that all contain "Pm-" leave it false.
				if (reportDocument1.ParameterFields.Count > 0)
				{
					for (i = 0;i < reportDocument1.ParameterFields.Count;i++)
					{
						if (reportDocument1.ParameterFields[i].Name.Contains("Pm-") == false)
						{
							bParameterFieldsEnthalten = true;
						}
					}
				}
				// 13.07.2010: Ende
		

		
				//-----------------------------------------------------------------------
				// Ziel des Reports ist Drucker:

				// In the demo version a print job switches to target 1, so the printer block is
				// skipped and only the preview block below runs.
				if (bDemoVersion && iZiel == 0)
				{
					// The target is switched to 1 before the printer block is tested, so the
					// printer block is skipped and the preview block runs.
					MessageBox.Show("Demo-Version erlaubt keinen Druck, die Vorschau wird stattdessen angezeigt.");
					iZiel = 1;
				}

				if (iZiel == 0)
				{
					// The window is minimised before printing, because printing needs no visible
					// form.
					MinimizeWindow();

					// Landscape is only set when requested; otherwise the orientation stays as
					// stored in the report, and that value is what the protocol line shows.
					if (bQuerFormat)
					{
						reportDocument1.PrintOptions.PaperOrientation = PaperOrientation.Landscape;
					}
					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-PaperOrientation: '" + Convert.ToString(reportDocument1.PrintOptions.PaperOrientation) + "'");

					// For reports with user parameters the viewer gets the report and the
					// parameter panel before printing. The print step below still runs after this
					// block, even when it fails.
					if (bParameterFieldsEnthalten)
					{
                        crViewer.Visible = false;
                        crViewer.ReportSource = reportDocument1;
                        crViewer.ShowParameterPanelButton = true;

                        try
                        {
                            crViewer.SelectionFormula = reportDocument1.DataDefinition.RecordSelectionFormula;
                            if (iStartPage > 0)
                            {
                                crViewer.ShowNthPage(iStartPage);
                            }
                            else
                            {
                                crViewer.ShowFirstPage();
                            }
                            crViewer.Zoom(iFensterZoom);
                            crViewer.Visible = true;
                        }
                        catch (System.Exception ex)
                        {
                            // The viewer error resets the jobs and may close the form, but
                            // execution still goes on to the print step below.
                            MessageBox.Show(ex.Message);
                            ResetRegistryJobs();
                            if (bNichtCloseWennFertig)
                            {
                                MinimizeWindow();
                            }
                            else
                            {
                                if (iJOBNR_Aktuell == iJOBNR_MAX)
                                {
                                    Close();
                                }
                            }
                        }
					}

					// Minimised again after the viewer work, which may have changed the window.
					MinimizeWindow();
					
					try
					{
						//-------------------------------------------------------------------------
						// Druckerparameter festlegen
						if (bQuerFormat)
						{
							// Orientation is set again right before printing, so the print uses
							// landscape even after the viewer step.
							reportDocument1.PrintOptions.PaperOrientation = PaperOrientation.Landscape;
						}
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-PaperOrientation: '" + Convert.ToString(reportDocument1.PrintOptions.PaperOrientation) + "'");
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-PageMarginLeft: '" + Convert.ToString(reportDocument1.PrintOptions.PageMargins.leftMargin) + "'");
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-PageMarginRight: '" + Convert.ToString(reportDocument1.PrintOptions.PageMargins.rightMargin) + "'");
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-PageMarginTop: '" + Convert.ToString(reportDocument1.PrintOptions.PageMargins.topMargin) + "'");
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-PageMarginBottom: '" + Convert.ToString(reportDocument1.PrintOptions.PageMargins.bottomMargin) + "'");

						try
						{
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Drucker " + sDrucker + " festlegen...");
							// A printer name that cannot be set is reported, and printing is still
							// attempted.
							reportDocument1.PrintOptions.PrinterName = sDrucker;
						}
						catch (System.Exception err1)
						{
							MessageBox.Show("Drucker konnte nicht gesetzt werden. Fehler: " + err1.Message, "CRRUN12");
						}

                        // The printer name "NULL" skips the actual print. The job is still marked
                        // finished and the document copy below is still written.
                        if (sDrucker != "NULL")
						{
                            // Copies, collation (always on) and the page range from the registry
                            // go to the printer in one call.
                            reportDocument1.PrintToPrinter(iKopien, true, iStartPage, iStopPage);
						}
					}
					catch (System.Exception err2)
					{
						// hierher kommt er bei fehlerhaft installiertem Drucker oder abgelaufenem Druckauftrag
						ResetRegistryJobs();
						// A failed print resets the jobs; the finally block still marks the job
						// finished.
						MessageBox.Show(err2.Message);
					}
					finally
					{
						SetFlagDassVorgangBeendet(iJOBNR_Aktuell);
					}
						
					//-----------------------------------------------------------
					// Im Dokument eintragen:
					if (bEintragInDok)
					{
						// An empty file name ends the job here, with no document copy and no link.
						// It also returns before the cursor and message bar are reset at the end.
						if (sExportFileName.Length == 0)
						{
							MessageBox.Show("Es sollte ein Dokument exportiert werden, aber der Dateiname dazu fehlt!");
							
							if (bNichtCloseWennFertig)
							{
								MinimizeWindow();
							}
							else
							{
								if (iJOBNR_Aktuell == iJOBNR_MAX)
								{
									Close();
								}
							}
							return;
						}

						// The document copy after printing is always a PDF, whatever extension the
						// registry file name has.
						ExportOptions myDiskFileDestinationOptions = new ExportOptions();
						myDiskFileDestinationOptions.ExportDestinationType = CrystalDecisions.Shared.ExportDestinationType.DiskFile;
						myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.PortableDocFormat;

						// Only the directory is created. For example, "C:\Docs\A.pdf" gives
						// "C:\Docs", and CreateDirectory does nothing when it already exists.
						sTemp = Path.GetDirectoryName(sExportFileName);
						try 
						{
							// A failure here is reported and the jobs are reset, but the export
							// below is still attempted.
							System.IO.Directory.CreateDirectory(sTemp);
						}
						catch  (System.Exception err1)
						{
                            string textmeld, textmeld2;
                            textmeld = "Fehler beim Anlegen des Export-Pfades:" + "\nDokument: " + "'" + sExportFileName + "'" + "\n\nPfad: " + "'" + sTemp + "'";
                            textmeld2 = textmeld + "\n\n" + err1.Message + "\n\nPrüfen Sie den Pfad und ihre Zugriffsrechte dafür!";
                            MessageBox.Show(textmeld2);
                            listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Dokument: " + "'" + sExportFileName + "'");
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Pfad: " + "'" + sTemp + "'");
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Fehler beim Anlegen des Export-Pfades: " + err1.Message);
							ResetRegistryJobs();
						}

						try
						{
							// An export failure is reported with the same path details, and the
							// link step below still runs.
							reportDocument1.ExportToDisk(myDiskFileDestinationOptions.ExportFormatType, sExportFileName);
						}
						catch  (System.Exception err1)
						{
                            string textmeld, textmeld2;
                            textmeld = "Fehler beim Export:" + "\nDokument: " + "'" + sExportFileName + "'" + "\n\nPfad: " + "'" + sTemp + "'";
                            textmeld2 = textmeld + "\n\n" + err1.Message + "\n\nPrüfen Sie den Pfad und ihre Zugriffsrechte dafür!";
                            MessageBox.Show(textmeld2);

                            listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Dokument: " + "'" + sExportFileName + "'");
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Pfad: " + "'" + sTemp + "'");
							listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Fehler: " + err1.Message);
							ResetRegistryJobs();
						}
			
						// Links after printing are only written for program type 0 and only when
						// at least one reference number is above 0.
						if (GlobaleVariablen.iProgrammTyp == 0)
						{
							try
							{
								// Uses the non-short-circuit | on bools, so every comparison is
								// evaluated. The result is the same as with ||.
								if (iAdrNr > 0 | iAuftrNr>0 | iRechNr>0 | iBestNr>0 | iD_BEZUG_FER_TABKALK_KO>0 | iD_BEZUG_KOTRNR>0 | iD_BEZUG_REPAUFTRNR>0)
								{
									// 04.06.09 Parameter vertauscht, damit ein PDF-Dokument auf der Adressverwaltung erhalten bleibt
									cl_blio.SchreibeDokumentVerkn(iAdrNr,sAdrKurzname,iBezugFormular,1,iAuftrNr,iRechNr,iBestNr,iD_BEZUG_FER_TABKALK_KO,iD_BEZUG_KOTRNR,Path.GetDirectoryName(sExportFileName) + "\\",Path.GetFileNameWithoutExtension(sExportFileName) + ".pdf",sBetreff,"",strKurzname,iD_BEZUG_REPAUFTRNR);
								}
							}
							catch(System.Exception err1)
							{
								// A failed link write is reported and resets the jobs, but the
								// window still closes or minimises below.
								MessageBox.Show("Fehler beim Eintrag der Dokumentenverknüpfung '" + sExportFileName + "':\n" + err1.Message);
								ResetRegistryJobs();
							}
						}
					}
					
					// Closes only for the last job of the batch, unless the window is meant to
					// stay open.
					if (bNichtCloseWennFertig)
					{
					    MinimizeWindow();
					}
					else
					{
						if (iJOBNR_Aktuell == iJOBNR_MAX)
						{
							Close();
						}
					}
				}

				if (iZiel == 1)
				{
					// In preview the mail/continue buttons are hidden, and the window stays open
					// for the user; there is no close step in this block.
					btnVorschauWeiter.Visible = false;
					panVorschauButtons.Visible = false; 

					TabControlMain.SelectedPage = tabPageVorschau2;
					ShowWindow();

					try 
					{
						// The viewer is hidden while the report, selection and start page are set,
						// then shown in one step below.
						crViewer.Visible = false;
						crViewer.ReportSource = reportDocument1;
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Vorschau gestartet");
					}
					catch (System.Exception err1)
					{
						// A failed assignment resets the jobs and may close the form, and the try
						// below then still runs.
						MessageBox.Show("Fehler beim Zuweisen der Report-Source:\n\n" + err1.Message, "CRRUN12");
						ResetRegistryJobs();
						if (bNichtCloseWennFertig)
						{
							MinimizeWindow();
						}
						else
						{
							if (iJOBNR_Aktuell == iJOBNR_MAX)
							{
								Close();
							}
						}
					}

					try 
					{
						// The viewer gets the same combined selection formula that was built on
						// the report.
						crViewer.SelectionFormula = reportDocument1.DataDefinition.RecordSelectionFormula;
						if(iStartPage > 0)
						{
							crViewer.ShowNthPage(iStartPage);
						}
						else
						{
							crViewer.ShowFirstPage();
						}

						crViewer.Zoom(iFensterZoom);
						crViewer.Visible = true;

						// The start page is selected again once the viewer is visible.
						if(iStartPage > 0)
						{
							crViewer.ShowNthPage(iStartPage);
						}
						listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Vorschau fertig");
					}
					catch (System.Exception err1)
					{
						// A preview failure closes or minimises the form without resetting the
						// jobs; the finally block still marks the job finished.
						MessageBox.Show("Fehler beim Ausführen der Vorschau:\n\n" + err1.Message, "CRRUN12");
						if (bNichtCloseWennFertig)
						{
							MinimizeWindow();
						}
						else
						{
							if (iJOBNR_Aktuell == iJOBNR_MAX)
							{
								Close();
							}
						}
					}
					finally
					{
						SetFlagDassVorgangBeendet(iJOBNR_Aktuell);
					}
				} // Ziel == 1 (Vorschau)

				if (iZiel == 2)
				{
					btnVorschauWeiter.Visible = false;
					panVorschauButtons.Visible = false;  // wenn Viewer anzeigen, dann diese Buttons ausblende
					TabControlMain.SelectedPage = tabPageVorschau2;
                    // As with printing, reports with user parameters show the viewer with its
                    // parameter panel before the export dialog opens.
                    if (bParameterFieldsEnthalten)
					{
                        crViewer.Visible = false;
                        crViewer.ReportSource = reportDocument1;
                        crViewer.ShowParameterPanelButton = true;

                        try 
						{
							crViewer.SelectionFormula = reportDocument1.DataDefinition.RecordSelectionFormula;
							if(iStartPage > 0)
							{
								crViewer.ShowNthPage(iStartPage);
							}
							else
							{
								crViewer.ShowFirstPage();
							}

							crViewer.Zoom(iFensterZoom);
							crViewer.Visible = true;
						}
						catch (System.Exception err1)
						{
							MessageBox.Show(err1.Message);
							if (bNichtCloseWennFertig)
							{
								MinimizeWindow();
							}
							else
							{
								if (iJOBNR_Aktuell == iJOBNR_MAX)
								{
									Close();
								}
							}
						}
					}

					// The export tab is selected before the dialog, replacing the preview tab
					// selected above.
					TabControlMain.SelectedPage = tabPageExport;

					DExportOptions oDlg = new DExportOptions();
					oDlg.tboxReport.Text =     sReportName;
                    try
                    {
                        // The default documents folder is only used when no usable export file
                        // name was read; a name of 0 or 1 characters counts as missing.
                        sTemp = cl_blio.GetParamText1("DOKUMENTE", "PFAD", "");
                        // Example: with folder "D:\Dok" and report "C:\R\Liste.rpt", the suggested
                        // name is "D:\Dok\Liste", and the extension is added below.
                        if (sExportFileName.Length > 1)
                        {
                            oDlg.tboxDateiName.Text = sExportFileName;
                        }
                        else
                        {
                            oDlg.tboxDateiName.Text = sTemp + "\\" + Path.GetFileNameWithoutExtension(sReportName);
                        }
                        // The extension follows the format index the dialog has on construction,
                        // before the user picks anything. For example, index 6 gives
                        // "D:\Dok\Liste.pdf".
                        if (oDlg.cboExportFormat.SelectedIndex == 0)
                        {
                            oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text + ".rpt";
                        }
                        if (oDlg.cboExportFormat.SelectedIndex == 1)
                        {
                            oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text + ".xls";
                        }
                        if (oDlg.cboExportFormat.SelectedIndex == 2)
                        {
                            oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text + ".xls";
                        }
                        if (oDlg.cboExportFormat.SelectedIndex == 3)
                        {
                            oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text + ".htm";
                        }
                        if (oDlg.cboExportFormat.SelectedIndex == 4)
                        {
                        oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text + ".html";
                        }
                        if (oDlg.cboExportFormat.SelectedIndex == 5)
                        {
                            // Index 5 (NoFormat below) adds no extension.
                            oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text ?? "";
                        }
                        if (oDlg.cboExportFormat.SelectedIndex == 6)
                        {
                            oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text + ".pdf";
                        }
                        if (oDlg.cboExportFormat.SelectedIndex == 7)
                        {
                            oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text + ".rtf";
                        }
                        if (oDlg.cboExportFormat.SelectedIndex == 8)
                        {
                            oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text + ".doc";
                        }
                        if (oDlg.cboExportFormat.SelectedIndex == 9)
                        {
                            oDlg.tboxDateiName.Text = oDlg.tboxDateiName.Text + ".csv";
                        }


                        // Only OK exports. Cancel leaves no file, but the finally block still
                        // marks the job finished and the window is still closed or minimised.
                        if (oDlg.ShowDialog() == DialogResult.OK)
                        {
                            ExportOptions myDiskFileDestinationOptions = new ExportOptions();
                            myDiskFileDestinationOptions.ExportDestinationType = CrystalDecisions.Shared.ExportDestinationType.DiskFile;
                            // The format comes from the index chosen in the dialog and can differ
                            // from the extension suggested earlier. Indexes 1 and 2 both suggest
                            // ".xls" but export as Excel and ExcelRecord.
                            if (oDlg.cboExportFormat.SelectedIndex == 0)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.CrystalReport;
                            }
                            if (oDlg.cboExportFormat.SelectedIndex == 1)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.Excel;
                            }
                            if (oDlg.cboExportFormat.SelectedIndex == 2)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.ExcelRecord;
                            }
                            if (oDlg.cboExportFormat.SelectedIndex == 3)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.HTML32;
                            }
                            if (oDlg.cboExportFormat.SelectedIndex == 4)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.HTML40;
                            }
                            if (oDlg.cboExportFormat.SelectedIndex == 5)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.NoFormat;
                            }
                            if (oDlg.cboExportFormat.SelectedIndex == 6)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.PortableDocFormat;
                            }
                            if (oDlg.cboExportFormat.SelectedIndex == 7)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.RichText;
                            }
                            if (oDlg.cboExportFormat.SelectedIndex == 8)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.WordForWindows;
                            }
                            if (oDlg.cboExportFormat.SelectedIndex == 9)
                            {
                                myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.CharacterSeparatedValues;
                            }

                            // The export uses the file name as edited in the dialog. An exception
                            // here is not caught in this method, so after the finally block it
                            // ends the call.
                            reportDocument1.ExportToDisk(myDiskFileDestinationOptions.ExportFormatType, oDlg.tboxDateiName.Text);
                        }
                    }
                    finally
                    {
                        // The dialog is disposed in finally, so it is freed even when the export
                        // throws.
                        SetFlagDassVorgangBeendet(iJOBNR_Aktuell);
                        oDlg.Dispose();
                    }
					if (bNichtCloseWennFertig)
					{
						MinimizeWindow();
					}
					else
					{
						if (iJOBNR_Aktuell == iJOBNR_MAX)
						{
							Close();
						}
					}
				}

				// For the mail targets the report is only shown in the viewer with the continue
				// and mail buttons; the window stays open for sending.
				if ((iZiel == 3) | (iZiel == 13))
				{
					btnVorschauWeiter.Visible = true;
					panVorschauButtons.Visible = true;  // wenn Viewer anzeigen, dann sind diese Buttons wieder sichtbar

                    // Unlike the preview, this viewer gets no zoom from the stored window zoom.
                    crViewer.Visible = false;
					crViewer.ReportSource = reportDocument1;

					try 
					{
						crViewer.SelectionFormula = reportDocument1.DataDefinition.RecordSelectionFormula;
						if(iStartPage > 0)
						{
							crViewer.ShowNthPage(iStartPage);
						}
						else
						{
							crViewer.ShowFirstPage();
						}

						crViewer.Visible = true;
					}
					catch (System.Exception err1)
					{
						// A viewer error may close or minimise the form; the job is still marked
						// finished in finally.
						MessageBox.Show(err1.Message);
						if (bNichtCloseWennFertig)
						{
							MinimizeWindow();
						}
						else
						{
							if (iJOBNR_Aktuell == iJOBNR_MAX)
							{
								Close();
							}
						}
					}
					finally
					{
						SetFlagDassVorgangBeendet(iJOBNR_Aktuell);
					}
				}

				// Direct PDF export to the registry file name, with no dialog and no directory
				// creation.
				if (iZiel == 4)   // Export als PDF
				{
					try 
					{
						ExportOptions myDiskFileDestinationOptions = new ExportOptions();
						myDiskFileDestinationOptions.ExportDestinationType = CrystalDecisions.Shared.ExportDestinationType.DiskFile;
						myDiskFileDestinationOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.PortableDocFormat; 

						// An exception from the export or the link write is not caught here. After
						// the finally block it leaves the method, skipping the close step below.
						reportDocument1.ExportToDisk(myDiskFileDestinationOptions.ExportFormatType, sExportFileName);

						// A link is written when one of these two references is set; the row carries
						// both, so a job with both set writes it once.
						if (iD_BEZUG_FER_TABKALK_KO > 0)
						{
							// 04.06.09 Parameter vertauscht, damit ein PDF-Dokument auf der Adressverwaltung erhalten bleibt
							cl_blio.SchreibeDokumentVerkn(iAdrNr,sAdrKurzname,iBezugFormular,1,iAuftrNr,iRechNr,iBestNr,iD_BEZUG_FER_TABKALK_KO,iD_BEZUG_KOTRNR,Path.GetDirectoryName(sExportFileName) + "\\",Path.GetFileNameWithoutExtension(sExportFileName) + ".pdf",sBetreff,"",strKurzname,iD_BEZUG_REPAUFTRNR);
						}
						else if (iD_BEZUG_KOTRNR > 0)
						{
							// 04.06.09 Parameter vertauscht, damit ein PDF-Dokument auf der Adressverwaltung erhalten bleibt
							cl_blio.SchreibeDokumentVerkn(iAdrNr,sAdrKurzname,iBezugFormular,1,iAuftrNr,iRechNr,iBestNr,iD_BEZUG_FER_TABKALK_KO,iD_BEZUG_KOTRNR,Path.GetDirectoryName(sExportFileName) + "\\",Path.GetFileNameWithoutExtension(sExportFileName) + ".pdf",sBetreff,"",strKurzname,iD_BEZUG_REPAUFTRNR);
						}
					}
					finally
					{
						// The job is marked finished whether or not the export succeeded.
						SetFlagDassVorgangBeendet(iJOBNR_Aktuell);
					}


					// Only reached after a successful export; then the usual minimise or last-job
					// close applies.
					if (bNichtCloseWennFertig)
					{
						MinimizeWindow();
					}
					else
					{
						if (iJOBNR_Aktuell == iJOBNR_MAX)
						{
							Close();
						}
					}
				}
			}
			
			// The message bar and cursor are reset for every path that reaches the end. The early
			// returns above skip this reset.
			panMessage.BackColor = Color.White;
			labMessage.Text = "";
			this.Cursor = Cursors.Default;

		}  //--ReportLadenUndVerarbeiten(int iJOBNR_Aktuell,int iJOBNR_MAX)
    }
}

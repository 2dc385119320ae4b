/*
 * Prepares a Crystal Reports document for output and sends it as mail.
 * Setze_reportDocument1_PaperSource and Fill_cboSchacht_Items share the index iSchacht. That index
 * links the thirteen entries of cboSchacht to PaperSource values. SchreibeFormelnInReport copies
 * form fields and Bib parameter texts into named formula fields of reportDocument1.
 * btnEMailSenden_Click checks the recipient, remembers recent addresses and options, and exports
 * reportDocument1 as PDF to sExportFileName. It may record the document through
 * SchreibeDokumentVerkn, hands the attachment list to a Mapi object or an Outlook mail item, and
 * then closes or minimizes the form. The other handlers switch tabs, pick recipients and
 * attachments, and build the RTF signature.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.Shared;
using System.IO;
using CrystalDecisions.CrystalReports.Engine;
using System.Drawing.Printing;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace CRRUN12
{
    public partial class Form1 : Form
    {
        #region Methoden

        /// <summary>
        /// Applies orientation and tray to the print options of reportDocument1. Orientation is
        /// only ever switched to landscape here. When bQuerFormat is false, the orientation already
        /// set on the document stays as it is. The tray comes from the current selection of
        /// cboSchacht, so Fill_cboSchacht_Items has to have filled the list before a tray other
        /// than Auto can be chosen.
        /// </summary>
        private void Setze_reportDocument1_PaperSource()
        {
            try
            {
                if (bQuerFormat)
                {
                    reportDocument1.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Landscape;
                }
                // Logged after the orientation step, so the protocol shows the effective value,
                // including one kept from the report when bQuerFormat is false.
                listViewProt.Items.Add(DateTime.Now.ToLongTimeString() + "-PaperOrientation: '" + reportDocument1.PrintOptions.PaperOrientation.ToString() + "'");
                // iSchacht is the shared field that Fill_cboSchacht_Items uses to restore the
                // selection, so the tray chosen here is selected again on the next refill.
                iSchacht = cboSchacht.SelectedIndex;
                listViewProt.Items.Add(DateTime.Now.ToLongTimeString() + "-Schacht-Nr.: " + iSchacht.ToString());
                switch (iSchacht)
                {
                    // Only the Auto case writes progress lines before and after the assignment;
                    // the other cases set the tray silently.
                    case 0:
                        // 0 - Auto
                        listViewProt.Items.Add(DateTime.Now.ToLongTimeString() + "-Schacht-Nr.: " + iSchacht.ToString() + " einstellen...");
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Auto;
                        listViewProt.Items.Add(DateTime.Now.ToLongTimeString() + "-Schacht-Nr.: " + iSchacht.ToString() + " eingestellt!");
                        break;
                    case 1:
                        // 1 - Oben
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Upper;
                        break;
                    case 2:
                        // 2 - Mitte
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Middle;
                        break;
                    case 3:
                        // 3 - Unten
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Lower;
                        break;
                    case 4:
                        // 4 - Manuell
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Manual;
                        break;
                    case 5:
                        // 5 - Kassette
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Cassette;
                        break;
                    case 6:
                        // 6 - Umschlag
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Envelope;
                        break;
                    case 7:
                        // 7 - Umschlag manuell
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.EnvelopeManual;
                        break;
                    case 8:
                        // 8 - Formblatt
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.FormSource;
                        break;
                    case 9:
                        // 9 - Große Kapazität
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.LargeCapacity;
                        break;
                    case 10:
                        // 10 - Großformat
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.LargeFormat;
                        break;
                    case 11:
                        // 11 - Kleinformat
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.SmallFormat;
                        break;
                    case 12:
                        // 12 - Traktor (Endlos)
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Tractor;
                        break;
                    // Any index outside 0..12 falls back to Auto. This includes -1, which
                    // SelectedIndex returns when nothing is selected.
                    default:
                        reportDocument1.PrintOptions.PaperSource = CrystalDecisions.Shared.PaperSource.Auto;
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors are shown both in the mail message list and as a dialog. The method then
                // returns with whatever print options were set before the failure.
                lboxEMailMessage.Items.Add("Fehler beim Setzen des Schachtes: " + e.Message);
                MessageBox.Show("Fehler beim Setzen des Schachtes: " + e.Message);

            }
        }

        /// <summary>
        /// Rebuilds the tray list in the same order as the switch in
        /// Setze_reportDocument1_PaperSource, so an item's index is also its case number there.
        /// Adding or reordering entries here needs a matching change in that switch. Afterwards the
        /// stored iSchacht is selected again.
        /// </summary>
        private void Fill_cboSchacht_Items()
        {
            cboSchacht.Items.Clear();
            cboSchacht.Items.Add("0 - Auto");
            cboSchacht.Items.Add("1 - Oben");
            cboSchacht.Items.Add("2 - Mitte");
            cboSchacht.Items.Add("3 - Unten");
            cboSchacht.Items.Add("4 - Manuell");
            cboSchacht.Items.Add("5 - Kassette");
            cboSchacht.Items.Add("6 - Umschlag");
            cboSchacht.Items.Add("7 - Umschlag manuell");
            cboSchacht.Items.Add("8 - Formblatt");
            cboSchacht.Items.Add("9 - Große Kapazität");
            cboSchacht.Items.Add("10 - Großformat");
            cboSchacht.Items.Add("11 - Kleinformat");
            cboSchacht.Items.Add("12 - Traktor (Endlos)");

            try
            {
                // SelectedIndex accepts -1 (no selection) and 0..12. Any other stored value makes
                // the setter throw, and the catch then selects Auto. Example: an iSchacht of 15
                // ends up as index 0.
                cboSchacht.SelectedIndex = iSchacht;
            }
            catch
            {
                cboSchacht.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Copies values from the form's fields and from Bib into the formula fields of
        /// reportDocument1, looked up by name. Each assignment has its own empty catch, so a
        /// formula the report lacks, or any error in one line, skips only that field and the rest
        /// are still written. Text values are wrapped in double quotes so that they become Crystal
        /// string literals. The year and month values and AusgabeZiel are inserted without quotes,
        /// so they must already be valid formula text, such as a number.
        /// </summary>
        private void SchreibeFormelnInReport(xBib.Biblio Bib)
        {
            // Example: an sTitel of Umsatz Nord becomes the formula text "Umsatz Nord", a string
            // literal that the report prints as Umsatz Nord.
            try { reportDocument1.DataDefinition.FormulaFields["Titel"].Text = "\"" + sTitel + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Filiale"].Text = "\"" + sFiliale + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["UserKurzname"].Text = "\"" + strKurzname + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["UserVorname"].Text = "\"" + strVorname + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["UserNachname"].Text = "\"" + strNachname + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["UserTelefon"].Text = "\"" + strUserTelefon + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["UserFax"].Text = "\"" + strUserFax + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["UserEMail"].Text = "\"" + strUserEMail + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["UserDurchwahl"].Text = "\"" + strUserDurchwahl + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Teilnr"].Text = "\"" + sEinzScheinTeilnr + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Kodierzeile"].Text = "\"" + sEinzScheinKodierzeile + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Referenznummer"].Text = "\"" + sEinzScheinReferenznummer + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Frank"].Text = "\"" + sEinzScheinFrank + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Cent"].Text = "\"" + sEinzScheinCent + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Referenznummer2"].Text = "\"" + sEinzScheinReferenznummer2 + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Abteilung"].Text = "\"" + strAbteilung + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["AbteilungKennz1"].Text = "\"" + strAbteilungKennz1 + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["AbteilungKennz2"].Text = "\"" + strAbteilungKennz2 + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["AbteilungTel"].Text = "\"" + strAbteilungTel + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FilialeBezeichnung"].Text = "\"" + strFilialeBezeichnung + "\""; }
            catch { }

            // sFormelJahr and the following year and month values go in exactly as held, with no
            // added quotes. Each report formula therefore receives whatever expression these
            // fields contain.
            try { reportDocument1.DataDefinition.FormulaFields["Jahr"].Text = sFormelJahr; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["JahrVon"].Text = sFormelJahrVon; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["JahrBis"].Text = sFormelJahrBis; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Monat"].Text = sFormelMonat; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["MonatVon"].Text = sFormelMonatVon; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["MonatBis"].Text = sFormelMonatBis; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["UniText"].Text = "\"" + strUniText + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Empf_Adresse"].Text = "\"" + strEmpf_Adresse + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Empf_Abt"].Text = "\"" + strEmpf_Abt + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Empf_Str"].Text = "\"" + strEmpf_Str + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Empf_PLZ"].Text = "\"" + strEmpf_PLZ + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["Empf_Ort"].Text = "\"" + strEmpf_Ort + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["RechAnschr_Adresse"].Text = "\"" + strRechAnschr_Adresse + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["RechAnschr_Abt"].Text = "\"" + strRechAnschr_Abt + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["RechAnschr_Str"].Text = "\"" + strRechAnschr_Str + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["RechAnschr_PLZ"].Text = "\"" + strRechAnschr_PLZ + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["RechAnschr_Ort"].Text = "\"" + strRechAnschr_Ort + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["RechTitel"].Text = "\"" + strTitel + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FussText"].Text = "\"" + strFussText + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["DatumVon"].Text = "\"" + strDatumVon + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["DatumBis"].Text = "\"" + strDatumBis + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["DruckAusleih"].Text = "\"" + strDruckAusleih + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["DruckRechAn"].Text = "\"" + strDruckRechAn + "\""; }
            catch { }

            // iZiel is written as bare decimal text, which makes AusgabeZiel a numeric formula in
            // the report.
            try { reportDocument1.DataDefinition.FormulaFields["AusgabeZiel"].Text = iZiel.ToString(); }
            catch { }


            // Filter receives the job's filter text (Formel/Filter).
            try { reportDocument1.DataDefinition.FormulaFields["Filter"].Text = "\"" + sFilterText + "\""; }
            catch { }

            // The company block comes from Bib.GetParamText1, called once per formula with the
            // parameter name, "1" and an empty third argument. The call sits inside the try, so an
            // exception from it also just skips that formula.
            try { reportDocument1.DataDefinition.FormulaFields["FirmaName1"].Text = "\"" + Bib.GetParamText1("FirmaName1", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaName2"].Text = "\"" + Bib.GetParamText1("FirmaName2", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaName3"].Text = "\"" + Bib.GetParamText1("FirmaName3", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaStr"].Text = "\"" + Bib.GetParamText1("FirmaStr", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaLand"].Text = "\"" + Bib.GetParamText1("FirmaLand", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaPLZ"].Text = "\"" + Bib.GetParamText1("FirmaPLZ", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaOrt"].Text = "\"" + Bib.GetParamText1("FirmaOrt", "1", "") + "\""; }
            catch { }

            // Here the formula name and the parameter key differ: the formula FirmaAbsenderZeile
            // is filled from the key FirmaAbszeile.
            try { reportDocument1.DataDefinition.FormulaFields["FirmaAbsenderZeile"].Text = "\"" + Bib.GetParamText1("FirmaAbszeile", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaTel"].Text = "\"" + Bib.GetParamText1("FirmaTel", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFax"].Text = "\"" + Bib.GetParamText1("FirmaFax", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaInternet"].Text = "\"" + Bib.GetParamText1("FirmaInternet", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaEMail"].Text = "\"" + Bib.GetParamText1("FirmaEMail", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["IDNummer"].Text = "\"" + Bib.GetParamText1("IDNummer", "1", "") + "\""; }
            catch { }

            // The footer formulas FirmaFuss1 to FirmaFuss10 follow the same pattern, each read
            // from a parameter key of the same name.
            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss1"].Text = "\"" + Bib.GetParamText1("FirmaFuss1", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss2"].Text = "\"" + Bib.GetParamText1("FirmaFuss2", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss3"].Text = "\"" + Bib.GetParamText1("FirmaFuss3", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss4"].Text = "\"" + Bib.GetParamText1("FirmaFuss4", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss5"].Text = "\"" + Bib.GetParamText1("FirmaFuss5", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss6"].Text = "\"" + Bib.GetParamText1("FirmaFuss6", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss7"].Text = "\"" + Bib.GetParamText1("FirmaFuss7", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss8"].Text = "\"" + Bib.GetParamText1("FirmaFuss8", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss9"].Text = "\"" + Bib.GetParamText1("FirmaFuss9", "1", "") + "\""; }
            catch { }

            try { reportDocument1.DataDefinition.FormulaFields["FirmaFuss10"].Text = "\"" + Bib.GetParamText1("FirmaFuss10", "1", "") + "\""; }
            catch { }

        }

        #endregion

        #region Events

        /// <summary>
        /// Returns from the configuration tab to the preview tab without saving anything.
        /// </summary>
        private void btnKonfigZurueck_Click(object sender, EventArgs e)
        {
            TabControlMain.SelectedPage = tabPageVorschau2;
        }

        /// <summary>
        /// Writes the connection settings from the configuration tab under the Report section
        /// through SetRegistryString. Nothing in this handler opens or tests a connection.
        /// </summary>
        private void btnKonfigTest_Click(object sender, EventArgs e)
        {
            xBib.Biblio Bibl = new xBib.Biblio();
            Bibl.SetRegistryString("Report", "Alias", tboxAliasName.Text);
            Bibl.SetRegistryString("Report", "Datenbank", tboxDatabaseName.Text);
            Bibl.SetRegistryString("Report", "Server", tboxSQLServerName.Text);
            Bibl.SetRegistryString("Report", "DatenbankArt", cboSQLServerType.Text);
            Bibl.SetRegistryString("Report", "User", tboxSQLUser.Text);
            Bibl.SetRegistryString("Report", "Passwort", tboxSQLPW.Text);
            Bibl.SetRegistryString("Report", "TablePrefix", tboxTblPrefix.Text);
            // The check box state is stored as the literal text true or false, so code reading
            // this key compares text, not a boolean.
            if (chkUseSQLUser.Checked == true)
            {
                Bibl.SetRegistryString("Report", "Trusted_Connection", "true");
            }
            else
            {
                Bibl.SetRegistryString("Report", "Trusted_Connection", "false");
            }

        }

        /// <summary>
        /// Only moves to the mail tab. The PDF is written later, when btnEMailSenden_Click runs.
        /// </summary>
        private void btnVorschauWeiter_Click(object sender, EventArgs e)
        {
            TabControlMain.SelectedPage = tabPageEMail2;
        }

        /// <summary>
        /// Runs the send sequence in a fixed order: check and save the mail options, export the
        /// PDF, write the optional document record, send through MAPI or Outlook, then close or
        /// minimize. ExportToDisk and SchreibeDokumentVerkn are not wrapped in a try here, so an
        /// exception from them leaves the handler before any mail is sent and before the form
        /// closes. If neither rbMAPI nor rbOutlook is checked, the file is still exported and the
        /// form closes without sending.
        /// </summary>
        private void btnEMailSenden_Click(object sender, EventArgs e)
        {

            int i;
            string sVerzeichnis;
            xBib.Biblio Bibl = new xBib.Biblio();

            #region Vor-Checks
            if (cboEMailAn.Text.Length < 5)
            {
                MessageBox.Show("Bitte einen E-Mail-Empfänger angeben!");
                return;
            }

            // Angabe abspeichern für nächstes Mal
            CheckAndInsertStringInCbo("EMailTo", cboEMailAn.Text, cboEMailAn, 20);

            // CC and BCC lists are remembered the same way. Empty text leaves them unchanged,
            // because CheckAndInsertStringInCbo returns early on an empty string.
            CheckAndInsertStringInCbo("EMailCC", cboEMailCC.Text, cboEMailCC, 20);

            CheckAndInsertStringInCbo("EMailBCC", cboEMailBCC.Text, cboEMailBCC, 20);

            // The check box and both radio buttons are each stored as "1" or "0" under Standard,
            // one key per control.
            if (chkMailAnzeigen.Checked)
            {
                Bibl.SetRegistryStringPersonal("Standard", "chkMailAnzeigen", "1");
            }
            else
            {
                Bibl.SetRegistryStringPersonal("Standard", "chkMailAnzeigen", "0");
            }

            if (rbOutlook.Checked)
            {
                Bibl.SetRegistryStringPersonal("Standard", "rbOutlook", "1");
            }
            else
            {
                Bibl.SetRegistryStringPersonal("Standard", "rbOutlook", "0");
            }

            if (rbMAPI.Checked)
            {
                Bibl.SetRegistryStringPersonal("Standard", "rbMAPI", "1");
            }
            else
            {
                Bibl.SetRegistryStringPersonal("Standard", "rbMAPI", "0");
            }

            // The current pixel height of the options panel is saved as an integer under the
            // panMailOptionen section.
            Bibl.SetRegistryInt("panMailOptionen", "Height", panMailOptionen.Height);

            #endregion

            #region   PDF erstellen in Verzeichnis
            // Verzeichnis und Datei erstellen
            try
            {
                // CreateDirectory does nothing when the folder already exists. Any failure here,
                // such as a name without a folder part, is ignored, and the export below then
                // raises its own error if the path is unusable.
                sVerzeichnis = Path.GetDirectoryName(sExportFileName);
                Directory.CreateDirectory(sVerzeichnis);
            }
            catch { }

            // The extension test is case-sensitive and matches ".pdf" anywhere in the path, so a
            // name ending in ".PDF" gets a second extension and a folder containing ".pdf" gets
            // none.
            // The default attachment follows the name, so the mail carries the file written below.
            if (sExportFileName.IndexOf(".pdf") < 0)
            {
                // The list position is looked up before renaming, because IndexOf compares item
                // values and would no longer find the old name afterwards. Only the first matching
                // entry is renamed.
                int iAnhang = lBoxEMailAnhang.Items.IndexOf(sExportFileName);
                sExportFileName = sExportFileName + ".pdf";
                if (iAnhang >= 0) lBoxEMailAnhang.Items[iAnhang] = sExportFileName;
            }

            // Exportieren nach Datei
            ExportOptions objExportOptions_PDF;
            objExportOptions_PDF = new ExportOptions();
            objExportOptions_PDF.ExportDestinationType = ExportDestinationType.DiskFile;
            objExportOptions_PDF.ExportFormatType = ExportFormatType.PortableDocFormat;

            // Renders the report with the formula values and print settings applied so far and
            // writes it to sExportFileName.
            reportDocument1.ExportToDisk(objExportOptions_PDF.ExportFormatType, sExportFileName);
            #endregion

            #region   PDF erneut erstellen
            // Verzeichnis und Datei erstellen
            ExportOptions objExportOptions_PDF_DOCUWARE;
            objExportOptions_PDF_DOCUWARE = new ExportOptions();
            objExportOptions_PDF_DOCUWARE.ExportDestinationType = ExportDestinationType.DiskFile;
            objExportOptions_PDF_DOCUWARE.ExportFormatType = ExportFormatType.PortableDocFormat;

            // The folder is taken again from sExportFileName, which may have gained .pdf above,
            // and created if needed before the second export to the same name.
            sVerzeichnis = Path.GetDirectoryName(sExportFileName);
            try
            {
                Directory.CreateDirectory(sVerzeichnis);
            }
            catch { }

            // Exportieren nach Datei
            reportDocument1.ExportToDisk(objExportOptions_PDF_DOCUWARE.ExportFormatType, sExportFileName);
#endregion

            #region SQL insert in SqlBackoffice.D_Bezug
            // The document link is written only when GlobaleVariablen.iProgrammTyp is 0; for any
            // other program type no record is made.
            if (GlobaleVariablen.iProgrammTyp == 0)
            {
                // Passes the export folder with a trailing backslash and the base name with .pdf
                // added. Example: Export\Beleg.pdf gives Export\ and Beleg.pdf. Also passed are
                // iAdrNr, sAdrKurzname, iBezugFormular, iAuftrNr, iRechNr, iBestNr, the D_BEZUG
                // numbers, the subject sBetreff and the user short name, with the literal 1 and an
                // empty string as given.
                Bibl.SchreibeDokumentVerkn(iAdrNr,
                                           sAdrKurzname,
                                           iBezugFormular,
                                           1,
                                           iAuftrNr,
                                           iRechNr,
                                           iBestNr,
                                           iD_BEZUG_FER_TABKALK_KO,
                                           iD_BEZUG_KOTRNR,
                                           Path.GetDirectoryName(sExportFileName) + "\\",
                                           Path.GetFileNameWithoutExtension(sExportFileName) + ".pdf",
                                           sBetreff,
                                           "",
                                           strKurzname,
                                           iD_BEZUG_REPAUFTRNR);
            }
            #endregion

            #region Mail Versand-Optionen
            // The status panel is shown and cleared first, so the attachment and error lines of
            // this run appear together.
            if (rbMAPI.Checked)
            {
                panEMailMessage.Visible = true;
                lboxEMailMessage.Items.Clear();
                lboxEMailMessage.Items.Add("Starte MAPI...");
                #region    MAPI => Mails versenden
                try
                {
                    // A new Mapi object replaces the form field mapi on each send. Attachments and
                    // recipients are added to it before exactly one of the two send calls.
                    mapi = new Mapi();
                    for (i = 0; i < lBoxEMailAnhang.Items.Count; i++)
                    {
                        lboxEMailMessage.Items.Add("Anhang: " + lBoxEMailAnhang.Items[i].ToString());
                        // A failing attachment is reported and skipped, and the loop goes on. The
                        // mail can therefore still go out without that file.
                        try { mapi.AddAttachment(lBoxEMailAnhang.Items[i].ToString()); }
                        catch (Exception ex)
                        {
                            lboxEMailMessage.Items.Add("Fehler bei Anhang: " + lBoxEMailAnhang.Items[i].ToString() + ":");
                            lboxEMailMessage.Items.Add(ex.Message);
                            MessageBox.Show(ex.Message);
                        }
                    }

                    // The combo text is passed unchanged as the To recipient. CC and BCC are added
                    // only when their text is not empty.
                    mapi.AddRecipientTo(cboEMailAn.Text);

                    if (!string.IsNullOrEmpty(cboEMailCC.Text))
                    {
                        mapi.AddRecipientCC(cboEMailCC.Text);
                    }

                    if (!string.IsNullOrEmpty(cboEMailBCC.Text))
                    {
                        mapi.AddRecipientBCC(cboEMailBCC.Text);
                    }

                    // chkMailAnzeigen picks the send call. Both calls get the subject and the Text
                    // property of the rich text box, which is plain text, so formatting from
                    // GetSignatur is not passed on.
                    if (chkMailAnzeigen.Checked)
                    {
                        mapi.SendMailPopup(tboxEMailBetreff.Text, rtextBoxEMailText.Text);
                    }
                    else
                    {
                        mapi.SendMailDirect(tboxEMailBetreff.Text, rtextBoxEMailText.Text);
                    }
                }

                catch (Exception ex)
                {
                    // Any failure in this branch, including creating Mapi, is shown but does not
                    // stop the handler. It still hides the panel and closes or minimizes the form.
                    lboxEMailMessage.Items.Add("Fehler beim Senden: " + ex.Message);
                    lboxEMailMessage.Items.Add(ex.Message);
                    MessageBox.Show(ex.Message);

                }
                #endregion

            }

            // Tested on its own, after the MAPI block, so the outcome of the MAPI branch has no
            // effect on whether this branch runs.
            if (rbOutlook.Checked)
            {
                #region    Outlook => Mails versenden
                try
                {
                    // Starts or connects to Outlook through COM interop and keeps the application
                    // object in the form field oApp.
                    oApp = new Outlook.ApplicationClass();

                    panEMailMessage.Visible = true;
                    lboxEMailMessage.Items.Clear();
                    lboxEMailMessage.Items.Add("Starte Outlook...");
                    oNameSpace = oApp.GetNamespace("MAPI");

                    lboxEMailMessage.Items.Add("Starte Outlook-MAPI...");
                    lboxEMailMessage.Items.Add("Anmelden an Outlook...");
                    // Logs on with the default profile and no logon dialog (showDialog false,
                    // newSession true).
                    oNameSpace.Logon(null, null, false, true);

                    oOutboxFolder = oNameSpace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox);

                    // To, CC and BCC take the combo texts exactly as they are; empty CC or BCC
                    // text is assigned as well.
                    Outlook._MailItem oMailItem = (Outlook._MailItem)oApp.CreateItem(Outlook.OlItemType.olMailItem);
                    oMailItem.To = cboEMailAn.Text;
                    oMailItem.CC = cboEMailCC.Text;
                    oMailItem.BCC = cboEMailBCC.Text;
                    oMailItem.Subject = tboxEMailBetreff.Text;
                    // The body format is rich text, but Body receives the plain text of the rich
                    // text box.
                    oMailItem.BodyFormat = Outlook.OlBodyFormat.olFormatRichText;
                    oMailItem.Body = rtextBoxEMailText.Text;

                    for (i = 0; i < lBoxEMailAnhang.Items.Count; i++)
                    {
                        // An empty string is passed as the display name of each attachment.
                        string attachment = "";

                        // The position number of the item to be rendered.
                        int position = oMailItem.Body.Length + 1;
                        // The source file path for the Item.
                        sVerzeichnis = lBoxEMailAnhang.Items[i].ToString();
                        lboxEMailMessage.Items.Add("Anhang: " + sVerzeichnis);
                        // olByValue attaches a copy of the file. A failing attachment is reported
                        // and skipped, as in the MAPI branch.
                        try { oMailItem.Attachments.Add(sVerzeichnis, Outlook.OlAttachmentType.olByValue, position, attachment); }
                        catch (Exception ex)
                        {
                            lboxEMailMessage.Items.Add("Fehler bei Anhang: " + sVerzeichnis + ":");
                            lboxEMailMessage.Items.Add(ex.Message);
                            MessageBox.Show(ex.Message);
                        }

                    }


                    // Display(true) opens the item modally, so the handler waits until the user
                    // closes the Outlook window before the releases below run.
                    if (chkMailAnzeigen.Checked)
                    {
                        // Mail-Fenster von Outlook anzeigen
                        oMailItem.Display(true);
                    }
                    else
                    {
                        // Mail im Hintergrund versenden
                        lboxEMailMessage.Items.Add("E-Mail senden...");
                        oMailItem.Send();
                    }

                    // Releases the mail item, then logs off and releases the namespace, then the
                    // application, so no COM object is still used after its release.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oMailItem);
                    oNameSpace.Logoff();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oNameSpace);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oApp);
                }

                catch (Exception ex)
                {
                    lboxEMailMessage.Items.Add("Fehler beim Senden: " + ex.Message);
                    lboxEMailMessage.Items.Add(ex.Message);
                    MessageBox.Show(ex.Message);
                }
                #endregion

            }
            #endregion

            // Reached after either branch, or when neither ran. The status panel is hidden and
            // emptied before the form closes or is minimized.
            panEMailMessage.Visible = false;
            lboxEMailMessage.Items.Clear();

            // When bNichtCloseWennFertig is set, the form stays open and is minimized through
            // MinimizeWindow; otherwise it closes.
            if (bNichtCloseWennFertig)
            {
                // Fenster minimieren
                MinimizeWindow();
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Keeps a recent-entries list in the combo box and copies it to personal settings under
        /// sRegString, with keys 0 to iMaxItems-1. An empty string or an entry already present
        /// changes nothing, not even the order; Contains compares exactly, so a different letter
        /// case counts as new. A new entry goes to the end, and if the list then holds more than
        /// iMaxItems entries, item 0 is removed. Example with iMaxItems 20 and 20 entries: adding a
        /// 21st drops item 0, the rest move down, and keys 0 to 19 are rewritten.
        /// </summary>
        private void CheckAndInsertStringInCbo(string sRegString, string sString, ComboBox cbo, int iMaxItems)
        {
            xBib.Biblio Bibl = new xBib.Biblio();
            if (sString.Length == 0) return;

            if (!cbo.Items.Contains(sString))
            {
                cbo.Items.Add(sString);

                if (cbo.Items.Count > iMaxItems)
                {
                    cbo.Items.RemoveAt(0);
                }

                // Writes only the slots that exist. With fewer than iMaxItems entries, higher keys
                // keep whatever they held before.
                for (int i = 0; i < iMaxItems; i++)
                {
                    if (i <= cbo.Items.Count - 1)
                    {
                        string s = cbo.Items[i].ToString();
                        Bibl.SetRegistryStringPersonal(sRegString, i.ToString(), s);
                    }
                }
            }
        }

        /// <summary>
        /// Opens DSuchenAdrAnspr modally, passing the current iAdrNr through its labAdrNr label. On
        /// OK it replaces the To text. While the fax group box is visible, the selected fax number
        /// is written as [FAX:number] instead of the e-mail address.
        /// </summary>
        private void btnEMailAnAdrSuchen_Click(object sender, EventArgs e)
        {
            DSuchenAdrAnspr DSuchenAdrAnsprOb = new DSuchenAdrAnspr();
            DSuchenAdrAnsprOb.labAdrNr.Text = iAdrNr.ToString();
            if (DSuchenAdrAnsprOb.ShowDialog() == DialogResult.OK)
            {
                if (groupBoxFax.Visible == true)
                {
                    cboEMailAn.Text = "[FAX:" + DSuchenAdrAnsprOb.sFaxAusgewaehlt + "]";
                }
                else
                {
                    cboEMailAn.Text = DSuchenAdrAnsprOb.sEMailAdresseAusgewaehlt;
                }
            }
        }

        /// <summary>
        /// Same as the To search, but fills the CC combo box.
        /// </summary>
        private void btnEMailCCAdrSuchen_Click(object sender, EventArgs e)
        {
            DSuchenAdrAnspr DSuchenAdrAnsprOb = new DSuchenAdrAnspr();
            DSuchenAdrAnsprOb.labAdrNr.Text = iAdrNr.ToString();
            if (DSuchenAdrAnsprOb.ShowDialog() == DialogResult.OK)
            {
                if (groupBoxFax.Visible == true)
                {
                    cboEMailCC.Text = "[FAX:" + DSuchenAdrAnsprOb.sFaxAusgewaehlt + "]";
                }
                else
                {
                    cboEMailCC.Text = DSuchenAdrAnsprOb.sEMailAdresseAusgewaehlt;
                }
            }
        }

        /// <summary>
        /// Same as the To search, but fills the BCC combo box.
        /// </summary>
        private void btnEMailBCCAdrSuchen_Click(object sender, EventArgs e)
        {
            DSuchenAdrAnspr DSuchenAdrAnsprOb = new DSuchenAdrAnspr();
            DSuchenAdrAnsprOb.labAdrNr.Text = iAdrNr.ToString();
            if (DSuchenAdrAnsprOb.ShowDialog() == DialogResult.OK)
            {
                if (groupBoxFax.Visible == true)
                {
                    cboEMailBCC.Text = "[FAX:" + DSuchenAdrAnsprOb.sFaxAusgewaehlt + "]";
                }
                else
                {
                    cboEMailBCC.Text = DSuchenAdrAnsprOb.sEMailAdresseAusgewaehlt;
                }
            }
        }

        /// <summary>
        /// Builds the mail body from the EMAILSIGN parameter and the user fields and assigns it as
        /// RTF. The parameter text must be valid RTF, because setting Rtf to anything else throws
        /// an ArgumentException, which is not caught here. Every value is prefixed with \b \b0,
        /// which turns bold on and at once off again, so the inserted text itself is not bold.
        /// </summary>
        private void GetSignatur()
        {
            xBib.Biblio Bibl = new xBib.Biblio();
            string sSignatur;
            // With several stores the current branch selects a branch-specific signature;
            // otherwise the signature parameter is read without a branch key.
            if (bMultiLager == true)
            {
                sSignatur = Bibl.GetParamText("EMAILSIGN", sFiliale, "");
            }
            else
            {
                sSignatur = Bibl.GetParamText("EMAILSIGN", "", "");
            }

            StringBuilder stb = new StringBuilder();
            stb.Append(sSignatur);

            // The brace form is searched as \{NAME\} because literal braces inside RTF text are
            // escaped with a backslash. Example: \{TELEFON\} with an strUserTelefon of 123 becomes
            // \b \b0 123.
            stb.Replace("\\{VORNAME\\}", "\\b \\b0 " + strVorname);

            stb.Replace("\\{NACHNAME\\}", "\\b \\b0 " + strNachname);

            stb.Replace("\\{TELEFON\\}", "\\b \\b0 " + strUserTelefon);

            stb.Replace("\\{TELEFAX\\}", "\\b \\b0 " + strUserFax);

            stb.Replace("\\{EMAIL\\}", "\\b \\b0 " + strUserEMail);

            stb.Replace("\\{MOBIL\\}", "\\b \\b0 " + strUserMobil);

            stb.Replace("\\{FILIALE\\}", "\\b \\b0 " + strFilialeBezeichnung);

            // The same replacements for the angle-bracket form of the placeholders; one signature
            // may contain both forms.
            stb.Replace("<VORNAME>", "\\b \\b0 " + strVorname);
            stb.Replace("<NACHNAME>", "\\b \\b0 " + strNachname);
            stb.Replace("<TELEFON>", "\\b \\b0 " + strUserTelefon);
            stb.Replace("<TELEFAX>", "\\b \\b0 " + strUserFax);
            stb.Replace("<EMAIL>", "\\b \\b0 " + strUserEMail);
            stb.Replace("<MOBIL>", "\\b \\b0 " + strUserMobil);
            stb.Replace("<FILIALE>", "\\b \\b0 " + strFilialeBezeichnung);

            rtextBoxEMailText.Rtf = stb.ToString();
        }

        /// <summary>
        /// Adds the files chosen in a multi-select dialog to the attachment list, starting in the
        /// folder of sExportFileName. Duplicates are not checked, so the same file can be listed
        /// twice. RestoreDirectory puts the process's current directory back after the dialog
        /// closes.
        /// </summary>
        private void btnAnhangPlus_Click(object sender, EventArgs e)
        {
            openFileDialog1.InitialDirectory = Path.GetDirectoryName(sExportFileName);
            openFileDialog1.Filter = "Alle Dateien (*.*)|*.*";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.Multiselect = true;
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                foreach (string fileName in openFileDialog1.FileNames)
                {
                    lBoxEMailAnhang.Items.Add(fileName);
                }
            }

        }

        /// <summary>
        /// Removes all selected attachments after a yes/no confirmation. The question names either
        /// one attachment or the number of selected ones.
        /// </summary>
        private void btnAnhangMinus_Click(object sender, EventArgs e)
        {
            int i;
            // SelectedIndex is -1 only when nothing is selected, so the handler stops here before
            // asking.
            if (lBoxEMailAnhang.SelectedIndex < 0)
            {
                MessageBox.Show(
                    "Bitte mind. einen Anhang markieren!\n\nMit Shift/Strg+Mausklick können Sie mehrere Anhänge markieren."
                    );
                return;
            }

            string meldung;

            if (lBoxEMailAnhang.SelectedItems.Count == 1)
            {
                meldung = "Markierten Anhang";
            }
            else
            {
                meldung = lBoxEMailAnhang.SelectedItems.Count.ToString() + " markierte Anhänge";
            }

            // Button1 is Yes, so pressing Enter confirms the removal.
            DialogResult btn = MessageBox.Show
                (
                meldung + " wirklich entfernen?",
                "Bestätigung",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1
                );

            if (btn == DialogResult.Yes)
            {
                // Von Hinten nach VORNE löschen
                for (i = lBoxEMailAnhang.Items.Count - 1; i >= 0; i--)
                {
                    // Going backwards keeps the indexes of the items still to be visited valid
                    // after each RemoveAt. Example: with items 0 to 3 and items 1 and 3 selected,
                    // item 3 is removed first, then item 1.
                    if (lBoxEMailAnhang.GetSelected(i)) lBoxEMailAnhang.Items.RemoveAt(i);
                }
                // Scrolls the list back to its first item after the removal.
                lBoxEMailAnhang.TopIndex = 0;
            }
        }

        #endregion
    }
}

/*
 * Event handlers and helpers of the main form that start a report preview, collect e-mail
 * attachments and recipients, check the database connection, show or hide the window, save window
 * options, clear job counters and look for a newer program file. A preview run loads the report
 * file chosen in listBoxReports, sets printer and paper source, can rewrite each table's logon
 * data, then hands the report to crViewer and applies the start page and zoom. iFensterZoom is
 * shared: the viewer's zoom event updates it, the preview applies it and SaveFormOptionen stores
 * it. bNichtCloseWennFertig decides throughout whether finishing or failing hides the form or ends
 * the program.
 */
using System;
using System.Windows.Forms;
using System.IO;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;

namespace CRRUN12
{
	public partial class Form1 : System.Windows.Forms.Form
	{
        /// <summary>
        /// Adds attachment paths for the current order: the dialog gets iAuftrNr, and after OK each
        /// selected grid row adds PFADNAME joined directly to DATEINAME. No separator is inserted,
        /// so the path cell must already end with one.
        /// </summary>
        private void btnAnhangAuftrArt_Click(object sender, System.EventArgs e)
        {
            // Zero means the report was started without an order number, so there is nothing to
            // list in the dialog.
            if (iAuftrNr == 0)
            {
                System.Windows.Forms.MessageBox.Show("Die Auftragsnummer fehlt!\nDieser Report wurde nicht für einen bestimmten\nAuftrag erstellt.\n\nDiese Funktion ist daher nicht möglich.");
                return;
            }

            DAuftrArtDokView D = new DAuftrArtDokView();
            D.iAuftrNr = iAuftrNr;
            if (D.ShowDialog() == DialogResult.OK)
            {
                foreach (DataGridViewRow R in D.dataGridView1.SelectedRows)
                {
                    lBoxEMailAnhang.Items.Add(R.Cells["PFADNAME"].Value.ToString().Trim() + R.Cells["DATEINAME"].Value.ToString().Trim());
                }
            }
            D.Dispose();
        }

        private void crViewer_ViewZoom(object source, CrystalDecisions.Windows.Forms.ZoomEventArgs e)
        {
            // Kept so the next preview reapplies this zoom and SaveFormOptionen persists it.
            iFensterZoom = e.NewZoomFactor;
        }

        private void crViewer_Error(object source, CrystalDecisions.Windows.Forms.ExceptionEventArgs e)
        {
            System.Windows.Forms.MessageBox.Show(e.Exception.Message);
        }

        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Passes null as EventArgs, so the called handler must not read e.
            btnVorschauWeiter_Click(sender, null);
        }

        /// <summary>
        /// The empty topic opens the help dialog with no specific topic; the finally disposes the
        /// dialog even if ShowDialog throws.
        /// </summary>
        private void btnHilfe_Click(object sender, System.EventArgs e)
        {
            DHilfe D = new DHilfe();
            try
            {
                D.sThema = "";
                D.ShowDialog();
            }
            finally
            {
                D.Dispose();
            }
        }

        private void btnHilfeEMailOptionen_Click(object sender, EventArgs e)
        {
            DHilfe D = new DHilfe();
            try
            {
                D.sThema = "EMailOptionen";
                D.ShowDialog();
            }
            finally
            {
                D.Dispose();
            }
        }

        private void cboSchacht_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Reapplies the paper source to reportDocument1 whenever the tray selection changes.
            Setze_reportDocument1_PaperSource();
        }

        private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            btnEMailSenden_Click(sender, null);
        }

        /// <summary>
        /// Checks the connection by reading the "Sprache" parameter with the connection string from
        /// the text box. The value "-" is the failure marker, both as the default for a missing
        /// value and for any exception, so a stored parameter of exactly "-" also counts as
        /// failure.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            string sSprache = "";

            xBib.Biblio O = new xBib.Biblio();

            try
            {
                chkConnected.Checked = false;

                // The global string is replaced before the probe, so later database calls use the
                // new value even when the check fails.
                GlobaleVariablen.sConnectionString = textBoxConnectionString.Text;

                labMessage.Text = "Verbindung zum Server wird aufgebaut...";
                listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Verbindung zum Server wird aufgebaut...");

                sSprache = O.GetParamText1("Sprache", "1", "-");
            }
            catch
            {
                sSprache = "-";
            }

            if (sSprache == "-")
            {
                System.Windows.Forms.MessageBox.Show("Es konnte keine Verbindung zum Server hergestellt werden,\nder Report kann nicht ausgeführt werden!\nBitte im Programm (Datei-->Admin-Option-->Datenbank-Parameter) prüfen.\n\nSie können nun im Fenster der Konfiguration die aktuellen Einstellungen kontrollieren.");
                listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Verbindung zum Server fehlgeschlagen... ");
                // Switches to the configuration page so the user can correct the settings.
                TabControlMain.SelectedPage = tabPageKonfig2;
                return;
            }

            chkConnected.Checked = true;
        }

        /// <summary>
        /// Runs a preview of the report picked in the list. The outer finally restores the cursor
        /// on every return path, including the early returns after a load or source error.
        /// </summary>
        private void btnUniversellStarten_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                xBib.Biblio O = new xBib.Biblio();
                try
                {
                    // Built as folder, backslash and list text, e.g. "C:\Rep" and "Kunden.rpt"
                    // give "C:\Rep\Kunden.rpt".
                    sReportName = sReportPfad + "\\" + listBoxReports.Text;
                    reportDocument1.FileName = sReportName;

                    // Drucker
                    reportDocument1.PrintOptions.PrinterName = sDrucker;
                    Setze_reportDocument1_PaperSource();
                }
                catch (Exception eE)
                {
                    lboxEMailMessage.Items.Add("Fehler bei Einlesen: " + eE.Message);
                    System.Windows.Forms.MessageBox.Show("Fehler bei Einlesen: " + eE.Message);
                    // Load errors stop here, before the viewer is touched and without setting the
                    // Ready flag.
                    return;
                }

                // LOGIN-Infos für Report
                sSQLServerType = O.GetRegistryString("Report", "DatenbankArt", "");
                // Logon data is rewritten only when this option is on; otherwise the connection
                // stored in the report file stays in use.
                if (chkTabellenAnpassen.Checked)
                {
                    TableLogOnInfo OInfo;
                    foreach (Table T in reportDocument1.Database.Tables)
                    {
                        // A clone is edited and then applied with ApplyLogOnInfo, so each table
                        // gets its own full set of values.
                        OInfo = (TableLogOnInfo)T.LogOnInfo.Clone();

                        // Non-Oracle databases use strAliasName as server name, Oracle uses
                        // strSQLServerName; the database name is the same for both.
                        if (GlobaleVariablen.SqlDatenbankTyp != "ORACLE")
                        {
                            OInfo.ConnectionInfo.ServerName = strAliasName;
                            OInfo.ConnectionInfo.DatabaseName = strDatabaseName;
                        }
                        else
                        {
                            OInfo.ConnectionInfo.ServerName = strSQLServerName;
                            OInfo.ConnectionInfo.DatabaseName = strDatabaseName;
                        }

                        OInfo.ConnectionInfo.UserID = sSQLUser;
                        OInfo.ConnectionInfo.Password = sSQLPW;
                        // Integrated security is the inverse of bUseSQLUser: when the SQL user is
                        // not used, Windows login is requested and the user and password set above
                        // are not relied on.
                        OInfo.ConnectionInfo.IntegratedSecurity = !bUseSQLUser;

                        // With prefix "dbo." table KUNDE becomes "dbo.KUNDE"; an empty prefix
                        // keeps the report's own table name.
                        if (strTblPrefix.Length > 0)
                        {
                            OInfo.TableName = strTblPrefix + T.Name;
                        }
                        T.ApplyLogOnInfo(OInfo);
                    }
                }


                btnVorschauWeiter.Visible = false;
                panVorschauButtons.Visible = false;

                this.WindowState = FormWindowState.Maximized;
                ShowWindow();

                try
                {
                    // The viewer stays hidden until page and zoom are set; if any step fails it
                    // remains hidden.
                    crViewer.Visible = false;
                    crViewer.ReportSource = reportDocument1;
                    listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Vorschau gestartet");
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Fehler beim Zuweisen der Report-Source:\n\n" + ex.Message, "CRRUN12");
                    // With bNichtCloseWennFertig set the form is only hidden and the program keeps
                    // running; otherwise the form is closed.
                    if (bNichtCloseWennFertig)
                        MinimizeWindow();
                    else
                        this.Close();
                    return;
                }

                try
                {
                    // The viewer gets the report's record selection formula so it filters the same
                    // records as the report.
                    crViewer.SelectionFormula = reportDocument1.DataDefinition.RecordSelectionFormula;

                    // A positive iStartPage opens that page directly, e.g. 3 shows page 3; zero or
                    // less shows page 1.
                    if (iStartPage > 0)
                        crViewer.ShowNthPage(iStartPage);
                    else
                        crViewer.ShowFirstPage();

                    crViewer.Zoom(iFensterZoom);
                    crViewer.Visible = true;
                    listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Vorschau fertig");

                }
                catch (Exception et)
                {
                    System.Windows.Forms.MessageBox.Show("Fehler beim Ausführen der Vorschau:\n\n" + et.Message, "CRRUN12");
                    if (bNichtCloseWennFertig)
                        MinimizeWindow();
                    else
                        this.Close();
                }
                finally
                {
                    // Set in the finally, so the Ready flag is written whether the preview
                    // succeeded or failed, but not after the earlier returns.
                    O.SetRegistryString("Ready", "Flag", "1");
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Copies printer and page settings into the report. Errors are only shown, not rethrown,
        /// so the caller continues afterwards.
        /// </summary>
        void CopyPrintOptions
            (
            ReportDocument reportDocument,
            System.Drawing.Printing.PrinterSettings printerSettings,
            System.Drawing.Printing.PageSettings pageSettings
            )
        {
            try
            {
                reportDocument.PrintOptions.CopyFrom(printerSettings, pageSettings);
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Fehler beim Kopieren der PrintOptions:\n\n" + e.Message, "CRRUN12");
            }
        }

        private void btnProtokollCopy_Click(object sender, EventArgs e)
        {
            xBib.Biblio O = new xBib.Biblio();
            O.CopyListViewToClipboard(listViewProt);
        }

        private void aktualisierenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            JobsVerarbeiten();
        }

        private void btnCloseMinimize_Click(object sender, EventArgs e)
        {
            // Options are saved first, so they are stored on exit and on hiding alike.
            SaveFormOptionen();

            if (!bNichtCloseWennFertig)
            {
                // When the form should not stay resident the program exits; MinimizeWindow below
                // is still called in both cases.
                System.Windows.Forms.Application.Exit();
            }
            MinimizeWindow();
        }

        /// <summary>
        /// Hides the form completely and removes it from the taskbar; the viewer is hidden too and
        /// only becomes visible again after the next successful preview.
        /// </summary>
        private void MinimizeWindow()
        {
            this.ShowInTaskbar = false;
            this.TopMost = false;


            this.Hide();

            crViewer.Visible = false;
            this.SetStyle(ControlStyles.Selectable, false);
        }
        private void ShowWindow()
        {
            this.ShowInTaskbar = true;
            this.Show();
            // TopMost is switched on and straight back off so the window comes to the front once
            // without staying above other windows.
            this.TopMost = true;
            this.BringToFront();
            this.TopMost = false;
        }

        private void TabControlMain_SelectedPageChanged(object sender, LidorSystems.IntegralUI.ObjectEventArgs e)
        {
            // The recipient lists are rebuilt each time the e-mail page is selected; clearing
            // first avoids duplicates after several visits.
            if (TabControlMain.SelectedPage == tabPageEMail2)
            {
                xBib.Biblio O = new xBib.Biblio();

                cboEMailAn.Items.Clear();
                cboEMailCC.Items.Clear();
                cboEMailBCC.Items.Clear();

                // Reads up to 20 stored entries (keys "0" to "19") for To, CC and BCC; empty
                // values are skipped.
                for (int j = 0; j < 20; j++)	//Alle kopfdaten holen
                {
                    string strKopfdaten = O.GetRegistryStringPersonal(
                        "EMailTo", j.ToString(), "");
                    if (strKopfdaten.Length > 0)
                        cboEMailAn.Items.Add(strKopfdaten);

                    strKopfdaten = O.GetRegistryStringPersonal(
                        "EMailCC", j.ToString(), "");
                    if (strKopfdaten.Length > 0)
                        cboEMailCC.Items.Add(strKopfdaten);

                    strKopfdaten = O.GetRegistryStringPersonal(
                        "EMailBCC", j.ToString(), "");
                    if (strKopfdaten.Length > 0)
                        cboEMailBCC.Items.Add(strKopfdaten);
                }	//-->Alle vorhandenen KopfDaten holen

                // The To field is preset with sEMailAdresse after the list is filled.
                cboEMailAn.Text = sEMailAdresse;
            }

        }

        private void SaveFormOptionen()
        {
            //////////////////////////////////////////////////////////////////
            //Optionen-Fenster-Position
            xBib.Biblio O = new xBib.Biblio();

            O.SetRegistryInt("WindowState", "Width", this.Width);
            O.SetRegistryInt("WindowState", "Height", this.Height);

            // A maximized window stores Left and Top as 1 rather than its real position; a normal
            // window at 100/50 stores 100 and 50.
            if (this.WindowState == FormWindowState.Maximized)
            {
                O.SetRegistryInt("WindowState", "Maximized", 1);
                O.SetRegistryInt("WindowState", "Left", 1);
                O.SetRegistryInt("WindowState", "Top", 1);
            }
            else
            {
                O.SetRegistryInt("WindowState", "Maximized", 0);
                O.SetRegistryInt("WindowState", "Left", this.Left);
                O.SetRegistryInt("WindowState", "Top", this.Top);
            }

            O.SetRegistryInt("WindowState", "Zoom", iFensterZoom);

            O.SetRegistryBool("Options", "chkTabellenAnpassen", chkTabellenAnpassen.Checked);
        }

        /// <summary>
        /// Marks a job as done: deletes its CRRUN12_&lt;n&gt; entry and updates the counters. With
        /// JOBNR_MAX "5" and job 3, GELOESCHT and ERLEDIGT become 3; with job 5 or higher all three
        /// counters reset to 0. A non-numeric JOBNR_MAX makes Convert.ToInt32 throw.
        /// </summary>
        private void SetFlagDassVorgangBeendet(int iJOBNR_Aktuell)
        {
            xBib.Biblio O = new xBib.Biblio();

            string strjobNrmax = O.GetRegistryString("COUNTER", "JOBNR_MAX", "0");
            int jobNrmax = Convert.ToInt32(strjobNrmax);

            O.SetRegistryString("Ready", "Flag", "1");
            O.DeleteRegistryString("CRRUN12_" + iJOBNR_Aktuell.ToString());

            O.SetRegistryString("COUNTER", "JOBNR_GELOESCHT", iJOBNR_Aktuell.ToString());

            if (jobNrmax <= iJOBNR_Aktuell)
            {
                O.SetRegistryString("COUNTER", "JOBNR_MAX", "0");
                O.SetRegistryString("COUNTER", "JOBNR_ERLEDIGT", "0");
                O.SetRegistryString("COUNTER", "JOBNR_GELOESCHT", "0");
            }
            else
            {
                O.SetRegistryString("COUNTER", "JOBNR_ERLEDIGT", iJOBNR_Aktuell.ToString());
            }
        }

        /// <summary>
        /// Deletes every job entry from 0 up to and including JOBNR_MAX and logs each one; with a
        /// maximum of 2 it deletes CRRUN12_0, CRRUN12_1 and CRRUN12_2, then resets all counters to
        /// 0.
        /// </summary>
        private void ResetRegistryJobs()
        {
            xBib.Biblio O = new xBib.Biblio();

            string strjobNrmax = O.GetRegistryString("COUNTER", "JOBNR_MAX", "0");
            int jobNrmax = Convert.ToInt32(strjobNrmax);

            listViewProt.Items.Add("* Max-Job-Nr. " + jobNrmax);

            O.SetRegistryString("Ready", "Flag", "1");
            for (int j = 0; j <= jobNrmax; j++)
            {
                listViewProt.Items.Add("* Delete Job-Nr. " + j.ToString());
                O.DeleteRegistryString("CRRUN12_" + j.ToString());
                O.SetRegistryString("COUNTER", "JOBNR_GELOESCHT", j.ToString());
            }

            O.SetRegistryString("COUNTER", "JOBNR_MAX", "0");
            O.SetRegistryString("COUNTER", "JOBNR_ERLEDIGT", "0");
            O.SetRegistryString("COUNTER", "JOBNR_GELOESCHT", "0");

        }

        private void beendenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnHilfeFax_Click(object sender, EventArgs e)
        {
            DHilfe D = new DHilfe();

            try
            {
                D.sThema = "Fax";
                D.ShowDialog();
            }
            finally
            {
                D.Dispose();
            }
        }

        private void nachUpdateSuchenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NachUpdateSuchen(true);
        }
        /// <summary>
        /// bMeldungZeigen only controls the messages for a missing folder or no newer version; when
        /// a newer file exists, the yes/no question is always shown.
        /// </summary>
        private void NachUpdateSuchen(bool bMeldungZeigen)
        {
            if (sUpdatePath.Length == 0)
            {
                if (bMeldungZeigen)
                    System.Windows.Forms.MessageBox.Show("Das Update-Verzeichnis, in dem eine neue Version gesucht wird,\nist nicht angegeben!\n\nDieses muss in der INI-Datei festgelegt werden!", "CRRUN12");
                return;
            }

            if (!System.IO.Directory.Exists(sUpdatePath))
            {
                if (bMeldungZeigen)
                {
                    System.Windows.Forms.MessageBox.Show("Das Update-Verzeichnis \"" + sUpdatePath + "\"\n, in dem eine neue Version gesucht wird,\nist nicht vorhanden!\n\nDieses muss in der INI-Datei festgelegt werden!", "CRRUN12");
                }
                return;
            }

            FileInfo fiVielleichtAlt = new FileInfo(System.Windows.Forms.Application.ExecutablePath);
            // The candidate is the file with the same name as the running program inside the
            // update folder.
            FileInfo fiNeueVersion = new FileInfo(sUpdatePath + "\\" + Path.GetFileName(System.Windows.Forms.Application.ExecutablePath));

            DateTime dtNeueVersion = fiNeueVersion.LastWriteTime;
            // Only a strictly later write time counts as newer. A missing file reports a fixed
            // earliest write time in .NET and therefore also ends here.
            if (dtNeueVersion.CompareTo(fiVielleichtAlt.LastWriteTime) <= 0)
            {
                if (bMeldungZeigen)
                {
                    System.Windows.Forms.MessageBox.Show("Es gibt keine neuere Version des Programms\n\n\"" + System.Windows.Forms.Application.ExecutablePath + "\"\n\nauf \"" + sUpdatePath + "\"!\n\nUpdates erhalten Wartungsvertragskunden unter support@vendor.example.");
                }
                return;
            }

            DialogResult dr = System.Windows.Forms.MessageBox.Show
                (
                "Es gibt eine neuere Version des Programms auf \"" + sUpdatePath + "\n\n" +
                "Datum der bisherigen Version: " + fiVielleichtAlt.LastWriteTime.ToShortDateString() + "/" + fiVielleichtAlt.LastWriteTime.ToShortTimeString() + "\n" +
                "Datum der neuen Version: " + fiNeueVersion.LastWriteTime.ToShortDateString() + "/" + fiNeueVersion.LastWriteTime.ToShortTimeString() + "\n\nWollen Sie das Programm nun auf den neuesten Stand bringen?",
                "Update vorhanden!",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1);

            if (dr != DialogResult.Yes)
                return;

            // The updater gets the running program's path after /A and the new file's path after
            // /N.
            string sArgument = "/CP /RS /A=\"" + System.Windows.Forms.Application.ExecutablePath + "\" /N=\"" + fiNeueVersion.FullName + "\"";

            System.Diagnostics.Process P = new System.Diagnostics.Process();
            P.StartInfo.FileName = sUpdatePath + "\\AUTOUP.EXE";
            P.StartInfo.Arguments = sArgument;
            P.Start();

            // The program exits right after starting the updater, without waiting for it.
            System.Windows.Forms.Application.Exit();
        }

        private void popAppClose_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// The printer dialog's settings are copied into the report only on OK; the viewer is
        /// refreshed whether or not the dialog was cancelled.
        /// </summary>
        private void btnQuerformat_Click(object sender, EventArgs e)
        {
            if (printDialog1.ShowDialog() == DialogResult.OK)
            {
                CopyPrintOptions(reportDocument1, printDialog1.PrinterSettings, printDialog1.PrinterSettings.DefaultPageSettings);
            }
            crViewer.RefreshReport();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ShowWindow();
        }
        /// <summary>
        /// Escape is handled on both key down and key up, so one keystroke can call the close
        /// handler twice.
        /// </summary>
        private void Form1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                btnCloseMinimize_Click(sender, null);
            }
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                btnCloseMinimize_Click(sender, null);
            }
        }

        private void TabControlMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.btnCloseMinimize_Click(sender, null);
            }
        }

        private void btnDeleteJobs_Click(object sender, EventArgs e)
        {
            ResetRegistryJobs();
        }

        private void labMailOptionen_Click(object sender, EventArgs e)
        {
            // Toggles between 70 and 150 pixels; any other current height switches to 70.
            if (panMailOptionen.Height == 70)
                panMailOptionen.Height = 150;
            else
                panMailOptionen.Height = 70;
        }

        private void chkMailButtonsOben_Click(object sender, EventArgs e)
        {
            // Visibility of the upper button panel follows the checkbox after each click.
            panEMailEingabeBtns.Visible = chkMailButtonsOben.Checked;
        }

        private void chkMailButtonsUnten_Click(object sender, EventArgs e)
        {
            panMailButtonsUnten.Visible = chkMailButtonsUnten.Checked;
        }
	}
}

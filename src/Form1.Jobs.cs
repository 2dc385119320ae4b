/*
 * Works through a job queue whose counters live in the registry under COUNTER, or only minimizes
 * the window when started with the skip flag. JobsVerarbeiten reads the maximum and completed job
 * numbers, processes the next job, then re-reads the counters so jobs added meanwhile are picked
 * up. Any failure shows the message and resets the registry jobs.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;

namespace CRRUN12
{
	public partial class Form1 : System.Windows.Forms.Form
	{

    /// <summary>
    /// When the flag is true, loading only minimizes the window and no jobs run.
    /// </summary>
    public Form1(bool bKeineAktionMachen)
		{
			bNurStarten = bKeineAktionMachen;
			InitializeComponent();

		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			this.Text = "CrystalRuntime12";
			labVersion.Text = GlobaleVariablen.sProgVersion;
			listViewProt.Items.Clear();
			listViewProt.Items.Add("--------------");
			listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-FormLoad V" + labVersion.Text);

			bNachUpdatenGefragt = false;

			try {
				if (bNurStarten)
				{
					MinimizeWindow();
					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-MinimizeWindow");
				}
				else {
					listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-JobsVerarbeiten");
					JobsVerarbeiten();
				}
			} catch (Exception err) {
				MessageBox.Show(err.Message, "CRRUN12");
				// Errors from job processing are caught here, so the queue is reset before the
				// form finishes loading.
				ResetRegistryJobs();
			}
		}


		private void Form1_FormClosing(System.Object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			SaveFormOptionen();
		}


		private void JobsVerarbeiten()
		{
			int iJOBMAX;
			int iJOBERLEDIGT;
			int iJOBGELOESCHT;
			int iJOBNR;
			CRRUN12.xBib.Biblio objBib = new CRRUN12.xBib.Biblio();

			// ------- Berechenen wieweit es gehen soll.
			string sMax = objBib.GetRegistryString("COUNTER", "JOBNR_MAX", "0");
			iJOBMAX = Convert.ToInt32(sMax);

			string sErl = objBib.GetRegistryString("COUNTER", "JOBNR_ERLEDIGT", "0");
			iJOBERLEDIGT = Convert.ToInt32(sErl);

			string sDel = objBib.GetRegistryString("COUNTER", "JOBNR_GELOESCHT", "0");
			iJOBGELOESCHT = Convert.ToInt32(sDel);

			// The next job follows the last completed one, e.g. JOBNR_ERLEDIGT 4 gives job 5.
			iJOBNR = iJOBERLEDIGT + 1;

			listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Job " + iJOBNR.ToString() + " verarbeiten");

			MinimizeWindow();

			// With JOBNR_MAX at 0, the loop below runs only if JOBNR_ERLEDIGT is below 0.
			if (iJOBMAX == 0) {
				listViewProt.Items.Add(System.DateTime.Now.ToLongTimeString() + "-Job iJOBMAX==0: Minimize Windows");
				MinimizeWindow();
			}

			//---- Alle Jobs verarbeiten, angefangen vom ersten der unverarbeitet ist
			while (iJOBNR <= iJOBMAX) {
				try {
					ReportLadenUndVerarbeiten(iJOBNR, iJOBMAX);
                    // In this mode only one job is handled: it is flagged as finished and the loop
                    // stops.
                    if (bUniverselleReports) {
                        SetFlagDassVorgangBeendet(iJOBNR);
                        break;

                    }
					sMax = objBib.GetRegistryString("COUNTER", "JOBNR_MAX", "0");
					iJOBMAX = Convert.ToInt32(sMax);

					sErl = objBib.GetRegistryString("COUNTER", "JOBNR_ERLEDIGT", "0");
					iJOBERLEDIGT = Convert.ToInt32(sErl);

					sDel = objBib.GetRegistryString("COUNTER", "JOBNR_GELOESCHT", "0");
					iJOBGELOESCHT = Convert.ToInt32(sDel);


					// The loop continues until JOBNR_ERLEDIGT reaches JOBNR_MAX; if the counter
					// does not advance, the same job runs again.
					iJOBNR = iJOBERLEDIGT + 1;
				} catch (Exception err) {
					MessageBox.Show(err.Message, "CRRUN12");
					// The queue is reset, so its re-read counters would end the loop here.
					ResetRegistryJobs();
					break;
				}
			}

		}

	}

}

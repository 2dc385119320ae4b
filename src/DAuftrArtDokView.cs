using System;

namespace CRRUN12
{
	/// <summary>
	/// Zeigt die Dokumente der Auftragsart des Auftrags iAuftrNr; die markierten Zeilen
	/// (Spalten PFADNAME und DATEINAME) übernimmt der Aufrufer nach OK als Anhänge.
	/// </summary>
	public class DAuftrArtDokView : DTabellenAuswahl
	{
		public int iAuftrNr;

		public DAuftrArtDokView() : base("Dokumente der Auftragsart", 600)
		{
			dataGridView1.MultiSelect = true;
			this.Load += new EventHandler(DAuftrArtDokView_Load);
		}

		private void DAuftrArtDokView_Load(object sender, EventArgs e)
		{
			this.Text = "Dokumente der Auftragsart zu Auftrag " + iAuftrNr.ToString();
			TabelleLaden("SELECT auftrartdok.PFADNAME, auftrartdok.DATEINAME FROM auftrag INNER JOIN auftrartdok ON auftrartdok.AUFTRART = auftrag.AUFTRART WHERE auftrag.AUFTRNR = {0}AUFTRNR ORDER BY auftrartdok.DATEINAME",
				"AUFTRNR", iAuftrNr, "Fehler beim Lesen der Dokumente:");
		}
	}
}

// Stand-in for the updater AUTOUP.EXE, which cannot be had here.
// AUTOUP.EXE /CP /RS /A="alte Datei" /N="neue Datei": /CP kopiert die neue Datei über die alte,
// /RS startet danach die alte Datei wieder.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace AUTOUP
{
	static class Program
	{
		static int Main(string[] args)
		{
			string sAlt = "", sNeu = "";
			bool bKopieren = false, bStarten = false;
			foreach (string a in args)
			{
				if (a.StartsWith("/A=", StringComparison.OrdinalIgnoreCase)) sAlt = a.Substring(3).Trim('"');
				else if (a.StartsWith("/N=", StringComparison.OrdinalIgnoreCase)) sNeu = a.Substring(3).Trim('"');
				else if (a.Equals("/CP", StringComparison.OrdinalIgnoreCase)) bKopieren = true;
				else if (a.Equals("/RS", StringComparison.OrdinalIgnoreCase)) bStarten = true;
			}
			if (sAlt.Length == 0 || !File.Exists(sNeu))
			{
				Console.Error.WriteLine("Aufruf: AUTOUP.EXE /CP /RS /A=\"alte Datei\" /N=\"neue Datei\" (die neue Datei muss da sein)");
				return 1;
			}

			if (bKopieren)
			{
				// Das alte Programm beendet sich gerade erst: solange es die Datei noch hält, erneut versuchen.
				for (int i = 0; ; i++)
				{
					try
					{
						// Erst löschen, dann kopieren: ein noch laufendes Programm behält so seine alte Datei.
						if (File.Exists(sAlt)) File.Delete(sAlt);
						File.Copy(sNeu, sAlt, true);
						break;
					}
					catch (Exception ex) when ((ex is IOException || ex is UnauthorizedAccessException) && i < 20)
					{
						Thread.Sleep(500);
					}
				}
				Console.WriteLine("Kopiert: " + sNeu + " -> " + sAlt);
			}

			if (bStarten)
			{
				ProcessStartInfo oStart = new ProcessStartInfo(sAlt);
				oStart.UseShellExecute = false;
				Process.Start(oStart);
			}
			return 0;
		}
	}
}

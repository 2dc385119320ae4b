/*
 * Shared setup and helpers for the test classes that derive from it. Each test instance gets a
 * fresh temp folder whose spool and outbox subfolders are passed to the program through
 * environment variables, along with an emptied registry tree and cleared database tables. Jobs are
 * written to the registry as "Section/Name" and value pairs, and Form1 is started, clicked or
 * called through reflection. Modal runs each action while a 50 ms timer answers every modal window
 * and collects message texts into Meldungen. Dispose disposes every form still open, and tests run
 * serially because they share the registry, the database and the environment variables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CRRUN12.Tests
{
	/// <summary>
	/// Gemeinsame Hilfen: Registry-Jobs, Report-Dateien, Datenbank (aus db/setup.sh), Ordner für Spool und
	/// Postausgang, und das Schließen modaler Fenster, die ein getesteter Pfad öffnet.
	/// </summary>
	public abstract class TestBasis : IDisposable
	{
		public const string Verbindung = "Server=localhost;database=crrun12;User ID=crrun12;Password=crrun12";
		protected readonly string Ordner;
		/// <summary>
		/// Holds the texts of message windows seen by Modal for this test instance, in the order
		/// they appeared; tests assert on its count and content.
		/// </summary>
		protected readonly List<string> Meldungen = new List<string>();

		static TestBasis()
		{
			// wie Program.Main: Fehler der Nachrichtenschleife beenden das Programm nicht
			Application.ThreadException += (s, e) => System.Console.Error.WriteLine(e.Exception);
		}

		protected TestBasis()
		{
			// A GUID in the folder name means each test starts with empty spool and outbox
			// folders, which Dateien and EinzigeDatei read.
			Ordner = Path.Combine(Path.GetTempPath(), "crrun12-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Ordner, "spool"));
			Directory.CreateDirectory(Path.Combine(Ordner, "outbox"));
			Environment.SetEnvironmentVariable("PRINTER_SPOOL", Path.Combine(Ordner, "spool"));
			Environment.SetEnvironmentVariable("MAIL_OUTBOX", Path.Combine(Ordner, "outbox"));
			// With false, a missing tree throws nothing; removing it drops all job keys and resets
			// the counters to absent.
			Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Belsafen", false);
			// gevparam rows named 'Sprache' and 'DOKUMENTE' survive, while the other listed tables
			// are emptied completely.
			Sql("DELETE FROM dokument; DELETE FROM gevparamtext; DELETE FROM ansprechpartner; DELETE FROM auftrag; DELETE FROM auftrartdok;"
				+ "DELETE FROM gevparam WHERE PARAMNAME NOT IN ('Sprache', 'DOKUMENTE')");
		}

		public void Dispose()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				f.Dispose();
		}

		// ---------- Registry ----------

		/// <summary>Schreibt Job n (Abschnitt/Name = Wert) und setzt JOBNR_MAX auf n.</summary>
		protected static void Job(int n, params string[] werte)
		{
			// werte alternates key and value, so it needs an even number of entries, or werte[i +
			// 1] runs past the end.
			for (int i = 0; i < werte.Length; i += 2)
			{
				// "Report/Server" becomes value Server in subkey CRRUN12_n\Report; any parts after
				// a second slash are ignored.
				string[] teile = werte[i].Split('/');
				using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Belsafen\CRRUN12_" + n + @"\" + teile[0]))
					k.SetValue(teile[1], werte[i + 1]);
			}
			// Each call sets JOBNR_MAX, so after writing jobs 1 to 3 in order, it holds 3.
			Zaehler("JOBNR_MAX", n.ToString());
		}

		/// <summary>Ein Job mit der Datenbank aus db/setup.sh, dem Ziel und der Report-Datei.</summary>
		protected static void DbJob(int n, int ziel, string report, params string[] werte)
		{
			// The defaults come first, so a later pair in werte such as "Report/DatenbankArt",
			// "MSSQL" overwrites the MYSQL value.
			Job(n, new[] { "Ausgabe/Ziel", ziel.ToString(), "Report/DateiName", report, "Report/DatenbankArt", "MYSQL",
				"Report/Server", "localhost", "Report/Alias", "localhost", "Report/Datenbank", "crrun12",
				"Report/User", "crrun12", "Report/Passwort", "crrun12" }.Concat(werte).ToArray());
		}

		protected static void Zaehler(string name, string wert)
		{
			using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Belsafen\CRRUN12\COUNTER"))
				k.SetValue(name, wert);
		}

		protected static void Registry(string abschnitt, string name, object wert)
		{
			using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Belsafen\CRRUN12\" + abschnitt))
				k.SetValue(name, wert);
		}

		protected static string Wert(string schluessel, string name)
		{
			// Returns null when either the key or the value is missing.
			using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Belsafen\" + schluessel))
				return k == null ? null : k.GetValue(name)?.ToString();
		}

		// ---------- Dateien ----------

		protected string Report(params string[] zeilen)
		{
			// Six hex characters of a GUID keep report files from separate calls within one test
			// apart.
			string pfad = Path.Combine(Ordner, "test" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".rpt");
			File.WriteAllLines(pfad, zeilen);
			return pfad;
		}

		protected string[] Dateien(string unterordner)
		{
			return Directory.GetFiles(Path.Combine(Ordner, unterordner));
		}

		protected string EinzigeDatei(string unterordner)
		{
			return File.ReadAllText(Assert.Single(Dateien(unterordner)));
		}

		// ---------- Datenbank ----------

		/// <summary>Führt SQL aus; Werte als @0, @1, ... übergeben.</summary>
		protected static List<object[]> Sql(string sql, params object[] werte)
		{
			var zeilen = new List<object[]>();
			// Each call opens its own connection and binds werte positionally as @0, @1 and so on;
			// statements without rows return an empty list.
			using (var con = new MySqlConnection(Verbindung))
			using (var cmd = new MySqlCommand(sql, con))
			{
				for (int i = 0; i < werte.Length; i++)
					cmd.Parameters.AddWithValue("@" + i, werte[i]);
				con.Open();
				using (var r = cmd.ExecuteReader())
					while (r.Read())
					{
						var z = new object[r.FieldCount];
						r.GetValues(z);
						zeilen.Add(z);
					}
			}
			return zeilen;
		}

		// ---------- Formular ----------

		/// <summary>Startet Form1 wie Program.Main (Load verarbeitet die Jobs) und schließt dabei modale Fenster.</summary>
		protected Form1 Starte(bool bNurStarten = false, Func<Form, string, DialogResult?> antwort = null)
		{
			// Show raises Load, which processes the jobs, so it runs inside Modal to let any
			// dialog be answered.
			var f = new Form1(bNurStarten);
			Modal(() => f.Show(), antwort);
			return f;
		}

		/// <summary>
		/// Führt aktion aus; jedes modale Fenster, das dabei aufgeht, bekommt antwort (Fenster, Meldungstext) und
		/// wird mit deren Ergebnis geschlossen (null: das Fenster schließt sich selbst). Ohne antwort: OK bzw. Ja.
		/// Die Texte der Meldungen stehen danach in Meldungen.
		/// </summary>
		protected void Modal(Action aktion, Func<Form, string, DialogResult?> antwort = null)
		{
			var gesehen = new HashSet<Form>();
			// A Windows Forms timer ticks on the UI thread, so it still fires while a modal dialog
			// runs its own message loop.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					// gesehen.Add fails for a window already handled, so each modal window is
					// answered once.
					if (!f.Modal || !f.Visible || !gesehen.Add(f))
						continue;
					// Windows without a private msgbox_text field yield null text and are not
					// recorded in Meldungen.
					FieldInfo feld = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					string text = feld == null ? null : (string)feld.GetValue(f);
					if (text != null)
						Meldungen.Add(text);
					// By default, message windows get Yes and other windows Cancel; a null from
					// antwort leaves DialogResult unset.
					DialogResult? dr = antwort != null ? antwort(f, text) : (text != null ? DialogResult.Yes : DialogResult.Cancel);
					if (dr.HasValue)
						f.DialogResult = dr.Value;
				}
			};
			timer.Start();
			// Stopping in finally keeps the timer from answering windows of later steps, even if
			// aktion throws.
			try { aktion(); }
			finally { timer.Stop(); timer.Dispose(); }
		}

		// ---------- Reflexion ----------

		protected static T Feld<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
		}

		protected static void Setze(object o, string name, object wert)
		{
			o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(o, wert);
		}

		protected static object Rufe(object o, string name, params object[] args)
		{
			// Picks the first method with that name and parameter count, so overloads with equal
			// counts are not told apart.
			MethodInfo m = o.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
				.First(x => x.Name == name && x.GetParameters().Length == args.Length);
			try { return m.Invoke(o, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		/// <summary>Klickt einen Knopf oder Menüpunkt des Formulars (über dessen verdrahteten Handler).</summary>
		protected void Klick(Form1 f, string name, Func<Form, string, DialogResult?> antwort = null)
		{
			object c = Feld<object>(f, name);
			// Calling the protected OnClick raises Click, so the form's wired handler runs inside
			// Modal.
			Modal(() => c.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(c, new object[] { EventArgs.Empty }), antwort);
		}
	}
}

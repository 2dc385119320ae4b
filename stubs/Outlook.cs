// Stand-in for the mail program's interop types, which cannot be had here (and Mono has no COM).
// Send writes the mail as a text file into $MAIL_OUTBOX (the temp folder when unset):
// "outlook-<unique>.eml.txt" with the lines Von, An, CC, BCC, Betreff, Anhang, an empty line, the text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlDefaultFolders { olFolderOutbox = 4 }
	public enum OlItemType { olMailItem = 0 }
	public enum OlBodyFormat { olFormatPlain = 1, olFormatRichText = 3 }
	public enum OlAttachmentType { olByValue = 1 }

	public interface Application
	{
		_NameSpace GetNamespace(string Type);
		object CreateItem(OlItemType ItemType);
	}

	public class ApplicationClass : Application
	{
		public _NameSpace GetNamespace(string Type) { return new _NameSpace(); }
		public object CreateItem(OlItemType ItemType) { return new _MailItem(); }
	}

	public class _NameSpace
	{
		/// <summary>
		/// Logon and Logoff do nothing here and ignore every argument, whereas in Outlook Logon
		/// signs into a mail profile and can show a profile dialog.
		/// </summary>
		public void Logon(object Profile, object Password, object ShowDialog, object NewSession) { }
		public void Logoff() { }
		/// <summary>
		/// The folder returned here only carries the enum name, e.g. "olFolderOutbox", as its Name,
		/// whereas Outlook returns the mailbox's actual folder under its own display name.
		/// </summary>
		public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) { return new MAPIFolder(FolderType.ToString()); }
	}

	public class MAPIFolder
	{
		public MAPIFolder(string sName) { Name = sName; }
		public string Name { get; private set; }
	}

	public class Attachments
	{
		internal List<string> lPfade = new List<string>();

		/// <summary>Hängt eine Datei an; eine fehlende Datei wirft.</summary>
		public object Add(object Source, object Type, object Position, object DisplayName)
		{
			string sPfad = Convert.ToString(Source);
			if (!File.Exists(sPfad)) throw new FileNotFoundException("Die Datei '" + sPfad + "' wurde nicht gefunden.", sPfad);
			lPfade.Add(sPfad);
			return sPfad;
		}
	}

	public class _MailItem
	{
		public string To { get; set; } = "";
		public string CC { get; set; } = "";
		public string BCC { get; set; } = "";
		public string Subject { get; set; } = "";
		public string Body { get; set; } = "";
		public OlBodyFormat BodyFormat { get; set; }
		public Attachments Attachments { get; } = new Attachments();

		public void Send()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Von: Outlook\n");
			sb.Append("An: " + To + "\n");
			if (!string.IsNullOrEmpty(CC)) sb.Append("CC: " + CC + "\n");
			if (!string.IsNullOrEmpty(BCC)) sb.Append("BCC: " + BCC + "\n");
			sb.Append("Betreff: " + Subject + "\n");
			foreach (string s in Attachments.lPfade) sb.Append("Anhang: " + s + "\n");
			sb.Append("\n" + Body);
			string sOrdner = Environment.GetEnvironmentVariable("MAIL_OUTBOX");
			if (string.IsNullOrEmpty(sOrdner)) sOrdner = Path.GetTempPath();
			Directory.CreateDirectory(sOrdner);
			string sName = "outlook-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml.txt";
			File.WriteAllText(Path.Combine(sOrdner, sName), sb.ToString());
		}

		/// <summary>Zeigt die Mail in einem Fenster; dort kann sie geändert und gesendet werden.</summary>
		public void Display(object Modal)
		{
			Form f = new Form();
			f.Text = "Nachricht: " + Subject;
			f.Size = new Size(600, 450);
			TextBox tbAn = Zeile(f, "An:", To), tbCC = Zeile(f, "CC:", CC), tbBCC = Zeile(f, "BCC:", BCC), tbBetreff = Zeile(f, "Betreff:", Subject);
			Zeile(f, "Anhang:", string.Join("; ", Attachments.lPfade.ToArray())).ReadOnly = true;
			TextBox tbText = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Text = Body.Replace("\r\n", "\n").Replace("\n", "\r\n"), Dock = DockStyle.Fill };
			Panel panKnoepfe = new Panel { Dock = DockStyle.Bottom, Height = 36 };
			Button btnSenden = new Button { Text = "Senden", Location = new Point(8, 6) };
			Button btnSchliessen = new Button { Text = "Schließen", Location = new Point(96, 6), DialogResult = DialogResult.Cancel };
			btnSenden.Click += delegate
			{
				To = tbAn.Text; CC = tbCC.Text; BCC = tbBCC.Text; Subject = tbBetreff.Text; Body = tbText.Text.Replace("\r\n", "\n");
				Send();
				f.Close();
			};
			btnSchliessen.Click += delegate { f.Close(); };
			panKnoepfe.Controls.Add(btnSenden);
			panKnoepfe.Controls.Add(btnSchliessen);
			f.Controls.Add(tbText);
			tbText.BringToFront();
			f.Controls.Add(panKnoepfe);
			if (Convert.ToBoolean(Modal)) f.ShowDialog();
			else f.Show();
		}

		// Eine Zeile aus Beschriftung und Textfeld oben im Fenster.
		private static TextBox Zeile(Form f, string sBeschriftung, string sWert)
		{
			Panel p = new Panel { Dock = DockStyle.Top, Height = 26 };
			TextBox tb = new TextBox { Text = sWert, Dock = DockStyle.Fill };
			p.Controls.Add(tb);
			p.Controls.Add(new Label { Text = sBeschriftung, Dock = DockStyle.Left, Width = 70, TextAlign = ContentAlignment.MiddleLeft });
			f.Controls.Add(p);
			p.BringToFront();
			return tb;
		}
	}
}

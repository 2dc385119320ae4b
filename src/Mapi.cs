/*
 * Collects recipients and attachment paths in two lists. SendMailPopup or SendMailDirect then
 * builds a Simple MAPI message from them and calls MAPISendMail with no session and no parent
 * window. Both lists are first copied as arrays of native structs into unmanaged memory, and a
 * finally block releases those arrays and their marshalled strings whatever the outcome. A nonzero
 * result becomes an exception. The lists are kept after sending, so a second send on the same
 * instance includes the earlier recipients and attachments again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace CRRUN12
{
	/// <summary>
	/// Sendet eine E-Mail über Simple MAPI (MAPISendMail aus MAPI32.DLL) an das Standard-E-Mail-Programm.
	/// Ein MAPI-Ergebnis ungleich Erfolg wird als Exception mit der Bedeutung des Codes gemeldet.
	/// </summary>
	public class Mapi
	{
		/// <summary>
		/// Recipient classes as defined by Simple MAPI, stored in MapiRecipDesc.ulRecipClass.
		/// </summary>
		private const int MAPI_TO = 1;
		private const int MAPI_CC = 2;
		private const int MAPI_BCC = 3;
		/// <summary>
		/// Send flags: MAPI_LOGON_UI lets MAPI show a logon dialog if one is needed, and
		/// MAPI_DIALOG opens the mail window for the user to edit and send.
		/// </summary>
		private const int MAPI_LOGON_UI = 0x1;
		private const int MAPI_DIALOG = 0x8;

		private List<MapiRecipDesc> lRecipients = new List<MapiRecipDesc>();
		private List<string> lAttachments = new List<string>();

		/// <summary>
		/// MapiMessage is a class, so it is marshalled as a pointer to its struct, matching the
		/// message pointer that MAPISendMail expects. Its strings go out as ANSI char pointers.
		/// </summary>
		[DllImport("MAPI32.DLL")]
		private static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, int flg, int rsv);

		public void AddAttachment(string sPfad)
		{
			lAttachments.Add(sPfad);
		}

		public void AddRecipientTo(string sAdresse)
		{
			AddRecipient(sAdresse, MAPI_TO);
		}

		public void AddRecipientCC(string sAdresse)
		{
			AddRecipient(sAdresse, MAPI_CC);
		}

		public void AddRecipientBCC(string sAdresse)
		{
			AddRecipient(sAdresse, MAPI_BCC);
		}

		/// <summary>MAPI zeigt sein Mail-Fenster, der Benutzer sendet selbst.</summary>
		public void SendMailPopup(string sBetreff, string sText)
		{
			SendMail(sBetreff, sText, MAPI_LOGON_UI | MAPI_DIALOG);
		}

		/// <summary>Sendet ohne Mail-Fenster.</summary>
		public void SendMailDirect(string sBetreff, string sText)
		{
			SendMail(sBetreff, sText, MAPI_LOGON_UI);
		}

		private void AddRecipient(string sAdresse, int iKlasse)
		{
			MapiRecipDesc R = new MapiRecipDesc();
			R.ulRecipClass = iKlasse;
			R.lpszName = sAdresse;
			R.lpszAddress = sAdresse;
			lRecipients.Add(R);
		}

		private void SendMail(string sBetreff, string sText, int iFlags)
		{
			MapiMessage M = new MapiMessage();
			M.lpszSubject = sBetreff;
			M.lpszNoteText = sText;
			M.nRecipCount = lRecipients.Count;
			M.lpRecips = InSpeicher(lRecipients);

			List<MapiFileDesc> lDateien = new List<MapiFileDesc>();
			foreach (string sPfad in lAttachments)
			{
				MapiFileDesc F = new MapiFileDesc();
				// Position -1 tells MAPI not to place the attachment inside the body text.
				F.nPosition = -1;
				F.lpszPathName = sPfad;
				// The recipient sees only the name part of the path, e.g. C:\Temp\bericht.pdf
				// becomes bericht.pdf.
				F.lpszFileName = Path.GetFileName(sPfad);
				lDateien.Add(F);
			}
			M.nFileCount = lDateien.Count;
			M.lpFiles = InSpeicher(lDateien);

			int iErgebnis;
			try
			{
				iErgebnis = MAPISendMail(IntPtr.Zero, IntPtr.Zero, M, iFlags, 0);
			}
			finally
			{
				// This runs in finally, so the memory is freed even if the native call throws. The
				// counts are read from M so they match what InSpeicher allocated.
				Freigeben<MapiRecipDesc>(M.lpRecips, M.nRecipCount);
				Freigeben<MapiFileDesc>(M.lpFiles, M.nFileCount);
			}

			// Zero means success. Code 1 means the user cancelled, so closing the mail window
			// without sending also ends in an exception.
			if (iErgebnis != 0)
			{
				throw new Exception("MAPI-Fehler " + iErgebnis.ToString() + ": " + FehlerText(iErgebnis));
			}
		}

		// Legt die Strukturen hintereinander in nicht verwaltetem Speicher ab (Array für MAPI).
		private static IntPtr InSpeicher<T>(List<T> lListe)
		{
			// An empty list gives a null pointer. It goes into the message with count 0, and
			// Freigeben skips it.
			if (lListe.Count == 0) return IntPtr.Zero;
			int iGroesse = Marshal.SizeOf(typeof(T));
			// One contiguous block holds all the structs. For three MapiRecipDesc entries in a
			// 64-bit process, each entry is 40 bytes, so the block is 120 bytes with entries at
			// offsets 0, 40 and 80.
			IntPtr p = Marshal.AllocHGlobal(iGroesse * lListe.Count);
			for (int i = 0; i < lListe.Count; i++)
			{
				// fDeleteOld is false because fresh memory from AllocHGlobal holds no earlier
				// structure whose strings could be freed.
				Marshal.StructureToPtr(lListe[i], new IntPtr(p.ToInt64() + i * iGroesse), false);
			}
			return p;
		}

		private static void Freigeben<T>(IntPtr p, int iAnzahl)
		{
			if (p == IntPtr.Zero) return;
			int iGroesse = Marshal.SizeOf(typeof(T));
			for (int i = 0; i < iAnzahl; i++)
			{
				// DestroyStructure frees the ANSI strings that StructureToPtr allocated for each
				// element, and this has to happen before the block itself is freed.
				Marshal.DestroyStructure(new IntPtr(p.ToInt64() + i * iGroesse), typeof(T));
			}
			Marshal.FreeHGlobal(p);
		}

		private static string FehlerText(int iCode)
		{
			// Code 7 has no entry here, so it gives the default text, like every code outside the
			// listed ones.
			switch (iCode)
			{
				case 1: return "Abbruch durch den Benutzer";
				case 2: return "Allgemeiner Fehler";
				case 3: return "Anmeldung fehlgeschlagen";
				case 4: return "Datenträger voll";
				case 5: return "Zu wenig Speicher";
				case 6: return "Zugriff verweigert";
				case 8: return "Zu viele Sitzungen";
				case 9: return "Zu viele Anhänge";
				case 10: return "Zu viele Empfänger";
				case 11: return "Anhang nicht gefunden";
				case 12: return "Anhang konnte nicht geöffnet werden";
				case 13: return "Anhang konnte nicht geschrieben werden";
				case 14: return "Unbekannter Empfänger";
				case 15: return "Ungültiger Empfängertyp";
				case 16: return "Keine Nachrichten";
				case 17: return "Ungültige Nachricht";
				case 18: return "Text zu lang";
				case 19: return "Ungültige Sitzung";
				case 20: return "Typ nicht unterstützt";
				case 21: return "Empfänger nicht eindeutig";
				case 22: return "Nachricht wird bereits verwendet";
				case 23: return "Netzwerkfehler";
				case 24: return "Ungültige Eingabefelder";
				case 25: return "Ungültige Empfänger";
				case 26: return "Nicht unterstützt";
				default: return "Unbekannter Fehler";
			}
		}

		/// <summary>
		/// The field order and types must match the native message layout exactly, because the
		/// struct is passed by layout and not by name.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiMessage
		{
			public int ulReserved;
			public string lpszSubject;
			public string lpszNoteText;
			public string lpszMessageType;
			public string lpszDateReceived;
			public string lpszConversationID;
			public int flFlags;
			public IntPtr lpOriginator;
			public int nRecipCount;
			public IntPtr lpRecips;
			public int nFileCount;
			public IntPtr lpFiles;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct MapiRecipDesc
		{
			public int ulReserved;
			public int ulRecipClass;
			public string lpszName;
			public string lpszAddress;
			public int ulEIDSize;
			public IntPtr lpEntryID;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct MapiFileDesc
		{
			public int ulReserved;
			public int flFlags;
			public int nPosition;
			public string lpszPathName;
			public string lpszFileName;
			public IntPtr lpFileType;
		}
	}
}

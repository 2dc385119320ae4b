using System;
using System.Windows.Forms;

namespace CRRUN12
{
	static class Program
	{
		/// <summary>
		/// Mit /nurstarten startet das Programm nur (versteckt, mit dem Menü im Infobereich),
		/// sonst werden die Jobs der Warteschlange sofort verarbeitet.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			// Mono ends the program on an error in the message loop, where Windows offers to go on
			// (its X11 driver throws on a cursor change after ShowInTaskbar recreated the window);
			// the error is written to the console and the program goes on.
			Application.ThreadException += (s, e) => Console.Error.WriteLine(e.Exception);
			bool bNurStarten = Array.Exists(args, a => a.ToLower() == "/nurstarten");
			Application.Run(new Form1(bNurStarten));
		}
	}

	public partial class Form1
	{
		bool bLoadAufgerufen, bNachLoadVerborgen;

		/// <summary>
		/// Mono raises Load again whenever the window handle is recreated while Load still runs
		/// (ShowInTaskbar in MinimizeWindow and ShowWindow recreates it), which would start the jobs
		/// over and over; Load is raised once, as on Windows.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			if (bLoadAufgerufen)
				return;
			bLoadAufgerufen = true;
			base.OnLoad(e);
			bNachLoadVerborgen = !Visible;
		}

		/// <summary>
		/// Mono shows the form once Load returns, even when Load hid it (MinimizeWindow, as at the
		/// start with /nurstarten); it stays hidden.
		/// </summary>
		protected override void SetVisibleCore(bool value)
		{
			base.SetVisibleCore(value);
			if (bNachLoadVerborgen && !IsDisposed)
			{
				bNachLoadVerborgen = false;
				base.SetVisibleCore(false);
			}
		}
	}
}

// Stand-in for the tab control and expander containers of a control library that cannot be had here,
// built on Windows Forms: a tab strip of the visible pages on top, only the selected page shown below.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LidorSystems.IntegralUI
{
	public class ObjectEventArgs : EventArgs
	{
		public ObjectEventArgs(object o) { Object = o; }
		public object Object { get; private set; }
	}

	public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
}

namespace LidorSystems.IntegralUI.Containers
{
	public class TabControl : Control
	{
		private TabPage oSelected;
		private List<KeyValuePair<Rectangle, TabPage>> lReiter = new List<KeyValuePair<Rectangle, TabPage>>();

		public event ObjectEventHandler SelectedPageChanged;

		public TabControl()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
		}

		private int ReiterHoehe { get { return Font.Height + 10; } }

		// Die Seiten füllen alles unter der Reiterleiste.
		public override Rectangle DisplayRectangle
		{
			get { return new Rectangle(0, ReiterHoehe, ClientSize.Width, Math.Max(0, ClientSize.Height - ReiterHoehe)); }
		}

		/// <summary>
		/// Die gezeigte Seite; das Setzen (auch aus dem Code) meldet SelectedPageChanged. Eine verborgene
		/// Seite wird nie gezeigt: sie zu wählen bleibt ohne Wirkung.
		/// </summary>
		public TabPage SelectedPage
		{
			get { return oSelected; }
			set
			{
				if (value == oSelected || (value != null && (!value.Visible || value.Parent != this))) return;
				oSelected = value;
				Aktualisieren();
				if (SelectedPageChanged != null) SelectedPageChanged(this, new ObjectEventArgs(value));
			}
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			TabPage oSeite = e.Control as TabPage;
			if (oSeite != null)
			{
				oSeite.Dock = DockStyle.Fill;
				if (oSelected == null && oSeite.Visible) oSelected = oSeite;
			}
			Aktualisieren();
		}

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			base.OnControlRemoved(e);
			if (e.Control == oSelected) oSelected = null;
			Aktualisieren();
		}

		// Zeigt nur die gewählte Seite; ist sie verborgen worden, wird die erste sichtbare gewählt.
		internal void Aktualisieren()
		{
			if (oSelected != null && !oSelected.Visible)
			{
				oSelected = null;
				foreach (Control c in Controls)
				{
					TabPage p = c as TabPage;
					if (p != null && p.Visible) { SelectedPage = p; return; }
				}
			}
			foreach (Control c in Controls)
			{
				if (c is TabPage) c.Visible = c == oSelected;
			}
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			lReiter.Clear();
			int x = 2;
			e.Graphics.DrawLine(SystemPens.ControlDark, 0, ReiterHoehe - 1, Width, ReiterHoehe - 1);
			foreach (Control c in Controls)
			{
				TabPage p = c as TabPage;
				if (p == null || !p.Visible) continue;
				int iBreite = TextRenderer.MeasureText(p.Text, Font).Width + 16;
				Rectangle r = new Rectangle(x, 2, iBreite, ReiterHoehe - 3);
				e.Graphics.FillRectangle(p == oSelected ? SystemBrushes.Window : SystemBrushes.Control, r);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, r);
				TextRenderer.DrawText(e.Graphics, p.Text, Font, r, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				lReiter.Add(new KeyValuePair<Rectangle, TabPage>(r, p));
				x += iBreite + 2;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			foreach (KeyValuePair<Rectangle, TabPage> k in lReiter)
			{
				if (k.Key.Contains(e.Location)) { SelectedPage = k.Value; break; }
			}
		}
	}

	public class TabPage : Panel
	{
		private bool bSichtbar = true;

		/// <summary>Zeigt oder verbirgt den Reiter dieser Seite (die TabControl zeigt nur die gewählte Seite).</summary>
		public new bool Visible
		{
			get { return bSichtbar; }
			set
			{
				bSichtbar = value;
				TabControl oTab = Parent as TabControl;
				if (oTab != null) oTab.Aktualisieren();
				else base.Visible = value;
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (Parent != null) Parent.Invalidate();
		}
	}

	public class Expander : Panel
	{
		private Label labTitel;

		public Expander()
		{
			labTitel = new Label();
			labTitel.Dock = DockStyle.Top;
			labTitel.Height = Font.Height + 8;
			labTitel.TextAlign = ContentAlignment.MiddleLeft;
			labTitel.BackColor = SystemColors.ControlDark;
			labTitel.ForeColor = SystemColors.ControlLightLight;
			Controls.Add(labTitel);
		}

		/// <summary>Die Titelzeile.</summary>
		public override string Text
		{
			get { return labTitel != null ? labTitel.Text : ""; }
			set { if (labTitel != null) labTitel.Text = value; }
		}

		// Die Titelzeile bleibt oben: angedockt wird von hinten nach vorn.
		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			if (e.Control != labTitel) labTitel.SendToBack();
		}
	}
}

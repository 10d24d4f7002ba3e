using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace WEBCapture
{
	public partial class FormFade : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private bool dragging;
		private Point dragPoint;
		private float fadeRatio;
		private float fadeStep;
		private float fadeThreshold;
		private System.Windows.Forms.Timer fadeTimer;
		private bool fadingIn;

		public FormFade()
		{
			fadeStep = 0.01F;
			fadeThreshold = 1.0F;
			fadingIn = true;
			InitializeComponent();
		}

		/// <summary>
		/// The first close request while fading in is cancelled and starts the fade-out from full
		/// opacity. The timer's later Close() arrives with fadingIn false, so that close goes
		/// through and the state is reset to fade in on the next show.
		/// </summary>
		private void FrmFade_Closing(object sender, CancelEventArgs e)
		{
			if (fadingIn)
			{
				fadeRatio = 1F;
				FormOpacity = fadeRatio;
				fadingIn = false;
				fadeTimer.Enabled = true;
				e.Cancel = true;
			}
			else
			{
				fadeRatio = 0F;
				FormOpacity = fadeRatio;
				fadingIn = true;
				fadeTimer.Enabled = false;
				e.Cancel = false;
			}
		}

		private void FrmFade_Load(object sender, EventArgs e)
		{
			// Borderless and sized to the image, so the image is the window's shape; with
			// TransparencyKey, cyan pixels show through.
			if (BackgroundImage != null)
			{
				FormBorderStyle = FormBorderStyle.None;
				Size = new Size(BackgroundImage.Width, BackgroundImage.Height);
			}
		}

		private void FrmFade_MouseDown(object sender, MouseEventArgs e)
		{
			dragging = true;
			dragPoint = new Point(e.X, e.Y);
			Capture = true;
		}

		private void FrmFade_MouseMove(object sender, MouseEventArgs e)
		{
			if (IsDragging)
			{
				// calculate distance movement from original mousedown
				int deltaX = dragPoint.X - e.X;
				int deltaY = dragPoint.Y - e.Y;

				// calculate the new opaque window location based upon the inverse delta movement
				int newX = DesktopLocation.X - deltaX;
				int newY = DesktopLocation.Y - deltaY;
				DesktopLocation = new Point(newX, newY);
			}
		}

		private void FrmFade_MouseUp(object sender, MouseEventArgs e)
		{
			if (IsDragging)
			{
				Capture = false;
				dragging = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Opacity starts at zero before ShowDialog so the form never appears at full strength
		/// first. ShowDialog blocks until the fade-out closes the form.
		/// </summary>
		public DialogResult FadeDialog()
		{
			fadeRatio = 0F;
			FormOpacity = fadeRatio;
			fadeTimer.Start();

            

			return ShowDialog();
		}

		/// <summary>
		/// Each 10 ms tick moves the ratio by FadeStep. Opacity is clamped to 0..1, and the timer
		/// stops once the ratio reaches either bound.
		/// </summary>
		private void fadeTimer_Tick(object sender, EventArgs e)
		{
			if (fadingIn)
			{
				fadeRatio += FadeStep;
				FormOpacity = Math.Min(1.0, fadeRatio);
				fadeTimer.Enabled = fadeRatio < 1F;
			}
			else
			{
				fadeRatio -= FadeStep;
				FormOpacity = Math.Max(0.0, fadeRatio);
				fadeTimer.Enabled = fadeRatio > 0F;

				// Closing once the ratio has reached zero; fadingIn is false, so the Closing handler
				// takes its non-cancelling branch.
				if (fadeRatio <= 0)
					Close();
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.fadeTimer = new System.Windows.Forms.Timer(this.components);
			this.fadeTimer.Interval = 10;
			this.fadeTimer.Tick += new System.EventHandler(this.fadeTimer_Tick);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(256, 269);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormFade";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FrmFade";
			this.TransparencyKey = System.Drawing.Color.Cyan;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FrmFade_MouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmFade_Closing);
			this.Load += new System.EventHandler(this.FrmFade_Load);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FrmFade_MouseUp);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FrmFade_MouseMove);

		}

		[Browsable(true), Category("Appearance"), DefaultValue(0.01f)]
		public float FadeStep
		{
			get { return fadeStep; }
			set { fadeStep = value; }
		}

		[Browsable(true), Category("Appearance"), DefaultValue(1.0f)]
		public float FadeThreshold
		{
			get { return fadeThreshold; }
			set { fadeThreshold = value; }
		}
		private double FormOpacity
		{
			get
			{
				return Opacity;
			}
			set
			{
				Opacity = value;
			}
		}
		protected bool IsDragging
		{
			get { return dragging; }
		}
	}
}

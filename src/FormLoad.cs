using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WEBCapture
{
	/// <summary>
	/// Summary description for FormLoad.
	/// </summary>
	public class FormLoad : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
        
		public FormLoad()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		static void Main()
		{
			Application.Run(new FormLoad());
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(176, 181);
			this.Name = "FormLoad";
			this.Text = "frmLoad";
			this.Load += new System.EventHandler(this.frmLoad_Load);

		}
		#endregion

		#region Load FormMain
		/// <summary>
		/// FadeDialog blocks until FormMain closes. Closing this form then ends Application.Run and
		/// the process.
		/// </summary>
		private void frmLoad_Load(object sender, EventArgs e)
		{
			FormMain frmMain = new FormMain();
			frmMain.FadeDialog();
			Close();
		}
		#endregion
	}
}

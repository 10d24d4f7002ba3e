using System;
using System.Windows.Forms;

namespace WEBCapture
{
	/// <summary>
	/// Edits the [Profile] values of profile.ini in the current folder, the file that
	/// FormMain.LoadProfile reads.
	/// </summary>
	public class FormProfile : FormFade
	{
		#region Private variable
		private bool reloadProfile;

		private System.Windows.Forms.Label lblPath;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.Label lblFormat;
		private System.Windows.Forms.ComboBox cboFormat;
		private System.Windows.Forms.Label lblQuality;
		private System.Windows.Forms.TextBox txtQuality;
		private System.Windows.Forms.Label lblSmallPictureWidth;
		private System.Windows.Forms.TextBox txtSmallPictureWidth;
		private System.Windows.Forms.CheckBox chkCreateSmallPicture;
		private System.Windows.Forms.CheckBox chkOpeningAfterCapture;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Constructors
		public FormProfile()
		{
			InitializeComponent();

			Utility.Ini ini = OpenProfile();
			txtPath.Text = ini.IniReadValue("Profile", "Path");
			// Only a stored "PNG", in any case, selects index 1; anything else, including an empty
			// value, selects JPG at index 0. The indices follow the item order JPG, PNG set in
			// InitializeComponent.
			cboFormat.SelectedIndex = ini.IniReadValue("Profile", "Format").ToUpper() == "PNG" ? 1 : 0;
			txtQuality.Text = ini.IniReadValue("Profile", "Quality");
			txtSmallPictureWidth.Text = ini.IniReadValue("Profile", "SmallPictureWidth");
			// Only an exact "1" ticks the box, which matches the "1" or "0" that btnSave_Click
			// writes.
			chkCreateSmallPicture.Checked = ini.IniReadValue("Profile", "CreateSmallPicture") == "1";
			chkOpeningAfterCapture.Checked = ini.IniReadValue("Profile", "OpeningAfterCapture") == "1";
		}
		#endregion

		private static Utility.Ini OpenProfile()
		{
			// The path is built from the current folder at each call, so changing the current
			// folder changes which profile.ini is read and written.
			return new Utility.Ini(System.IO.Path.Combine(System.Environment.CurrentDirectory, "profile.ini"));
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblPath = new System.Windows.Forms.Label();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.lblFormat = new System.Windows.Forms.Label();
			this.cboFormat = new System.Windows.Forms.ComboBox();
			this.lblQuality = new System.Windows.Forms.Label();
			this.txtQuality = new System.Windows.Forms.TextBox();
			this.lblSmallPictureWidth = new System.Windows.Forms.Label();
			this.txtSmallPictureWidth = new System.Windows.Forms.TextBox();
			this.chkCreateSmallPicture = new System.Windows.Forms.CheckBox();
			this.chkOpeningAfterCapture = new System.Windows.Forms.CheckBox();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblPath
			// 
			this.lblPath.Location = new System.Drawing.Point(8, 12);
			this.lblPath.Name = "lblPath";
			this.lblPath.Size = new System.Drawing.Size(64, 20);
			this.lblPath.Text = "输出目录:";
			// 
			// txtPath
			// 
			this.txtPath.Location = new System.Drawing.Point(72, 10);
			this.txtPath.Name = "txtPath";
			this.txtPath.Size = new System.Drawing.Size(132, 20);
			this.txtPath.TabIndex = 0;
			// 
			// lblFormat
			// 
			this.lblFormat.Location = new System.Drawing.Point(8, 38);
			this.lblFormat.Name = "lblFormat";
			this.lblFormat.Size = new System.Drawing.Size(64, 20);
			this.lblFormat.Text = "图片格式:";
			// 
			// cboFormat
			// 
			this.cboFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboFormat.Items.AddRange(new object[] {"JPG", "PNG"});
			this.cboFormat.Location = new System.Drawing.Point(72, 36);
			this.cboFormat.Name = "cboFormat";
			this.cboFormat.Size = new System.Drawing.Size(132, 21);
			this.cboFormat.TabIndex = 1;
			// 
			// lblQuality
			// 
			this.lblQuality.Location = new System.Drawing.Point(8, 64);
			this.lblQuality.Name = "lblQuality";
			this.lblQuality.Size = new System.Drawing.Size(64, 20);
			this.lblQuality.Text = "图片质量:";
			// 
			// txtQuality
			// 
			this.txtQuality.Location = new System.Drawing.Point(72, 62);
			this.txtQuality.Name = "txtQuality";
			this.txtQuality.Size = new System.Drawing.Size(132, 20);
			this.txtQuality.TabIndex = 2;
			// 
			// lblSmallPictureWidth
			// 
			this.lblSmallPictureWidth.Location = new System.Drawing.Point(8, 90);
			this.lblSmallPictureWidth.Name = "lblSmallPictureWidth";
			this.lblSmallPictureWidth.Size = new System.Drawing.Size(64, 20);
			this.lblSmallPictureWidth.Text = "缩略图宽:";
			// 
			// txtSmallPictureWidth
			// 
			this.txtSmallPictureWidth.Location = new System.Drawing.Point(72, 88);
			this.txtSmallPictureWidth.Name = "txtSmallPictureWidth";
			this.txtSmallPictureWidth.Size = new System.Drawing.Size(132, 20);
			this.txtSmallPictureWidth.TabIndex = 3;
			// 
			// chkCreateSmallPicture
			// 
			this.chkCreateSmallPicture.Location = new System.Drawing.Point(8, 114);
			this.chkCreateSmallPicture.Name = "chkCreateSmallPicture";
			this.chkCreateSmallPicture.Size = new System.Drawing.Size(196, 20);
			this.chkCreateSmallPicture.TabIndex = 4;
			this.chkCreateSmallPicture.Text = "生成缩略图";
			// 
			// chkOpeningAfterCapture
			// 
			this.chkOpeningAfterCapture.Location = new System.Drawing.Point(8, 136);
			this.chkOpeningAfterCapture.Name = "chkOpeningAfterCapture";
			this.chkOpeningAfterCapture.Size = new System.Drawing.Size(196, 20);
			this.chkOpeningAfterCapture.TabIndex = 5;
			this.chkOpeningAfterCapture.Text = "抓图后打开目录";
			// 
			// btnSave
			// 
			this.btnSave.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSave.ForeColor = System.Drawing.Color.Black;
			this.btnSave.Location = new System.Drawing.Point(16, 162);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(84, 24);
			this.btnSave.TabIndex = 6;
			this.btnSave.Text = "&S 保存";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.ForeColor = System.Drawing.Color.Black;
			this.btnCancel.Location = new System.Drawing.Point(112, 162);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(84, 24);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "&X 取消";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// FormProfile
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Pink;
			this.ClientSize = new System.Drawing.Size(212, 194);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lblPath, this.txtPath,
																		  this.lblFormat, this.cboFormat,
																		  this.lblQuality, this.txtQuality,
																		  this.lblSmallPictureWidth, this.txtSmallPictureWidth,
																		  this.chkCreateSmallPicture, this.chkOpeningAfterCapture,
																		  this.btnSave, this.btnCancel
																	  });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "FormProfile";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "参数配置";
			this.ResumeLayout(false);
		}
		#endregion

		#region btnSave_Click
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			Utility.Ini ini = OpenProfile();
			ini.IniWriteValue("Profile", "Path", txtPath.Text);
			// This writes the item text, "JPG" or "PNG", which the constructor maps back to an
			// index.
			ini.IniWriteValue("Profile", "Format", cboFormat.Text);
			ini.IniWriteValue("Profile", "Quality", txtQuality.Text);
			ini.IniWriteValue("Profile", "SmallPictureWidth", txtSmallPictureWidth.Text);
			ini.IniWriteValue("Profile", "CreateSmallPicture", chkCreateSmallPicture.Checked ? "1" : "0");
			ini.IniWriteValue("Profile", "OpeningAfterCapture", chkOpeningAfterCapture.Checked ? "1" : "0");
			// Only Save sets this, so Cancel or closing the window leaves ReloadProfile false and
			// the caller keeps its settings.
			reloadProfile = true;
			Close();
		}
		#endregion

		#region btnCancel_Click
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		#endregion

		#region Public property
		public bool ReloadProfile
		{
			get{ return reloadProfile;}
		}
		#endregion
	}
}

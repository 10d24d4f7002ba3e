using SHDocVw;
using System;
using System.Windows.Forms;

using System.Runtime.InteropServices;

namespace WEBCapture
{
	/// <summary>
	/// Summary description for FormMain.
	/// </summary>
	public class FormMain : FormFade
	{

		#region Api define
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr FindWindowEx(IntPtr parent , IntPtr next , string sClassName , IntPtr sWindowTitle);

		[DllImport("user32.Dll")]
		public static extern void GetClassName(int h, System.Text.StringBuilder s, int nMaxCount);
		[DllImport("user32.dll", ExactSpelling=true, CharSet=CharSet.Auto)]
		public static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);
		public const int GW_CHILD = 5;
		public const int GW_HWNDNEXT = 2;
		[DllImport("user32.dll")]
		[STAThread]
		private static extern bool PrintWindow
		(
			IntPtr hwnd,                // Window to copy,handle to the window that will be copied. 
			IntPtr hdcBlt,              // HDC to print into,handle to the device context. 
			UInt32 nFlags               // Optional flags,[in] specifies the drawing options. It can be one of the following values. 
		);
		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);
		#endregion

		#region Private variable

		private string filename;
		private string outputPath = @"c:\WEBCapture";
		private string todayPath;
		private string outputFormat = "image/jpeg";
		private int quality = 70;
		private bool createSmallPicture = true;
		private int smallPictureWidth = 400;
		private bool openingAfterCapture = true;

		private System.Windows.Forms.Button btnProfile;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.ComponentModel.Container components;
		private System.Windows.Forms.GroupBox grpWebCapture;
		private SHDocVw.WebBrowser m_browser;
		private System.Windows.Forms.Button	btnCapture;
		private System.Windows.Forms.Button btnPreview;
		private SHDocVw.ShellWindows shellWindows ;
		#endregion

		#region Constructors
		public FormMain()
		{
			//
			// Required for Windows Form Designer support
			//
			components =null;
			m_browser = null;
			shellWindows = new SHDocVw.ShellWindowsClass();
			InitializeComponent();

			LoadProfile();
		}
		#endregion

	    /// <summary>
	    /// Settings come from profile.ini in the current working directory. Each value falls back
	    /// on its own error, so one bad entry leaves the others intact.
	    /// </summary>
	    public void LoadProfile()
		{
            string fileName = System.IO.Path.Combine(System.Environment.CurrentDirectory, "profile.ini");
			Utility.Ini ini = new Utility.Ini(fileName);

			try
			{
				OutputPath = ini.IniReadValue("Profile", "Path");
			}
			catch
			{
				OutputPath = @"c:\WEBCapture";
			}
			try
			{
				if(!System.IO.Directory.Exists(OutputPath))
					System.IO.Directory.CreateDirectory(OutputPath);
				
				// Output goes into a per-day subfolder named yyyyMMdd under OutputPath.
				string _today = System.DateTime.Today.ToString("yyyyMMdd");
				_today = System.IO.Path.Combine(OutputPath, _today);
				if(!System.IO.Directory.Exists(_today))
					System.IO.Directory.CreateDirectory(_today);
				TodayPath = _today;
			}
			catch
			{
				System.Windows.Forms.MessageBox.Show("初始化输出目录失败,请与开发商联系!", "敬告用户:", MessageBoxButtons.OK, MessageBoxIcon.Information);
				Application.Exit();
			}

			try
			{
				// Any value other than PNG (any case) gives JPEG. PNG is chosen only when reading
				// throws.
				if(ini.IniReadValue("Profile", "Format").ToUpper()=="PNG")
					OutputFormat =  "image/png";
				else
					OutputFormat =  "image/jpeg";
			}
			catch
			{
				OutputFormat="image/png";
			}

			try
			{
				Quality =  System.Convert.ToInt32(ini.IniReadValue("Profile", "Quality"));
				// Quality outside 20..100 becomes 80, and SmallPictureWidth below follows the same
				// rule with 100..800 and 400.
				if( Quality > 100 || Quality<20)
					Quality=80;
			}
			catch
			{
				Quality=80;
			}

			try
			{
				SmallPictureWidth =  System.Convert.ToInt32(ini.IniReadValue("Profile", "SmallPictureWidth"));
				if( SmallPictureWidth > 800 || SmallPictureWidth<100)
					SmallPictureWidth=400;
			}
			catch
			{
				SmallPictureWidth=400;
			}

            // Only the exact string "1" enables these flags.
            if (ini.IniReadValue("Profile", "CreateSmallPicture") == "1")
                CreateSmallPicture = true;
            else
                CreateSmallPicture = false;


            if (ini.IniReadValue("Profile", "OpeningAfterCapture") == "1")
                OpeningAfterCapture = true;
            else
                OpeningAfterCapture = false;

		}
		
		#region btnCapture_Click
		private void btnCapture_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			m_browser = null;
			// ShellWindows also lists Explorer folder windows, so only windows whose host
			// executable is iexplore are captured, and every one found is captured.
			foreach( SHDocVw.WebBrowser wb in shellWindows)
			{
				filename = System.IO.Path.GetFileNameWithoutExtension(wb.FullName).ToLower();
				if(filename.Equals("iexplore"))
				{
					m_browser = wb;
					WebCapture();
					if(OpeningAfterCapture)
						OpenCaptureDirectory();
				}

			}

			// m_browser is cleared at the start of each click, so this message appears whenever
			// this click found no IE window.
			if(m_browser==null)
			{
				System.Windows.Forms.MessageBox.Show("请先使用IE浏览器打开你要抓取的网页!", "敬告用户", MessageBoxButtons.OK , MessageBoxIcon.Information );
				return;
			}
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}
		#endregion

		#region Web Capture
		/// <summary>
		/// The browser is resized to the primary screen. The page is then printed view by view into
		/// a page-sized canvas, each view placed at the scroll position the page reports back.
		/// </summary>
		private void WebCapture()
		{

			//Get HtmlDocument
			mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)m_browser.Document;

			//Used for offset when capturing the window.
			const int offSet = 4;

			//秀出找到的 WebBrowser
			m_browser.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
			m_browser.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
			m_browser.Top	= 0; 
			m_browser.Left	= 0;
	
			// Every view is drawn 4 px up and left to trim the window edge, and the canvas shrinks
			// by the same amount.
			int left = 0-offSet;
			int top = 0-  offSet;

			//得到被捕捉页面的长/宽 (Scroll Height/ Scroll WIdth)
			IntPtr hdc;
			doc.body.setAttribute("scroll", "yes", 0);
			int scrollHeight = (int)doc.body.getAttribute("scrollHeight", 0);
			int scrollWidth = (int)doc.body.getAttribute("scrollWidth", 0);
			int clientHeight = (int)doc.body.getAttribute("clientHeight", 0);
			int clientWidth = (int)doc.body.getAttribute("clientWidth", 0);

			#region 建立捕捉画面用,及总画布(bitmap)
			//建立捕捉画面用 (bitmap)
			System.Drawing.Bitmap bitMap = new System.Drawing.Bitmap(clientWidth, clientHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			// Example: scrollWidth 1024, scrollHeight 3000 gives a 1020x2996 canvas, the
			// size of the output it is later drawn into.
			System.Drawing.Bitmap webPage = new System.Drawing.Bitmap(scrollWidth + left, scrollHeight + top, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			System.Drawing.Graphics pageGraphics = System.Drawing.Graphics.FromImage(webPage);
			System.Drawing.Graphics memoryGraphics = null;
			#endregion

			int scrollTop=0;
			int scrollLeft=0;
			int rowcount=0;

			#region Get the Handle form the browser object,for capture the picture.
			//Get the  Handle form the browser object,for capture the picture.
			IntPtr HSource = (IntPtr)m_browser.HWND;
			#endregion

			int hd = HSource.ToInt32();

			#region 在子窗口中查找网页显示窗口的句柄
			IntPtr p = HSource;
			p = GetWindow(p, GW_CHILD);
            
			System.Text.StringBuilder sb = new System.Text.StringBuilder(256); 
			// This walks the children of the IE frame to find "Shell DocObject View", then its
			// "Internet Explorer_Server" child, which is the window PrintWindow copies. The loop
			// ends when GetWindow returns zero.
			while (hd != 0)
			{
				hd = p.ToInt32();
				GetClassName(hd, sb, 256); 
				if(sb.ToString().IndexOf("Shell DocObject View",0)>-1)
				{
					p=FindWindowEx(p,IntPtr.Zero,"Internet Explorer_Server" ,IntPtr.Zero);
					break;
				}
				p = GetWindow(p, GW_HWNDNEXT);
			}
			#endregion
            
			#region 逐行滚动到页面底部
			// This first pass scrolls through every row. The loop leaves rowcount equal to the
			// number of views, and the decrement turns it into the last row index. A row is added
			// while the view before it ends above the page bottom. Example:
			// scrollHeight 3000, clientHeight 800 gives rows 0..3 at tops 0, 795, 1590, 2385.
			for (; rowcount*(clientHeight-5)+5<scrollHeight; rowcount++) 
			{
				// Stepping by clientHeight-5 overlaps neighbouring views by 5 px.
				doc.body.setAttribute("scrollTop", (clientHeight-5)*rowcount, 0);
			}
			rowcount--; 
			#endregion

            
			#region 开始捉图
			for(int colcount =0;colcount*(clientWidth-5)+5<scrollWidth;colcount++)
			{
				doc.body.setAttribute("scrollLeft", (clientWidth-5)*colcount, 0);
				scrollLeft = (int)doc.body.getAttribute("scrollLeft",0);
				// Rows are captured bottom to top. scrollTop is read back because the browser
				// clamps it near the end, so the last view lands at its real position.
				for(int rowcount2 = rowcount;rowcount2>=0 ;rowcount2--)
				{
					memoryGraphics = System.Drawing.Graphics.FromImage(bitMap);
					hdc = memoryGraphics.GetHdc();
					doc.body.setAttribute("scrollTop", (clientHeight-5)*rowcount2, 0);
					scrollTop = (int)doc.body.getAttribute("scrollTop",0);
					PrintWindow(p, hdc, 0);
					memoryGraphics.ReleaseHdc(hdc);
					memoryGraphics.Flush();
					IntPtr hBitmap = bitMap.GetHbitmap();
					System.Drawing.Image Pic = System.Drawing.Image.FromHbitmap(hBitmap);
					pageGraphics.DrawImage( Pic,scrollLeft +(left),scrollTop+(top));
					Pic.Dispose();
					DeleteObject(hBitmap);
					memoryGraphics.Dispose();
				}
			}			
			#endregion


		    int width= scrollWidth +left;
			int height=scrollHeight+top;

            System.Drawing.Bitmap outputPage = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			System.Drawing.Graphics outputGraphics = System.Drawing.Graphics.FromImage(outputPage);
			outputGraphics.DrawImage(webPage,0,0,width,height);

			#region Create screen picture
			System.DateTime imagetime = System.DateTime.Now;
			System.IO.Directory.CreateDirectory(OutputPath);
			System.Drawing.Imaging.EncoderParameters ePara = new System.Drawing.Imaging.EncoderParameters(1);
			long jpegQuality = System.Convert.ToInt64(Quality);
			ePara.Param[0] = new System.Drawing.Imaging.EncoderParameter(
				System.Drawing.Imaging.Encoder.Quality,jpegQuality);
			// ici is null when no encoder matches. LoadProfile only sets the two MIME types
			// handled here.
			System.Drawing.Imaging.ImageCodecInfo ici =GetEncoderInfo(OutputFormat); 
			string ext=".jpg";
			if(OutputFormat=="image/png")
				ext=".png";
			// Names carry milliseconds, so the captures of several IE windows in one click each
			// keep their own file.
			string fName=imagetime.ToString ("yyMMddHHmmssfff");
			string imagePath =System.IO.Path.Combine(TodayPath, fName +ext);
			outputPage.Save(imagePath, ici, ePara);
			#endregion

			doc = null;
			memoryGraphics.Dispose();
			pageGraphics.Dispose();
			outputGraphics.Dispose();
			bitMap.Dispose();
			webPage.Dispose();
			outputPage.Dispose();
			
			if(CreateSmallPicture)
			{
				#region Create small picture
				// The thumbnail keeps the aspect ratio. Example: width 1020 scaled to 400 gives
				// s≈0.392, so a height of 2996 becomes 1174.
				int w= SmallPictureWidth;
				float s = (float)w / width;
				int h= (int)(height*s);
				string smallPicturePath =System.IO.Path.Combine(TodayPath, fName+"_s"+ext);
				// The full image is reloaded from disk because the in-memory bitmap was already
				// disposed.
				using (System.Drawing.Image im = System.Drawing.Image.FromFile(imagePath))
				{
					System.Drawing.Image image = new System.Drawing.Bitmap(w, h);
					System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image);
					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
					g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
					g.Clear(System.Drawing.Color.White);
					g.DrawImage(im, new System.Drawing.Rectangle(0, 0, w, h), new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.GraphicsUnit.Pixel);
					image.Save(smallPicturePath, ici, ePara);
					g.Dispose();
					image.Dispose();
					im.Dispose();
				}
				#endregion
			}

		}


		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing ) 
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region GetEncoderInfo
		private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(String mimeType)
		{
			int j; 
			System.Drawing.Imaging.ImageCodecInfo[] encoders; 			
			encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders(); 			
			for(j = 0; j < encoders.Length; ++j) 
			{ 
				if(encoders[j].MimeType == mimeType) 
					return encoders[j]; 
			} 
			return null; 
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormMain));
			this.grpWebCapture=new System.Windows.Forms.GroupBox();
			this.btnProfile=new System.Windows.Forms.Button();			
			this.btnPreview=new System.Windows.Forms.Button();
			this.btnCapture=new System.Windows.Forms.Button();
			this.linkLabel1=new System.Windows.Forms.LinkLabel();
			this.grpWebCapture.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// grpWebCapture
			// 
			
			this.grpWebCapture.Controls.AddRange (new System.Windows.Forms.Control[] {
																						 this.btnProfile,
																						 this.btnPreview,																						
																						 this.btnCapture
																						 });
			this.grpWebCapture.Location = new System.Drawing.Point (6, 0);
			this.grpWebCapture.Name = "grpWebCapture";
			this.grpWebCapture.Size = new System.Drawing.Size (168, 136);
			this.grpWebCapture.TabIndex = 41;
			this.grpWebCapture.TabStop = false;
			// 
			// btnProfile
			// 
			this.btnProfile.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnProfile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnProfile.ForeColor = System.Drawing.Color.Black;
			this.btnProfile.Location = new System.Drawing.Point(16, 24);
			this.btnProfile.Name = "btnProfile";
			this.btnProfile.Size = new System.Drawing.Size(136, 24);
			this.btnProfile.TabIndex = 41;
			this.btnProfile.Text = "&P 参数配置";
			this.btnProfile.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnProfile.Click += new System.EventHandler(this.btnProfile_Click);
			
			// 
			// btnPreview
			// 
			this.btnPreview.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnPreview.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnPreview.ForeColor = System.Drawing.Color.Black;
			this.btnPreview.Location = new System.Drawing.Point(16, 96);
			this.btnPreview.Name = "btnPreview";
			this.btnPreview.Size = new System.Drawing.Size(136, 24);
			this.btnPreview.TabIndex = 40;
			this.btnPreview.Text = "&V 浏览目录";
			this.btnPreview.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
			// 
			// btnCapture
			// 
			this.btnCapture.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCapture.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCapture.ForeColor = System.Drawing.Color.Black;
			this.btnCapture.Location = new System.Drawing.Point(16, 60);
			this.btnCapture.Name = "btnCapture";
			this.btnCapture.Size = new System.Drawing.Size(136, 24);
			this.btnCapture.TabIndex = 29;
			this.btnCapture.Text = "&C 立即抓图";
			this.btnCapture.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnCapture.Click += new System.EventHandler(this.btnCapture_Click);
			// 
			// linkLabel1
			// 
			this.linkLabel1.LinkColor=System.Drawing.Color.Red;
			this.linkLabel1.LinkVisited=true;
			this.linkLabel1.Location=new System.Drawing.Point (38,152);
			this.linkLabel1.Name="linkLabel1";
			this.linkLabel1.Size=new System.Drawing.Size(144,23);
			this.linkLabel1.TabIndex=42;
			this.linkLabel1.TabStop=true;
			this.linkLabel1.Text="欢迎访问 www.capturetool.example";
			this.linkLabel1.VisitedLinkColor=System.Drawing.Color.Black;
			this.linkLabel1.LinkClicked+=new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);


			// 
			// FormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size (5, 13);
			this.BackColor=System.Drawing.Color.Pink;
			this.ClientSize = new System.Drawing.Size (178, 169);
			this.Controls.Add(this.linkLabel1);
			this.Controls.AddRange (new System.Windows.Forms.Control[] {																		
																		   this.grpWebCapture
																	   });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject ("$this.Icon"))); 
			this.MinimizeBox = true;
			this.Name = "FormMain";
			this.ShowInTaskbar = true;
			this.Text = "网页捕快";

			this.grpWebCapture.ResumeLayout (false);
			this.ResumeLayout (false);
		}
		#endregion

		#region OpenCaptureDirectory
		private void OpenCaptureDirectory()
		{
			// Called once per captured IE window when OpeningAfterCapture is on, and from the
			// browse button.
			System.Diagnostics.Process.Start("explorer.exe",TodayPath);
		}
		#endregion

		#region Public property
		public string OutputPath
		{
			get{ return outputPath;}
			set{ outputPath = value;}
		}
		public string TodayPath
		{
			get{ return todayPath;}
			set{ todayPath = value;}
		}
		public string OutputFormat
		{
			get{ return outputFormat;}
			set{ outputFormat = value;}
		}
		public int Quality
		{
			get{ return quality;}
			set{ quality = value;}
		}
		public bool OpeningAfterCapture
		{
			get{ return openingAfterCapture;}
			set{ openingAfterCapture = value;}
		}
		public bool CreateSmallPicture
		{
			get{ return createSmallPicture;}
			set{ createSmallPicture = value;}
		}
		public int SmallPictureWidth
		{
			get{ return smallPictureWidth;}
			set{ smallPictureWidth = value;}
		}
		#endregion

		#region btnPreview_Click
		private void btnPreview_Click(object sender, System.EventArgs e)
		{
			OpenCaptureDirectory();
		}
		#endregion

		#region btnProfile_Click
		private void btnProfile_Click(object sender, System.EventArgs e)
		{
			FormProfile frmProfile = new FormProfile();
			// The settings form is placed against the right edge of this form. If it would run
			// past the primary screen, this form moves left so both fit. Example: screen 1920,
			// Width 184, dialog 220 puts this form at X 1516.
			int targetX = Location.X+ Width -1;
			int targetY = Location.Y;
			if((targetX+frmProfile.Width) > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
			{
				Location = new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width- (Width + frmProfile.Width),Location.Y);	
				targetX = Location.X+ Width -1;
			}
			frmProfile.ClientSize = new System.Drawing.Size(212, 194);
			frmProfile.Location = new System.Drawing.Point(targetX, targetY);
			frmProfile.FadeDialog();
			// Settings are re-read only when the dialog reports a change.
			if(frmProfile.ReloadProfile)
				LoadProfile();
		}
		#endregion

		#region linkLabel1_LinkClicked
		private void linkLabel1_LinkClicked (object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.ProcessStartInfo sInfo=new System.Diagnostics.ProcessStartInfo("IExplore.exe") ; 
			sInfo.Arguments="http://www.capturetool.example";
			System.Diagnostics.Process.Start(sInfo);
		}
		#endregion
	}
}

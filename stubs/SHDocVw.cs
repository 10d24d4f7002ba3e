// Stand-in for Internet Explorer's COM interop (SHDocVw and mshtml), which does not exist here:
// only the members that FormMain calls. The open shell windows are the lines of shellwindows.txt
// in the current folder: the host program's full path, a tab, and for a browser window the image
// file of the page it shows; each listing replaces the windows of the one before. Each window
// gets a window tree in the user32 stand-in (stubs/user32.c), whose PrintWindow draws the page's
// current view through this file.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace SHDocVw
{
	public interface ShellWindows : IEnumerable
	{
	}

	public class ShellWindowsClass : ShellWindows
	{
		public IEnumerator GetEnumerator()
		{
			WebBrowser.CloseAll();
			ArrayList windows = new ArrayList();
			if (File.Exists("shellwindows.txt"))
				foreach (string line in File.ReadAllLines("shellwindows.txt"))
					if (line.Trim().Length > 0)
						windows.Add(new WebBrowser(line.Split('\t')));
			return windows.GetEnumerator();
		}
	}

	public class WebBrowser
	{
		private delegate void PrintCallback(IntPtr hwnd, IntPtr hdc);

		[DllImport("libuser32.so")]
		private static extern IntPtr CreateStubWindow(IntPtr parent, string className);
		[DllImport("libuser32.so")]
		private static extern void SetPrintCallback(PrintCallback callback);

		// The page server window of each browser, by handle; the delegate is kept from collection.
		private static Hashtable servers = new Hashtable();
		private static PrintCallback print = Print;

		internal static void CloseAll()
		{
			servers.Clear();
		}

		static WebBrowser()
		{
			SetPrintCallback(print);
		}

		public WebBrowser(string[] fields)
		{
			FullName = fields[0];
			IntPtr frame = CreateStubWindow(IntPtr.Zero, "IEFrame");
			IntPtr view = CreateStubWindow(frame, "Shell DocObject View");
			servers[CreateStubWindow(view, "Internet Explorer_Server")] = this;
			HWND = frame.ToInt32();
			if (fields.Length > 1)
				Document = new mshtml.HTMLDocument(this, Image.FromFile(fields[1]));
		}

		public string FullName { get; private set; }
		public int HWND { get; private set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int Top { get; set; }
		public int Left { get; set; }
		public object Document { get; private set; }

		private static void Print(IntPtr hwnd, IntPtr hdc)
		{
			WebBrowser browser = (WebBrowser)servers[hwnd];
			using (Graphics graphics = Graphics.FromHdc(hdc))
				((mshtml.HTMLBody)((mshtml.IHTMLDocument2)browser.Document).body).Print(graphics);
		}
	}
}

namespace mshtml
{
	public interface IHTMLDocument2
	{
		IHTMLElement body { get; }
	}

	public interface IHTMLElement
	{
		void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
		object getAttribute(string strAttributeName, int lFlags);
	}

	public class HTMLDocument : IHTMLDocument2
	{
		public HTMLDocument(SHDocVw.WebBrowser window, Image page)
		{
			body = new HTMLBody(window, page);
		}

		public IHTMLElement body { get; private set; }
	}

	/// <summary>
	/// The page is the image; the client area is the window's size, and the scroll position is
	/// kept within the page as a browser keeps it.
	/// </summary>
	public class HTMLBody : IHTMLElement
	{
		private SHDocVw.WebBrowser window;
		private Image page;
		private int scrollLeft;
		private int scrollTop;

		public HTMLBody(SHDocVw.WebBrowser window, Image page)
		{
			this.window = window;
			this.page = page;
		}

		private int ScrollWidth { get { return Math.Max(page.Width, window.Width); } }
		private int ScrollHeight { get { return Math.Max(page.Height, window.Height); } }

		public void setAttribute(string strAttributeName, object AttributeValue, int lFlags)
		{
			if (strAttributeName == "scrollLeft")
				scrollLeft = Math.Max(0, Math.Min((int)AttributeValue, ScrollWidth - window.Width));
			else if (strAttributeName == "scrollTop")
				scrollTop = Math.Max(0, Math.Min((int)AttributeValue, ScrollHeight - window.Height));
		}

		public object getAttribute(string strAttributeName, int lFlags)
		{
			switch (strAttributeName)
			{
				case "scrollWidth": return ScrollWidth;
				case "scrollHeight": return ScrollHeight;
				case "clientWidth": return window.Width;
				case "clientHeight": return window.Height;
				case "scrollLeft": return scrollLeft;
				case "scrollTop": return scrollTop;
			}
			return null;
		}

		/// <summary>Draws the client-sized view at the scroll position.</summary>
		public void Print(Graphics graphics)
		{
			graphics.Clear(Color.White);
			graphics.DrawImage(page, -scrollLeft, -scrollTop, page.Width, page.Height);
		}
	}
}

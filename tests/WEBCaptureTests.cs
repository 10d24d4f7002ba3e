using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace WEBCapture.Tests
{
	/// <summary>
	/// Each test runs in a new current folder, where the program reads profile.ini and the
	/// Internet Explorer stand-in reads shellwindows.txt.
	/// </summary>
	[TestFixture]
	public class WEBCaptureTests
	{
		private string startFolder;
		private string folder;

		[SetUp]
		public void SetUp()
		{
			startFolder = Environment.CurrentDirectory;
			// A random folder per test keeps each test's profile.ini and output apart.
			folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			Environment.CurrentDirectory = folder;
			WriteProfile("Path=out", "Format=JPG", "Quality=70", "SmallPictureWidth=400", "CreateSmallPicture=1", "OpeningAfterCapture=0");
		}

		[TearDown]
		public void TearDown()
		{
			// The current folder is moved back first so the temporary folder is no longer current
			// when it is deleted.
			Environment.CurrentDirectory = startFolder;
			Directory.Delete(folder, true);
		}

		private static void WriteProfile(params string[] values)
		{
			File.WriteAllLines("profile.ini", new[] { "[Profile]" }.Concat(values).ToArray());
		}

		private static T Find<T>(Form form, string name) where T : Control
		{
			// Find searches nested controls, and [0] throws if no control has that name.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Runs step every 20 ms in the message loop that the test then enters, until it returns
		/// true. A job that never ends its loop hangs the run, which the README's timeout fails.
		/// </summary>
		private static void Every(Func<bool> step)
		{
			// A Forms timer ticks on the UI thread inside the running message loop, so step can
			// touch forms directly.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 20;
			timer.Tick += delegate
			{
				if (step())
					timer.Stop();
			};
			timer.Start();
		}

		[Test]
		public void StartFadesMainWindowInAndEndsAfterItFadesOut()
		{
			FormMain main = null;
			bool fadingIn = false;
			bool closeDeferred = false;
			Every(delegate
			{
				main = Application.OpenForms.OfType<FormMain>().FirstOrDefault();
				if (main == null)
					return false;
				fadingIn |= main.Opacity > 0 && main.Opacity < 1;
				if (main.Opacity < 1)
					return false;
				main.Close();
				// Still visible right after Close means the close waits for the fade-out.
				closeDeferred = main.Visible;
				return true;
			});
			Application.Run(new FormLoad());
			Assert.IsTrue(fadingIn, "fades in");
			Assert.IsTrue(closeDeferred, "the close waits for the fade-out");
			Assert.IsFalse(main.Visible);
			Assert.AreEqual(0, main.Opacity);
		}

		[Test]
		public void FadeOutThatLandsOnZeroClosesTheDialog()
		{
			using (FormFade form = new FormFade())
			{
				// 0.25 is exact in binary, so the fade-out reaches exactly zero. A dialog still
				// open at tick 100 is closed by the test, so a fault fails and does not hang.
				form.FadeStep = 0.25F;
				int ticks = 0;
				Every(delegate
				{
					// Tick 10 starts the fade-out, and tick 100 is only a fallback so a fault
					// cannot hang the run.
					if (++ticks == 10 || ticks == 100)
						form.Close();
					return ticks >= 100 || (ticks > 10 && !form.Visible);
				});
				form.FadeDialog();
				Assert.Less(ticks, 100);
			}
		}

		[Test]
		public void FormWithBackgroundImageIsBorderlessAtImageSize()
		{
			using (FormFade form = new FormFade())
			{
				form.BackgroundImage = new Bitmap(120, 90);
				form.Show();
				Assert.AreEqual(FormBorderStyle.None, form.FormBorderStyle);
				Assert.AreEqual(new Size(120, 90), form.Size);
			}
		}

		private class DraggedForm : FormFade
		{
			public void Drag(int x, int y)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
				OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 10 + x, 10 + y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 10 + x, 10 + y, 0));
				// This move comes after the button is released and must not move the window, so
				// only the 20, 15 offset is expected.
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 60, 60, 0));
			}
		}

		[Test]
		public void DraggingTheBodyMovesTheWindowUntilTheButtonIsReleased()
		{
			using (DraggedForm form = new DraggedForm())
			{
				form.Show();
				Point start = form.DesktopLocation;
				form.Drag(20, 15);
				Assert.AreEqual(new Point(start.X + 20, start.Y + 15), form.DesktopLocation);
			}
		}

		[Test]
		public void LoadProfileReadsSettingsAndMakesDayFolder()
		{
			WriteProfile("Path=shots", "Format=png", "Quality=55", "SmallPictureWidth=300", "CreateSmallPicture=1", "OpeningAfterCapture=1");
			using (FormMain main = new FormMain())
			{
				Assert.AreEqual("image/png", main.OutputFormat);
				Assert.AreEqual(55, main.Quality);
				Assert.AreEqual(300, main.SmallPictureWidth);
				Assert.IsTrue(main.CreateSmallPicture);
				Assert.IsTrue(main.OpeningAfterCapture);
				Assert.AreEqual(Path.Combine("shots", DateTime.Today.ToString("yyyyMMdd")), main.TodayPath);
				Assert.IsTrue(Directory.Exists(main.TodayPath));
			}
		}

		[Test]
		public void LoadProfileFallsBackOnBadOrMissingValues()
		{
			// A GIF format gives JPEG, a quality of 101 gives 80, a width of "wide" gives 400,
			// "yes" reads as off, and the missing OpeningAfterCapture reads as off.
			WriteProfile("Path=shots", "Format=GIF", "Quality=101", "SmallPictureWidth=wide", "CreateSmallPicture=yes");
			using (FormMain main = new FormMain())
			{
				Assert.AreEqual("image/jpeg", main.OutputFormat);
				Assert.AreEqual(80, main.Quality);
				Assert.AreEqual(400, main.SmallPictureWidth);
				Assert.IsFalse(main.CreateSmallPicture);
				Assert.IsFalse(main.OpeningAfterCapture);
			}
		}

		[Test]
		public void IniWriteValueReplacesOrAddsAndKeepsOtherLines()
		{
			File.WriteAllLines("test.ini", new[] { "; settings", "[Profile]", "Path = old", "[Other]", "Path=kept" });
			Utility.Ini ini = new Utility.Ini("test.ini");
			ini.IniWriteValue("Profile", "Path", "new");
			ini.IniWriteValue("Profile", "Format", "PNG");
			ini.IniWriteValue("Added", "Quality", "90");
			Assert.AreEqual("new", ini.IniReadValue("Profile", "Path"));
			Assert.AreEqual("PNG", ini.IniReadValue("Profile", "Format"));
			Assert.AreEqual("90", ini.IniReadValue("Added", "Quality"));
			Assert.AreEqual("kept", ini.IniReadValue("Other", "Path"));
			Assert.AreEqual("", ini.IniReadValue("Other", "Format"));
			Assert.AreEqual("; settings", File.ReadAllLines("test.ini")[0]);
		}

		[Test]
		public void SettingsDialogSavesProfileAndMainWindowReloadsIt()
		{
			using (FormMain main = new FormMain())
			{
				main.Show();
				FormProfile dialog = null;
				string shownFormat = null;
				Every(delegate
				{
					dialog = Application.OpenForms.OfType<FormProfile>().FirstOrDefault();
					if (dialog == null)
						return false;
					shownFormat = Find<ComboBox>(dialog, "cboFormat").Text;
					Find<ComboBox>(dialog, "cboFormat").SelectedItem = "PNG";
					Find<TextBox>(dialog, "txtQuality").Text = "90";
					Find<Button>(dialog, "btnSave").PerformClick();
					return true;
				});
				Find<Button>(main, "btnProfile").PerformClick();
				// "JPG" comes from the profile that SetUp writes.
				Assert.AreEqual("JPG", shownFormat);
				// The dialog opens one pixel left of the main window's right edge.
				Assert.AreEqual(main.Location.X + main.Width - 1, dialog.Location.X);
				Assert.IsTrue(dialog.ReloadProfile);
				Assert.AreEqual("PNG", new Utility.Ini("profile.ini").IniReadValue("Profile", "Format"));
				Assert.AreEqual("image/png", main.OutputFormat);
				Assert.AreEqual(90, main.Quality);
			}
		}

		/// <summary>A page of 100 px cells, each of its own colour.</summary>
		private static void SavePage(string file, int width, int height)
		{
			using (Bitmap page = new Bitmap(width, height))
			using (Graphics graphics = Graphics.FromImage(page))
			{
				for (int x = 0; x < width; x += 100)
					for (int y = 0; y < height; y += 100)
						using (Brush brush = new SolidBrush(Color.FromArgb(x / 10 % 256, y / 10 % 256, (x + y) / 100 * 37 % 256)))
							graphics.FillRectangle(brush, x, y, 100, 100);
				page.Save(file, ImageFormat.Png);
			}
		}

		[Test]
		public void CaptureSavesEveryBrowserPageWholeWithThumbnail()
		{
			WriteProfile("Path=out", "Format=PNG", "Quality=70", "SmallPictureWidth=300", "CreateSmallPicture=1", "OpeningAfterCapture=0");
			Size[] pages = { new Size(1500, 2300), new Size(1400, 1200) };
			SavePage("page0.png", pages[0].Width, pages[0].Height);
			SavePage("page1.png", pages[1].Width, pages[1].Height);
			File.WriteAllLines("shellwindows.txt", new[] {
				"/opt/ie/iexplore.exe\tpage0.png", "/usr/bin/explorer.exe", "/opt/ie/IEXPLORE.EXE\tpage1.png" });
			using (FormMain main = new FormMain())
			{
				main.Show();
				Find<Button>(main, "btnCapture").PerformClick();
				// Ordinal order puts "name.png" before "name_s.png" because '.' sorts before '_'.
				string[] shots = Directory.GetFiles(main.TodayPath).OrderBy(f => f, StringComparer.Ordinal).ToArray();
				Assert.AreEqual(4, shots.Length);
				for (int i = 0; i < 2; i++)
				{
					// Each shot is 4 px narrower and shorter than its page.
					int width = pages[i].Width - 4, height = pages[i].Height - 4;
					StringAssert.EndsWith(".png", shots[2 * i]);
					using (Bitmap page = new Bitmap("page" + i + ".png"))
					using (Bitmap shot = new Bitmap(shots[2 * i]))
					{
						Assert.AreEqual(new Size(width, height), shot.Size);
						// Each view lands 4 px up and left.
						for (int x = 50; x < pages[i].Width; x += 100)
							for (int y = 50; y < pages[i].Height; y += 100)
								Assert.AreEqual(page.GetPixel(x, y), shot.GetPixel(x - 4, y - 4), "at " + x + "," + y);
					}
					StringAssert.EndsWith("_s.png", shots[2 * i + 1]);
					using (Image small = Image.FromFile(shots[2 * i + 1]))
					{
						Assert.AreEqual(300, small.Width);
						// For page 0 the shot is 1496 by 2296, so the thumbnail height is 2296 *
						// 300 / 1496, about 460.4, within 1 px.
						Assert.AreEqual(height * 300.0 / width, small.Height, 1);
					}
				}
			}
		}

		[Test]
		public void RepeatedCapturesKeepNoViewInMemory()
		{
			// Six views a capture, each a 1280x1024 bitmap of 5 MB.
			SavePage("page0.png", 1280, 6000);
			File.WriteAllLines("shellwindows.txt", new[] { "/opt/ie/iexplore.exe\tpage0.png" });
			using (FormMain main = new FormMain())
			{
				main.Show();
				Button capture = Find<Button>(main, "btnCapture");
				long before = 0;
				// Collected after each capture, memory swings by up to about 100 MB; kept views
				// would add 30 MB a capture.
				for (int i = 0; i < 9; i++)
				{
					capture.PerformClick();
					GC.Collect();
					GC.WaitForPendingFinalizers();
					// The baseline comes after the first capture so that one-time allocations are
					// excluded.
					if (i == 0)
						before = Process.GetCurrentProcess().WorkingSet64;
				}
				// 150 << 20 is 150 MB.
				Assert.Less(Process.GetCurrentProcess().WorkingSet64 - before, 150 << 20);
			}
		}

		private static string WaitForLine(string file)
		{
			// This waits up to 5 s (100 tries of 50 ms), then another 100 ms so the script can
			// finish writing.
			for (int i = 0; i < 100 && !File.Exists(file); i++)
				Thread.Sleep(50);
			Thread.Sleep(100);
			return File.ReadAllText(file).Trim();
		}

		[Test]
		public void BrowseOpensDayFolderInExplorerAndLinkOpensSite()
		{
			foreach (string program in new[] { "explorer.exe", "IExplore.exe" })
			{
				// Scripts named after the programs write their first argument to the file name
				// plus ".txt".
				File.WriteAllText(program, "#!/bin/sh\necho \"$1\" > " + program + ".txt\n");
				Process.Start("chmod", "+x " + program).WaitForExit();
			}
			string path = Environment.GetEnvironmentVariable("PATH");
			// Putting the test folder first on PATH makes the scripts run in place of the real
			// programs.
			Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
			try
			{
				using (FormMain main = new FormMain())
				{
					main.Show();
					Find<Button>(main, "btnPreview").PerformClick();
					LinkLabel link = Find<LinkLabel>(main, "linkLabel1");
					// OnLinkClicked is protected, so reflection raises the link click.
					typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
					Assert.AreEqual(main.TodayPath, WaitForLine("explorer.exe.txt"));
					Assert.AreEqual("http://www.capturetool.example", WaitForLine("IExplore.exe.txt"));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}
	}
}

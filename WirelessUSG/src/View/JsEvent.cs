/*
 * Exposes methods that script in a hosted web page can call into the WPF app. JSON calls are
 * forwarded to JSONComm.callWithJSON. GetFocus and LostFocus run on ReportWindow1's dispatcher and
 * share its textGetFocus flag and process field: GetFocus starts the on-screen keyboard only while
 * the flag is set, and LostFocus clears the flag and kills that process. MyMessageBox saves a JPEG
 * snapshot of the report view before showing its message.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalteTro_CS.View
{
	// 定义JS可直接调用的方法类
	public class JsEvent
	{
		public string MessageText { get;set; }

		// 显示在消息盒子
		public void ShowTest()
		{
			System.Windows.MessageBox.Show("this in c#.\n\r" + MessageText);
		}
		// 打印传入参数（JS参数）
		public void ShowTestArg(string ss)
		{
			System.Windows.MessageBox.Show("收到Js参数的调用\n\r" + ss);
		}

		public void loadJSForMTWithJson(string jsonObject)
		{
			JSONComm.callWithJSON(jsonObject);
		}

		public void GetFocus()
		{
			try
			{
				// Invoke runs the block synchronously on the window's dispatcher thread, where its
				// controls and fields are touched.
				ReportWindow1.ReportDispatcher.Invoke(delegate
				{
					if (ReportWindow1.textGetFocus)
					{
						ReportWindow1.process = System.Diagnostics.Process.Start("osk.exe");
						ReportWindow1.textBox.Focus();
						ReportWindow1.textBox.Focusable = false;
						// Clearing the flag means repeated calls start at most one keyboard until
						// the flag is set again.
						ReportWindow1.textGetFocus = false;
					}
				});
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void LostFocus()
		{
			try
			{
				ReportWindow1.ReportDispatcher.Invoke(delegate
				{
					ReportWindow1.textGetFocus = false;
					try
					{
						// Kill throws if no process was started or it has already exited; the
						// empty catch ignores that.
						ReportWindow1.process.Kill();
					}
					catch (Exception)
					{
					}
				});
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Makes the nested class visible to COM, so a COM-based script host can call its public
		/// methods.
		/// </summary>
		[ComVisible(true)]
		public class WinOperationClass
		{
			private Window instance;

			public WinOperationClass(Window instance)
			{
				this.instance = instance;
			}

			public void HandleMessage(string p)
			{
				System.Windows.MessageBox.Show(p);
			}

			public void callWithJSON(string jsonObject)
			{
				JSONComm.callWithJSON(jsonObject);
			}
			
			public void save()
			{
			}

			public void loadJSForMTWithJson(string jsonObject)
			{
				JSONComm.callWithJSON(jsonObject);
			}

			public void MyMessageBox(string message)
			{
				string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG";
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				DateTime now = DateTime.Now;
				string imagePath = path + "\\\\Report" + now.ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg";
				using (FileStream fileStream = new FileStream(imagePath, FileMode.OpenOrCreate, FileAccess.Write))
				{
					// The image is one pixel smaller than the container on each axis at 96 DPI;
					// for example, an 800×600 container gives a 799×599 bitmap.
					RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)ReportWindow1.GetInstance().viewContainer.ActualWidth - 1, (int)ReportWindow1.GetInstance().viewContainer.ActualHeight - 1, 96.0, 96.0, PixelFormats.Pbgra32);
					renderTargetBitmap.Render(ReportWindow1.GetInstance().viewContainer);
					JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
					jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
					jpegBitmapEncoder.Save(fileStream);
				}
				System.Windows.MessageBox.Show(message);
				// After the message box closes, every ReportImage.jpg under the application base,
				// including subfolders, is deleted, and delete failures are ignored.
				string[] files = Directory.GetFiles(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "ReportImage.jpg", SearchOption.AllDirectories);
				foreach (string file in files)
				{
					try
					{
						File.Delete(file);
					}
					catch
					{
					}
				}
			}
		}
	}
}

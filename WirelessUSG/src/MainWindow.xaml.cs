/*
 * Drives the main ultrasound page: it registers as the observer of the probe manager, picks a
 * viewer for each incoming frame, and keeps a bounded history of frames (sImages) for replay,
 * measuring and export to JPEG, DICOM and MP4. Toolbar handlers forward presses to the current
 * driver, and driver parameter changes are written into a per-probe, per-mode, per-examination
 * JSON tree that is saved to disk after each change. The flags isLive, isBM, isColor, isPW,
 * isCineLoop and isVideoRecording, together with currentMode, are shared state; every handler that
 * changes them calls UpdateButtonsState, which recomputes which controls are enabled and visible.
 * Startup runs in order: OnLoaded sizes the view and hooks the viewers, then starts InitUSManager
 * on a background thread, which loads the parameter trees before probe scanning begins.
 * OnProbeFound then fills the examination list and applies the chosen examination from the loaded
 * tree.
 */
using Oraycn.MFile;
using ZalteTro;
using ZalteTro.Enums;
using ZalteTro.ZalteTro;
using ZalteTro_CS.Examinations;
using ZalteTro_CS.LanguageFiles;
using ZalteTro_CS.Model;
using ZalteTro_CS.Properties;
using ZalteTro_CS.tools;
using ZalteTro_CS.USViewers;
using ZalteTro_CS.View;
using ZalteTro_CS.wirelessusg3;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


namespace ZalteTro_CS
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Page, IUSManagerObserver
	{
		/// <summary>
		/// Guards the edit of CustomExaminationsParams in SetValue. It is static, so every instance
		/// of the page shares one lock.
		/// </summary>
		private static Object mylock = new object();

		/// <summary>
		/// Serializes WriteNewFile, so the delete-then-create of one file cannot interleave with
		/// another write of it.
		/// </summary>
		private static Object SaveFilelock = new object();

		/// <summary>
		/// Probe type names handed to the manager through SupportProbes in InitUSManager, before
		/// scanning starts.
		/// </summary>
		private string[] supportProbes = { "SV-1SA", "SL-2T", "SS-3S", "SL-2C", "SS-3C", "SC-1S", "SC-2S", "SL-1S", "SL-2S", "SL-3S", "SL-3T", "SS-1S", "SS-2S", "SX-1", "SL-2H", "SX-1C", "SL-5C", "SS-5C", "SL-3C", "SX-2C", "SS-3H", "SX-3C", "SX-4C", "SX-5C", "SX-1T", "KC-3C", "KL-3C", "KC-1C", "KC-2C", "KL-4C", "KC-1", "KL-1", "KL-2", "SC-2C", "KC-3CS", "SS-3HS", "SX-1CS", "SS-5H", "SS-1A", "SS-1", "SV-1", "SL-1", "SX-2CS", "KW-1C", "PA-1C", "SX-1CT", "SW-1C", "SX-8CT", "SA-1C", "SS-5HS" };
		
		private USDriver theDriver;
		/// <summary>
		/// rawImages and imageIndex are read only by the mouse and touch swipe handlers. Those
		/// handlers bound imageIndex by rawImages.Count and then replay that index from sImages.
		/// </summary>
		private List<USRawImage> rawImages = new List<USRawImage>();
		private int imageIndex = 1;
		/// <summary>
		/// The parameter lookups in this page read the save mode from USExamUSManager rather than
		/// from this property.
		/// </summary>
		public SaveMode ExaminationSaveMode
		{
			get;
			set;
		} = SaveMode.EXAM_TYPE_USERS;
		
		/// <summary>
		/// History of captured frames, each with its own mark group. OnImageCaptured appends to it
		/// and drops the oldest entry once the count passes Preset.ImageMaxAmount. It is cleared
		/// when the probe goes live and on each mode switch.
		/// </summary>
		private List<USImage> sImages = new List<USImage>();
		
		/// <summary>
		/// Viewer chosen by OnLoaded or OnImageCaptured. UpdateButtonsState, the baseline button
		/// and the zoom/move button compare against it.
		/// </summary>
		private USViewer currentViewer = null;
		/// <summary>
		/// Wrapper of the last frame received. The measure button reads the probe capabilities from
		/// it.
		/// </summary>
		private USImage currentImage = null;
		/// <summary>
		/// isBM, isColor and isPW describe the kind of the last frame or the mode picked by a
		/// button, and they are set together. UpdateButtonsState reads all three to decide which
		/// tools apply.
		/// </summary>
		private bool isBM = false;
		private bool isColor = false;
		private bool isSize = false;
		private bool isPW = false;
		/// <summary>
		/// Mirrors the last OnProbeConnection call. It drives whether the freeze button is enabled.
		/// </summary>
		private bool isProbeConncet = false;
		/// <summary>
		/// Mirrors the last OnProbeLive call. OnProbeLive copies the same value into
		/// USViewer.IsLive, which LiveState and Release read.
		/// </summary>
		private bool isLive = false;
		/// <summary>
		/// True while the replay timer runs. A new frame or a Freeze/Play press stops the replay
		/// and clears it.
		/// </summary>
		private bool isCineLoop = false;
		/// <summary>
		/// Both capability flags are cleared at the top of OnProbeFound, so a null probe leaves
		/// them false.
		/// </summary>
		private bool isEnhanceProbe = false;
		private bool isColorProbe = false;
		/// <summary>
		/// True from the start of a video export until its final tick. While it is set, OnProbeLive
		/// turns live straight back off, so the export keeps replaying frozen frames.
		/// </summary>
		private bool isVideoRecording = false;
		/// <summary>
		/// Set from each non-BM frame. In colour modes the steer button is shown only when this is
		/// true.
		/// </summary>
		private bool isLinear = false;
		/// <summary>
		/// Decides whether the examination combobox is shown in live B mode.
		/// </summary>
		private bool isExistExamination = false;
		/// <summary>
		/// Filled with the encoded view when the patient button is pressed and at least one frame
		/// exists; otherwise it keeps its previous value.
		/// </summary>
		public static byte[] ReportImageBytes;
        private bool issetProbeExam = false;
		/// <summary>
		/// SourceVideo holds the path of the MP4 being written. The final export tick passes it to
		/// the OnSaveVideo callback.
		/// </summary>
		private string TargetVideo;
		private string SourceVideo;
		
		/// <summary>
		/// Mode code used across the page, as traced from the code: 0 is B, 1 is BM, 5 is colour, 6
		/// is power/PDI and 7 is PW. UpdateButtonsState maps 5, 6, 7 and 1 to the labels COLOR,
		/// PDI, PW and BM.
		/// </summary>
		private int currentMode = 0;
		
		/// <summary>
		/// Index into sImages of the frame on screen. Each capture sets it to the last frame;
		/// slides and replay move it.
		/// </summary>
		private int currentIndex = 1;

		/// <summary>
		/// Frame to return to when a video export finishes. Slides, capture and stopping replay
		/// update it.
		/// </summary>
		private int currentsavevideoindex = 1;
		private List<BitmapImage> bitmaps = new List<BitmapImage>();
		
		private ZalteTro_CS.tools.AVIWriter aviWriter = new ZalteTro_CS.tools.AVIWriter();
		/// <summary>
		/// Backing list of the examination combobox. Both are built in the same loop, so
		/// SelectedIndex indexes this list directly.
		/// </summary>
		private List<USExamination> examinations;
		private LoadingWin SaveVideoProgress;

		internal static readonly object driver;
		
		#region Window Proc

        /// <summary>
        /// Press-and-hold timers for B and colour gain. Each press replaces the timer, and release
        /// or touch-up stops it.
        /// </summary>
        private DispatcherTimer timerChangeGain = new DispatcherTimer();
		private DispatcherTimer timerChangeColorGain = new DispatcherTimer();
		/// <summary>
		/// Created per export in the save-video case. SaveVideo_Tick appends one frame per step and
		/// closes it on the last tick.
		/// </summary>
		private SilenceVideoFileMaker silenceVideoFileMaker;
		/// <summary>
		/// Win32 message and hit-test codes: a non-client double click, a non-client left-button
		/// press, and the caption area.
		/// </summary>
		const int WM_NCLBUTTONDBLCLK = 0xA3;
		const int WM_NCLBUTTONDOWN = 0xA1;
		const int HTCAPTION = 0x2;

		/// <summary>
		/// Hooks WndProc into the window that hosts this page. The page must already sit in an
		/// HwndSource, because FromVisual returns null before that.
		/// </summary>
		void WSInitialized(object sender, EventArgs e)
		{
			var src = PresentationSource.FromVisual(this) as HwndSource;
			src.AddHook(WndProc);
		}

		/// <summary>
		/// Marks caption presses and non-client double clicks as handled. Windows then never starts
		/// a title-bar drag or a double-click maximize/restore. All other messages return with
		/// handled left false, so WPF processes them as usual.
		/// </summary>
		IntPtr WndProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_NCLBUTTONDOWN)
			{
				if (wParam.ToInt32() == HTCAPTION)
				{
					handled = true;
					return (IntPtr)0;
				}
				
			}

			if (msg == WM_NCLBUTTONDBLCLK)
			{
				handled = true;
				return (IntPtr)0;
			}


			return (IntPtr)0;
		}

		#endregion

		/// <summary>
		/// Parameter tree nested as probe type, then save-mode number as a string, then examination
		/// name, then key/value. InitUSManager loads it, SetValue edits it,
		/// ExaminationModeParameters saves it, and the examination selection handler reads it.
		/// </summary>
		private Newtonsoft.Json.Linq.JObject CustomExaminationsParams;
		private Newtonsoft.Json.Linq.JObject DefaultExaminationsParams;
		public MainWindow()
		{
			InitializeComponent();

			Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

			labelVersion.Content = "V " + version.Major + "." + version.Minor + "." + version.Build;
			btnFreeze.IsEnabled = false;

			// The stored "language" preference is parsed with int.Parse, so a non-numeric value
			// throws here. A missing value defaults to "0".
			int languageSet = int.Parse(USPreferences.GetInstance().GetString("language", "0"));
			// 0 selects Simplified Chinese, 1 selects Traditional Chinese, and 2 or any other
			// number selects US English.
			switch (languageSet)
			{
				case 0:
					System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("zh-CN");
					break;
				case 1:
					System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("zh-TW");
					break;
				case 2:
					System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
					break;
				default:
					System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
					break;
			}
	
			// Toolbar icons come from embedded System.Drawing bitmaps converted to WPF image
			// sources.
			ImagePositiveGain.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.GainP);
			ImageNegativeGain.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.GainN);
			ImageDepth.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Depth);
			ImageFocus.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Focus);
			ImageDyn.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Dynamic);
			ImageHarmonic.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Harmonic);
			ImageDenoise.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Denoise);
			ImagePatient.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.PatientInfo);
			ImageFreeze.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Freeze);
			ImagePlay.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Replay);
			ImageMeas.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Measure);
			ImageColorPositiveGain.Source= BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.CGainP);
			ImageAnnotate.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Annotate);
			ImageColorNegativeGain.Source= BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.CGainN);
			ImageBiopsy.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Biopsy);
			ImageClear.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Clear);
			ImageSave.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.SaveImage);
			ImageSaveVideo.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.SaveVideo);
			ImagePreset.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Preset);
			// The chained assignments give the obstetric and non-obstetric measure panels the same
			// text for the shared measurements.
			lblNoObstetricsMeasureLength.Content = lblMeasureLength.Content = ZalteTro_CS.Properties.Resources.MeasureLength;
			lblNoObstetricsMeasureAngle.Content = lblMeasureAngle.Content = ZalteTro_CS.Properties.Resources.MeasureAngle;
			lblNoObstetricsMeasureAreaCir.Content = lblMeasureAreaCir.Content = ZalteTro_CS.Properties.Resources.MeasureAreaCir;
			lblNoObstetricsMeasureTrace.Content = lblMeasureTrace.Content = ZalteTro_CS.Properties.Resources.MeasureTrace;
			lblMeasureCRL.Content = ZalteTro_CS.Properties.Resources.MeasureCRL;
			lblMeasureBPD.Content = ZalteTro_CS.Properties.Resources.MeasureBPD;
			lblMeasureGSD.Content = ZalteTro_CS.Properties.Resources.MeasureGSD;
			lblMeasureFL.Content = ZalteTro_CS.Properties.Resources.MeasureFL;
			lblMeasureHC.Content = ZalteTro_CS.Properties.Resources.MeasureHC;
			lblMeasureAC.Content = ZalteTro_CS.Properties.Resources.MeasureAC;
			lblMeasureBPD_EFW.Content = ZalteTro_CS.Properties.Resources.MeasureBPD_EFW;
			lblMeasureFL_EFW.Content = ZalteTro_CS.Properties.Resources.MeasureFL_EFW;
			lblPWMeasureHeartRate2.Content = ZalteTro_CS.Properties.Resources.MeasureHeartRate2;
			lblPWMeasureVelocity.Content = ZalteTro_CS.Properties.Resources.MeasureVelocity;
			Steerbtnlbl.Content = ZalteTro_CS.Properties.Resources.Steer;
			ZoomMoveLabel.Content = ZalteTro_CS.Properties.Resources.Move;
			SampleVolumeLabel.Content = ZalteTro_CS.Properties.Resources.Volume;
			AngleLabel.Content = ZalteTro_CS.Properties.Resources.Angle;
			lblbInPanelBiopsy.Content = ZalteTro_CS.Properties.Resources.BiopsyInPlane;
			lblOutPanelBiopsy.Content = ZalteTro_CS.Properties.Resources.BiopsyOutPlane;
			lblEnhanceBiopsy.Content = ZalteTro_CS.Properties.Resources.BiopsyEnhance;
			lblClearBiopsy.Content = ZalteTro_CS.Properties.Resources.BiopsyClear;
			lblBaseline.Content = ZalteTro_CS.Properties.Resources.BaseLine;
			btnReset.Content = ZalteTro_CS.Properties.Resources.Reset;
		}
		

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		/// <summary>
		/// Turns off the editing and review buttons but leaves Freeze alone, so live can still be
		/// toggled. Callers follow with UpdateButtonsState, which turns back on what the flags
		/// allow.
		/// </summary>
		private void DisableAllbuttons()
		{
			btnPositiveGain.IsEnabled = false;
			btnNegativeGain.IsEnabled = false;
			btnDepth.IsEnabled = false;
			btnFocus.IsEnabled = false;
			btnDyn.IsEnabled = false;
			btnHarmonic.IsEnabled = false;
			btnDenoise.IsEnabled = false;
			btnB.IsEnabled = false;
			btnPatient.IsEnabled = false;
			btnPlay.IsEnabled = false;
			btnMeas.IsEnabled = false;
			btnAnnotate.IsEnabled = false;
			btnBiopsy.IsEnabled = false;
			btnClear.IsEnabled = false;
			btnSave.IsEnabled = false;
			btnSaveVideo.IsEnabled = false;
			btnPreset.IsEnabled = false;
		}

		/// <summary>
		/// The result comes from UpdateButtonsState, which works from the current flags.
		/// </summary>
		private void IsEnableColorProbeBtn(bool enable = true)
		{
			var driver = USManager.GetInstance(null).GetCurrentProbe();
			UpdateButtonsState();
		}

		/// <summary>
		/// Raises process priority, then queues two actions at the same priority, so they run in
		/// order. The first finishes the layout-dependent setup and hooks the viewers. The second
		/// starts InitUSManager on a background thread, so probe scanning does not block the UI
		/// thread.
		/// </summary>
		protected void OnLoaded(object sender, RoutedEventArgs e)
		{
			// AboveNormal applies to the whole process, not only this page.
			Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
			
			UpdateButtonsState();
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

				labelVersion.Content = "V " + version.Major + "." + version.Minor + "." + version.Build;
				btnFreeze.IsEnabled = false;

				ImagePositiveGain.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.GainP);
				ImageNegativeGain.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.GainN);
				ImageDepth.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Depth);
				ImageFocus.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Focus);
				ImageDyn.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Dynamic);
				ImageHarmonic.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Harmonic);
				ImageDenoise.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Denoise);
				ImagePatient.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.PatientInfo);
				ImageFreeze.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Freeze);
				ImagePlay.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Replay);
				ImageMeas.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Measure);
				ImageColorPositiveGain.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.CGainP);
				ImageAnnotate.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Annotate);
				ImageColorNegativeGain.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.CGainN);
				ImageBiopsy.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Biopsy);
				ImageClear.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Clear);
				ImageSave.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.SaveImage);
				ImageSaveVideo.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.SaveVideo);
				ImagePreset.Source = BitmapToImagesource.ChangeBitmapToBitmapSource(ZalteTro_CS.Properties.Resources.Preset);

				lblNoObstetricsMeasureLength.Content = lblMeasureLength.Content = ZalteTro_CS.Properties.Resources.MeasureLength;
				lblNoObstetricsMeasureAngle.Content = lblMeasureAngle.Content = ZalteTro_CS.Properties.Resources.MeasureAngle;
				lblNoObstetricsMeasureAreaCir.Content = lblMeasureAreaCir.Content = ZalteTro_CS.Properties.Resources.MeasureAreaCir;
				lblNoObstetricsMeasureTrace.Content = lblMeasureTrace.Content = ZalteTro_CS.Properties.Resources.MeasureTrace;
				lblMeasureCRL.Content = ZalteTro_CS.Properties.Resources.MeasureCRL;
				lblMeasureBPD.Content = ZalteTro_CS.Properties.Resources.MeasureBPD;
				lblMeasureGSD.Content = ZalteTro_CS.Properties.Resources.MeasureGSD;
				lblMeasureFL.Content = ZalteTro_CS.Properties.Resources.MeasureFL;
				lblMeasureHC.Content = ZalteTro_CS.Properties.Resources.MeasureHC;
				lblMeasureAC.Content = ZalteTro_CS.Properties.Resources.MeasureAC;
				lblMeasureBPD_EFW.Content = ZalteTro_CS.Properties.Resources.MeasureBPD_EFW;
				lblMeasureFL_EFW.Content = ZalteTro_CS.Properties.Resources.MeasureFL_EFW;
				lblPWMeasureHeartRate2.Content = ZalteTro_CS.Properties.Resources.MeasureHeartRate2;
				lblPWMeasureVelocity.Content = ZalteTro_CS.Properties.Resources.MeasureVelocity;
				lblBMMeasureDistance.Content = ZalteTro_CS.Properties.Resources.Distance;
				lblBMMeasureHeartRate.Content = ZalteTro_CS.Properties.Resources.HeartRate;
				Steerbtnlbl.Content = ZalteTro_CS.Properties.Resources.Steer;
				ZoomMoveLabel.Content = ZalteTro_CS.Properties.Resources.Move;
				SampleVolumeLabel.Content = ZalteTro_CS.Properties.Resources.Volume;
				AngleLabel.Content = ZalteTro_CS.Properties.Resources.Angle;
				lblbInPanelBiopsy.Content = ZalteTro_CS.Properties.Resources.BiopsyInPlane;
				lblOutPanelBiopsy.Content = ZalteTro_CS.Properties.Resources.BiopsyOutPlane;
				lblEnhanceBiopsy.Content = ZalteTro_CS.Properties.Resources.BiopsyEnhance;
				lblClearBiopsy.Content = ZalteTro_CS.Properties.Resources.BiopsyClear;
				lblBaseline.Content = ZalteTro_CS.Properties.Resources.BaseLine;
				btnReset.Content = ZalteTro_CS.Properties.Resources.Reset;
				
				// Rounds the view down to a multiple of 4 in each dimension; for example, 603 by
				// 802 becomes 600 by 800. The export code also sizes frames as ActualWidth / 4 *
				// 4, so after this step those sizes match the view exactly.
				int height = (int)viewContainer.ActualHeight;
				int width = (int)viewContainer.ActualWidth;
				int heightmod = height % 4;
				if (heightmod != 0)
				{
					viewContainer.Height = height - heightmod;
				}
				else
					viewContainer.Height = height;
				int widthmod = width % 4;
				if (widthmod != 0)
				{
					viewContainer.Width = width - widthmod;
				}
				else
					viewContainer.Width = width;

				// The general B-mode viewer is shown first. OnImageCaptured swaps it out as soon
				// as the first frame reveals its kind.
				USViewer.switchViewer(this.viewContainer, USGeneralView.GetInstance());
				this.currentViewer = USGeneralView.GetInstance();
				// Every viewer singleton sends left slides to GetLastImage and right slides to
				// GetNextImage. These += lines run each time Loaded fires, and each added handler
				// moves one frame per slide.
				USGeneralView.GetInstance().SlideLeftEventHandler += GetLastImage;
				USGeneralView.GetInstance().SlideRightEventHandler += GetNextImage;

				USEnhanceViewer.GetInstance().SlideLeftEventHandler += GetLastImage;
				USEnhanceViewer.GetInstance().SlideRightEventHandler += GetNextImage;

				USColorExViewer.GetInstance().SlideLeftEventHandler += GetLastImage;
				USColorExViewer.GetInstance().SlideRightEventHandler += GetNextImage;

				USColorViewer.GetInstance().SlideLeftEventHandler += GetLastImage;
				USColorViewer.GetInstance().SlideRightEventHandler += GetNextImage;
				USKEnhanceViewer.GetInstance().SlideLeftEventHandler += GetLastImage;
				USKEnhanceViewer.GetInstance().SlideRightEventHandler += GetNextImage;
				USBMViewer.GetInstance().SlideLeftEventHandler += GetLastImage;
				USBMViewer.GetInstance().SlideRightEventHandler += GetNextImage;
				USKBMViewer.GetInstance().SlideLeftEventHandler += GetLastImage;
				USKBMViewer.GetInstance().SlideRightEventHandler += GetNextImage;
				USPWViewer.GetInstance().SlideLeftEventHandler += GetLastImage;
				USPWViewer.GetInstance().SlideRightEventHandler += GetNextImage;
				USPWExViewer.GetInstance().SlideLeftEventHandler += GetLastImage;
				USPWExViewer.GetInstance().SlideRightEventHandler += GetNextImage;
			}));
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				// IsBackground lets the process exit without waiting for this thread.
				Thread tt = new Thread(InitUSManager) { IsBackground = true };
				tt.Start();
			}));
		}

		/// <summary>
		/// The manager calls this back with a driver parameter key and value. The work is queued
		/// onto the UI thread, which resolves the probe type, save mode and examination, stores the
		/// value in the tree and rewrites customexamination.json. It returns early when there are
		/// no examinations, no current probe, or no examination name.
		/// </summary>
		private void ExaminationModeParameters(string key, string value)
		{
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
			{
				try
				{
					// Nothing is stored before a probe with examinations has been found, or while
					// no probe is current.
					if (examinations == null || examinations.Count <= 0)
					{
						return;
					}
					var theManager = USManager.GetInstance(this.Dispatcher);
					if (theManager.GetCurrentProbe()==null)
					{
						return;
					}
					if (examinationCombobox == null)
					{
						return;
					}
					// "0" is used as the examination name only when the combobox has no selection.
					var examination = "0";
					if (examinationCombobox != null && examinationCombobox.SelectedItem != null)
					{
						// The probe's own default examination overrides the combobox entry. The
						// entry is used again only when that default is empty, and the try keeps a
						// bad SelectedIndex from escaping.
						examination = examinations[examinationCombobox.SelectedIndex].examinationName;
						examination = theManager.GetCurrentProbe().DefaultExamination(null);
						if (examination == "")
						{
							try
							{
								examination = examinations[examinationCombobox.SelectedIndex].examinationName;
							}
							catch (Exception ex)
							{
								USLog.LogInfo(ex.ToString());
							}
						}
						if (examination == "")
						{
							USLog.LogInfo("examination:" + examination);
							return;
						}
					}
					// For a USDTColorExProbe the inner probe's type is used. The selection handler
					// does the same, so both read and write the same node of the tree.
					var probeType = theManager.GetCurrentProbe().TransducerMark();
					if (theManager.GetCurrentProbe() is USDTColorExProbe)
					{
						probeType = ((USDTColorExProbe)theManager.GetCurrentProbe()).currentProbe.probeType;
					}
					// The save mode is keyed by the enum's integer value as a string, for example
					// "3".
					var mode = ((int)USExamUSManager.GetInstance().ExaminationSaveMode).ToString();
					// In save mode "3" the listed colour, steer and compound keys are neither
					// stored nor written to the file.
					if (mode == "3"&& new []{ "ENH_COMPOUND"
							, "COLOR_BC_FOCUS_POS"
							, "COLOR_BC_START_POINT"
							, "COLOR_BC_VOLUME"
							, "COLOR_BC_LINE_START"
							, "COLOR_BC_LINE_END"
							, "COLOR_BC_STEER_INDEX"
							, "COLOR_BD_STEER_INDEX"
							, "COLOR_BD_FOCUS_POS"
							, "COLOR_BD_START_POINT"
							, "COLOR_BD_VOLUME_INDEX"
							, "COLOR_BD_LINE_POS"
							, "COLOR_BD_ANGLE"}.Contains(key))
					{
						return;
					}
					else
					{
						// The probe type goes through ConvertExaminationProbeType first, the same
						// conversion the selection handler uses when it reads the tree.
						SetValue(USExamUSManager.GetInstance().ConvertExaminationProbeType(probeType), ((int)USExamUSManager.GetInstance().ExaminationSaveMode).ToString(), examination, key, value);
					}
					
					// The whole tree is serialized and the file rewritten after each stored
					// change. The relative name resolves against the process's current directory.
					WriteNewFile("customexamination.json",
									CustomExaminationsParams.ToString());
				}
				catch(Exception ex)
				{
					USLog.LogInfo(ex.ToString());
				}
			}));
		}
		/// <summary>
		/// Replaces a file with the UTF-8 bytes of Message under SaveFilelock. Encoding.GetBytes
		/// never includes the preamble, so the file holds no byte-order mark even though the
		/// encoder is created with it enabled.
		/// </summary>
		public static void WriteNewFile(string FileName, string Message)
		{
			lock (SaveFilelock)
			{
				if (File.Exists(FileName))
				{
					File.Delete(FileName);
				}
				using (System.IO.FileStream fs = File.Create(FileName))
				{
					Byte[] title = new System.Text.UTF8Encoding(true).GetBytes(Message);
					fs.Write(title, 0, title.Length);
				}
			}
		}
		/// <summary>
		/// Stores value as a string under tree[probe][mode][examination][key], replacing an
		/// existing key or adding a new one. For example, probe P, mode "0", examination "thyroid"
		/// and key K with value "120" leaves tree["P"]["0"]["thyroid"]["K"] == "120". If any of the
		/// three levels is missing, nothing is added and the tree stays unchanged. A cast failure
		/// is logged rather than thrown.
		/// </summary>
		public void SetValue(string probe,string mode,string examination,string key,string value)
		{
			try {
				lock (mylock)
				{
					if (CustomExaminationsParams.ContainsKey(probe) && ((Newtonsoft.Json.Linq.JObject)CustomExaminationsParams.SelectToken(probe)).ContainsKey(mode) && ((Newtonsoft.Json.Linq.JObject)CustomExaminationsParams.SelectToken(probe).SelectToken(mode)).ContainsKey(examination))
					{
						if (((Newtonsoft.Json.Linq.JObject)CustomExaminationsParams.SelectToken(probe).SelectToken(mode).SelectToken(examination)).ContainsKey(key))
						{
							CustomExaminationsParams.SelectToken(probe).SelectToken(mode).SelectToken(examination)[key]
								= value;
						}
						else
						{
							((Newtonsoft.Json.Linq.JObject)CustomExaminationsParams.SelectToken(probe).SelectToken(mode).SelectToken(examination)).Add(new Newtonsoft.Json.Linq.JProperty(key, value));
						}
					}
				}
			}
			catch (Exception ex)
			{
				USLog.LogInfo(ex.ToString());
			}
		}

		/// <summary>
		/// Runs on a background thread. Biopsy data loads first, then the probe list, the observer
		/// and the parameter callback are registered, and then both parameter trees are loaded.
		/// ScanProbe comes last, so the trees exist before scanning starts.
		/// </summary>
		private void InitUSManager()
		{
			ZalteTro_CS.Model.Biopsy.LoadBiopsy();
			var manager = USManager.GetInstance(this.Dispatcher);
			manager.SupportProbes(supportProbes);
			manager.RegisteObserver(this);
			manager.SetsaveDriverParameters(ExaminationModeParameters);
			CustomExaminationsParams = USExamUSManager.GetInstance().LoadCustomParameters(USExamUSManager.GetInstance().ExaminationSaveMode);
			DefaultExaminationsParams = USExamUSManager.GetInstance().LoadDefaultParameters();
			manager.ScanProbe(true);
		}

		/// <summary>
		/// Steps back one frame; at index 0 it does nothing. The replay position for export follows
		/// the frame now shown.
		/// </summary>
		private void GetLastImage()
		{
			if (currentIndex > 0)
			{
				playImage(currentIndex - 1, 0);
				currentIndex--;
				currentsavevideoindex = currentIndex;
			}
		}
		/// <summary>
		/// Shows frame index in the viewer with the given state and then restores that frame's own
		/// marks. Each frame therefore keeps its measurements. An index outside sImages throws.
		/// </summary>
		private void playImage(int index, int state)
		{
			USImage rawImage = sImages[index];
			USViewer.GetCurrentViewer().UpdateCount(index, sImages.Count);
			USViewer.GetCurrentViewer().UpdateState(state);
			USViewer.GetCurrentViewer().SetRawImage(rawImage.RawImage);
			USMarkGroup tempMarks = sImages[index].TheMarks;
			USViewer.GetCurrentViewer().PutMarks(tempMarks);
		}
		/// <summary>
		/// Steps forward one frame. At the last frame it does nothing; for example, with 5 frames
		/// and currentIndex 4 the test 4 &lt; 4 fails.
		/// </summary>
		private void GetNextImage()
		{
			if (currentIndex < sImages.Count - 1)
			{
				playImage(currentIndex + 1, 0);
				currentIndex++;
				currentsavevideoindex = currentIndex;
			}
		}
		#region Callback function

		/// <summary>
		/// Resets the capability flags and refills the examination combobox, then refreshes the
		/// buttons. It applies the chosen examination by calling the selection handler directly,
		/// then sizes the scan converters and builds them on a background thread. A null probe
		/// clears the SSID label and hides the combobox.
		/// </summary>
		public void OnProbeFound(USProbe probe)
		{
            issetProbeExam = false;
			isColorProbe = false;
			isEnhanceProbe = false;
			int examIndex = 0;
			if (probe != null)
			{
				labelSSID.Content = probe.probeSSID;
				if (probe.IsColorProbe())
				{
					isColorProbe = true;
				}
				if (probe.IsEnhanceProbe())
				{
					isEnhanceProbe = true;
				}
				// USViewer.isKey is static, so it follows the most recently found probe across all
				// viewers.
				if (probe.IsKeyProbe())
				{
					USViewer.isKey = true;
				}
				else
				{
					USViewer.isKey = false;
				}
				examinations = probe.supportedExaminations;
				var probeType = probe.TransducerMark();
				// The list from supportedExaminations is replaced straight away by the manager's
				// version, which carries the stored settings; a probe without enhancement keeps its
				// own list, as the manager gives none for it.
				examinations = USExamUSManager.GetInstance().MakeExaminationSettings(probe, probeType) ?? examinations;
				if (examinations.Count>0)
				{
					isExistExamination = true;
					issetProbeExam = false;
					examinationCombobox.Items.Clear();
					examinationCombobox.Visibility = Visibility.Visible;
					// The probe's default examination picks the initial entry. If no name matches,
					// examIndex stays 0 and the first examination is used.
					var currentExam = probe.DefaultExamination(probe.TransducerMark());
					int i = 0;
					foreach (var exam in examinations)
					{
						if (currentExam.Equals(examinations[i].examinationName))
						{
							examIndex = i;
						}
						var exam0 = exam.examinationName;
						// Known names map to localized text. Any other name is shown as it is.
						switch (exam.examinationName)
						{
							case "thyroid":
								exam0 = ZalteTro_CS.Properties.Resources.Thyroid;
								break;
							case "smallParts":
								exam0 = ZalteTro_CS.Properties.Resources.Smallparts;
								break;
							case "pediatrics":
								exam0 = ZalteTro_CS.Properties.Resources.Pediatrics;
								break;
							case "vascular":
								exam0 = ZalteTro_CS.Properties.Resources.Vascular;
								break;
							case "carotid":
								exam0 = ZalteTro_CS.Properties.Resources.Carotid;
								break;
							case "breast":
								exam0 = ZalteTro_CS.Properties.Resources.Breast;
								break;
							case "msk":
								exam0 = ZalteTro_CS.Properties.Resources.Msk;
								break;
							case "abdomen":
								exam0 = ZalteTro_CS.Properties.Resources.Abdomen;
								break;
							case "gynecology":
								exam0 = ZalteTro_CS.Properties.Resources.Gynecology;
								break;
							case "obstetric":
								exam0 = ZalteTro_CS.Properties.Resources.Obstertric;
								break;
							case "cardiac":
								exam0 = ZalteTro_CS.Properties.Resources.Cardiac;
								break;
							case "urology":
								exam0 = ZalteTro_CS.Properties.Resources.Urology;
								break;
							case "kidney":
								exam0 = ZalteTro_CS.Properties.Resources.Kidney;
								break;
						}
						
				  	// Items are added in the same order as examinations, which keeps SelectedIndex
				  	// aligned with the list.
				  	Label ees = new Label() { Content = exam0, Foreground = System.Windows.Media.Brushes.White, Background = System.Windows.Media.Brushes.Transparent };
				  	issetProbeExam = false;
				  	examinationCombobox.Items.Add(ees);
						i++;
					}
				}
				else
				{
					isExistExamination = false;
			  	examinationCombobox.Items.Clear();
			  	examinationCombobox.Visibility = Visibility.Hidden;
				}
			}
			else
			{
				labelSSID.Content = "";
				issetProbeExam = false;
				examinationCombobox.Items.Clear();
				examinationCombobox.Visibility = Visibility.Hidden;
			}
			UpdateButtonsState();
			issetProbeExam = false;
			// The handler is also called directly with null arguments. It reads only its sender,
			// so the examination is applied even when setting SelectedIndex leaves the index
			// unchanged.
			examinationCombobox.SelectedIndex = examIndex;
			examinationListview_SelectionChanged(examinationCombobox, null);
			if (probe != null)
			{
				// The general converter targets the view minus 8 pixels of width at full height.
				// The BM converter uses the same width at three fifths of the height; for example,
				// an 800 by 600 view gives 792 by 600 and 792 by 360.
				USDSCor dscCor0 = USDSCor.GetInstance("GeneralViewerDSCor");
				double destWidth = (viewContainer.ActualWidth - 2 * 4);
				double destHeight = (viewContainer.ActualHeight);
				dscCor0.SetDestSize((int)destWidth, (int)destHeight);
				USDSCor dscCor1 = USDSCor.GetInstance("BM_DSC");
				destWidth = (viewContainer.ActualWidth - 2* 4);
				destHeight = (viewContainer.ActualHeight * 3 / 5);
				dscCor1.SetDestSize((int)destWidth, (int)destHeight);
				// The converter setup runs off the UI thread with the probe as its argument.
				Thread tt = new Thread(new ParameterizedThreadStart(InitDscT)) { IsBackground = true };
				tt.Start(probe);
			}
		}

		/// <summary>
		/// Builds the scan converters for the probe's default zoom and then for zoom levels 0
		/// through 3 on both converters. The depth button cycles through the same four levels. Any
		/// exception ends the thread without a log entry.
		/// </summary>
		private void InitDscT(object obj)
		{
			try
			{
				USProbe theProbe = (USProbe)obj;
				USDSCor dscCor0 = USDSCor.GetInstance("GeneralViewerDSCor");
				USDSCor dscCor1 = USDSCor.GetInstance("BM_DSC");
				int zoom = theProbe.GetDefaultZoom();

				dscCor0.ResetCurrentDSConverter(theProbe, zoom);
				dscCor1.ResetCurrentDSConverter(theProbe, zoom);
				for (int i = 0; i < 4; i++)
				{
					dscCor0.ResetCurrentDSConverter(theProbe, i);
				}
				for (int i = 0; i < 4; i++)
				{
					dscCor1.ResetCurrentDSConverter(theProbe, i);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Freeze is enabled only while connected. Disconnecting also clears isLive and hides the
		/// combobox before the buttons are refreshed.
		/// </summary>
		public void OnProbeConnection(bool conn)
		{
			isProbeConncet = conn;
			if (conn) {
				btnFreeze.IsEnabled = true;
				if (examinations != null && examinations.Count>0)
				{
					examinationCombobox.Visibility = Visibility.Visible;
				}
			} 
			else {
				btnFreeze.IsEnabled = false;
				isLive = false;
				examinationCombobox.Visibility = Visibility.Hidden;
			}

			UpdateButtonsState();
		}

		
		

		/// <summary>
		/// Closes open panels first. If live starts during a video export, it waits one second on
		/// the calling thread and toggles live off again, returning with all state unchanged, so
		/// the export keeps its frozen frames.
		/// </summary>
		public void OnProbeLive(bool live)
		{
			Content_MouseDown(null, null);
            if (live && isVideoRecording)
			{
				USDriver theDriver = USManager.GetInstance(this.Dispatcher).GetCurrentDriver();

				Thread.Sleep(1000);

				if (theDriver != null)
				{
					theDriver.ToggleLive();
				}
				return;
			}
			// The static USViewer.IsLive and the local flag are kept equal here. LiveState and
			// Release read the static one.
			USViewer.IsLive = isLive = live;
			if (isCineLoop)
			{
				isCineLoop = false;
				timer.Stop();
			}
			this.BiopsyStackpanel.Visibility = System.Windows.Visibility.Hidden;
			// The examination can be changed only while live.
			examinationCombobox.IsEnabled = live;
			// Going live discards the previous frames and their marks, resets the BM generator
			// when in BM, and saves preferences. Freezing puts the viewer into state 0 and forces
			// a garbage collection.
			if (live) {
				USViewer.GetCurrentViewer().RemoveAllMark();
				sImages.Clear();
				USViewer.GetCurrentViewer().UpdateState(1);
				DisableAllbuttons();
				if (isBM)
				{
					BMGenerator.GetInstance().Reset();
				}
				USPreferences.GetInstance().Save();
			}
			else {
				USViewer.GetCurrentViewer().UpdateState(0);
				GC.Collect();
			}

			IsEnableColorProbeBtn(live);
			UpdateButtonsState();
		}
		
		/// <summary>
		/// For key probes the menu index is stored in USViewer.keyIndex, which all viewers share.
		/// </summary>
		public void OnProbeMenu(int menuIndex)
		{
			if (USManager.GetInstance(this.Dispatcher).GetCurrentProbe().IsKeyProbe())
			{
				USViewer.isKey = true;
				USViewer.keyIndex = menuIndex;
			}
		}
		/// <summary>
		/// Rebuilds the examination list from the probe's supportedExaminations without the
		/// manager's settings, reapplies the default examination and resizes the converters. Unlike
		/// OnProbeFound, it leaves the capability flags and button states as they are.
		/// </summary>
		public void OnRefreshProbe(int probeindex)
        {
            var probe = USManager.GetInstance(this.Dispatcher).GetCurrentProbe();
            if (probe == null) return;
            examinations = probe.supportedExaminations;
            if (examinations.Count > 0)
            {
                isExistExamination = true;
                issetProbeExam = false;
                examinationCombobox.Items.Clear();
                examinationCombobox.Visibility = Visibility.Visible;
                var currentExam = probe.DefaultExamination(probe.TransducerMark());
                int examIndex = 0;
                int i = 0;
                foreach (var exam in examinations)
                {
                    if (currentExam.Equals(examinations[i].examinationName))
                    {
                        examIndex = i;
                    }
                    var exam0 = exam.examinationName;
                    switch (exam.examinationName)
                    {
                        case "thyroid":
                            exam0 = ZalteTro_CS.Properties.Resources.Thyroid;
                            break;
                        case "smallParts":
                            exam0 = ZalteTro_CS.Properties.Resources.Smallparts;
                            break;
                        case "pediatrics":
                            exam0 = ZalteTro_CS.Properties.Resources.Pediatrics;
                            break;
                        case "vascular":
                            exam0 = ZalteTro_CS.Properties.Resources.Vascular;
                            break;
                        case "carotid":
                            exam0 = ZalteTro_CS.Properties.Resources.Carotid;
                            break;
                        case "breast":
                            exam0 = ZalteTro_CS.Properties.Resources.Breast;
                            break;
                        case "msk":
                            exam0 = ZalteTro_CS.Properties.Resources.Msk;
                            break;
                        case "abdomen":
                            exam0 = ZalteTro_CS.Properties.Resources.Abdomen;
                            break;
                        case "gynecology":
                            exam0 = ZalteTro_CS.Properties.Resources.Gynecology;
                            break;
                        case "obstetric":
                            exam0 = ZalteTro_CS.Properties.Resources.Obstertric;
                            break;
                        case "cardiac":
                            exam0 = ZalteTro_CS.Properties.Resources.Cardiac;
                            break;
                        case "urology":
                            exam0 = ZalteTro_CS.Properties.Resources.Urology;
                            break;
                        case "kidney":
                            exam0 = ZalteTro_CS.Properties.Resources.Kidney;
                            break;
                    }

                    Label ees = new Label() { Content = exam0, Foreground = System.Windows.Media.Brushes.White, Background = System.Windows.Media.Brushes.Transparent };
                    issetProbeExam = false;
                    examinationCombobox.Items.Add(ees);
                    i++;
                }

                // Setting the index and calling the handler directly applies the examination even
                // when the index did not change.
                issetProbeExam = false;
                examinationCombobox.SelectedIndex = examIndex;
                examinationListview_SelectionChanged(examinationCombobox, null);
            }
            else
            {
                isExistExamination = false;
                issetProbeExam = false;
                examinationCombobox.Items.Clear();
                examinationCombobox.Visibility = Visibility.Hidden;
            }
            if (probe != null)
            {
                USDSCor dscCor0 = USDSCor.GetInstance("GeneralViewerDSCor");
                double destWidth = (viewContainer.ActualWidth - 2 * 4);
                double destHeight = (viewContainer.ActualHeight);
                dscCor0.SetDestSize((int)destWidth, (int)destHeight);
                USDSCor dscCor1 = USDSCor.GetInstance("BM_DSC");
                destWidth = (viewContainer.ActualWidth - 2 * 4);
                destHeight = (viewContainer.ActualHeight * 3 / 5);
                dscCor1.SetDestSize((int)destWidth, (int)destHeight);
                Thread tt = new Thread(new ParameterizedThreadStart(InitDscT)) { IsBackground = true };
                tt.Start(probe);
            }
        }

		/// <summary>
		/// Stops any replay, then runs the rest synchronously on the UI thread, so the caller waits
		/// until the frame is shown. The first matching test chooses the viewer and sets the mode
		/// flags.
		/// </summary>
		public void OnImageCaptured(USRawImage rawImage)
		{
			currentImage = new USImage(rawImage);

			if (isCineLoop)
			{
				isCineLoop = false;
				timer.Stop();
			}
			this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => {
				if (rawImage == null)
				{
					return;
				}

				// The BM branches leave currentMode, isColor and isLinear as they were.
				if (rawImage.IsBMImage() && rawImage.probeCap.IsKeyProbe())
				{
					isPW = false;
					isBM = true;
					USViewer.switchViewer(this.viewContainer, USKBMViewer.GetInstance());
					currentViewer = USKBMViewer.GetInstance();
				}
				else if (rawImage.IsBMImage())
				{
					isPW = false;
					isBM = true;
					USViewer.switchViewer(this.viewContainer, USBMViewer.GetInstance());
					currentViewer = USBMViewer.GetInstance();
				}
				else
				{
					if (rawImage.probeCap.IsLinearProbe())
					{
						isLinear = true;
					}
					else
					{
						isLinear = false;
					}
					// PWEx frames also go to the audio player and set mode 7. The plain PW branch
					// below feeds the audio player but leaves currentMode unchanged.
					if (rawImage.IsPWExImage())
					{
						isPW = true;
						isColor = false;
						USViewer.switchViewer(this.viewContainer, USPWExViewer.GetInstance());
						PWAudioPlayer.GetInstance().EnablePlayer(true);
						PWAudioPlayer.GetInstance().PutPWImage((USPWExImage)rawImage);
						currentViewer = USPWExViewer.GetInstance();
						currentMode = 7;
					}
					else if (rawImage.IsColorImage() || rawImage.IsPowerImage())
					{
						isColor = true;
						isPW = false;
						USViewer.switchViewer(this.viewContainer, USColorViewer.GetInstance());
						currentViewer = USColorViewer.GetInstance();
						// Colour frames set mode 5 and power frames set mode 6, as in the ColorEx
						// branch below.
						if (rawImage.IsColorImage())
						{
							currentMode = 5;
						}
						else
						{
							currentMode = 6;
						}
					}
					else if (rawImage.IsPWImage())
					{
						isPW = true;
						isColor = false;
						PWAudioPlayer.GetInstance().EnablePlayer(true);
						PWAudioPlayer.GetInstance().PutPWImage((USPWImage)rawImage);
						USViewer.switchViewer(this.viewContainer, USPWViewer.GetInstance());
						currentViewer = USPWViewer.GetInstance();
					}
					else if (rawImage.IsColorExImage() || rawImage.IsPowerExImage())
					{
						isColor = true;
						isPW = false;
						USViewer.switchViewer(this.viewContainer, USColorExViewer.GetInstance());
						currentViewer = USColorExViewer.GetInstance();
						if (rawImage.IsColorExImage())
						{
							currentMode = 5;
						}
						else
						{
							currentMode = 6;
						}
					}
					else if (rawImage.IsEnhanceImage() && rawImage.probeCap.IsKeyProbe())
					{
						isColor = false;
						isPW = false;
						isBM = false;
						USViewer.switchViewer(this.viewContainer, USKEnhanceViewer.GetInstance());
						currentViewer = USKEnhanceViewer.GetInstance();
						currentMode = 0;
					}
					else if (rawImage.IsEnhanceImage())
					{
						isColor = false;
						isPW = false;
						isBM = false;
						USViewer.switchViewer(this.viewContainer, USEnhanceViewer.GetInstance());
						currentViewer = USEnhanceViewer.GetInstance();
						currentMode = 0;
					}
					else
					{
						isColor = false;
						isPW = false;
						isBM = false;
						USViewer.switchViewer(this.viewContainer, USGeneralView.GetInstance());
						currentViewer = USGeneralView.GetInstance();
						currentMode = 0;
					}
				}
				// The frame is appended and the oldest is dropped once the count exceeds
				// ImageMaxAmount. With a limit of 100, the 101st frame leaves 100 frames, with
				// currentIndex at 99.
				if (USViewer.GetCurrentViewer() != null)
				{
					USImage sImage1 = new USImage(rawImage);
					sImages.Add(sImage1);
					if (sImages.Count > Preset.GetInstance().ImageMaxAmount)
					{
						sImages.RemoveAt(0);
					}
					if (sImages.Count <= 0)
						return;
					currentIndex = sImages.Count - 1;
					currentsavevideoindex = currentIndex;
					USViewer.GetCurrentViewer().UpdateCount(currentIndex, sImages.Count);
					USViewer.GetCurrentViewer().SetRawImage(rawImage);
				}
				//回传OnImageReceived
				if (WirelessUSGCallbackManager.GetInstance().EnableOnImageReceived)
				{
					// The rendered image is one pixel larger than the view in each dimension.
					RenderTargetBitmap rtbBtmap = new RenderTargetBitmap((int)viewContainer.ActualWidth + 1, (int)viewContainer.ActualHeight + 1, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
					rtbBtmap.Render(viewContainer);
					WirelessUSGCallbackManager.GetInstance().OnImageReceived(rtbBtmap);
				}


				// Runs after the flags above, so the buttons reflect the kind of frame just shown.
				UpdateButtonsState();

			}));
		}
		#endregion

		#region Buttonclicks
		/// <summary>
		/// One timer reference is shared by cine replay and video export, and each start replaces
		/// it. Freeze and ToggleLive stop whichever timer is running.
		/// </summary>
		DispatcherTimer timer;
		/// <summary>
		/// Each 100 ms tick shows currentIndex and then advances. After the last frame, the timer
		/// stops and the index steps back onto that frame. With 3 frames starting at 0, the ticks
		/// show 0, 1 and 2; the index then reaches 3, replay stops and the index returns to 2.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			playImage(currentIndex);
			currentIndex++;
			if (currentIndex > sImages.Count - 1)
			{

				USViewer.GetCurrentViewer().UpdateState(0);
				timer.Stop();
				isCineLoop = false;
				UpdateButtonsState();
				currentIndex--;
				return;
			}
			
		}
		/// <summary>
		/// The current view is saved as a JPEG named by the time to the second. Two saves in the
		/// same second reuse the same path, and the second replaces the first.
		/// </summary>
		private void DrawToBitmap()
		{
			// Images go under the application base, in a folder joined with Preset.DefaultPath.
			// The folder is created on first use.
			string workingDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\" + "WirelessUSG\\" + Preset.DefaultPath;

			if (!Directory.Exists(workingDirectory))
			{
				Directory.CreateDirectory(workingDirectory);
			}
			// The file name carries the local time formatted as yyyy-MM-dd-HH-mm-ss.
			string realPath = workingDirectory + "\\" + "WirelessUSG" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg";
			using (System.IO.FileStream fs = new System.IO.FileStream(realPath, FileMode.Create, FileAccess.Write))
			{

				RenderTargetBitmap rtbBtmap = new RenderTargetBitmap((int)viewContainer.ActualWidth + 1, (int)viewContainer.ActualHeight + 1, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
				rtbBtmap.Render(viewContainer);
				JpegBitmapEncoder encoder = new JpegBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(rtbBtmap));
				encoder.Save(fs);
			}
			// The callback receives the path prefixed with "ImagePath:" together with the patient
			// JSON.
			WirelessUSGCallbackManager.GetInstance().OnSaveImage("ImagePath:" + realPath, Patient.GetInstance().GetPatientJson());
		}

		/// <summary>
		/// Shows CoverImage with a snapshot of the view. The last export tick hides it again.
		/// </summary>
		private void CoverviewContainer()
		{
			RenderTargetBitmap rtbBtmap = new RenderTargetBitmap((int)viewContainer.ActualWidth + 1, (int)viewContainer.ActualHeight + 1, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
			rtbBtmap.Render(viewContainer);
			CoverImage.Source = rtbBtmap;
			CoverImage.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Renders the view at the size rounded down to a multiple of 4, which is the frame size
		/// given to the video maker, converts it to a System.Drawing bitmap and appends it to the
		/// video.
		/// </summary>
		private void SaveVideoImage(int index)
		{
			RenderTargetBitmap rtbBtmap = new RenderTargetBitmap((int)viewContainer.ActualWidth / 4 * 4, (int)viewContainer.ActualHeight / 4 * 4, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
			rtbBtmap.Render(viewContainer);
			JpegBitmapEncoder encoder = new JpegBitmapEncoder();
			Bitmap bm = new Bitmap(tools.ImageConverter.ImageSourceToBitmap(tools.ImageConverter.ConvertRenderTargetBitmapToBitmapImage(rtbBtmap)));

			ImageCaptured(bm);
		}
		/// <summary>
		/// Starts the export timer at 10 ms per tick. isVideoRecording blocks a second start while
		/// an export is running.
		/// </summary>
		private void SaveVideo()
		{
			if (!isVideoRecording)
			{
				DisableAllbuttons();
				UpdateButtonsState();
				timer = new DispatcherTimer();
				timer.Interval = TimeSpan.FromMilliseconds(10);
				timer.Tick += SaveVideo_Tick;
				timer.Start();
				isVideoRecording = true;
				UpdateButtonsState();
			}
		}
		/// <summary>
		/// Each tick grabs the frame the previous tick put on screen, then shows the next one. With
		/// 3 frames, the ticks report 0, 33, 66 and 100 percent: tick 1 shows frame 0, ticks 2 and
		/// 3 grab frames 0 and 1 and show 1 and 2, and tick 4 grabs frame 2 twice and finishes.
		/// Save Video is enabled only when frames exist, so the count is never 0 here.
		/// </summary>
		private void SaveVideo_Tick(object sender, EventArgs e)
		{
			SaveVideoProgress.Text = (100 * SaveVideoIndex / sImages.Count).ToString() + "%";
			if (SaveVideoIndex != 0)
				SaveVideoImage(SaveVideoIndex);
			if (SaveVideoIndex >= sImages.Count)
			{
				SaveVideoImage(SaveVideoIndex);
				SaveVideoIndex = 0;
				timer.Stop();
				isCineLoop = false;
				UpdateButtonsState();
				string workingDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
				if (!Directory.Exists(workingDirectory))
				{
					Directory.CreateDirectory(workingDirectory);
				}
				SaveVideoProgress.Text = "100%";
				SaveVideoProgress.Close();
				// The export is finished: the video is closed, the callback gets the source path,
				// and the view returns to the frame that was shown before the export.
				silenceVideoFileMaker.Close(true);
				WirelessUSGCallbackManager.GetInstance().OnSaveVideo("OnSaveVideo:" + SourceVideo, Patient.GetInstance().GetPatientJson());
				isVideoRecording = false;
				UpdateButtonsState();
				playImage(currentsavevideoindex, 0);
				CoverImage.Visibility = Visibility.Hidden;
			}
			else
			{
				playImage(SaveVideoIndex);
				SaveVideoIndex++;

			}
		}
		private void ImageCaptured(System.Drawing.Bitmap bm)
		{
			silenceVideoFileMaker.AddVideoFrame(bm);
		}
		/// <summary>
		/// Runs cmd.exe without a window in the DefaultPath folder and writes an ffmpeg command
		/// there. The command assembles image1.jpg, image2.jpg and so on at 10 frames per second
		/// into an MP4 named by the time. It waits at most three seconds, then records the source
		/// and Pictures-folder target paths.
		/// </summary>
		private void SetVideo()
		{
			string filename = "WirelessUSG" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
			string workingDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\" + Preset.DefaultPath;
			using (System.Diagnostics.Process pro = new Process())
			{
				pro.StartInfo.FileName = "cmd.exe";
				//进程设定是否使用此进程执行，设为false可以使用外面的程序调用此进程
				pro.StartInfo.UseShellExecute = false;
				//进程参数输出(不设置一下是会报错)
				pro.StartInfo.RedirectStandardInput = true;
				pro.StartInfo.RedirectStandardOutput = true;
				pro.StartInfo.RedirectStandardError = true;
				//进程隐藏不显示
				pro.StartInfo.CreateNoWindow = true;
				//进程启动
				pro.Start();
				string cmdStr = "cd \"" + workingDirectory + "\"";
				string[] Filter = Directory.GetFiles(workingDirectory, "*.jpg", SearchOption.AllDirectories);
				pro.StandardInput.WriteLine(cmdStr);
				pro.StandardInput.WriteLine("ffmpeg -f image2 -r 10 -i image%d.jpg -vcodec libx264 -b 200k " + filename + ".mp4");
				pro.StandardInput.AutoFlush = true;
				pro.WaitForExit(3000);
				pro.Close();
			}
			SourceVideo = workingDirectory + filename + ".mp4";
			TargetVideo = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\WirelessUSG\\" + filename + ".mp4";
		}

		/// <summary>
		/// Shows a frame in replay state 2, used by replay and export, and restores that frame's
		/// marks.
		/// </summary>
		private void playImage(int index)
		{
			USImage rawImage = sImages[index];
			USViewer.GetCurrentViewer().UpdateCount(index, sImages.Count);
			USViewer.GetCurrentViewer().SetRawImage(rawImage.RawImage);
			USViewer.GetCurrentViewer().UpdateState(2);
			USMarkGroup tempMarks = sImages[index].TheMarks;
			USViewer.GetCurrentViewer().PutMarks(tempMarks);
		}
		/// <summary>
		/// Next frame to show during a video export. The final export tick resets it to 0.
		/// </summary>
		int SaveVideoIndex = 0;


		#endregion

		#region Buttonclicks

		/// <summary>
		/// Reference X that Content_MouseUp subtracts to measure a mouse swipe.
		/// </summary>
		private double x;

		/// <summary>
		/// Collapses the gain drawer and closes every popup panel. It reads neither argument, so
		/// OnProbeLive and the combobox can call it with nulls.
		/// </summary>
		private void Content_MouseDown(object sender, MouseButtonEventArgs e)
		{
			gridDrawer.Width = 15;
			btnDrawer.Visibility = Visibility.Visible;
			HideSliders();
			measStackpanel.Visibility = Visibility.Hidden;
			measNoObstetricsGrid.Visibility = Visibility.Hidden;
			measPWGrid.Visibility = Visibility.Hidden;
			ChangeViewerStackpanel.Visibility = Visibility.Hidden;
			BiopsyStackpanel.Visibility = Visibility.Hidden;
			imageSwitch.Source = new BitmapImage(new Uri("/WirelessUSG;component/Resource/panel_in.png", UriKind.Relative));
		}
		/// <summary>
		/// Only a captured mouse counts. Moving more than 10 pixels right goes back a frame, and
		/// more than 10 pixels left goes forward; for example, x = 200 and a release at 230 gives
		/// +30 and the previous frame.
		/// </summary>
		private void Content_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (IsMouseCaptured)
			{
				double new_x = e.GetPosition(this).X - x;
				if (new_x > 10 && imageIndex > 0)
				{
					imageIndex--;
					playImage(imageIndex);
				}
				if (new_x < -10 && imageIndex < rawImages.Count - 1)
				{
					imageIndex++;
					playImage(imageIndex);
				}
				ReleaseMouseCapture();
			}
		}

		private TouchPoint TouchPositionDown;
		private TouchPoint TouchPositionUp;

		private void Content_TouchDown(object sender, TouchEventArgs e)
		{
			(sender as FrameworkElement).CaptureTouch(e.TouchDevice);

			// Stored relative to viewContainer, the same element TouchUp measures against.
			TouchPositionDown = e.GetTouchPoint(viewContainer);
		}

		/// <summary>
		/// A horizontal move of more than 50 pixels is a swipe. Moving left goes to the next frame
		/// and moving right to the previous one, the same direction as the mouse handler. The
		/// vertical distance does not affect the result.
		/// </summary>
		private void Content_TouchUp(object sender, TouchEventArgs e)
		{
			(sender as FrameworkElement).CaptureTouch(e.TouchDevice);
			TouchPositionUp = e.GetTouchPoint(viewContainer);
			double subx = Math.Abs(TouchPositionUp.Position.X - TouchPositionDown.Position.X);
			double suby = Math.Abs(TouchPositionUp.Position.Y - TouchPositionDown.Position.Y);
			if (subx > 50)
			{
				if (TouchPositionUp.Position.X < TouchPositionDown.Position.X && imageIndex < rawImages.Count - 1)
				{
					imageIndex++;
					playImage(imageIndex);
				}
			}
			if (subx > 50)
			{
				if (TouchPositionUp.Position.X > TouchPositionDown.Position.X && imageIndex > 0)
				{
					imageIndex--;
					playImage(imageIndex);
				}
			}
		}

		/// <summary>
		/// Loads the eight slider values from the driver's gain bands 0 through 7 before opening
		/// the drawer. Each assignment that changes a value fires Slider_ValueChanged, which writes
		/// the same value back. The cast needs an enhance driver; UpdateButtonsState enables the
		/// drawer only for enhance probes while live.
		/// </summary>
		private void btnDrawer_Click(object sender, RoutedEventArgs e)
		{
			USEnhanceDriver driver = (USEnhanceDriver)USManager.GetInstance(null).GetCurrentDriver();
			Slider1.Value = driver.GetVGain(0);
			Slider2.Value = driver.GetVGain(1);
			Slider3.Value = driver.GetVGain(2);
			Slider4.Value = driver.GetVGain(3);
			Slider5.Value = driver.GetVGain(4);
			Slider6.Value = driver.GetVGain(5);
			Slider7.Value = driver.GetVGain(6);
			Slider8.Value = driver.GetVGain(7);
			btnDrawer.Visibility = Visibility.Hidden;
			gridDrawer.Width = 190;
			ShowSliders();
		}

		private void Grid_GotFocus(object sender, RoutedEventArgs e)
		{
			gridDrawer.Width = 15;
			btnDrawer.Visibility = Visibility.Visible;
			imageSwitch.Source = new BitmapImage(new Uri("Images/open.jpg", UriKind.Relative));
		}
			
		/// <summary>
		/// The reset button is hidden and shown together with the sliders.
		/// </summary>
		void HideSliders()
		{
			Slider1.Visibility = Visibility.Hidden;
			Slider2.Visibility = Visibility.Hidden;
			Slider3.Visibility = Visibility.Hidden;
			Slider4.Visibility = Visibility.Hidden;
			Slider5.Visibility = Visibility.Hidden;
			Slider6.Visibility = Visibility.Hidden;
			Slider7.Visibility = Visibility.Hidden;
			Slider8.Visibility = Visibility.Hidden;
			btnReset.Visibility= Visibility.Hidden;
		}

		void ShowSliders() {
			Slider1.Visibility = Visibility.Visible;
			Slider2.Visibility = Visibility.Visible;
			Slider3.Visibility = Visibility.Visible;
			Slider4.Visibility = Visibility.Visible;
			Slider5.Visibility = Visibility.Visible;
			Slider6.Visibility = Visibility.Visible;
			Slider7.Visibility = Visibility.Visible;
			Slider8.Visibility = Visibility.Visible;
			btnReset.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Sets all eight bands to 128. Each slider that changes fires Slider_ValueChanged, which
		/// sends 128 to its band.
		/// </summary>
		private void btnReset_Click(object sender, RoutedEventArgs e) {
			Slider1.Value= Slider2.Value= Slider3.Value= Slider4.Value= Slider5.Value
			= Slider6.Value = Slider7.Value = Slider8.Value = 128;
		}

		/// <summary>
		/// Dispatches the toolbar by button name. It first collapses the drawer and closes every
		/// panel except the one owned by the pressed button, so that button's case can still toggle
		/// its own panel.
		/// </summary>
		private void MainButton_Click(object sender, RoutedEventArgs e)
		{
			gridDrawer.Width = 15;
			btnDrawer.Visibility = Visibility.Visible;
			HideSliders();
			imageSwitch.Source = new BitmapImage(new Uri("/WirelessUSG;component/Resource/panel_in.png", UriKind.Relative));

			var button = (Button)sender;
			if (button.Name.ToString() != "btnB")
			{
				if (ChangeViewerStackpanel.Visibility == Visibility.Visible)
					ChangeViewerStackpanel.Visibility = Visibility.Hidden;
			}
			if (button.Name.ToString() != "btnMeas")
			{
				if (measStackpanel.Visibility == Visibility.Visible)
				{
					measStackpanel.Visibility = Visibility.Hidden;
				}
				if (measNoObstetricsGrid.IsVisible)
					measNoObstetricsGrid.Visibility = Visibility.Hidden;
				if (measPWGrid.IsVisible)
					measPWGrid.Visibility = Visibility.Hidden;
				if (measBM.IsVisible)
					measBM.Visibility = Visibility.Hidden;
			}
			if (button.Name.ToString() != "btnBiopsy")
				if (BiopsyStackpanel.Visibility == Visibility.Visible)
					BiopsyStackpanel.Visibility = Visibility.Hidden;
			switch (button.Name.ToString())
			{
				case "btnPositiveGain":
					break;
				case "btnNegativeGain":
					break;
				case "btnDepth":
					USDriver driver = USManager.GetInstance(null).GetCurrentDriver();
					// Steps depth down through four levels and wraps. Adding 4 before % keeps the
					// result non-negative: zoom 2 becomes 1, and zoom 0 becomes (−1 + 4) % 4 = 3.
					int zoom = (driver.GetZoom() - 1 + 4) % 4;
					driver.SetZoom(zoom);
					break;

				case "btnFocus":
					USViewer.StartShowInformation(true);
					USEnhanceDriver driver2 = (USEnhanceDriver)USManager.GetInstance(null).GetCurrentDriver();
					// Focus cycles 0, 1, 2, 3, 0.
					int pos = driver2.GetFocusPos();
					pos++;
					if (pos > 3) pos = 0;
					driver2.SetFocusPos(pos);
					break;

				case "btnDyn":
					USViewer.StartShowInformation(true);
					USEnhanceDriver driver3 = (USEnhanceDriver)USManager.GetInstance(null).GetCurrentDriver();
					// Dynamic range rises by 10 and wraps past 110 to 40: 100 becomes 110, and 110
					// becomes 40.
					int dyn = driver3.GetDynamicRange();
					dyn += 10;
					if (dyn > 110) dyn = 40;
					driver3.SetDynamicRange(dyn);
					break;

				case "btnHarmonic":
					USViewer.StartShowInformation(true);
					USEnhanceDriver driver4 = (USEnhanceDriver)USManager.GetInstance(null).GetCurrentDriver();
					if (driver4.GetHarmonic())
					{
						driver4.SetHarmonic(false);
					}
					else
						driver4.SetHarmonic(true);
					break;

				case "btnDenoise":
					USViewer.StartShowInformation(true);
					USEnhanceDriver driver5 = (USEnhanceDriver)USManager.GetInstance(null).GetCurrentDriver();
					// Enhancement level cycles from 0 to 4 and wraps to 0.
					int level = driver5.GetEnhanceLevel();
					level++;
					if (level > 4) level = 0;
					driver5.SetEnhanceLevel(level);
					break;

				case "btnB":
					// The colour, PDI and PW choices appear only for colour probes. Collapsed also
					// removes the space they take in the panel.
					if (isColorProbe)
					{
						btnColorViewer.Visibility = Visibility.Visible;
						btnPDIViewer.Visibility = Visibility.Visible;
						btnPWViewer.Visibility = Visibility.Visible;
					}
					else
					{
						btnColorViewer.Visibility = Visibility.Collapsed;
						btnPDIViewer.Visibility = Visibility.Collapsed;
						btnPWViewer.Visibility = Visibility.Collapsed;
					}
					if (ChangeViewerStackpanel.Visibility == System.Windows.Visibility.Hidden)
						ChangeViewerStackpanel.Visibility = System.Windows.Visibility.Visible;
					else
						ChangeViewerStackpanel.Visibility = System.Windows.Visibility.Hidden;
					break;
				case "btnBM":
					var driverBM = USManager.GetInstance(null).GetCurrentDriver();
					// The BM generator is reset and M-mode set only when the driver is not already
					// in M-mode. Marks and frame history are cleared either way.
					if ((driverBM != null) && (driverBM.GetMode() != ProbeMode.PM_MMODE))
					{
						BMGenerator.GetInstance().Reset();
						driverBM.SetMode(ProbeMode.PM_MMODE);
					}
					currentMode = 1;
					isBM = true;
					isColor = false;
					isPW = false;
					UpdateButtonsState();
					USViewer.GetCurrentViewer().RemoveAllMark();
					sImages.Clear();
					break;
				case "btnPatient":
					if (sImages.Count != 0)
					{
						// Renders one pixel smaller than the view in each dimension and copies the
						// encoded stream into ReportImageBytes before the modal patient dialog
						// opens.
						RenderTargetBitmap rtbBtmap = new RenderTargetBitmap((int)viewContainer.ActualWidth - 1, (int)viewContainer.ActualHeight - 1, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
						rtbBtmap.Render(viewContainer);
						var outputImage = tools.ImageConverter.ConvertRenderTargetBitmapToBitmapImage(rtbBtmap).StreamSource;
						outputImage.Position = 0;          //设置流的起始位置
						BinaryReader br = new BinaryReader(outputImage);
						byte[] bytes = br.ReadBytes((int)outputImage.Length); //根据流设置字节长度
						br.Close();
						ReportImageBytes = bytes;
						outputImage.Dispose();
					}

					PatientWindow1 pw = new PatientWindow1();
					pw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					pw.ShowDialog();
					break;
				case "btnFreeze":
					// Hides the biopsy guide buttons and stops any running replay or export timer
					// before toggling. The new live state comes back through OnProbeLive.
					Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
					Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
					if (timer != null && timer.IsEnabled)
					{
						timer.Stop();//暫停
					}
					USDriver theDriver = USManager.GetInstance(null).GetCurrentDriver();
					if (theDriver != null)
					{
						theDriver.ToggleLive();
					}
					break;
				case "btnPlay":
					if (!isCineLoop)
					{
						DisableAllbuttons();
						// Replay restarts from frame 0 when it is already at the last frame. Ticks
						// every 100 ms play about ten frames per second.
						if (currentIndex >= sImages.Count-1)
						{
							currentIndex = 0;
						}
						timer = new DispatcherTimer();
						timer.Interval = TimeSpan.FromMilliseconds(100);
						timer.Tick += timer_Tick;
						timer.Start();
						isCineLoop = true;
						UpdateButtonsState();
					}
					else
					{
						USViewer.GetCurrentViewer().UpdateState(0);
						// Each tick advances past the frame it shows, so the frame on screen is
						// currentIndex − 1. For example, after frame 2 is shown, currentIndex is 3
						// and the export return point becomes 2.
						currentsavevideoindex = currentIndex - 1;
						isCineLoop = false;
						timer.Stop();
						UpdateButtonsState();
					}
					break;

				case "btnDepthIncrease":
					USDriver driverDepthIncrease = USManager.GetInstance(null).GetCurrentDriver();
					if (driverDepthIncrease == null)
					{
						break;
					}

					driverDepthIncrease.IncZoom();
					break;

				case "btnDepthDecrease":

					USDriver driverDepthDecrease = USManager.GetInstance(null).GetCurrentDriver();
					if (driverDepthDecrease == null)
					{
						break;
					}

					driverDepthDecrease.DecZoom();
					break;

				case "btnMeas":
					// The measurement panel is chosen in order: PW grid for PW, BM grid for BM
					// viewers, the non-obstetric grid for 7 examinations or for 6 whose default is
					// not "obstetric", and otherwise the full obstetric panel. For example, a
					// probe with 6 examinations whose default is "obstetric" gets the full panel.
					USProbe probe = currentImage.RawImage.probeCap;
					if (probe == null)
					{
						break;
					}
					if (isPW)
					{
						if (measPWGrid.IsVisible)
							measPWGrid.Visibility = Visibility.Hidden;
						else
							measPWGrid.Visibility = Visibility.Visible;
					}
					else if (USViewer.GetCurrentViewer() is USBMViewer || USViewer.GetCurrentViewer() is USKBMViewer)
					{
						if (measBM.IsVisible)
						{
							measBM.Visibility = Visibility.Hidden;
						}
						else
						{
							measBM.Visibility = Visibility.Visible;
						}
					}
					else if (examinations != null && examinations.Count == 7 || (examinations != null && examinations.Count == 6 && !probe.DefaultExamination(probe.TransducerMark()).Equals("obstetric")))
					{
						if (measNoObstetricsGrid.IsVisible)
						{
							measNoObstetricsGrid.Visibility = Visibility.Hidden;
						}
						else
						{
							measNoObstetricsGrid.Visibility = Visibility.Visible;
						}
					}
					else
					{
						if (measStackpanel.IsVisible)
						{
							measStackpanel.Visibility = Visibility.Hidden;
						}
						else
						{
							measStackpanel.Visibility = Visibility.Visible;
						}
					}
					break;
				case "btnAnnotate":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}

					USAnnotate annotate = new USAnnotate();
					// The current frame's marks are put into the viewer first, so the new
					// annotation joins that frame's group.
					USMarkGroup tempMarks = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarks);
					USViewer.GetCurrentViewer().CreatMark(annotate);
					break;
				case "btnBiopsy":
					if (BiopsyStackpanel.Visibility == Visibility.Visible)
						BiopsyStackpanel.Visibility = Visibility.Hidden;
					else
						BiopsyStackpanel.Visibility = Visibility.Visible;
					break;
				case "btnClear":

					USViewer.GetCurrentViewer().RemoveAllMark();
					break;

				case "btnSave":
					// With frames present, a DICOM file is written from the rendered view together
					// with the current frame's raw image. The JPEG is written in either case.
					if (sImages.Count != 0)
					{
						RenderTargetBitmap rtbBtmap = new RenderTargetBitmap((int)viewContainer.ActualWidth - 1, (int)viewContainer.ActualHeight - 1, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
						rtbBtmap.Render(viewContainer);
						DcmConverter.SaveDICOM(tools.ImageConverter.ImageSourceToBitmap(tools.ImageConverter.ConvertRenderTargetBitmapToBitmapImage(rtbBtmap)), sImages[currentIndex].RawImage);
					}
					DrawToBitmap();
					break;
				case "btnSaveVideo":
					try{

					aviWriter = new ZalteTro_CS.tools.AVIWriter();
					// Frames are sized to a multiple of 4 at 10 frames per second, so the video
					// plays at the same rate as cine replay, however fast the 10 ms export ticks
					// run. Any failure during setup closes the progress window, shows the failure
					// message and leaves recording off.
					string workingDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase+"WirelessUSG\\" + Preset.DefaultPath;
					if (!Directory.Exists(workingDirectory))
					{
						Directory.CreateDirectory(workingDirectory);
					}
					string filename = "WirelessUSG" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
					SourceVideo = workingDirectory + "\\" + filename + ".mp4";
					silenceVideoFileMaker = new SilenceVideoFileMaker();
					silenceVideoFileMaker.Initialize(SourceVideo, VideoCodecType.MPEG4, (int)viewContainer.ActualWidth / 4 * 4, (int)viewContainer.ActualHeight / 4 * 4,10, VideoQuality.Highest);
					silenceVideoFileMaker.VideoQueueSize = 100000;
					SaveVideoProgress = new ZalteTro_CS.View.LoadingWin();
					SaveVideoProgress.Show();
					CoverviewContainer();
					SaveVideo();

					}
					catch (Exception)
					{
						if (SaveVideoProgress != null)
						{
							SaveVideoProgress.Close();
						}
						MessageBox.Show(ZalteTro_CS.Properties.Resources.SaveFailed);
						return;
				}
					break;
				case "btnBaseline":
					if (currentViewer is USPWExViewer)
					{
						// Baseline cycles 0 through 4 on whichever PW viewer is current; 4 becomes
						// 0.
						int baseLine = (USPWExViewer.GetInstance().GetBaseLine() + 1) % 5;
						USPWExViewer.GetInstance().SetBaseLine(baseLine);
					}
					if (currentViewer is USPWViewer)
					{
						int baseLine = (USPWViewer.GetInstance().GetBaseLine() + 1) % 5;
						USPWViewer.GetInstance().SetBaseLine(baseLine);
					}
					break;
				case "btnPreset":

					PresetWindow1 pr = new PresetWindow1();
					pr.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					pr.ShowDialog();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Each case creates the named measurement on the current frame's mark group. Calling
		/// MainButton_Click with a dummy btnMeas button then toggles the open measurement grid
		/// shut, and the obstetric panel is hidden explicitly in case the toggle opened or left it.
		/// </summary>
		private void MeasureButton_Click(object sender, RoutedEventArgs e)
		{
			var button = (Button)sender;
			switch (button.Name.ToString())
			{
				case "btnMeasureLength":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureLength length = new USMeasureLength();
					USMarkGroup tempMarks = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarks);
					USViewer.GetCurrentViewer().CreatMark(length);
					break;
				case "btnNoObstetricsMeasureLength":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureLength length1 = new USMeasureLength();
					USMarkGroup tempMarks1 = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarks1);
					USViewer.GetCurrentViewer().CreatMark(length1);
					break;
				case "btnMeasureAngle":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureAngle angle = new USMeasureAngle();
					USMarkGroup tempMarksAngle = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksAngle);
					USViewer.GetCurrentViewer().CreatMark(angle);
					break;
				case "btnNoObstetricsMeasureAngle":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureAngle angle1 = new USMeasureAngle();
					USMarkGroup tempMarksAngle1 = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksAngle1);
					USViewer.GetCurrentViewer().CreatMark(angle1);
					break;
				case "btnMeasureAreaCir":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}


					USMeasureArea area = new USMeasureArea();
					USMarkGroup tempMarksArea = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksArea);
					USViewer.GetCurrentViewer().CreatMark(area);
					break;
				case "btnNoObstetricsMeasureAreaCir":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}


					USMeasureArea area1 = new USMeasureArea();
					USMarkGroup tempMarksArea1 = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksArea1);
					USViewer.GetCurrentViewer().CreatMark(area1);
					break;
				case "btnMeasureTrace":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureTrace trace = new USMeasureTrace();
					USMarkGroup tempMarksTrace = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksTrace);
					USViewer.GetCurrentViewer().CreatMark(trace);
					break;
				case "btnNoObstetricsMeasureTrace":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureTrace trace1 = new USMeasureTrace();
					USMarkGroup tempMarksTrace1 = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksTrace1);
					USViewer.GetCurrentViewer().CreatMark(trace1);
					break;
				case "btnMeasureCRL":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureCRL CRL = new USMeasureCRL();
					USMarkGroup tempMarksCRL = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksCRL);
					USViewer.GetCurrentViewer().CreatMark(CRL);
					break;
				case "btnMeasureBPD":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureBPD BPD = new USMeasureBPD();
					USMarkGroup tempMarksBPD = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksBPD);
					USViewer.GetCurrentViewer().CreatMark(BPD);
					break;
				case "btnMeasureGSD":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureGS GSD = new USMeasureGS();
					USMarkGroup tempMarksGSD = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksGSD);
					USViewer.GetCurrentViewer().CreatMark(GSD);
					break;
				case "btnMeasureFL":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureFL FL = new USMeasureFL();
					USMarkGroup tempMarksFL = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksFL);
					USViewer.GetCurrentViewer().CreatMark(FL);
					break;
				case "btnMeasureHC":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureHC HC = new USMeasureHC();
					USMarkGroup tempMarksHC = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksHC);
					USViewer.GetCurrentViewer().CreatMark(HC);
					break;
				case "btnMeasureAC":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureAC AC = new USMeasureAC();
					USMarkGroup tempMarksAC = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksAC);
					USViewer.GetCurrentViewer().CreatMark(AC);
					break;
				case "btnMeasureBPD_EFW":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureBPD_EFW BPD_EFW = new USMeasureBPD_EFW();
					USMarkGroup tempMarksBPD_EFW = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksBPD_EFW);
					USViewer.GetCurrentViewer().CreatMark(BPD_EFW);
					break;
				case "btnMeasureFL_EFW":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureFL_EFW FL_EFW = new USMeasureFL_EFW();
					USMarkGroup tempMarksFL_EFW = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksFL_EFW);
					USViewer.GetCurrentViewer().CreatMark(FL_EFW);
					break;
				default:
					break;
			}
			MainButton_Click(new Button() { Name = "btnMeas" }, null);
			measStackpanel.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Sets biopsy guide visibility on the Biopsy model and stores BIOPSY_MODE as 1 for
		/// in-plane, 2 for out-of-plane or 0 for clear. The two revert buttons flip their flag. The
		/// panel closes after any press.
		/// </summary>
		private void BiopsyButton_Click(object sender, RoutedEventArgs e)
		{
			var button = (Button)sender;
			USPreferences preferences = USPreferences.GetInstance();
			switch (button.Name)
			{
				case "btnInPanelBiopsy":
					Biopsy.GetInstance().InPlaneVisible = Visibility.Visible;
					Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Visible;
					Biopsy.GetInstance().OutPlaneVisible = Visibility.Hidden;
					Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
					preferences.PutInt("BIOPSY_MODE", 1);
					break;
				case "btnOutPanelBiopsy":
					Biopsy.GetInstance().InPlaneVisible = Visibility.Hidden;
					Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
					Biopsy.GetInstance().OutPlaneVisible = Visibility.Visible;
					Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Visible;
					preferences.PutInt("BIOPSY_MODE", 2);
					break;
				case "btnClearBiopsy":
					Biopsy.GetInstance().InPlaneVisible = Visibility.Hidden;
					Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
					Biopsy.GetInstance().OutPlaneVisible = Visibility.Hidden;
					Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
					preferences.PutInt("BIOPSY_MODE", 0);
					break;
				case "btnHRevrtBiopsy":
					if (Biopsy.GetInstance().HorizontalRevert)
					{
						Biopsy.GetInstance().HorizontalRevert = false;
					}
					else
					{
						Biopsy.GetInstance().HorizontalRevert = true;
					}
					break;
				case "btnVRevrtBiopsy":
					if (Biopsy.GetInstance().VerticalRevert)
					{
						Biopsy.GetInstance().VerticalRevert = false;
					}
					else
					{
						Biopsy.GetInstance().VerticalRevert = true;
					}
					break;
				default:
					break;
			}
			BiopsyStackpanel.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Applies one gain step at once, then starts a timer whose Tag holds the button name.
		/// ControlGain shortens the interval to 100 ms on its first tick, so holding gives steps at
		/// about 0, 200, 300, 400 ms and so on.
		/// </summary>
		private void Image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			USViewer.StartShowInformation(true);
			USDriver driver = USManager.GetInstance(null).GetCurrentDriver();
			if (((Button)sender).Name.ToString() == "btnPositiveGain")
			{
				if (driver != null)
				{
					driver.IncGain();
				}
			}
			else if (((Button)sender).Name.ToString() == "btnNegativeGain" && driver != null)
			{
				driver.DecGain();
			}
			timerChangeGain = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
			timerChangeGain.Tag = ((Button)sender).Name.ToString();
			timerChangeGain.Tick += ControlGain;
			timerChangeGain.Start();
		}

		/// <summary>
		/// Releasing the mouse or the touch stops the repeat.
		/// </summary>
		private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			timerChangeGain.Stop();
		}

		private void btnGain_TouchUp(object sender, TouchEventArgs e)
		{
			if (timerChangeGain.IsEnabled)
			{
				timerChangeGain.Stop();
			}
		}

		private void ControlGain(object sender, EventArgs e)
		{
			timerChangeGain.Interval = TimeSpan.FromMilliseconds(100);
			USViewer.StartShowInformation(true);
			USDriver driver = USManager.GetInstance(null).GetCurrentDriver();
			if (timerChangeGain.Tag.ToString() == "btnPositiveGain" && driver != null)
			{
				driver.IncGain();
			}
			if (timerChangeGain.Tag.ToString() == "btnNegativeGain" && driver != null)
			{
				driver.DecGain();
			}
		}

		/// <summary>
		/// Slider n sets gain band n − 1, and the value is truncated to int, so 127.6 sends 127. A
		/// non-enhance driver fails the cast, and the catch ignores it.
		/// </summary>
		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				Slider slider = (Slider)sender;
				USEnhanceDriver driver = (USEnhanceDriver)USManager.GetInstance(null).GetCurrentDriver();
				if (driver == null)
				{
					return;
				}
				switch (slider.Name)
				{
					case "Slider1":
						driver.SetVGain((int)slider.Value, 0);
						break;
					case "Slider2":
						driver.SetVGain((int)slider.Value, 1);
						break;
					case "Slider3":
						driver.SetVGain((int)slider.Value, 2);
						break;
					case "Slider4":
						driver.SetVGain((int)slider.Value, 3);
						break;
					case "Slider5":
						driver.SetVGain((int)slider.Value, 4);
						break;
					case "Slider6":
						driver.SetVGain((int)slider.Value, 5);
						break;
					case "Slider7":
						driver.SetVGain((int)slider.Value, 6);
						break;
					case "Slider8":
						driver.SetVGain((int)slider.Value, 7);
						break;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Puts the driver into B, colour, PDI or PW mode, using USColorExDriver for ColorEx
		/// probes. It then sets the mode code and flags, clears marks and frames, and toggles the
		/// viewer panel, which closes it after the choice.
		/// </summary>
		private void SwitchViewerButton_Click(object sender, RoutedEventArgs e)
		{
			var button = (Button)sender;
			switch (button.Name.ToString())
			{
				case "btnBViewer":
					var tempManager = USManager.GetInstance(null);
					if (tempManager.GetCurrentProbe().IsColorExProbe())
					{
						((USColorExDriver)tempManager.GetCurrentDriver()).SetMode(ProbeMode.PM_B);
					}
					else
					{
						var tempdriver = tempManager.GetCurrentDriver();
						if (tempdriver != null)
						{
							tempdriver.SetMode(ProbeMode.PM_B);
						}
					}
					currentMode = 0;
					isColor = false;
					isBM = false;
					isPW = false;
					UpdateButtonsState();
					USViewer.GetCurrentViewer().RemoveAllMark();
					sImages.Clear();
					break;
				case "btnColorViewer":
					var tempManager2 = USManager.GetInstance(null);
					if (tempManager2.GetCurrentProbe().IsColorExProbe())
					{
						((USColorExDriver)tempManager2.GetCurrentDriver()).SetMode(ProbeMode.PM_COLOR);
					}
					else
					{
						((USColorDriver)tempManager2.GetCurrentDriver()).SetMode(ProbeMode.PM_COLOR);
					}
					currentMode = 5;
					isBM = false;
					isColor = true;
					isPW = false;
					USViewer.GetCurrentViewer().RemoveAllMark();
					sImages.Clear();
					break;
				case "btnPDIViewer":
					var tempManager3 = USManager.GetInstance(null);
					if (tempManager3.GetCurrentProbe().IsColorExProbe())
					{
						((USColorExDriver)tempManager3.GetCurrentDriver()).SetMode(ProbeMode.PM_PDI);
					}
					else if (!tempManager3.GetCurrentProbe().IsColorExProbe() && tempManager3.GetCurrentProbe().IsColorProbe())
					{

						// For one probe type at zoom 3, the zoom is stepped down to 2 before PDI
						// is set. The PW case does the same.
						var driver = (USColorDriver)tempManager3.GetCurrentDriver();
						//SS-3C new expair have same probeType
						if ((driver.theProbe.probeType == "SS-3C") && (driver.GetZoom() == 3))
						{
							driver.SetZoom(2);
						}
						driver.SetMode(ProbeMode.PM_PDI);
					}
					currentMode = 6;
					Bbtnlbl.Content = "PDI";
					isBM = false;
					USViewer.GetCurrentViewer().RemoveAllMark();
					sImages.Clear();
					break;
				case "btnPWViewer":
					var tempManager4 = USManager.GetInstance(null);
					if (tempManager4.GetCurrentProbe().IsColorExProbe())
					{
						((USColorExDriver)tempManager4.GetCurrentDriver()).SetMode(ProbeMode.PM_PW);
					}
					else
					{
						var driver = (USColorDriver)tempManager4.GetCurrentDriver();
						//SS-3C new expair have same probeType
						if ((driver.theProbe.probeType == "SS-3C") && (driver.GetZoom() == 3))
						{
							driver.SetZoom(2);
						}
						driver.SetMode(ProbeMode.PM_PW);
					}
					USViewer.GetCurrentViewer().RemoveAllMark();
					sImages.Clear();
					Bbtnlbl.Content = "PW";
					currentMode = 7;
					isBM = false;
					break;
			}

			if (ChangeViewerStackpanel.Visibility == System.Windows.Visibility.Hidden)
				ChangeViewerStackpanel.Visibility = System.Windows.Visibility.Visible;
			else
				ChangeViewerStackpanel.Visibility = System.Windows.Visibility.Hidden;
		}

		/// <summary>
		/// Colour controls. Positive gain adds 4, capped at 200, on the Doppler gain in mode 7 and
		/// on the colour gain otherwise. Negative gain is handled entirely by the press handler.
		/// </summary>
		private void ColorButton_Click(object sender, RoutedEventArgs e)
		{
			switch (((Button)sender).Name.ToString())
			{
				case "btnColorPositiveGain":
					USViewer.StartShowInformation(true);
					USColorDriver driver0 = (USColorDriver)USManager.GetInstance(null).GetCurrentDriver();
					if (driver0 != null)
					{
						if (currentMode == 7)
						{
							int gain = driver0.GetBDGain();
							gain += 4;
							if (gain > 200) gain = 200;
							driver0.SetBDGain(gain);
						}
						else
						{
							int gain = driver0.GetBCGain();
							gain += 4;
							if (gain > 200) gain = 200;
							driver0.SetBCGain(gain);
						}
					}
					break;
				case "btnColorNegativeGain":
					break;
				case "btnZoomMove":

					// Zoom/move toggles size adjustment on whichever colour viewer is current and
					// relabels the button to match.
					if (currentMode == 5 || currentMode == 6)
					{
						if (currentViewer is USColorViewer)
						{
							USColorViewer viewer = (USColorViewer)USColorViewer.GetInstance();
							if (viewer.IsSizeAdjustable())
							{
								viewer.EnableSizeAdjust(false);
								ZoomMoveLabel.Content = ZalteTro_CS.Properties.Resources.Move;
							}
							else
							{
								viewer.EnableSizeAdjust(true);
								ZoomMoveLabel.Content = ZalteTro_CS.Properties.Resources.Zoom;
							}

						}
						if (currentViewer is USColorExViewer)
						{
							USColorExViewer viewer = (USColorExViewer)USColorExViewer.GetInstance();
							if (viewer.IsSizeAdjustable())
							{
								viewer.EnableSizeAdjust(false);
								ZoomMoveLabel.Content = ZalteTro_CS.Properties.Resources.Move;
							}
							else
							{
								viewer.EnableSizeAdjust(true);
								ZoomMoveLabel.Content = ZalteTro_CS.Properties.Resources.Zoom;
							}
						}
					}
					break;
				case "btnSteer":

					USViewer.StartShowInformation(true);
					var currentManager = USManager.GetInstance(null);
					if (currentManager.GetCurrentProbe().IsColorExProbe())
					{
						var driver = (USColorExDriver)currentManager.GetCurrentDriver();
						// In PWEx mode the steer index advances cyclically. The gate centre is
						// mapped through the old steer to screen coordinates and back through the
						// new steer, rounded with + 0.5, so the gate stays at the same screen
						// spot.
						if (driver.GetMode() == ProbeMode.PM_PWEX)
						{
							int BDSteerIndex = (driver.getBDSteerIndex() + 1) % driver.getBDSteerLevels();
							var currentProbe = (USColorExProbe)driver.theProbe;
							int wbdClineSteer = (int)currentProbe.GetBDSteer(BDSteerIndex);
							int BDSteer = (int)driver.getBDSteer();
							int BDStartPoint = (int)driver.GetBDStartPoint();
							int BDVolume = (int)driver.GetBDVolume();
							int BDLinePos = (int)driver.GetBDLinePos();
							int LineCount = (int)currentProbe.LineCount();
							int SampleCount = (int)currentProbe.SampleCount();

							var linePoint = new USDSCor.USPoint(BDLinePos, BDStartPoint + BDVolume / 2.0);
							var dscCor = USDSCor.GetInstance("BM_DSC");
							USDSCor.USPoint temp1 = dscCor.SteerDscMap(linePoint, BDSteer);
							USDSCor.USPoint newPoint = dscCor.SteerReDSCMap(temp1, wbdClineSteer);
							int fixedLinePos = (int)(newPoint.X + 0.5);
							int fixedStartPoint = (int)(newPoint.Y - BDVolume / 2.0 + 0.5);
							// Clamps the gate into the image. For example, with volume 64,
							// SampleCount 512 and a mapped start of 468, the gate would end at
							// 532, so the start becomes 448.
							if (fixedLinePos < 0)
							{
								fixedLinePos = 0;
							}
							else if (fixedLinePos >= LineCount)
							{
								fixedLinePos = LineCount - 1;
							}
							if (fixedStartPoint < 0)
							{
								fixedStartPoint = 0;
							}
							else if (fixedStartPoint + BDVolume >= SampleCount)
							{
								fixedStartPoint = SampleCount - BDVolume;
							}
							driver.SetBDSteerIndex(BDSteerIndex);
							driver.SetBDStartPoint(fixedStartPoint);
							driver.SetBDLinePos(fixedLinePos);
							return;
						}

						// The colour box keeps its line width while its centre is remapped through
						// the new steer. It is then shifted inside 0 to LineCount − 1; for
						// example, with 128 lines and a width of 19, a box at 115 to 134 moves to
						// 108 to 127.
						int BCSteerIndex = (driver.GetBCSteerIndex() + 1) % driver.GetBCSteerLevels();
						var currentProbe2 = (USColorExProbe)driver.theProbe;
						int bcClineSteer = (int)currentProbe2.GetBCSteer(BCSteerIndex);
						int BCSteer = (int)driver.GetBCSteer();
						int BCLineStart = (int)driver.GetBCLineStart();
						int BCLineEnd = (int)driver.GetBCLineEnd();
						int BCStartPoint = (int)driver.GetBCStartPoint();
						int BCVolume = (int)driver.GetBCVolume();
						int BCLineCount = (int)currentProbe2.LineCount();
						var bcOrigin = new USDSCor.USPoint((BCLineStart + BCLineEnd + 1) / 2.0, BCStartPoint + BCVolume / 2.0);
						var dscCor1 = USDSCor.GetInstance("GeneralViewerDSCor");
						USDSCor.USPoint temp2 = dscCor1.SteerDscMap(bcOrigin, BCSteer);
						int fixedLineStart = (int)(dscCor1.SteerReDSCMap(temp2, bcClineSteer).X - (BCLineEnd - BCLineStart + 1) / 2.0 + 0.5);
						int fixedLineEnd = fixedLineStart + (BCLineEnd - BCLineStart);

						if (fixedLineStart < 0)
						{
							fixedLineStart = 0;
							fixedLineEnd = fixedLineStart + (BCLineEnd - BCLineStart);
						}
						if (fixedLineEnd >= BCLineCount)
						{
							fixedLineEnd = BCLineCount - 1;
							fixedLineStart = fixedLineEnd - (BCLineEnd - BCLineStart);
						}
						driver.SetBCSteerIndex(BCSteerIndex);
						driver.SetBCLines(fixedLineStart, fixedLineEnd, false);
					}
					else
					{
						if (!currentManager.GetCurrentProbe().IsColorProbe())
						{
							break;
						}
						var driver = (USColorDriver)currentManager.GetCurrentDriver();
						if (driver == null)
						{
							break;
						}
						// For plain colour probes in PW mode, the Doppler steer cycles 0, −7, 7,
						// 0, and any other value goes to 0. The gate is remapped the same way as
						// for ColorEx probes, without clamping.
						if (currentMode == 7)
						{
							int steer = driver.GetBDSteer();
							int steer1 = steer;
							if (steer == -7)
							{
								steer1 = 7;
							}
							else if (steer == 0)
							{
								steer1 = -7;
							}
							else
							{
								steer1 = 0;
							}
							int linepos = driver.GetBDLinePos();
							int startpoint = driver.GetBDStartPoint();
							int volume = driver.GetBDVolumeInSample();
							var linePoint = new USDSCor.USPoint(linepos, startpoint + volume / 2);
							var bdDscCor = USDSCor.GetInstance("BM_DSC");
							USDSCor.USPoint bdTemp = bdDscCor.SteerDscMap(linePoint, steer);
							USDSCor.USPoint bdPoint = bdDscCor.SteerReDSCMap(bdTemp, steer1);
							int x = (int)(bdPoint.X + 0.5);
							int y = (int)(bdPoint.Y - volume / 2.0 + 0.5);
							int BDVolume = driver.GetBDVolume();
							driver.SetBDSteer(steer1);
							driver.SetBDLinePos(x);
							driver.SetBDSample(y, BDVolume);
							break;
						}
						int BCSteer = driver.GetBCSteer();
						int BCLineStart = driver.GetBCLineStart();
						int BCLineEnd = driver.GetBCLineEnd();
						int BCStartPoint = driver.GetBCStartPoint();
						int BCVolume = driver.GetBCVolume();
						// The colour-box steer uses the same 0, −7, 7 cycle, and the box and
						// sample are remapped about their centre.
						int BCSteer1 = 0;
						if (BCSteer == 0)
						{
							BCSteer1 = -7;
						}
						else if (BCSteer == -7)
						{
							BCSteer1 = 7;
						}
						driver.SetBCSteer(BCSteer1);
						var dscCor = USDSCor.GetInstance("GeneralViewerDSCor");
						var bcOrigin = new USDSCor.USPoint((BCLineStart + BCLineEnd) / 2.0, BCStartPoint + BCVolume / 2.0);
						USDSCor.USPoint temp = dscCor.SteerDscMap(bcOrigin, BCSteer);
						USDSCor.USPoint newPoint = dscCor.SteerReDSCMap(temp, BCSteer1);
						int fixedLineStart = (int)(newPoint.X - (BCLineEnd - BCLineStart) / 2.0 + 0.5);//min 0
						int fixedLineEnd = (int)(newPoint.X + (BCLineEnd - BCLineStart) / 2.0 + 0.5);//max lineCount-1
						int fixedStartPoint = (int)(newPoint.Y - BCVolume / 2.0 + 0.5);
						driver.SetBCLines(fixedLineStart, fixedLineEnd);
						driver.SetBCSample(fixedStartPoint, BCVolume);
						break;
					}
					break;
				case "btnSampleVolume":

					USViewer.StartShowInformation(true);
					var currentManager1 = USManager.GetInstance(null);
					// ColorEx probes cycle a volume index modulo the driver's levels. Plain colour
					// probes, only in PWEx mode, step 64 to 128 to 255 and back to 64, and any
					// other value resets to 64.
					if (currentManager1.GetCurrentProbe().IsColorExProbe()) {
						var driver = (USColorExDriver)currentManager1.GetCurrentDriver();
						int index = driver.GetBDVolumeIndex();
						index = (index + 1) % driver.GetBDVolumeLeves();
						driver.SetBDVolumeIndex(index);
					}
					else
					{
						var driver = (USColorDriver)currentManager1.GetCurrentDriver();
						if (driver == null || driver.GetMode() != ProbeMode.PM_PWEX)
						{
							break;
						}
						int BDVolume = driver.GetBDVolume();
						int BDStartPoint = driver.GetBDStartPoint();
						if (BDVolume == 64)
						{
							BDVolume = 128;
						}
						else if (BDVolume == 128)
						{
							BDVolume = 255;
						}
						else
						{
							BDVolume = 64;
						}
						driver.SetBDSample(BDStartPoint, BDVolume);
					}

					break;
				case "btnWF":

					if (USViewer.GetCurrentViewer() is USColorExViewer)
					{
						var driver = (USColorExDriver)USManager.GetInstance(null).GetCurrentDriver();
						// Wall filter advances cyclically only when the ColorEx viewer is shown.
						int BCWFIndex = (driver.GetBCWFIndex() + 1) % driver.GetBCWFLevels();
						driver.setBCWFIndex(BCWFIndex);
					}
					break;

				case "btnPRF":
					var currentManager2 = USManager.GetInstance(null);
					// PRF cycles modulo the probe's level count: colour PRF in the ColorEx viewer,
					// Doppler PRF in the PWEx viewer.
					if (USViewer.GetCurrentViewer() is USColorExViewer)
					{
						var driver = (USColorExDriver)currentManager2.GetCurrentDriver();
						var currentProbe = (USColorExProbe)currentManager2.GetCurrentProbe();
						int BCPRFIndex = (driver.GetBCPRFIndex() + 1) % currentProbe.GetBCPRFLevel();
						driver.setBCPRFIndex(BCPRFIndex);
					}

					if (USViewer.GetCurrentViewer() is USPWExViewer)
					{
						var driver = (USColorExDriver)currentManager2.GetCurrentDriver();
						var currentProbe = (USColorExProbe)currentManager2.GetCurrentProbe();
						int BDPRFIndex = (driver.GetBDPRFIndex() + 1) % currentProbe.GetBDPRFLevel();
						driver.SetBDPRFIndex(BDPRFIndex);
					}
					break;
				case "btnAngle":
					USViewer.StartShowInformation(true);
					var currentManager3 = USManager.GetInstance(null);
					if (currentManager3.GetCurrentProbe().IsColorExProbe())
					{
						var driver = (USColorExDriver)currentManager3.GetCurrentDriver();
						int wbdClineAngle = driver.GetBDAngle();
						// Integer division truncates toward zero, so 47 becomes 45 and −47 becomes
						// −45. The angle then steps by 5 and wraps from 85 to −85, giving a cycle
						// of −85 to 85.
						wbdClineAngle = wbdClineAngle / 5 * 5;
						if (wbdClineAngle < 85)
						{
							wbdClineAngle += 5;
						}
						else
						{
							wbdClineAngle = -85;
						}
						driver.SetBDAngle(wbdClineAngle);
					}
					else
					{
						var driver = (USColorDriver)currentManager3.GetCurrentDriver();
						int bcClineAngle = driver.GetBDAngle();
						bcClineAngle = bcClineAngle / 5 * 5;
						// Here the angle wraps once it reaches 90; for example, 85 becomes 90 and
						// then −85.
						bcClineAngle += 5;
						if (bcClineAngle >= 90)
						{
							bcClineAngle = -85;
						}
						driver.SetBDAngle(bcClineAngle);
					}

					break;
			}
		}
		/// <summary>
		/// Applies one colour-gain step and starts a 200 ms repeat timer tagged with the button
		/// name. Plain colour drivers move in steps of 4, held between 32 and 200. ColorEx drivers
		/// add 4 capped at 200, or subtract 2 with no lower bound applied here.
		/// </summary>
		private void ColorGain_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			USViewer.StartShowInformation(true);
			if (((Button)sender).Name.ToString() == "btnColorPositiveGain")
			{
				var manager = USManager.GetInstance(null);
				if(manager.GetCurrentDriver() is USColorDriver)
				{
					USColorDriver driver0 = (USColorDriver)manager.GetCurrentDriver();
					if (driver0 != null)
					{
						if (currentMode == 7)
						{
							int gain = driver0.GetBDGain();
							gain += 4;
							if (gain > 200) gain = 200;
							driver0.SetBDGain(gain);
						}
						else
						{
							int gain = driver0.GetBCGain();
							gain += 4;
							if (gain > 200) gain = 200;
							driver0.SetBCGain(gain);
						}
					}
				}
				if (manager.GetCurrentDriver() is USColorExDriver)
				{
					USColorExDriver driver0 = (USColorExDriver)manager.GetCurrentDriver();
					if (driver0 != null)
					{
						if (currentMode == 7)
						{
							int gain = driver0.GetBDGain();
							gain += 4;
							if (gain > 200) gain = 200;
							driver0.SetBDGain(gain);
						}
						else
						{
							int gain = driver0.GetBCGain();
							gain += 4;
							if (gain > 200) gain = 200;
							driver0.SetBCGain(gain);
						}
					}
				}
			}
			else if (((Button)sender).Name.ToString() == "btnColorNegativeGain")
			{
				var manager = USManager.GetInstance(null);
				if (manager.GetCurrentDriver() is USColorDriver)
				{
					USColorDriver driver0 = (USColorDriver)manager.GetCurrentDriver();
					if (driver0 != null)
					{
						if (currentMode == 7)
						{
							int gain = driver0.GetBDGain();
							gain -= 4;
							if (gain < 32) gain = 32;
							driver0.SetBDGain(gain);
						}
						else
						{
							int gain = driver0.GetBCGain();
							gain -= 4;
							if (gain < 32) gain = 32;
							driver0.SetBCGain(gain);
						}
					}
				}
				if (manager.GetCurrentDriver() is USColorExDriver)
				{
					USColorExDriver driver0 = (USColorExDriver)manager.GetCurrentDriver();
					if (driver0 != null)
					{
						if (currentMode == 7)
						{
							int gain = driver0.GetBDGain();
							gain -= 2;
							driver0.SetBDGain(gain);
						}
						else
						{
							int gain = driver0.GetBCGain();
							gain -= 2;
							driver0.SetBCGain(gain);
						}
					}
				}
			}
			// Each press replaces the timer. Mouse-up and touch-up stop the current one.
			timerChangeColorGain = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
			timerChangeColorGain.Tag = ((Button)sender).Name.ToString();
			timerChangeColorGain.Tick += ControlColorGain;
			timerChangeColorGain.Start();
		}

		private void ColorGain_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			timerChangeColorGain.Stop();
		}
		private void btnColorGain_TouchUp(object sender, TouchEventArgs e)
		{
			timerChangeColorGain.Stop();
		}

		/// <summary>
		/// Repeat tick. It switches to 100 ms, moves plain colour drivers by 4 within 32 to 200,
		/// and moves ColorEx drivers by 2 with no bound applied here.
		/// </summary>
		private void ControlColorGain(object sender, EventArgs e)
		{
			USViewer.StartShowInformation(true);
			timerChangeColorGain.Interval = TimeSpan.FromMilliseconds(100);
			var manager = USManager.GetInstance(null);
			if (manager.GetCurrentDriver() is USColorDriver)
			{
				USColorDriver driver0 = (USColorDriver)manager.GetCurrentDriver();
				if (timerChangeColorGain.Tag.ToString() == "btnColorPositiveGain" && driver0 != null)
				{
					if (currentMode == 7)
					{
						int gain = driver0.GetBDGain();
						gain += 4;
						if (gain > 200) gain = 200;
						driver0.SetBDGain(gain);
					}
					else
					{
						int gain = driver0.GetBCGain();
						gain += 4;
						if (gain > 200) gain = 200;
						driver0.SetBCGain(gain);
					}
				}
				if (timerChangeColorGain.Tag.ToString() == "btnColorNegativeGain" && driver0 != null)
				{
					if (currentMode == 7)
					{
						int gain = driver0.GetBDGain();
						gain -= 4;
						if (gain < 32) gain = 32;
						driver0.SetBDGain(gain);
					}
					else
					{
						int gain = driver0.GetBCGain();
						gain -= 4;
						if (gain < 32) gain = 32;
						driver0.SetBCGain(gain);
					}
				}
			}
			if (manager.GetCurrentDriver() is USColorExDriver)
			{
				USColorExDriver driver0 = (USColorExDriver)manager.GetCurrentDriver();
				if (timerChangeColorGain.Tag.ToString() == "btnColorPositiveGain" && driver0 != null)
				{
					if (currentMode == 7)
					{
						int gain = driver0.GetBDGain();
						gain += 2;
						driver0.SetBDGain(gain);
					}
					else
					{
						int gain = driver0.GetBCGain();
						gain += 2;
						driver0.SetBCGain(gain);
					}
				}
				if (timerChangeColorGain.Tag.ToString() == "btnColorNegativeGain" && driver0 != null)
				{
					if (currentMode == 7)
					{
						int gain = driver0.GetBDGain();
						gain -= 2;
						driver0.SetBDGain(gain);
					}
					else
					{
						int gain = driver0.GetBCGain();
						gain -= 2;
						driver0.SetBCGain(gain);
					}
				}
			}

		}

		/// <summary>
		/// Derives enabled and visible states from the flags and currentMode. Later blocks override
		/// earlier ones, so the replay and recording blocks at the end take precedence over
		/// everything above.
		/// </summary>
		private void UpdateButtonsState()
		{
			if (isProbeConncet)
			{
				btnFreeze.IsEnabled = true;
			}
			else
			{
				btnFreeze.IsEnabled = false;
			}

			// While live, acquisition controls are on and review tools are off. Biopsy is off in
			// BM and on when neither colour nor PW is active; in other cases it keeps its state
			// until the live B-mode block below.
			if (isLive)
			{
				
				btnPositiveGain.IsEnabled = true;
				btnNegativeGain.IsEnabled = true;
				btnDepth.IsEnabled = true;
				btnB.IsEnabled = true;

				if (isBM)
				{
					btnBiopsy.IsEnabled = false;
				}
				else if (!isColor && !isPW)
				{
					btnBiopsy.IsEnabled = true;
				}

				if (isEnhanceProbe)
				{
					btnFocus.IsEnabled = true;
					btnDyn.IsEnabled = true;
					btnHarmonic.IsEnabled = true;
					btnDenoise.IsEnabled = true;
					// In PW or colour, focus is disabled, and harmonic is disabled when the driver
					// reports it unavailable.
					if (isPW||isColor)
					{
						if (!((USEnhanceDriver)USManager.GetInstance(this.Dispatcher).GetCurrentDriver()).isHarmonicAvailable())
		{
							btnHarmonic.IsEnabled = false;
						}
						btnFocus.IsEnabled = false;
					}
				}
				btnPlay.IsEnabled = false;
				btnMeas.IsEnabled = false;
				btnAnnotate.IsEnabled = false;
				btnClear.IsEnabled = false;
				btnSave.IsEnabled = false;
				btnSaveVideo.IsEnabled = false;
				btnPreset.IsEnabled = false;
				if (isEnhanceProbe) {
					btnDrawer.IsEnabled = true;
					btnVGain.IsEnabled = true;
				}
				else
				{
					btnDrawer.IsEnabled = false;
					btnVGain.IsEnabled = false;
				}
			}
			else
			{
				
				btnPositiveGain.IsEnabled = false;
				btnNegativeGain.IsEnabled = false;
				btnDepth.IsEnabled = false;
				btnB.IsEnabled = false;
				btnBiopsy.IsEnabled = false;
				btnFocus.IsEnabled = false;
				btnDyn.IsEnabled = false;
				btnHarmonic.IsEnabled = false;
				btnDenoise.IsEnabled = false;

				// While frozen, review tools need at least one frame. Annotation is allowed only
				// outside BM, colour and PW.
				if (sImages.Count > 0)
				{
					btnPlay.IsEnabled = true;
					btnMeas.IsEnabled = true;
					btnClear.IsEnabled = true;
					if (!isBM)
					{
						btnMeas.IsEnabled = true;
						if (isColor)
						{
							btnAnnotate.IsEnabled = false;
						}
						else
						{
							btnAnnotate.IsEnabled = true;
						}
						if (isPW)
						{
							btnAnnotate.IsEnabled = false;
						}
						btnClear.IsEnabled = true;
					}
					else
					{
						btnAnnotate.IsEnabled = false;
					}
					btnSave.IsEnabled = true;
					btnSaveVideo.IsEnabled = true;
				}
				else
				{
					btnPlay.IsEnabled = false;
					btnMeas.IsEnabled = false;
					btnAnnotate.IsEnabled = false;
					btnClear.IsEnabled = false;
					btnSave.IsEnabled = false;
					btnSaveVideo.IsEnabled = false;
					btnPreset.IsEnabled = false;
				}
				// This assignment comes after the frame check, so Preset ends up enabled whenever
				// the probe is frozen.
				btnPreset.IsEnabled = true;
				btnVGain.IsEnabled = btnDrawer.IsEnabled = false;
			}

			// Live colour, PDI and PW modes hide the examination combobox and show the colour
			// controls. Steer appears only for linear probes, and sample volume, angle and
			// baseline only in PW.
			if (isLive && (currentMode == 5 || currentMode == 6 || currentMode == 7))
			{
				examinationCombobox.IsEnabled = false;
				examinationCombobox.Visibility = Visibility.Hidden;
				btnSteer.Visibility = Visibility.Visible;
				
				if (isLinear)
				{
					btnSteer.IsEnabled = true;
				}
				else {
					btnSteer.Visibility = Visibility.Hidden;
				}

				btnColorPositiveGain.Visibility = Visibility.Visible;
				btnColorNegativeGain.Visibility = Visibility.Visible;
				if (currentMode == 7)
				{
					btnSampleVolume.Visibility = Visibility.Visible;
					btnZoomMove.Visibility = Visibility.Hidden;
					btnAngle.Visibility = Visibility.Visible;
					btnBaseline.Visibility = Visibility.Visible;
				}
				else
				{
					btnSampleVolume.Visibility = Visibility.Hidden;
					btnAngle.Visibility = Visibility.Hidden;
					btnZoomMove.Visibility = Visibility.Visible;
					btnBaseline.Visibility = Visibility.Hidden;
				}
				switch (currentMode)
				{
					case 5:
						Bbtnlbl.Content = "COLOR";
						break;
					case 6:
						Bbtnlbl.Content = "PDI";
						break;
					case 7:
						Bbtnlbl.Content = "PW";
						break;
					case 1:
						Bbtnlbl.Content = "BM";
						break;
				}
				

				if (USColorViewer.GetInstance().IsSizeAdjustable())
				{
					ZoomMoveLabel.Content = ZalteTro_CS.Properties.Resources.Zoom;
				}
				else
				{
					ZoomMoveLabel.Content = ZalteTro_CS.Properties.Resources.Move;
				}

				// The ColorEx viewer shows wall filter and PRF. The PWEx viewer shows PRF and
				// baseline.
				if (USViewer.GetCurrentViewer() == USColorExViewer.GetInstance())
				{
					btnWF.Visibility = Visibility.Visible;
					btnPRF.Visibility = Visibility.Visible;
					btnBaseline.Visibility = Visibility.Hidden;
				}
				else if (USViewer.GetCurrentViewer() == USPWExViewer.GetInstance())
				{
					btnWF.Visibility = Visibility.Hidden;
					btnPRF.Visibility = Visibility.Visible;
					btnBaseline.Visibility = Visibility.Visible;
				}
			} else
            {
				btnSteer.Visibility = Visibility.Hidden;
				btnColorPositiveGain.Visibility = Visibility.Hidden;
				btnColorNegativeGain.Visibility = Visibility.Hidden;
				btnSampleVolume.Visibility = Visibility.Hidden;
				btnZoomMove.Visibility = Visibility.Hidden;
				btnAngle.Visibility = Visibility.Hidden;
				btnWF.Visibility = Visibility.Hidden;
				btnPRF.Visibility = Visibility.Hidden;
				btnBaseline.Visibility = Visibility.Hidden;
			}

			// While live, the patient button is off. BM and B mode set the mode label, and B mode
			// shows the combobox only when examinations exist. While frozen, biopsy is off and the
			// patient button is on.
			if (isLive)
			{
				btnPatient.IsEnabled = false;
				if (currentViewer == USBMViewer.GetInstance())
				{
					Bbtnlbl.Content = "BM";
					examinationCombobox.IsEnabled = false;
					examinationCombobox.Visibility = Visibility.Hidden;
				}
          else if (currentMode == 0)
          {
            Bbtnlbl.Content = "B";
            btnBiopsy.IsEnabled = true;
            btnBiopsy.Visibility = Visibility.Visible;
            btnZoomMove.Visibility = Visibility.Hidden;
            if (isExistExamination)
            {
              examinationCombobox.IsEnabled = true;
              examinationCombobox.Visibility = Visibility.Visible;
            }
            else
            {
              examinationCombobox.IsEnabled = false;
              examinationCombobox.Visibility = Visibility.Hidden;
            }
          }
        }
        else
        {
			btnBiopsy.IsEnabled = false;
			btnBiopsy.Visibility = Visibility.Visible;
			btnZoomMove.Visibility = Visibility.Hidden;
			btnPatient.IsEnabled = true;
		 }

			if (isCineLoop)
			{
				btnPatient.IsEnabled = false;
				btnMeas.IsEnabled = false;
				btnAnnotate.IsEnabled = false;
				btnClear.IsEnabled = false;
				btnSave.IsEnabled = false;
				btnSaveVideo.IsEnabled = false;
				btnPreset.IsEnabled = false;
			}
			if (isVideoRecording)
			{
				btnPatient.IsEnabled = false;
				btnFreeze.IsEnabled = false;
				btnPlay.IsEnabled = false;
				btnMeas.IsEnabled = false;
				btnAnnotate.IsEnabled = false;
				btnClear.IsEnabled = false;
				btnSave.IsEnabled = false;
				btnSaveVideo.IsEnabled = false;
				btnPreset.IsEnabled = false;
			}
		}
		/// <summary>
		/// Applies the selected examination. It stores the examination as the probe's default, also
		/// on the inner probe of a USDTColorExProbe, and then passes the matching node of the
		/// parameter tree to the driver. A missing node makes the lookup throw; the exception is
		/// logged after the default has already been stored.
		/// </summary>
		private void examinationListview_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (sender == null)
			{
				return;
			}
			int examIndex = ((ComboBox)sender).SelectedIndex;
			if(examIndex<0)
			{
				return;
			}
			
			try {
				var manager = USManager.GetInstance(this.Dispatcher);
				var driver = manager.GetCurrentDriver();
				var probe = manager.GetCurrentProbe();
				//set default examination
				var probeType=probe.TransducerMark();
				if (probe is USDTColorExProbe)
				{
					probeType = ((USDTColorExProbe)probe).currentProbe.probeType;
					((USDTColorExProbe)probe).currentProbe.SetDefaultExamination(examinations[examIndex].examinationName, probeType);
				}
				probe.SetDefaultExamination(examinations[examIndex].examinationName, probeType);

				//launch examinations (the presets are keyed by the manager's form of the mark)
				driver.ExaminationSetting((Newtonsoft.Json.Linq.JObject)CustomExaminationsParams.SelectToken(USExamUSManager.GetInstance().ConvertExaminationProbeType(probeType)).SelectToken(((int)USExamUSManager.GetInstance().ExaminationSaveMode).ToString()).SelectToken(examinations[examIndex].examinationName));
				// For probes with a built-in PA function, PA is enabled on the two PA driver types
				// for "cardiac" and disabled for every other examination.
				if (examinations[examIndex].examinationName.Equals("cardiac")){
					var driver1 = manager.GetCurrentDriver();
					if (probe.buildInPAFunction())
					{
						if (driver1 is USPAColorExDriver)
						{
							((USPAColorExDriver)driver1).enablePA(true);
						}
						else if (driver1 is USDTPAColorExDriver) {
							((USDTPAColorExDriver)driver1).enablePA(true);
						}
					}
				} else
				{
					var driver1 = manager.GetCurrentDriver();
					if (probe.buildInPAFunction())
					{
						if (driver1 is USPAColorExDriver)
						{
							((USPAColorExDriver)driver1).enablePA(false);
						}
						else if (driver1 is USDTPAColorExDriver)
						{
							((USDTPAColorExDriver)driver1).enablePA(false);
						}
					}
				}
			}catch(Exception ex){
				USLog.LogInfo(ex.ToString());
			}
		}
		/// <summary>
		/// Creates the PW and BM measurements on the current frame's marks, using the same pattern
		/// as MeasureButton_Click, then closes the measurement grids.
		/// </summary>
		private void MeasurePWButton_Click(object sender, RoutedEventArgs e)
		{
			var button = (Button)sender;
			switch (button.Name.ToString())
			{
				case "btnPWMeasureVelocity":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasurePWSpeed speed = new USMeasurePWSpeed();
					USMarkGroup tempMarks = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarks);
					USViewer.GetCurrentViewer().CreatMark(speed);
					break;
				case "btnBMMeasureDistance":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureBMDistance BMdistance = new USMeasureBMDistance();
					USMarkGroup tempMarksBM = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksBM);
					USViewer.GetCurrentViewer().CreatMark(BMdistance);
					break;
				case "btnBMMeasureHeartRate":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureBMHeartRate BMheartRate = new USMeasureBMHeartRate();
					USMarkGroup tempMarksBMheartRate = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksBMheartRate);
					USViewer.GetCurrentViewer().CreatMark(BMheartRate);
					break;
				case "btnBMMeasureTime":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasureBMTime BMTime = new USMeasureBMTime();
					USMarkGroup tempMarksBMTime = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksBMTime);
					USViewer.GetCurrentViewer().CreatMark(BMTime);
					break;
				case "btnPWMeasureHeartRate2":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasurePWHeartRate heartRate = new USMeasurePWHeartRate();
					USMarkGroup tempMarksheartRate = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksheartRate);
					USViewer.GetCurrentViewer().CreatMark(heartRate);
					break;
				case "btnPWMeasureSD":
					if (USViewer.GetCurrentViewer() == null)
					{
						break;
					}
					USMeasurePWSD SDSD = new USMeasurePWSD();
					USMarkGroup tempMarksSD = sImages[currentIndex].TheMarks;
					USViewer.GetCurrentViewer().PutMarks(tempMarksSD);
					USViewer.GetCurrentViewer().CreatMark(SDSD);
					break;
				default:
					break;
			}
			MainButton_Click(new Button() { Name = "btnMeas" }, null);
			measPWGrid.Visibility = Visibility.Hidden;
		}
		#endregion
		/// <summary>
		/// Turns live off and waits 500 ms before stopping probe scanning.
		/// </summary>
		public void Release()
		{
			if (USViewer.IsLive)
			{
				USDriver driver = USManager.GetInstance(null).GetCurrentDriver();
				if (driver != null)
					driver.ToggleLive();
				Thread.Sleep(500);
			}

			USManager theManager = USManager.GetInstance(null);
			if (theManager.IsScanning())
				theManager.ScanProbe(false);
		}
		/// <summary>
		/// Same steps as the freeze button, for outside callers, with exceptions swallowed.
		/// </summary>
		public void ToggleLive()
		{
			try
			{
				Biopsy.GetInstance().InPlaneFivebuttonsVisible = Visibility.Hidden;
				Biopsy.GetInstance().OutPlaneSevenbuttonsVisible = Visibility.Hidden;
				if (timer != null && timer.IsEnabled)
				{
					timer.Stop();//暫停
				}
				USDriver theDriver = USManager.GetInstance(null).GetCurrentDriver();
				if (theDriver != null)

					theDriver.ToggleLive();
			}
			catch (Exception)
			{
			}
		}
		public void EnableOnTrimmedImageReceived(bool enable)
		{
			// OnImageCaptured checks EnableOnImageReceived on every frame.
			WirelessUSGCallbackManager.GetInstance().EnableOnTrimmedImageReceived = enable;
		}
		public void EnableOnImageReceived(bool enable)
		{
			WirelessUSGCallbackManager.GetInstance().EnableOnImageReceived = enable;
		}
		/// <summary>
		/// Toggles the patient and information overlays through Preset.
		/// </summary>
		public void EnableInfoVisible(bool isvisible)
		{
			if (isvisible)
			{
				Preset.GetInstance().PatientVisible = Visibility.Visible;
				Preset.GetInstance().InfoVisible = Visibility.Visible;
				USViewer.StartShowInformation(false);
			}
			else
			{
				Preset.GetInstance().PatientVisible = Visibility.Hidden;
				Preset.GetInstance().InfoVisible = Visibility.Hidden;
			}
		}
		/// <summary>
		/// Reads USViewer.IsLive, which OnProbeLive keeps equal to isLive.
		/// </summary>
		public bool LiveState
		{
			get
			{
				return USViewer.IsLive;
			}
		}

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            WirelessUSGCallbackManager.GetInstance().OnFinished();
        }

		/// <summary>
		/// A hidden drawer button means the drawer is open, so a press closes it. Otherwise the
		/// sliders load the driver's gain bands and the drawer opens, as in btnDrawer_Click.
		/// </summary>
		private void btnVGain_Click(object sender, RoutedEventArgs e)
		{
			if (btnDrawer.Visibility == Visibility.Hidden)
			{
				gridDrawer.Width = 15;
				btnDrawer.Visibility = Visibility.Visible;
				HideSliders();
				imageSwitch.Source = new BitmapImage(new Uri("/WirelessUSG;component/Resource/panel_in.png", UriKind.Relative));
			}
			else
			{
				USEnhanceDriver driver = (USEnhanceDriver)USManager.GetInstance(null).GetCurrentDriver();
				Slider1.Value = driver.GetVGain(0);
				Slider2.Value = driver.GetVGain(1);
				Slider3.Value = driver.GetVGain(2);
				Slider4.Value = driver.GetVGain(3);
				Slider5.Value = driver.GetVGain(4);
				Slider6.Value = driver.GetVGain(5);
				Slider7.Value = driver.GetVGain(6);
				Slider8.Value = driver.GetVGain(7);
				btnDrawer.Visibility = Visibility.Hidden;
				gridDrawer.Width = 190;
				ShowSliders();
			}
		}

		/// <summary>
		/// Opening the examination list closes the drawer and any open panel.
		/// </summary>
		private void ExaminationCombobox_DropDownOpened(object sender, EventArgs e)
		{
			Content_MouseDown(null, null);
		}
		/// <summary>
		/// On .NET Framework this attribute lets the catch below receive corrupted-state
		/// exceptions, such as access violations, from the modal WiFi window.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void Button_Click(object sender, RoutedEventArgs e)
		{
				try
				{
					ZalteTro_CS.View.WiFiWindow wf = new ZalteTro_CS.View.WiFiWindow();
					wf.ShowDialog();
				}
				catch (Exception ex)
				{
					USLog.LogInfo(ex.ToString());
				}
			}
		/// <summary>
		/// A "SAVE_BUTTON" command with value "CLICKED" runs the save button's code synchronously
		/// on the UI thread. Other commands are ignored.
		/// </summary>
		public void OnMiscs(Dictionary<string, string> commands)
		{
			if (commands.TryGetValue("SAVE_BUTTON", out string click) && click == "CLICKED")
			{
				this.Dispatcher.Invoke((Action)(() => MainButton_Click(btnSave, null)));
			}
		}
	}
}

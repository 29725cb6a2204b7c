/*
 * Runs a small window that shows the date with an optional weekday suffix, the time and the
 * available physical memory. The window is sized to the widest text these could reach in the
 * chosen font. A 200 ms DispatcherTimer drives OnTimer, which refreshes the labels when the second
 * changes, re-anchors the window to its chosen position and checks roughly once a minute for a
 * newer runtime. Each display option keeps its state in one of two parallel menu sets (plain and
 * "tb"-prefixed); its property setter mirrors that state into CyleViaConfig and saves through
 * SafetySaveConfig. Window_Loaded hooks WndProc, which re-applies the theme on colour-setting
 * changes and stops timer work and saving once the session is ending.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using Lannedor.DotNetRuntimeUpdateCheker;
using Lannedor.FormUtils;

using DynamicAero2;

using Microsoft.Win32;

using VistaBridge.UI;

using Cursors = System.Windows.Input.Cursors;

namespace CyleVia.WPF {
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window {

#region サイズ計算用文字列

		/// <summary>
		/// Rows are chosen by the integer value of Weekday and columns by DateTime.DayOfWeek, where
		/// Sunday is 0. Rows 0 and 4 start as empty strings. Row 4 is overwritten at startup by
		/// SetOsWeekdayStrs with names from the current culture. The array is static, so that write
		/// affects every instance.
		/// </summary>
		private static string[,] WeekdayStrs = {
												 {
													 "", "", "", "", "", "", ""
												 }
												 ,
												 {
													 "(Sun)"
													 , "(Mon)",
													 "(Tue)", "(Wed)", "(Thu)", "(Fri)", "(Sat)"
												 }
												 ,
												 {
													 "(Su)", "(Mo)", "(Tu)",
													 "(We)", "(Th)", "(Fr)", "(Sa)"
												 }
												 , {"(日)", "(月)", "(火)", "(水)", "(木)", "(金)", "(土)"}
												 , {"", "", "", "", "", "", ""}
											   };

#endregion

		/// <summary>
		/// WndProc sets SystemShutdownFlag when the session is ending, and from then on every
		/// setter and SavePosition call stops persisting config.
		/// </summary>
		private void SafetySaveConfig() {
			if (!SystemShutdownFlag) {
				CyleViaConfig.SaveConfig();
			}
		}

		private bool _StayOnTop = false;

		/// <summary>
		/// The equality guard means assigning the field's current value does nothing. Restoring a
		/// stored false at startup therefore neither touches Topmost nor saves.
		/// </summary>
		private bool StayOnTop {
			get => _StayOnTop;
			set {
				if (_StayOnTop == value) return;
				_StayOnTop = value;
				Topmost = _StayOnTop;
				CyleViaConfig.Instance.StayOnTop = _StayOnTop;
				SafetySaveConfig();
			}
		}

		private bool _IgnoreTaskBar = false;

		/// <summary>
		/// A change re-anchors the window at once through AdjustWindowPos, using the current
		/// PosType, so the taskbar setting takes effect without waiting for the timer.
		/// </summary>
		private bool IgnoreTaskBar {
			get => _IgnoreTaskBar;
			set {
				if (_IgnoreTaskBar == value) {
					return;
				}

				_IgnoreTaskBar = value;
				FormUtils.AdjustWindowPos(this, PosType, _IgnoreTaskBar);
				CyleViaConfig.Instance.IgnoreTaskBar = _IgnoreTaskBar;
				SafetySaveConfig();
			}
		}

		/// <summary>
		/// The LeftTop default matches the menu items that InitDatas checks first. Restoring
		/// LeftTop from config is therefore a no-op in the PosType setter.
		/// </summary>
		private PositionType _PosType = PositionType.LeftTop;

		/// <summary>
		/// Gives the five position items radio behaviour: only the item passed in ends up checked,
		/// and the "tb" set copies the result item by item.
		/// </summary>
		private void PosMnChecked(MenuItem CheckedMn) {
			LeftTopMn.IsChecked =       LeftTopMn.Equals(CheckedMn)     ;
			LeftBottomMn.IsChecked =    LeftBottomMn.Equals(CheckedMn)  ;
			RightTopMn.IsChecked =      RightTopMn.Equals(CheckedMn)    ;
			RightBottomMn.IsChecked =   RightBottomMn.Equals(CheckedMn) ;
			FreedomMn.IsChecked =       FreedomMn.Equals(CheckedMn)     ;

			tbLeftTopMn.IsChecked =       LeftTopMn.IsChecked    ;
			tbLeftBottomMn.IsChecked =    LeftBottomMn.IsChecked ;
			tbRightTopMn.IsChecked =      RightTopMn.IsChecked   ;
			tbRightBottomMn.IsChecked =   RightBottomMn.IsChecked;
			tbFreedomMn.IsChecked =       FreedomMn.IsChecked    ;
		}

		/// <summary>
		/// In free (Any) mode the current Left/Top are written to config as well, so a window
		/// switched to free placement reopens where it was. The switch has no default, so a value
		/// outside the five cases leaves the menu checks unchanged.
		/// </summary>
		private PositionType PosType {
			get => _PosType;
			set {
				if (_PosType != value) {
					_PosType = value;
					FormUtils.AdjustWindowPos(this, PosType, IgnoreTaskBar);
					switch (PosType) {
					case PositionType.LeftTop:
						PosMnChecked(LeftTopMn);
						break;
					case PositionType.LeftBottom:
						PosMnChecked(LeftBottomMn);
						break;
					case PositionType.RightTop:
						PosMnChecked(RightTopMn);
						break;
					case PositionType.RightBottom:
						PosMnChecked(RightBottomMn);
						break;
					case PositionType.Any:
						PosMnChecked(FreedomMn);
						break;
					}
					CyleViaConfig.Instance.PosType = _PosType;
					if (PosType == PositionType.Any) {
						CyleViaConfig.Instance.Left = (int)Left;
						CyleViaConfig.Instance.Top = (int)Top;
					}
					SafetySaveConfig();
				}
			}
		}

		/// <summary>
		/// The getter derives the unit from menu checks in K, M, G order and falls back to GByte
		/// when neither KByteMn nor MByteMn is checked. The setter compares against this derived
		/// value, which is why InitDatas checks MByteMn before assigning the stored unit.
		/// </summary>
		private MemUnitType MemUnit {
			get {
				if (KByteMn.IsChecked) return MemUnitType.KByte;
				if (MByteMn.IsChecked) return MemUnitType.MByte;
				return MemUnitType.GByte;
			}
			set {
				if (value == MemUnit) return;
				switch (value) {
				case MemUnitType.KByte:
					KByteMn.IsChecked = true;
					MByteMn.IsChecked = false;
					GByteMn.IsChecked = false;
					tbKByteMn.IsChecked = true;
					tbMByteMn.IsChecked = false;
					tbGByteMn.IsChecked = false;
					break;
				case MemUnitType.MByte:
					KByteMn.IsChecked = false;
					MByteMn.IsChecked = true;
					GByteMn.IsChecked = false;
					tbKByteMn.IsChecked = false;
					tbMByteMn.IsChecked = true;
					tbGByteMn.IsChecked = false;
					break;
				case MemUnitType.GByte:
					KByteMn.IsChecked = false;
					MByteMn.IsChecked = false;
					GByteMn.IsChecked = true;
					tbKByteMn.IsChecked = false;
					tbMByteMn.IsChecked = false;
					tbGByteMn.IsChecked = true;
					break;
				}
				CyleViaConfig.Instance.MemUnit = value;
				SafetySaveConfig();
			}
		}

		/// <summary>
		/// No backing field: CommaMn's check state is the value, and tbCommaMn is kept equal to it.
		/// </summary>
		private bool ShowComma {
			get => CommaMn.IsChecked;
			set {
				if (value == ShowComma) return;
				CommaMn.IsChecked = value;
				tbCommaMn.IsChecked = value;
				CyleViaConfig.Instance.ShowComma = value;
				SafetySaveConfig();
			}
		}

		private void SetWeekdayMn(MenuItem ChkMn) {
			WeekDayNoneMn.IsChecked = WeekDayNoneMn.Equals(ChkMn);
			En2ChMn.IsChecked = En2ChMn.Equals(ChkMn);
			En3ChMn.IsChecked = En3ChMn.Equals(ChkMn);
			KanjiMn.IsChecked = KanjiMn.Equals(ChkMn);
			OsWeekdayMn.IsChecked = OsWeekdayMn.Equals(ChkMn);
			tbWeekDayNoneMn.IsChecked = WeekDayNoneMn.IsChecked;
			tbEn2ChMn.IsChecked = En2ChMn.IsChecked;
			tbEn3ChMn.IsChecked = En3ChMn.IsChecked;
			tbKanjiMn.IsChecked = KanjiMn.IsChecked;
			tbOsWeekdayMn.IsChecked = OsWeekdayMn.IsChecked;

		}

		/// <summary>
		/// When several items are checked, the first match in this order wins. With nothing
		/// matching, the result is None.
		/// </summary>
		private WeekdayType Weekday {
			get {
				if (En2ChMn.IsChecked) return WeekdayType.Eng2ch;
				if (En3ChMn.IsChecked) return WeekdayType.Eng3ch;
				if (KanjiMn.IsChecked) return WeekdayType.Kanji;
				if (OsWeekdayMn.IsChecked) return WeekdayType.OsSetting;
				return WeekdayType.None;
			}
			set {
				if (value == Weekday) return;
				switch (value) {
				case WeekdayType.None:
					SetWeekdayMn(WeekDayNoneMn);
					break;
				case WeekdayType.Eng2ch:
					SetWeekdayMn(En2ChMn);
					break;
				case WeekdayType.Eng3ch:
					SetWeekdayMn(En3ChMn);
					break;
				case WeekdayType.Kanji:
					SetWeekdayMn(KanjiMn);
					break;
				case WeekdayType.OsSetting:
					SetWeekdayMn(OsWeekdayMn);
					break;
				}
				CyleViaConfig.Instance.Weekday = value;
				SafetySaveConfig();
			}
		}

		private bool ShowSecond {
			get => SecondMn.IsChecked;
			set {
				if (value == ShowSecond) return;
				SecondMn.IsChecked = value;
				tbSecondMn.IsChecked = value;
				CyleViaConfig.Instance.ShowSecond = value;
				SafetySaveConfig();
			}
		}

		/// <summary>
		/// The getter reads the tray icon's visibility, not the menu. The menu checks are only
		/// rewritten here when the visibility actually changes.
		/// </summary>
		private bool ShowTasktrayIcon {
			get => ni.Visibility == Visibility.Visible;
			set {
				if (value == ShowTasktrayIcon) return;
				TasktrayMn.IsChecked = value;
				tbTasktrayMn.IsChecked = value;
				ni.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
				CyleViaConfig.Instance.ShowTasktrayIcon = value;
				SafetySaveConfig();
			}
		}

		/// <summary>
		/// Theme is reported if either menu set has its theme item checked. The setter calls
		/// ChangeTheme after saving, so the new colours apply immediately.
		/// </summary>
		private ColorType ColorType {
			get => (ThemeColorMn.IsChecked || tbThemeColorMn.IsChecked) ?
					   ColorType.Theme : ColorType.Default;


			set {
				if (value == ColorType) return;
				if (value == ColorType.Theme) {
					DefaultColorMn.IsChecked = false;
					ThemeColorMn.IsChecked = true;
					tbDefaultColorMn.IsChecked = false;
					tbThemeColorMn.IsChecked = true;
				} else {
					DefaultColorMn.IsChecked = true;
					ThemeColorMn.IsChecked = false;
					tbDefaultColorMn.IsChecked = true;
					tbThemeColorMn.IsChecked = false;
				}
				CyleViaConfig.Instance.Color = value;
				SafetySaveConfig();
				ChangeTheme();
			}
		}

		/// <summary>
		/// The suffix is appended to the memory figure in both UpdateTimeAndMem and CalcSize. The
		/// default of "MB" is unreachable while the MemUnit getter only returns the three listed
		/// units.
		/// </summary>
		private string MemUnitStr {
			get {
				switch (MemUnit) {
				case MemUnitType.KByte:
					return "KB";
				case MemUnitType.MByte:
					return "MB";
				case MemUnitType.GByte:
					return "GB";
				default:
					return "MB";
				}
			}
		}

		/// <summary>
		/// Rereads DateTime.Now on each access. For example, on a Wednesday the column index is 3.
		/// </summary>
		private string WeekdayStr => WeekdayStrs[(int)Weekday, (int)DateTime.Now.DayOfWeek];

		/// <summary>
		/// The divisor for raw byte counts. Integer division truncates, so 6,442,450,943 bytes with
		/// GByte selected gives 6. The largest constant, 1024*1024*1024, is 1,073,741,824 and fits
		/// in an int.
		/// </summary>
		private ulong MemModifier {
			get {
				switch (MemUnit) {
				case MemUnitType.KByte:
					return 1024;
				case MemUnitType.MByte:
					return 1024 * 1024;
				case MemUnitType.GByte:
					return 1024 * 1024 * 1024;
				default:
					return 1024 * 1024;
				}
			}
		}

		/// <summary>
		/// The culture's NumberFormatInfo is cloned once on first use with zero decimal digits, so
		/// "N" gives grouped integers such as 16,384 in a culture that groups with commas. Because
		/// the clone is cached, later culture changes are not picked up.
		/// </summary>
		private string ToCommaStr(ulong AValue) {
			if (nfi == null) {
				nfi = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
				nfi.NumberDecimalDigits = 0;
			}

			return AValue.ToString("N", nfi);
		}

		/// <summary>
		/// ShortestDayNames starts at Sunday, matching the DayOfWeek column order of WeekdayStrs.
		/// </summary>
		private void SetOsWeekdayStrs(DateTime N) {
			for (int i = 0; i < 7; i++) {
				WeekdayStrs[4, i] = "(" + DateTimeFormatInfo.CurrentInfo.ShortestDayNames[i] + ")";
			}
		}

		private NumberFormatInfo nfi = null;

		/// <summary>
		/// Builds the day-month label in the culture's order, the time label, and the memory label.
		/// It then records the minute/second stamp that OnTimer compares against.
		/// </summary>
		private void UpdateTimeAndMem() {
			DateTime Now = DateTime.Now;

			string skeleton =
				DateTimeFormatInfo.CurrentInfo.ShortDatePattern.ToUpper();

			string separator =
				DateTimeFormatInfo.CurrentInfo.DateSeparator;

			string date_header = "";


			// The short date pattern is upper-cased so that only the relative position of M and D
			// matters. For "dd.MM.yyyy" D is at 0 and M at 3, so the day comes first. Month-first
			// is the fallback whenever either letter is missing.
			int M = skeleton.IndexOf('M');
			int D = skeleton.IndexOf('D');
			if (M == -1 || D == -1 || M < D) {
				date_header =
					$"{Now.Month:00}{separator}{Now.Day:00}";
			} else {
				date_header =
					$"{Now.Day:00}{separator}{Now.Month:00}";
			}

			DateLB.Content = date_header + WeekdayStr;


			if (ShowSecond) {
				// TimeSpan.ToString starts with "hh:mm:ss" for a time of day, so 8 characters keep
				// the seconds and 5 drop them. The separator here is always a colon, whereas
				// CalcSize measures with the culture's TimeSeparator.
				TimeLB.Content = Now.TimeOfDay.ToString().Substring(0, 8);
			} else {
				TimeLB.Content = Now.TimeOfDay.ToString().Substring(0, 5);
			}
			MEMORYSTATUSEX status = new MEMORYSTATUSEX();

			ulong availPhys = 0;

			// The native call requires dwLength set to the structure size. If the call fails,
			// availPhys stays 0 and the label shows 0 in the current unit.
			status.dwLength = (uint)Marshal.SizeOf(status);
			if (GlobalMemoryStatusEx(ref status)) {
				availPhys = status.ullAvailPhys / MemModifier;
			}

			if (ShowComma) {
				MemLB.Content = ToCommaStr(availPhys) + MemUnitStr;
			} else {
				MemLB.Content = availPhys.ToString() + MemUnitStr;
			}

			// The stamp is minute*100 + second; for example, 12:34:56 gives 3456. It changes once
			// per wall-clock second, which is how OnTimer detects a new second among its 200 ms
			// ticks.
			tPassed = (Now.Minute * 100) + Now.Second;
		}

		/// <summary>
		/// -1 can never equal a real stamp, so the first tick after startup always counts as a
		/// change.
		/// </summary>
		int tPassed = -1;

		DispatcherTimer timer;
		/// <summary>
		/// InitDatas reads and writes named XAML elements, so it must come after
		/// InitializeComponent.
		/// </summary>
		public
		MainWindow() {
			InitializeComponent();
			InitDatas();
		}

		/// <summary>
		/// label1 holds the chosen font. DateLB, TimeLB and MemLB copy its family, size, weight and
		/// style, but not its stretch.
		/// </summary>
		private void FontSettingForLabel(ref Label ALabel) {
			ALabel.FontFamily = label1.FontFamily;
			ALabel.FontSize = label1.FontSize;
			ALabel.FontWeight = label1.FontWeight;
			ALabel.FontStyle = label1.FontStyle;
		}

		private void FontSettingForLabels() {
			FontSettingForLabel(ref DateLB);
			FontSettingForLabel(ref TimeLB);
			FontSettingForLabel(ref MemLB);
		}

		/// <summary>
		/// Two separate Image objects are built because one WPF element can have only one parent,
		/// and each menu item needs its own icon.
		/// </summary>
		private void SetSmallShieldIcon()  {
			StockIcon UACIcon = new StockIcon() {
													Identifier = StockIconIdentifier.Shield,
													Small      = true
												};

			Image img_UAC = new Image() {
											Source  = UACIcon.Bitmap,
											Stretch = Stretch.None
										};

			AdjustTimeMn.Icon = img_UAC;

			Image tb_img_UAC = new Image() {
							Source  = UACIcon.Bitmap,
							Stretch = Stretch.None
						};

			tbAdjustTimeMn.Icon = tb_img_UAC;
		}

		/// <summary>
		/// Each option gets a known menu state first and is then assigned from config, so the
		/// setters' equality guards compare against that state. The font is restored onto label1
		/// before CalcSize measures it, and the timer starts only after all settings are in place.
		/// </summary>
		private void
		InitDatas() {
			dragging_now = false;

			LeftTopMn.IsChecked = true;
			tbLeftTopMn.IsChecked = true;

			SetSmallShieldIcon();

			SetOsWeekdayStrs(DateTime.Now);

			CyleViaConfig.LoadConfig();

			TasktrayMn.IsChecked = tbTasktrayMn.IsChecked = true;
			ShowTasktrayIcon = CyleViaConfig.Instance.ShowTasktrayIcon;
			MByteMn.IsChecked = true;
			tbMByteMn.IsChecked = true;
			MemUnit = CyleViaConfig.Instance.MemUnit;
			ShowComma = CyleViaConfig.Instance.ShowComma;

			WeekDayNoneMn.IsChecked = true;
			tbWeekDayNoneMn.IsChecked = true;

			Weekday = CyleViaConfig.Instance.Weekday;
			SecondMn.IsChecked = false;
			tbSecondMn.IsChecked = false;
			ShowSecond = CyleViaConfig.Instance.ShowSecond;

			// The stored position is applied here and again before PosType is assigned. In free
			// mode, the PosType setter then writes these same values back.
			Left = CyleViaConfig.Instance.Left;
			Top = CyleViaConfig.Instance.Top;

			// If the stored family name makes construction throw, a fixed fallback family is used.
			// The same try/convert/fallback pattern follows for style, weight and stretch, which
			// are stored as converter strings.
			try {
				label1.FontFamily = new System.Windows.Media.FontFamily(CyleViaConfig.Instance.FontFamily);
			} catch {
				label1.FontFamily = new System.Windows.Media.FontFamily("メイリオ");
			}

			label1.FontSize = CyleViaConfig.Instance.FontSize;

			FontStyleConverter fsc = new FontStyleConverter();
			try {
				label1.FontStyle =
					(System.Windows.FontStyle)fsc.ConvertFromString(CyleViaConfig.Instance.FontStyle);
			} catch {
				label1.FontStyle = (System.Windows.FontStyle)fsc.ConvertFromString("Normal");
			}

			FontWeightConverter fwc = new FontWeightConverter();
			try {
				label1.FontWeight =
					(System.Windows.FontWeight)fwc.ConvertFromString(CyleViaConfig.Instance.FontWeight);
			} catch {
				label1.FontWeight = (System.Windows.FontWeight)fwc.ConvertFromString("Normal");
			}

			FontStretchConverter ffc = new FontStretchConverter();
			try {
				label1.FontStretch =
					(System.Windows.FontStretch)ffc.ConvertFromString(CyleViaConfig.Instance.FontStretch);
			} catch {
				label1.FontStretch = (System.Windows.FontStretch)ffc.ConvertFromString("Normal");
			}

			FontSettingForLabels();
			CalcSize();
			UpdateTimeAndMem();

			// The IgnoreTaskBar and StayOnTop setters do not touch menu items, so the checks are
			// set directly from config here.
			IgnoreTaskBarMn.IsChecked = tbIgnoreTaskBarMn.IsChecked = CyleViaConfig.Instance.IgnoreTaskBar;
			IgnoreTaskBar = CyleViaConfig.Instance.IgnoreTaskBar;
			StayOnTopMn.IsChecked = tbStayOnTopMn.IsChecked = CyleViaConfig.Instance.StayOnTop;
			StayOnTop = CyleViaConfig.Instance.StayOnTop;
			if (CyleViaConfig.Instance.PosType == PositionType.Any) {
				Left = CyleViaConfig.Instance.Left;
				Top = CyleViaConfig.Instance.Top;
			}

			// PosType is applied after IgnoreTaskBar, so the first anchoring uses the restored
			// taskbar setting.
			PosType = CyleViaConfig.Instance.PosType;
			// When the stored colour is Default, the ColorType setter returns early. The explicit
			// ChangeTheme call ensures the theme is applied either way.
			DefaultColorMn.IsChecked = tbDefaultColorMn.IsChecked = true;
			ColorType = CyleViaConfig.Instance.Color;
			ChangeTheme();

			timer = new DispatcherTimer();
			timer.Tick += OnTimer;
			timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
			// タイマーをスタートさせます
			timer.Start();
		}

		/// <summary>
		/// Counts stamp changes, that is elapsed seconds seen by the timer. It resets to 0 at
		/// OneMinute.
		/// </summary>
		int    SecondCounter     = 0;

		const int OneMinute = 60;

		/// <summary>
		/// Runs every 200 ms but acts on the labels only when the second has changed. Window
		/// re-anchoring is still tried on every tick, outside a drag, so a moved work area is
		/// followed within a tick. Nothing runs once shutdown has begun or before label1 is
		/// initialized.
		/// </summary>
		private void OnTimer(object  sender, EventArgs e) {
			if (SystemShutdownFlag) return;
			if (!label1.IsInitialized) {
				return;
			}

			DateTime Now = DateTime.Now;
			int      T   = (Now.Minute * 100) + Now.Second;

			bool timeChanged = (tPassed != T);
			if (timeChanged) {
				SecondCounter++;
				if (SecondCounter >= OneMinute) {
					SecondCounter = 0;
					// About once a minute the runtime check runs. If it reports anything, the
					// timer stops, a toast with a 7-second close timer is shown modally, and the
					// main window closes.
					if (UpdateChecker.IsExistsNewerVerRuntime() != UpdateChecker.resultType.None) {
						timer.Stop();
						ToastWin w = new ToastWin() {
														Owner = this
													};
						w.SetCloseTimer(7);
						w.ShowDialog();
						Close();
						return;
					}
				}
			}

			// During a drag, neither the labels nor the position are updated, so the anchoring
			// cannot fight the user's mouse. The update counter above still advances.
			if (label1.IsMouseCaptured) return;
			if (dragging_now) return;
			if (timeChanged) {
				UpdateTimeAndMem();
			}

			var OldLeft = Left;
			var   OldTop  = Top;
			FormUtils.AdjustWindowPos(this, PosType, IgnoreTaskBar);
			// Only an actual move is persisted, so steady-state ticks do not write the config
			// file.
			if (OldLeft != Left || OldTop != Top) {
				SavePosition();
			}
		}

		private void QuitMn_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		/// <summary>
		/// Builds text in label1's typeface for measuring only. The brush and pixels-per-dip of 1.0
		/// do not affect the width and height that CalcSize reads.
		/// </summary>
		private FormattedText MakeFT(string AText) {
			FormattedText rtn = new FormattedText(AText,
												  CultureInfo.CurrentCulture,
												  FlowDirection.LeftToRight,
												  new Typeface(label1.FontFamily,
															   label1.FontStyle,
															   label1.FontWeight,
															   label1.FontStretch),
												  label1.FontSize,
												  Brushes.Black,
												  1.0);

			rtn.SetFontFamily(label1.FontFamily);
			rtn.SetFontStyle(label1.FontStyle);
			rtn.SetFontWeight(label1.FontWeight);
			rtn.SetFontStretch(label1.FontStretch);
			rtn.SetFontSize(label1.FontSize);

			return rtn;
		}

		/// <summary>
		/// Fills MEMORYSTATUSEX with current memory figures. The bool return is false on failure,
		/// and callers then keep their default of 0.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

		/// <summary>
		/// The field order and types follow the native structure. Its size, as computed by
		/// Marshal.SizeOf, is passed in dwLength.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		struct MEMORYSTATUSEX {
			public uint  dwLength;
			public uint  dwMemoryLoad;
			public ulong ullTotalPhys;
			public ulong ullAvailPhys;
			public ulong ullTotalPageFile;
			public ulong ullAvailPageFile;
			public ulong ullTotalVirtual;
			public ulong ullAvailVirtual;
			public ulong ullAvailExtendedVirtual;
		}

		// size calc
		private void CalcSize() {
			// width,height
			FormattedText NumberOneFt = MakeFT("0");

			// Finds the widest digit N and the tallest height among "0" to "9". Every worst-case
			// string below is built from N, so the window fits any digits that can appear.
			double W = NumberOneFt.Width;
			double H = NumberOneFt.Height;

			char N = '0';
			// number
			for (char c = '1'; c <= '9'; c++) {
				NumberOneFt = MakeFT(c.ToString());
				if (NumberOneFt.Width > W) {
					N = c;
					W = NumberOneFt.Width;
				}

				if (NumberOneFt.Height > H)
					H = NumberOneFt.Height;
			}

			// Half a digit width serves as the gap in grid columns 1 and 3, between date, time and
			// memory.
			double W1 = W / 2;

			string sBiggestDate =
				N.ToString()                                              +
				N.ToString()                                              +
				DateTimeFormatInfo.CurrentInfo.DateSeparator +
				N.ToString()                                              +
				N.ToString();

			// Takes the widest weekday suffix in the current mode. When the row holds only empty
			// strings, the suffix is empty and only the date is measured.
			string sBiggestWeekday = WeekdayStrs[(int)Weekday, 0];
			NumberOneFt = MakeFT(sBiggestWeekday);
			double SizeW1 = NumberOneFt.Width;
			if (NumberOneFt.Height > H)
				H = NumberOneFt.Height;
			for (int i = 1; i < 7; i++) {
				NumberOneFt = MakeFT(WeekdayStrs[(int)Weekday, i]);
				if (NumberOneFt.Width > SizeW1) {
					sBiggestWeekday = WeekdayStrs[(int)Weekday, i];
					SizeW1 = NumberOneFt.Width;
				}

				if (NumberOneFt.Height > H)
					H = NumberOneFt.Height;
			}

			NumberOneFt = MakeFT(sBiggestDate + sBiggestWeekday);
			// Padding.Left is doubled, assuming the right padding equals the left.
			SizeW1 = NumberOneFt.Width +
					 2   *
					 DateLB.Padding.Left;
			if (NumberOneFt.Height > H)
				H = NumberOneFt.Height;

			string sBiggestTime =
				N.ToString()                                              +
				N.ToString()                                              +
				DateTimeFormatInfo.CurrentInfo.TimeSeparator +
				N.ToString()                                              +
				N.ToString();

			if (ShowSecond) {
				// Appends a second separator and two more widest digits, so shown seconds widen
				// the time column.
				sBiggestTime += DateTimeFormatInfo.CurrentInfo.TimeSeparator + N + N;
			}

			NumberOneFt = MakeFT(sBiggestTime);
			double SizeW2 = NumberOneFt.Width +
							2   *
							TimeLB.Padding.Left;

			if (NumberOneFt.Height > H)
				H = NumberOneFt.Height;

			// mem
			MEMORYSTATUSEX status    = new MEMORYSTATUSEX();
			ulong          totalPhys = 0;
			ulong          availPhys = 0;

			status.dwLength = (uint)Marshal.SizeOf(status);
			if (GlobalMemoryStatusEx(ref status)) {
				availPhys = status.ullAvailPhys / MemModifier;
				totalPhys = status.ullTotalPhys / MemModifier;
			}

			// Sizes the memory column from the total memory, since available memory can never have
			// more digits. For example, 16 GB gives "16", two digits, so the template is 11.
			int   totalDigits = totalPhys.ToString().Length;
			ulong biggestNum  = 0;

			for (int i = 0; i < totalDigits; i++) {
				// A number of all ones with the right digit count lets ToCommaStr place the group
				// separators. Replacing every '1' with N then gives the widest digits while
				// keeping those separators; for example, 11111111 becomes "11,111,111" before the
				// swap.
				biggestNum = (biggestNum * 10) + 1;
			}

			string sBiggestMem = "";
			if (ShowComma) {
				sBiggestMem = ToCommaStr(biggestNum);
			} else {
				sBiggestMem = biggestNum.ToString();
			}

			sBiggestMem = sBiggestMem.Replace('1', N);

			sBiggestMem += MemUnitStr;
			NumberOneFt =  MakeFT(sBiggestMem);
			double SizeW3 = NumberOneFt.Width +
							2   *
							MemLB.Padding.Left;

			if (NumberOneFt.Height > H)
				H = NumberOneFt.Height;
			const int BMargin = 4;
			const int XMargin = 6;
			// Height is the tallest measured text plus fixed top and bottom margins. Width is the
			// five column widths plus the left margin.
			Height = XMargin + H + BMargin;
			Width = XMargin + SizeW1 + W1 + SizeW2 + W1 + SizeW3;

			// Setting MinWidth and MaxWidth to the same value pins each grid column, so the labels
			// cannot reflow as their text changes.
			LbGrid.ColumnDefinitions[0].MaxWidth = LbGrid.ColumnDefinitions[0].MinWidth = SizeW1;
			LbGrid.ColumnDefinitions[1].MaxWidth = LbGrid.ColumnDefinitions[1].MinWidth = W1;
			LbGrid.ColumnDefinitions[2].MaxWidth = LbGrid.ColumnDefinitions[2].MinWidth = SizeW2;
			LbGrid.ColumnDefinitions[3].MaxWidth = LbGrid.ColumnDefinitions[3].MinWidth = W1;
			LbGrid.ColumnDefinitions[4].MaxWidth = LbGrid.ColumnDefinitions[4].MinWidth = SizeW3;
		}

		/// <summary>
		/// Called after any option that changes text width. It re-measures, refreshes the labels,
		/// then re-anchors, because a new size moves a window pinned to a right or bottom edge.
		/// </summary>
		private void CalcSizeAndPos() {
			if (SystemShutdownFlag) return;
			CalcSize();
			UpdateTimeAndMem();
			var OldLeft = Left;
			var   OldTop  = Top;
			FormUtils.AdjustWindowPos(this, PosType, IgnoreTaskBar);
			if (OldLeft != Left || OldTop != Top) {
				SavePosition();
			}
		}

		private void AboutMn_Click(object sender, RoutedEventArgs e) {
			AboutF wAbout = new AboutF() {
											 Owner = this
										 };
			wAbout.ShowDialog();
		}

		/// <summary>
		/// Static, so the flag is shared by every MainWindow instance.
		/// </summary>
		private static bool dragging_now;
		private Point     sv_pt;
		private Point     sv_cursor_pt;

		/// <summary>
		/// Dragging is allowed only in free (Any) mode. The window-relative cursor point plus the
		/// window origin gives a point in the same coordinate space as Left and Top.
		/// </summary>
		private void label1_MouseLeftButtonDown(object                  sender, MouseButtonEventArgs e) {
			if (PosType != PositionType.Any) return;
			if (label1.CaptureMouse()) {
				sv_pt        = new Point(Left, Top);
				sv_cursor_pt = e.GetPosition(this);
				sv_cursor_pt.X += sv_pt.X;
				sv_cursor_pt.Y += sv_pt.Y;
				Cursor =  Cursors.Hand;
				dragging_now = true;
			}
		}
	  

		/// <summary>
		/// Moves the window by the change in that absolute cursor point, then rebases. For example,
		/// if the start point is 110 (Left 100, offset 10) and the offset becomes 13, the point is
		/// 113 and Left becomes 103.
		/// </summary>
		private void label1_MouseMove(object sender, MouseEventArgs e) {
			if (label1.IsMouseCaptured && dragging_now) {
				var cursor_pt = e.GetPosition(this);
				cursor_pt.X += Left;
				cursor_pt.Y += Top;
				Left        += cursor_pt.X - sv_cursor_pt.X;
				Top         += cursor_pt.Y - sv_cursor_pt.Y;
				sv_pt        = new Point(Left, Top);
				sv_cursor_pt = cursor_pt;
			}
		}

		private void SavePosition() {
			CyleViaConfig.Instance.Left = (int)Left ;
			CyleViaConfig.Instance.Top = (int)Top  ;
			SafetySaveConfig();
		}

		/// <summary>
		/// The position is saved only on release, not on each move.
		/// </summary>
		private void label1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (label1.IsMouseCaptured && dragging_now) {
				label1.ReleaseMouseCapture();
				Cursor = Cursors.Arrow;
				SavePosition();
				dragging_now = false;
			}
		}

		/// <summary>
		/// Both menu sets share this handler, so sender is matched against each pair. A sender
		/// matching none changes nothing.
		/// </summary>
		private void PosTypeMn_Click(object sender, RoutedEventArgs e) {
			if (LeftTopMn.Equals(sender) || tbLeftTopMn.Equals(sender)) {
				PosType = PositionType.LeftTop;
				return;
			}
			if (LeftBottomMn.Equals(sender) || tbLeftBottomMn.Equals(sender)) {
				PosType = PositionType.LeftBottom;
				return;
			}
			if (RightTopMn.Equals(sender) || tbRightTopMn.Equals(sender)) {
				PosType = PositionType.RightTop;
				return;
			}
			if (RightBottomMn.Equals(sender) || tbRightBottomMn.Equals(sender)) {
				PosType = PositionType.RightBottom;
				return;
			} 
			if (FreedomMn.Equals(sender) || tbFreedomMn.Equals(sender)) {
				PosType = PositionType.Any;
			}
		}

		/// <summary>
		/// The handler flips the check itself and copies it into the tb item before applying. The
		/// property setter does not update menus.
		/// </summary>
		private void StayOnTopMn_Click(object sender, RoutedEventArgs e) {
			StayOnTopMn.IsChecked = !StayOnTopMn.IsChecked;
			tbStayOnTopMn.IsChecked = StayOnTopMn.IsChecked;
			StayOnTop = StayOnTopMn.IsChecked;
		}

		private void IgnoreTaskBarMn_Click(object sender, RoutedEventArgs e) {
			IgnoreTaskBarMn.IsChecked = !IgnoreTaskBarMn.IsChecked;
			tbIgnoreTaskBarMn.IsChecked = IgnoreTaskBarMn.IsChecked;
			IgnoreTaskBar = IgnoreTaskBarMn.IsChecked;
		}

		/// <summary>
		/// Opens the font dialog near the window, prefilled with label1's font. On OK it stores the
		/// result as strings that InitDatas parses back with the WPF converters, then resizes for
		/// the new metrics.
		/// </summary>
		private void WpfFontDialog() {
			emanual.Wpf.Dialogs.FontDialogEx FDg = new emanual.Wpf.Dialogs.FontDialogEx();

			FDg.Left = Left + 50;
			FDg.Top = Top + 50;

			emanual.Wpf.Dialogs.ToolFont tf = new emanual.Wpf.Dialogs.ToolFont();
			tf.FontFamily = label1.FontFamily;
			tf.FontSize = label1.FontSize;
			tf.FontWeight = label1.FontWeight;
			tf.FontStyle = label1.FontStyle;
			tf.FontStretch = label1.FontStretch;
			tf.FontLanguage = "";
			FDg.Font = tf;
			FDg.SampleText =
				"AaBbYyZz\r\n" +
				"Ａａあぁアァ亜宇";

			if (FDg.ShowDialog().Value) {
				FDg.SetPropertyToTargetObject(label1);
				CyleViaConfig.Instance.FontFamily  = label1.FontFamily.ToString();
				CyleViaConfig.Instance.FontSize    = label1.FontSize;
				CyleViaConfig.Instance.FontWeight  = label1.FontWeight.ToString();
				CyleViaConfig.Instance.FontStyle   = label1.FontStyle.ToString();
				CyleViaConfig.Instance.FontStretch = label1.FontStretch.ToString();

				FontSettingForLabels();
				CalcSizeAndPos();
				SafetySaveConfig();
			}
		}

		private void FontMn_Click(object sender, RoutedEventArgs e) {
			WpfFontDialog();
		}

		/// <summary>
		/// Opens the Windows date/time control panel through rundll32 with shell execution. The
		/// menu carries the UAC shield icon set in SetSmallShieldIcon.
		/// </summary>
		private void AdjustTimeMn_Click(object sender, RoutedEventArgs e) {
			Process pro = new Process {
										  StartInfo = {
														  FileName               = "rundll32.exe",
														  Arguments              = "shell32.dll,Control_RunDLL Timedate.cpl",
														  UseShellExecute        = true,
														  Verb                   = "open"
													  }
									  };

			pro.Start();
		}

		private void MemUnitMn_Click(object sender, RoutedEventArgs e) {
			if (KByteMn.Equals(sender) || tbKByteMn.Equals(sender)) {
				MemUnit = MemUnitType.KByte;
			} else if (MByteMn.Equals(sender) || tbMByteMn.Equals(sender)) {
				MemUnit = MemUnitType.MByte;
			} else if (GByteMn.Equals(sender) || tbGByteMn.Equals(sender)) {
				MemUnit = MemUnitType.GByte;
			}

			// Switching the unit changes the memory digit count and suffix, so the window is
			// re-measured.
			CalcSizeAndPos();
		}

		private void CommaMn_Click(object sender, RoutedEventArgs e) {
			ShowComma = !ShowComma;
			CalcSizeAndPos();
		}

		/// <summary>
		/// Each weekday mode has a different suffix width, so CalcSizeAndPos follows the change.
		/// </summary>
		private void WeekdayMn_Click(object sender, RoutedEventArgs e) {
			if (WeekDayNoneMn.Equals(sender) || tbWeekDayNoneMn.Equals(sender)) {
				Weekday = WeekdayType.None;
			} else if (En2ChMn.Equals(sender) || tbEn2ChMn.Equals(sender)) {
				Weekday = WeekdayType.Eng2ch;
			} else if (En3ChMn.Equals(sender) || tbEn3ChMn.Equals(sender)) {
				Weekday = WeekdayType.Eng3ch;
			} else if (KanjiMn.Equals(sender) || tbKanjiMn.Equals(sender)) {
				Weekday = WeekdayType.Kanji;
			} else if (OsWeekdayMn.Equals(sender) || tbOsWeekdayMn.Equals(sender)) {
				Weekday = WeekdayType.OsSetting;
			}

			CalcSizeAndPos();
		}

		private void SecondMn_Click(object sender, RoutedEventArgs e) {
			ShowSecond = !ShowSecond;
			CalcSizeAndPos();
		}

		private void TasktrayMn_Click(object sender, RoutedEventArgs e) {
			ShowTasktrayIcon = !ShowTasktrayIcon;
		}

		private void DefaultColorMn_Click(object sender, RoutedEventArgs e) {
			ColorType = ColorType.Default;
		}

		private void ThemeColorMn_Click(object sender, RoutedEventArgs e) {
			ColorType = ColorType.Theme;
		}

		/// <summary>
		/// The AppsUseLightTheme value 0 means apps use the dark theme. A missing key, a missing
		/// value or a non-int value all count as light.
		/// </summary>
		static bool IsWindowsDarkMode() {
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(
																		@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize"
																   )) {
				var value = key?.GetValue("AppsUseLightTheme");

				return (value is int i) && (i == 0);
			}
		}

		/// <summary>
		/// Uses opacity rather than visibility, so the rectangles keep their place in layout
		/// whether or not they are shown.
		/// </summary>
		void ShowFakeButton(bool bShow) {
			rectangleC.Opacity = bShow ? 1 : 0;
			rectangleL.Opacity = bShow ? 1 : 0;
			rectangleLB.Opacity = bShow ? 1 : 0;
			rectangleLT.Opacity = bShow ? 1 : 0;
			rectangleR.Opacity = bShow ? 1 : 0;
			rectangleRB.Opacity = bShow ? 1 : 0;
			rectangleRT.Opacity = bShow ? 1 : 0;
		}

		/// <summary>
		/// The theme is taken from the first merged application dictionary. When that is not a
		/// DynamicAero2 Theme, only the rectangle opacity changes.
		/// </summary>
		void ChangeTheme() {
			Theme t = Application.Current.Resources.MergedDictionaries[0] as Theme;
			switch (this.ColorType) {
			case ColorType.Default:
				if (t != null)
					t.Color = DynamicAero2.ThemeColor.Blue;
				ShowFakeButton(true);
				break;
			case ColorType.Theme:
				if (IsWindowsDarkMode()) {
					if (t != null)
						t.Color = DynamicAero2.ThemeColor.Black;
					ShowFakeButton(false);
				} else {
					if (t != null)
						t.Color = DynamicAero2.ThemeColor.White;
					ShowFakeButton(false);
				}

				break;
			}
		}

		const int WM_SETTINGCHANGE = 0x001A;
		const int WM_QUERYENDSESSION = 0x0011;
		const int WM_ENDSESSION = 0x0016; // 'WM_ENDSESSION' message definition
		const uint ENDSESSION_LOGOFF = 0x80000000; // 'ENDSESSION_LOGOFF' message definition
		bool SystemShutdownFlag = false; // システムシャットダウンフラグ

		/// <summary>
		/// Hooked in Window_Loaded. Every path returns zero and leaves handled false, except a
		/// colour-setting change, so default processing still runs for the session messages.
		/// </summary>
		private IntPtr WndProc(
			IntPtr              hwnd,
			int                 msg,
			IntPtr              wParam,
			IntPtr              lParam,
			ref bool            handled) {
			IntPtr rtn = IntPtr.Zero;
			switch (msg) {
			case WM_SETTINGCHANGE: {
				// Windows sends WM_SETTINGCHANGE with the string "ImmersiveColorSet" when the
				// colour mode changes, so the theme is re-applied live.
				if (Marshal.PtrToStringAuto(lParam) == "ImmersiveColorSet") {
					ChangeTheme();
					handled = true;
				} else {
					handled = false;
				}
				return rtn;
			}
			// Stops the timer and blocks further saves as soon as the session may end. handled
			// stays false, so the default answer goes back to Windows.
			case WM_QUERYENDSESSION:
				timer.Stop();
				SystemShutdownFlag = true;
				handled = false;
				return rtn;
			case WM_ENDSESSION:
				// Covers the case where WM_ENDSESSION arrives without a prior WM_QUERYENDSESSION
				// being seen.
				if (SystemShutdownFlag == false) {
					timer.Stop();
					SystemShutdownFlag = true;
				}
				handled = false;
				return rtn;
			default:
				handled = false;
				return rtn;
			}
		}

		private void
		Window_Loaded(object                  sender, RoutedEventArgs e) {
			// The HWND exists only once the window is loaded, so the message hook cannot be
			// installed any earlier.
			IntPtr  hWnd       = new WindowInteropHelper(this).Handle;
			HwndSource hWndSource = HwndSource.FromHwnd(hWnd);
			hWndSource.AddHook(WndProc);

			ChangeTheme();
		}

		private void Window_Closed(object sender, EventArgs e)  {
			// Stops the timer so OnTimer no longer runs against the closed window, including after
			// the runtime-update path calls Close.
			timer.Stop();
		}
	}
}

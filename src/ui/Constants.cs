/*
 * Holds app-wide UI constants: the app's names, string keys for popup messages, colors, a memory
 * size, and font sizes and control heights that differ between Android and other platforms. Values
 * that depend on the platform are chosen through Device.RuntimePlatform. ButtonFont also scales
 * with the screen width reported by IScreenSize. RangePattern picks, by key, the format string
 * used to show a range.
 */
using it.dratefen.calibrator.IOC;
using Xamarin.Forms;

namespace it.dratefen.calibrator.UI
{
	public static class Constants
	{

		public const string APP_NAME = "Dratefen SMC";
		public const string APP_FULL_NAME = "Dratefen SMART CALIBRATOR";


		//POPUP MSG
		public const string MSG_INPUT_ROWPRESET = "RowPresetInput";
		public const string MSG_PRESET_SAVED = "PresetSaved";
        public const string MSG_CJ_SET = "ColdJunctionSet";
		public const string MSG_FREQ_SET = "FrequencySet";
		public const string MSG_AVG_FILTER_SET = "avgFilterSet";
		public const string MSG_GEN_OPTIONS = "genOptions";
		public const string MSG_DL_OPTIONS = "dlOptions";
		public const string MSC_DRATEFEN = "MSC_Dratefen";



		/// <summary>
		/// Colors are given as RGB with components from 0 to 255.
		/// </summary>
		public readonly static Color ColorBackground = Color.FromRgb(55, 156, 214);
		public readonly static Color ColorButtonBackground = Color.FromRgb(55, 156, 214);
		public readonly static Color ColorButtonText = Color.FromRgb(255, 255, 255);

		public readonly static Color ColorFrame = Color.FromRgb(255, 255, 255);


		public readonly static Color ColorBackgroundDeviceConnected = Color.FromRgb(204, 204, 204);
		public readonly static Color ColorBackgroundMeasure = Color.FromRgb(118, 183, 42);
		public readonly static Color ColorBackgroundGeneration = Color.FromRgb(251, 185, 0);

		public readonly static Color ColorText = Color.FromRgb(255, 255, 255);
		public readonly static Color ColorTextDark = Color.FromRgb(51, 51, 51);

		public readonly static Color OUTPUT_ON = Color.FromRgb(46, 204, 64);
		public readonly static Color OUTPUT_OFF = Color.FromRgb(170, 170, 170);

		public readonly static long TotalMemory = 65536;


        /// <summary>
        /// Both use the same orange, and off differs from on only by its low alpha, 50 of 255.
        /// </summary>
        public static Color ComunicationLedOff = Color.FromRgba(255, 128, 0, 50);
        public static Color ComunicationLedOn = Color.FromRgba(255, 128, 0, 255);


        /// <summary>
        /// Evaluated on every read, unlike the readonly fonts, which are fixed once when the class
        /// is first used.
        /// </summary>
        public static double ButtonHeight
		{
			get
            {
				if(Device.RuntimePlatform == Device.Android)
                {
					return 37.5;
                }
				return 34.5;
            }
		}

		public static double MainFontFactor
		{
			get
			{
				if (Device.RuntimePlatform == Device.Android)
					return 0.2864583333333333;
				return 0.2734375;
			}
		}


		/// <summary>
		/// Android takes the font as "file#family", the Xamarin.Forms form for a bundled font
		/// asset. Other platforms take the family name alone.
		/// </summary>
		public static string MeasureFontFamily = Device.RuntimePlatform == Device.Android ? "pt_sans-narrow-web-regular.ttf#PT Sans Narrow" : "PT Sans Narrow";

		/// <summary>
		/// Computed once during class initialization, so an IScreenSize implementation must be
		/// registered before any Constants member is first used. Both platforms use the same
		/// factor, 5/12 of the screen width.
		/// </summary>
		public readonly static Font ButtonFont = Font.Default.WithSize(DependencyService.Get<IScreenSize>().Width * (Device.RuntimePlatform == Device.Android ? 0.4166666666666667 : 0.4166666666666667)).WithAttributes(FontAttributes.Bold);


		public readonly static Font AvgMisureFontSize = Font.Default.WithSize(Device.RuntimePlatform == Device.Android ? 28 : 24);
		public readonly static Font SecMisureFontSize = Font.Default.WithSize(Device.RuntimePlatform == Device.Android ? 22 : 20);
		public readonly static Font LB_SecMisureFontSize = Font.Default.WithSize(Device.RuntimePlatform == Device.Android ? 20 : 18);
		public readonly static Font MeasureDescription = Font.Default.WithSize(Device.RuntimePlatform == Device.Android ? 26 : 22);
		

		public readonly static Font LBRangeFont = Font.Default.WithSize(Device.RuntimePlatform == Device.Android ? 12.5 : 10.5);
		public readonly static Font CJFontSize = Font.Default.WithSize(Device.RuntimePlatform == Device.Android ? 17 : 12);

		public readonly static Font RampButton = Font.Default.WithSize(Device.RuntimePlatform == Device.Android ? 17 : 12);


		/// <summary>
		/// Returns a composite format string. By default it has four placeholders, "{0} {1}..{2}
		/// {3}". For the listed voltage and current keys it is just "{0}", so only the first
		/// argument would appear. An empty or unknown key gets the four-placeholder form.
		/// </summary>
		public static string RangePattern(string key = "")
		{
			string res = "{0} {1}..{2} {3}";
			switch(key)
			{
				case "VoltageHi":
				case "VoltageLow":
				case "MeasureActiveCurrent":
				case "GenerationActiveCurrent":
				case "MeasureActiveCurrent420":
				case "GenerationActiveCurrent420":
				case "MeasurePassiveCurrent":
				case "GenerationPassiveCurrent":
				case "MeasurePassiveCurrent420":
				case "GenerationPassiveCurrent420":
					res = "{0}";
					break;
			}
			return res;
		}

	}
}

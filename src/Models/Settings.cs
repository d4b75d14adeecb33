/*
 * Persists the calibrator's per-model and app-wide options as key/value pairs in the platform
 * settings store reached through CrossSettings.Current. Most values come as a pair of overloads.
 * The getter builds a key from a prefix constant plus the caller's key and returns the stored
 * value or the caller's default. The setter writes the value or, given null, removes the key so
 * later reads fall back to the default. The load-cell end scale also stores a decimal count, a
 * ramp is saved as a length plus one time and one level entry per point, and ramp names are kept
 * as one '|'-joined string per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using it.dratefen.calibrator.IOC;
using SQLite;
using it.dratefen.calibrator.UI;
using it.dratefen.calibrator.Pages.Rampe;
using static it.dratefen.calibrator.Models.Calibrations;

namespace it.dratefen.calibrator.Models
{
	public static class Settings
	{
		/// <summary>
		/// Each constant is a key prefix. The caller's key, and for some values a scale number,
		/// ramp name or point index, is appended after it, so the same option kept for two models
		/// lands under two different keys.
		/// </summary>
		private const string GENERATION = "generation_";
		private const string RAMP = "ramp_";
		private const string RAMP_LEN = "ramp_len_";
		private const string RAMP_TIME = "ramp_time_";
		private const string RAMP_VALUE = "ramp_value_";
		private const string RAMP_MODE = "ramp_mode_";
		private const string X1 = "x1_";
		private const string X2 = "x2_";
		private const string Y1 = "y1_";
		private const string Y2 = "y2_";
		private const string P1_X = "px1_";
		private const string P2_X = "px2_";
		private const string P1_Y = "py1_";
		private const string P2_Y = "py2_";
		private const string LC_M = "lcm_";
		private const string LC_Q = "lcq_";
		private const string LC_es = "lces_";
		private const string DECIMAL = "decimal_";
		private const string TEMP = "temp_";
		private const string NUM_PULSES = "numPulses_";
		private const string TICK_ON = "tickON_";
		private const string TICK_OFF = "tickOFF_";
		private const string VALUE_ON = "valueON_";
		private const string VALUE_OFF = "valueOFF_";
		private const string LAST_MEASURE = "lastMEAS_";
		private const string LAST_GENERATION = "lastGEN_";
		private const string BT_LEVEL = "bt_level_";
		private const string VIBRATION_ON_OFF = "vibration_on_off_";


		/// <summary>
		/// Read on every access, so each call goes to whatever store CrossSettings.Current returns
		/// at that moment.
		/// </summary>
		private static ISettings AppSettings {
			get {
				return CrossSettings.Current;
			}
		}

		/// <summary>
		/// Returns 0 when no preset is stored for the key.
		/// </summary>
		public static int GenerationPresetID(string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + key, 0);
		}

		public static void GenerationPresetID(string key, int? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + key, value.Value);
			else
				AppSettings.Remove(GENERATION + key);
		}

		public static Double GenerationScaleX1(Double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + X1 + key, def);
		}

		public static void GenerationScaleX1(string key, Double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + X1 + key, value.Value);
			else
				AppSettings.Remove(GENERATION + X1 + key);
		}

		public static Double GenerationScaleX2(Double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + X2 + key, def);
		}

		public static void GenerationScaleX2(string key, Double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + X2 + key, value.Value);
			else
				AppSettings.Remove(GENERATION + X2 + key);
		}

		public static Double GenerationScaleY1(Double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + Y1 + key, def);
		}

		public static void GenerationScaleY1(string key, Double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + Y1 + key, value.Value);
			else
				AppSettings.Remove(GENERATION + Y1 + key);
		}

		public static Double GenerationScaleY2(Double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + Y2 + key, def);
		}

		public static void GenerationScaleY2(string key, Double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + Y2 + key, value.Value);
			else
				AppSettings.Remove(GENERATION + Y2 + key);
		}

		/// <summary>
		/// The scale number is appended after the caller's key, so key "A" with scale 1 is read
		/// under GENERATION + DECIMAL + "A1". LoadCell_EndScale writes scale 1 this way.
		/// </summary>
		public static Int32 GenerationScaleDecimal(Int32 def, string key, Int32 scale)
		{
			string k = GENERATION + DECIMAL + key + scale.ToString();
			return AppSettings.GetValueOrDefault(k, def);
		}

		public static void GenerationScaleDecimal(string key, Int32 scale, Int32? value)
		{
			string k = GENERATION + DECIMAL + key + scale.ToString();
			if (value != null)
				AppSettings.AddOrUpdateValue(k, value.Value);
			else
				AppSettings.Remove(k);
		}

		public enum UM_TYPE { UM1, UM2 };
		/// <summary>
		/// The enum member's name, UM1 or UM2, goes between the prefix and the key, so the two
		/// units of one key are stored apart.
		/// </summary>
		public static string CustomUM (string def, string key, UM_TYPE um_TYPE)
		{
			return AppSettings.GetValueOrDefault(GENERATION + um_TYPE.ToString() + key, def);
		}

		/// <summary>
		/// There is no null branch here: the value is handed to the store as given. The parameter
		/// order also differs from the getter's.
		/// </summary>
		public static void CustomUM (string value, UM_TYPE um_TYPE, string key)
		{
			AppSettings.AddOrUpdateValue(GENERATION + um_TYPE.ToString() + key, value);
		}


		public static double GenerationScaleP1_X(double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + P1_X + key, def);
		}

		public static void GenerationScaleP1_X(string key, double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + P1_X + key, value.Value);
			else
				AppSettings.Remove(GENERATION + P1_X + key);
		}

		public static double GenerationScaleP2_X(double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + P2_X + key, def);
		}

		public static void GenerationScaleP2_X(string key, double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + P2_X + key, value.Value);
			else
				AppSettings.Remove(GENERATION + P2_X + key);
		}

		public static double GenerationScaleP1_Y(double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + P1_Y + key, def);
		}

		public static void GenerationScaleP1_Y(string key, double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + P1_Y + key, value.Value);
			else
				AppSettings.Remove(GENERATION + P1_Y + key);
		}

		public static double GenerationScaleP2_Y(double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + P2_Y + key, def);
		}

		public static void GenerationScaleP2_Y(string key, double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + P2_Y + key, value.Value);
			else
				AppSettings.Remove(GENERATION + P2_Y + key);
		}

		public static double LoadCell_M(double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + LC_M + key, def);
		}

		public static void LoadCell_M(string key, double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + LC_M + key, value.Value);
			else
				AppSettings.Remove(GENERATION + LC_M + key);
		}

		public static double LoadCell_Q(double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + LC_Q + key, def);
		}

		public static void LoadCell_Q(string key, double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + LC_Q + key, value.Value);
			else
				AppSettings.Remove(GENERATION + LC_Q + key);
		}
		public static Double LoadCell_EndScale(Double def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + LC_es + key, def);
		}

		/// <summary>
		/// Stores the end scale and, with it, the decimal count from GetDecimalForLoadCell as scale
		/// 1 of GenerationScaleDecimal. Removing the end scale leaves that decimal count stored.
		/// </summary>
		public static void LoadCell_EndScale(string key, Double? value)
		{
			if (value != null) {
				Int32 dec = GetDecimalForLoadCell(value.Value);
				AppSettings.AddOrUpdateValue(GENERATION + LC_es + key, value.Value);
				GenerationScaleDecimal(key, 1, dec);
			}
			else
				AppSettings.Remove(GENERATION + LC_es + key);
		}

		/// <summary>
		/// Counts how many times the absolute value can be divided by 10 before its integer part
		/// reaches 0, minus one, and returns 4 minus that count. For 250 the steps 25, 2.5, 0.25
		/// give count 2 and result 2. For 5 or 0 the first division already truncates to 0, giving
		/// 4. For 10000 the count is 4, giving 0, and larger values give negative results.
		/// </summary>
		private static Int32 GetDecimalForLoadCell(Double es)
		{
			es = Math.Abs(es);
			// Starts at -1 because the do loop always runs at least once.
			Int32 count = -1;
			do
			{
				count++;
				es /= 10;
			}
			while ((Int32)es > 0);
			return 4 - count;
		}

		public static long Num_Pulses(long def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + NUM_PULSES + key, def);
		}

		public static void Num_Pulses(string key, long? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + NUM_PULSES + key, value.Value);
			else
				AppSettings.Remove(GENERATION + NUM_PULSES + key);
		}
		public static long Tick_ON(long def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + TICK_ON + key, def);
		}

		public static void Tick_ON(string key, long? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + TICK_ON + key, value.Value);
			else
				AppSettings.Remove(GENERATION + TICK_ON + key);
		}
		public static long Tick_OFF(long def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + TICK_OFF + key, def);
		}

		public static void Tick_OFF(string key, long? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + TICK_OFF + key, value.Value);
			else
				AppSettings.Remove(GENERATION + TICK_OFF + key);
		}

		public static Single Value_ON(Single def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + VALUE_ON + key, def);
		}

		public static void Value_ON(string key, Single? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + VALUE_ON + key, value.Value);
			else
				AppSettings.Remove(GENERATION + VALUE_ON + key);
		}
		public static Single Value_OFF(Single def, string key)
		{
			return AppSettings.GetValueOrDefault(GENERATION + VALUE_OFF + key, def);
		}

		public static void Value_OFF(string key, Single? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(GENERATION + VALUE_OFF + key, value.Value);
			else
				AppSettings.Remove(GENERATION + VALUE_OFF + key);
		}

		/// <summary>
		/// Uses the raw key with no prefix, with null as the default.
		/// </summary>
		public static string GetString(string key)
		{
			return GetString(key, null);
		}

		public static string GetString(string key, string def)
		{
			return AppSettings.GetValueOrDefault(key, def);
		}

		public static void SetString(string key, string value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(key, value);
			else
				AppSettings.Remove(key);
		}

		/// <summary>
		/// Reads the stored model ID for the chosen side and scans each group of the measure or
		/// generation list. It returns the match only from a group holding exactly one model with
		/// that ID, passes over groups with none or several, and returns null when no group
		/// qualifies.
		/// </summary>
		public static CalibrateModel Last_CalibrateModel(bool IsMeasure)
		{
			string key = AppSettings.GetValueOrDefault(IsMeasure ? LAST_MEASURE : LAST_GENERATION, null);
			var list = IsMeasure ? CalibrateModels.MeasureList : CalibrateModels.GenerateList;
			foreach (var el in list)
			{
				var lst = el.Where(cm => cm.ID == key).ToArray();
				if (lst.Length == 1)
					return lst[0];
			}
			return null;
		}

		/// <summary>
		/// A null model tells neither list, so it clears the last measure and the last generation.
		/// </summary>
		public static void Last_CalibrateModel(CalibrateModel model)
		{
			if (model != null)
				AppSettings.AddOrUpdateValue(model.IsMeasure ? LAST_MEASURE : LAST_GENERATION, model.ID);
			else
			{
				AppSettings.Remove(LAST_MEASURE);
				AppSettings.Remove(LAST_GENERATION);
			}
		}

		public enum UnitOfTemperature{CELSIUS, FAHRENHEIT}
		/// <summary>
		/// Casts the stored int to the enum. The default 0 is CELSIUS.
		/// </summary>
		public static UnitOfTemperature UnitOfTemp()
		{
			return (UnitOfTemperature)AppSettings.GetValueOrDefault(TEMP, 0);
		}

		/// <summary>
		/// Any int is stored as given, so a value other than 0 or 1 reads back as an enum value
		/// with no named member.
		/// </summary>
		public static void UnitOfTemp(int uot)
		{
			AppSettings.AddOrUpdateValue(TEMP, uot);
		}

		public static bool VibrationEnable()
		{
			// Vibration counts as enabled until a value is stored. SwipeNumber.Feedback reads this
			// on each swipe.
			return AppSettings.GetValueOrDefault(VIBRATION_ON_OFF, true);
		}
		public static void VibrationEnable(bool enable)
		{
			AppSettings.AddOrUpdateValue(VIBRATION_ON_OFF, enable);
		}

		/// <summary>
		/// The key is BT_LEVEL followed directly by modelId and then btId, with no separator
		/// between them.
		/// </summary>
		public static double BtLevel(double def, string modelId, string btId)
		{
			return AppSettings.GetValueOrDefault(BT_LEVEL + modelId + btId, def);
		}

		public static void BtLevel(string modelId, string btId, double? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(BT_LEVEL + modelId + btId, value.Value);
			else
				AppSettings.Remove(BT_LEVEL + modelId + btId);
		}

		public static Boolean RampRunModeLoop(Boolean def, string key, string rampName)
		{
			return AppSettings.GetValueOrDefault(RAMP_MODE + key + rampName, def);
		}

		public static void RampRunModeLoop(string key, string rampName, Boolean? value)
		{
			if (value != null)
				AppSettings.AddOrUpdateValue(RAMP_MODE + key + rampName, value.Value);
			else
				AppSettings.Remove(RAMP_MODE + key + rampName);
		}

		/// <summary>
		/// The default of 3 gives the three default points MultiRamp builds for a ramp never saved.
		/// The key passed in is the model key and ramp name already joined.
		/// </summary>
		private static int RampLength(string key)
		{
			return AppSettings.GetValueOrDefault(RAMP_LEN + key, 3);
		}
		private static void RampLength(int len, string key)
		{
			AppSettings.AddOrUpdateValue(RAMP_LEN+ key, len);
		}

		/// <summary>
		/// The list always starts with the localized entry for the ramp kept on the device,
		/// followed by the stored names in the order they were added. With nothing stored, that
		/// entry is the only item, and empty pieces between separators are dropped.
		/// </summary>
		public static ObservableCollection<string> GetRampNames(string key)
		{
			ObservableCollection<string> ret = new ObservableCollection<string> { I18n.get("ramp_on_device") };
			string names = AppSettings.GetValueOrDefault(RAMP + key, "");
			if (names.Length > 0)
			{
				var nms = names.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				foreach (var nm in nms)
					ret.Add(nm);
			}
			return ret;
		}

		/// <summary>
		/// Appends Name to the '|'-joined list, adding the separator only when the list is already
		/// non-empty, so "a" then "b" is stored as "a|b". A name already in the list is added
		/// again.
		/// </summary>
		public static void SetRampNames(string key, string Name)
		{
			string names = AppSettings.GetValueOrDefault(RAMP + key, "");
			if (names.Length > 0)
				names += "|";
			names += Name;
			AppSettings.AddOrUpdateValue(RAMP + key, names);
		}

		/// <summary>
		/// Builds the stored ramp, filling any missing point with defaults. The default point times
		/// are 0, 10, 10 and so on; the default levels are min, max, min. The range is 4 to 20 for
		/// the 4-20 current outputs, 0 to the load-cell end scale (default 10) for LoadCell, the
		/// model's Min1 and Max1 otherwise, and 0 to 10 when no model is found.
		/// </summary>
		public static List<RampPoint> MultiRamp(string key, string rampName)
		{
			var len = RampLength(key + rampName);
			var lst = new List<RampPoint>();
			float minValue = 0;
			float maxValue = 10;
			// The model is looked up in the generation list by key. Its range only sets the
			// default levels of points not yet stored.
			var model = CalibrateModels.GetModelItem(CalibrateModels.GenerateList, key);
			if (model != null)
			{
				// The 4-20 test runs first, and the LoadCell check then overrides both bounds with
				// 0 and the stored end scale.
				Boolean current420 = model.ID == "GenerationActiveCurrent420" | model.ID == "GenerationPassiveCurrent420";
				minValue = current420 ? 4 : (float)model.Min1;
				maxValue = current420 ? 20 : (float)model.Max1;
				if (model.ID == "LoadCell")
				{
					minValue = 0;
					maxValue = (float)LoadCell_EndScale(10, key);
				}
			}
			for (int i = 0; i < len; i++)
			{
				// Point i of ramp "R" for key "K" is read under RAMP_TIME + "KR" + i and
				// RAMP_VALUE + "KR" + i. The time default is an int, so times are read as int,
				// while levels are read as float.
				var time = AppSettings.GetValueOrDefault(RAMP_TIME + key + rampName + i, i == 0 ? 0 : 10);
				var level = AppSettings.GetValueOrDefault(RAMP_VALUE + key + rampName + i, i == 1 ? maxValue : minValue);
				lst.Add(new RampPoint { Time = time, Level = level });
			}
			return lst;
		}

		/// <summary>
		/// Writes the length first and then each point from index 0. Points beyond the new count,
		/// left from a longer earlier save, stay in the store but are no longer read, since
		/// MultiRamp stops at the stored length.
		/// </summary>
		public static void MultiRamp(string key, string rampName, List<RampPoint> value)
		{
			RampLength(value.Count, key + rampName);
			for (int i = 0; i < value.Count; i++)
			{
				AppSettings.AddOrUpdateValue(RAMP_TIME + key + rampName + i, value[i].Time);
                AppSettings.AddOrUpdateValue(RAMP_VALUE + key + rampName + i, value[i].Level);
            }
		}
	}

}

/*
 * Defines the string keys that name each kind of calibration, a group type for listing
 * calibrations under a category, and a model that describes one calibration's ranges, units and
 * page. The model passes its stored units, scales and decimals to Settings along with its ID, and
 * callers see the values Settings returns. It builds its page by reflection. Its presets stay in
 * step with the database: FillPresets loads the rows whose Key equals ID, and later adds, removes
 * and replacements on the collection are written back. The selected preset is kept only as an ID
 * in Settings.
 */
using it.dratefen.calibrator.Modbus;
using Xamarin.Forms;
using System;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;
using it.dratefen.calibrator.Views;

namespace it.dratefen.calibrator.Models
{
	public static class Calibrations
	{
		public const string MEAS_PASSIVE_CURRENT = "MeasurePassiveCurrent";
		public const string MEAS_ACTIVE_CURRENT = "MeasureActiveCurrent";
		public const string GEN_PASSIVE_CURRENT = "GenerationPassiveCurrent";
		public const string GEN_ACTIVE_CURRENT = "GenerationActiveCurrent";

		public const string MEAS_PASSIVE_CURRENT_420 = "MeasurePassiveCurrent420";
		public const string MEAS_ACTIVE_CURRENT_420 = "MeasureActiveCurrent420";
		public const string GEN_PASSIVE_CURRENT_420 = "GenerationPassiveCurrent420";
		public const string GEN_ACTIVE_CURRENT_420 = "GenerationActiveCurrent420";

		public const string HI_VOLTAGE = "VoltageHi";
		public const string LOW_VOLTAGE = "VoltageLow";
		public const string THERMOCOUPLE_J = "ThermocoupleJ";
		public const string THERMOCOUPLE_K = "ThermocoupleK";
		public const string THERMOCOUPLE_T = "ThermocoupleT";
		public const string THERMOCOUPLE_E = "ThermocoupleE";
		public const string THERMOCOUPLE_L = "ThermocoupleL";
		public const string THERMOCOUPLE_N = "ThermocoupleN";
		public const string THERMOCOUPLE_R = "ThermocoupleR";
		public const string THERMOCOUPLE_S = "ThermocoupleS";
		public const string THERMOCOUPLE_B = "ThermocoupleB";
		public const string PT100_2W = "Pt100_2W";
		public const string PT100_3W = "Pt100_3W";
		public const string PT100_4W = "Pt100_4W";
		public const string PT500_2W = "Pt500_2W";
		public const string PT500_3W = "Pt500_3W";
		public const string PT500_4W = "Pt500_4W";
		public const string PT1000_2W = "Pt1000_2W";
		public const string PT1000_3W = "Pt1000_3W";
		public const string PT1000_4W = "Pt1000_4W";
		public const string CU50_2W = "Cu50_2W";
		public const string CU50_3W = "Cu50_3W";
		public const string CU50_4W = "Cu50_4W";
		public const string CU100_2W = "Cu100_2W";
		public const string CU100_3W = "Cu100_3W";
		public const string CU100_4W = "Cu100_4W";
		public const string NI100_2W = "Ni100_2W";
		public const string NI100_3W = "Ni100_3W";
		public const string NI100_4W = "Ni100_4W";
		public const string NI120_2W = "Ni120_2W";
		public const string NI120_3W = "Ni120_3W";
		public const string NI120_4W = "Ni120_4W";
        public const string LOAD_CELL = "LoadCell";
        public const string FREQUENCY = "Frequency";
        public const string PULSE_TRAIN = "PulseTrain";
        public const string PULSE_TRAIN_POS = "PulseTrainPos";
        public const string PULSE_TRAIN_NEG = "PulseTrainNeg";
        public const string COLD_JUNCTION = "ColdJunction";

		public class CalibrateModelGroup : ObservableCollection<CalibrateModel>
		{
			public Color CategoryColor { get; set; }
			public string Category { get; set; }
			public string SubText { get; set; }
			public string ImageSRC { get; set; }
            public CalibrateModel Direct { get; set; }
		}

        public class CalibrateModel : ANotifyProperty
        {
            /// <summary>
            /// IsMeasure is derived from IsGenerate, so a model is always exactly one of the two,
            /// and only IsGenerate is ever set.
            /// </summary>
            public bool IsMeasure { get { return !IsGenerate; } }
            public bool IsGenerate { get; set; }
            public bool HasCJ { get; set; }

            public string ID { get; set; }
            public string Name { get { return I18n.get(ID); } }
            public Type Interface { get; set; }
            public string Icon { get; set; }
            private string um1 = "";
            /// <summary>
            /// The setter stores a default only; the getter hands that default, the ID and UM1 to
            /// Settings.CustomUM and returns its result.
            /// </summary>
            public string UM1 { get { return Settings.CustomUM(um1, ID, Settings.UM_TYPE.UM1); } set { um1 = value; } }
            public string Lb_UM_1 { get; set; }
            public string Lb_UM_2 { get; set; }
            public double Min1 { get; set; }
            public double Max1 { get; set; }
            /// <summary>
            /// Min1 and Max1 of a temperature are in Celsius; a limit is given back in the unit of
            /// the setting, as the pages show and clamp it.
            /// </summary>
            public double InUnitOfTemp(double limit)
            {
                // Takes the first register of the generation or measure entry whose Key equals ID;
                // when no entry matches, first is null and the limit is returned unchanged. For
                // example, a limit of 100 with the Fahrenheit setting becomes 212.
                ModbusRegister first = IsGenerate
                    ? Generation.ListGenerations.FirstOrDefault(g => g.Key == ID)?.Generations[0]
                    : Measure.ListMeasures.FirstOrDefault(m => m.Key == ID)?.Measures[0];
                if (first != null && first.IsTemperature && Settings.UnitOfTemp() == Settings.UnitOfTemperature.FAHRENHEIT)
                    return Math.Round(Converters.TemperatureConverter.ToFahrenheit((float)limit), 2);
                return limit;
            }
            private int numDecimal1;
            /// <summary>
            /// Index 1 selects the first scale's decimals; NumDecimal2 passes 2 for the second.
            /// </summary>
            public int NumDecimal1 { get { return Settings.GenerationScaleDecimal(numDecimal1, ID, 1); } set { numDecimal1 = value; } }
            private string um2 = "";
            public string UM2 { get { return Settings.CustomUM(um2, ID, Settings.UM_TYPE.UM2); } set { um2 = value; } }
            private double minS;
			/// <summary>
			/// Min2 and Max2 store defaults that are passed through Settings.GenerationScaleY1 and
			/// GenerationScaleY2 with ID on each read.
			/// </summary>
			public double Min2 { get { return Settings.GenerationScaleY1(minS, ID); } set { minS = value; } }
            private double maxS;
			public double Max2 { get { return Settings.GenerationScaleY2(maxS, ID); } set { maxS = value; } }
            private int numDecimalS;
			public int NumDecimal2 { get { return Settings.GenerationScaleDecimal(numDecimalS, ID, 2); } set { numDecimalS = value; } }

			public ContentPage Page(ModbusComunication comunication)
            {
				// Interface must be a ContentPage type with a constructor taking
				// (ModbusComunication, CalibrateModel); otherwise creation or the cast throws.
				ContentPage contentPage = (ContentPage)Activator.CreateInstance(Interface, new object[] { comunication, this });
				return contentPage;
			}

			private ObservableCollection<TablePreset> _Presets;
			public ObservableCollection<TablePreset> Presets
			{ 
				get
				{
					return _Presets;
				}
				set
				{
					_Presets = value;
					// Each assignment subscribes OnPresetsChanged, so later edits to this
					// collection reach the database.
					_Presets.CollectionChanged += OnPresetsChanged;
				}
			}

			public void FillPresets()
			{
				Database db = new Database();

				if (_Presets != null)
				{
					// Unsubscribing first stops the discarded collection from writing to the
					// database.
					_Presets.CollectionChanged -= OnPresetsChanged;
				}
				// Loading goes into the backing field so the Add calls below raise no handler and
				// do not insert the rows a second time.
				_Presets = new ObservableCollection<TablePreset>();

				foreach (TablePreset tablePreset in db.Presets)
				{
					if (tablePreset.Key == ID)
					{
						tablePreset.Points = db.getRowsPreset(tablePreset.Id);
						_Presets.Add(tablePreset);
					}
				}

				db.Dispose();

				// Assigning through the setter only after loading attaches the handler to the
				// filled collection.
				Presets = _Presets;
			}

			private void OnPresetsChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				Database db = new Database();
				TablePreset tablePreset;
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						// Only the first item of each change is handled; single-item Add, Remove
						// and index assignment raise one item per event.
						tablePreset = (TablePreset)e.NewItems[0];
						// The Id from the database is what SelectedPreset later compares with the
						// ID held in Settings.
						tablePreset.Id = db.Add(tablePreset);
						break;

					case NotifyCollectionChangedAction.Remove:
						tablePreset = (TablePreset)e.OldItems[0];
						db.Delete(tablePreset);
						break;

					// Replace is raised by assigning an index, such as Presets[i] = edited; Move
					// and Reset change nothing in the database.
					case NotifyCollectionChangedAction.Replace:
						tablePreset = (TablePreset)e.NewItems[0];
						db.Update(tablePreset);
						break;
				}

				db.Dispose();
			}

			public string[] PresetsNames
			{ 
				get
				{
					// Presets must already be set, usually by FillPresets, or Count throws; the
					// first entry reads as "0: " followed by its name.
					string[] list = new string[Presets.Count];
					for (int i = 0; i < list.Length; i++)
					{
						list[i] = string.Format("{0}: {1}", i, Presets[i].Name);
					}
					return list;
				}
			}

			public TablePreset SelectedPreset
			{ 
				get
				{
					// The stored preset ID is read again for each preset; the first preset whose
					// Id matches wins, and null is returned when none does.
					var filteredList = Presets.Where((preset) => preset.Id == Settings.GenerationPresetID(ID)).ToList();

					if (filteredList.Count == 0)
					{
						return null;
					}

					return filteredList[0];
				}

				set
				{
					if (value != null)
					{
						Settings.GenerationPresetID(ID, value.Id);
					}
					else
					{
						// Passing null clears the stored selection, so the getter then returns
						// null.
						Settings.GenerationPresetID(ID, null);
					}
				}
			}

        }
	}
}

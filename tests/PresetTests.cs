/*
 * Generation presets persist. Each step changes a model and then builds a fresh model through
 * Model(), which reads the presets back, so every assertion checks what was stored and not what is
 * held in memory.
 */
using System.Collections.ObjectModel;
using System.Linq;
using it.dratefen.calibrator.Models;
using Xunit;
using static it.dratefen.calibrator.Models.Calibrations;
using static Tests.AppUi;

namespace Tests
{
    public class PresetTests
    {
        /// <summary>
        /// The model as a page gets it: a fresh one from the generation list, presets read back.
        /// </summary>
        private static CalibrateModel Model(string id)
        {
            CalibrateModel model = CalibrateModels.GetModelItem(CalibrateModels.GenerateList, id);
            // FillPresets loads the stored presets and the selected one into the fresh model.
            model.FillPresets();
            return model;
        }

        private static string Rows(TablePreset preset)
        {
            // Each row reads "step:time:value", joined by spaces; 4.5f prints as 4.5 and 12f as
            // 12.
            return string.Join(" ", preset.Points.Select(row => row.NumStep + ":" + row.Time + ":" + row.Value));
        }

        [Fact]
        public void PresetsAndTheirRowsArePersistedReadBackAndSelected()
        {
            _ = Session;
            CalibrateModel model = Model(GEN_ACTIVE_CURRENT);
            int before = model.Presets.Count;
            // The other model's count shows that a preset stays with the model whose ID is its
            // Key.
            int otherBefore = Model(GEN_PASSIVE_CURRENT).Presets.Count;

            var preset = new TablePreset { Name = "Ramp A", Key = model.ID, Points = new ObservableCollection<RowPreset>() };
            model.Presets.Add(preset);
            // Adding the preset to the model's collection stores it and gives it an Id above 0.
            Assert.True(preset.Id > 0);
            preset.Add(1, 10, 4.5f);
            preset.Add(2, 20, 12f);
            model.SelectedPreset = preset;

            CalibrateModel again = Model(GEN_ACTIVE_CURRENT);
            Assert.Equal(before + 1, again.Presets.Count);
            // Names read "index: name". With 2 presets before, the new one is "2: Ramp A".
            Assert.Equal(before + ": Ramp A", again.PresetsNames.Last());
            Assert.Equal(preset.Id, again.SelectedPreset.Id);
            Assert.Equal("1:10:4.5 2:20:12", Rows(again.SelectedPreset));
            Assert.Equal(otherBefore, Model(GEN_PASSIVE_CURRENT).Presets.Count);

            // Replacing a row and the preset, then removing a row, through the list read back.
            TablePreset read = again.SelectedPreset;
            RowPreset first = read.Points[0];
            // The replacing row keeps the old row's Id, so the stored row changes instead of a new
            // one being added.
            read.Points[0] = new RowPreset { Id = first.Id, NumStep = 1, Time = 15, Value = 5, PresetId = read.Id };
            read.Points.RemoveAt(1);
            read.Add(3, 30, 20f);
            // Replacing the preset by one with the same Id renames it and keeps its rows.
            again.Presets[again.Presets.IndexOf(read)] = new TablePreset { Id = read.Id, Name = "Ramp B", Key = model.ID, Points = read.Points };

            CalibrateModel third = Model(GEN_ACTIVE_CURRENT);
            Assert.Equal(before + ": Ramp B", third.PresetsNames.Last());
            Assert.Equal("1:15:5 3:30:20", Rows(third.SelectedPreset));

            third.Presets.Remove(third.SelectedPreset);
            CalibrateModel last = Model(GEN_ACTIVE_CURRENT);
            Assert.Equal(before, last.Presets.Count);
            Assert.Null(last.SelectedPreset);
            last.SelectedPreset = null;
            // After removal no preset is selected, and the stored selection for the model is 0.
            Assert.Equal(0, Settings.GenerationPresetID(model.ID));
        }
    }
}

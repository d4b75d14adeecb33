// Stands in for the Android head's renderer of the app's ExtendedListView (a grouped list): it
// draws each group's Category (and SubText when set), then its rows' Name; a tap on a row
// selects its model, a tap on a group title the group's Direct model (NotifyItemSelected).
using System.Collections.Generic;
using AndroidHost;
using it.dratefen.calibrator.Models;
using static it.dratefen.calibrator.Models.Calibrations;

#pragma warning disable CS0612 // NotifyItemSelected is for this renderer.

namespace Host
{
    public static class ExtendedListViewRenderer
    {
        public static IEnumerable<Shown> Draw(ExtendedListView list)
        {
            foreach (CalibrateModelGroup group in list.Items)
            {
                string title = string.IsNullOrEmpty(group.SubText) ? group.Category : group.Category + " (" + group.SubText + ")";
                CalibrateModel direct = group.Direct;
                yield return new Shown("group", title, list, direct == null ? null : () => Select(list, direct));
                foreach (CalibrateModel model in group)
                    yield return new Shown("label", model.Name, list, () => Select(list, model));
            }
        }

        private static void Select(ExtendedListView list, CalibrateModel model)
        {
            MainThread.Invoke(() => list.NotifyItemSelected(model));
        }
    }
}

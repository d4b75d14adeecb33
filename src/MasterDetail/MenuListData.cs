/*
 * Defines two fixed navigation menus as static lists: one shown while no device is connected and
 * one shown once a device is connected. Both lists are built from shared static MenuItem objects,
 * and each entry's key also serves as its I18n lookup key. Titles are resolved once, when the
 * static fields are initialized, so the stored strings do not follow later changes unless Title is
 * set again. The info entry is the same object in both lists.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace MasterDetail
{
    public class MenuListData : List<MenuItem>
    {
        /// <summary>
        /// Instances start empty; the menus are read from the static lists below, not from an
        /// instance's contents.
        /// </summary>
        public MenuListData()
        {

        }


        /// <summary>
        /// Each key is stored in MenuItem.Key and also passed to I18n.get for the title, so
        /// changing a value changes both.
        /// </summary>
        public const string SEARCH_DEVICE = "searchDevice";
        public const string DEVICE = "device";
        public const string DATALOGGER = "datalogger";
        public const string OPTIONS = "options";
        public const string MISURE = "misure";
        public const string GENERATION = "generation";
        public const string INFO_KEY = "info";

        /// <summary>
        /// No TargetType is set here, so selecting this entry has no page type to open.
        /// </summary>
        private static MenuItem mnuSearchDevice = new MenuItem { IconSource = "ic_search_black_36dp.png", Key = SEARCH_DEVICE, Title = it.dratefen.calibrator.I18n.get(SEARCH_DEVICE) };
        private static MenuItem mnuDatalogger = new MenuItem { IconSource = "ic_timeline_black_36dp.png", Key = DATALOGGER, Title = it.dratefen.calibrator.I18n.get(DATALOGGER) };
        private static MenuItem mnuOptions = new MenuItem { IconSource = "ic_settings_black_36dp.png", Key = OPTIONS, Title = it.dratefen.calibrator.I18n.get(OPTIONS) };
        /// <summary>
        /// This single instance appears in both the disconnected and the connected lists, so any
        /// change to its properties shows in both menus.
        /// </summary>
        private static MenuItem mnuInfo = new MenuItem { Key = INFO_KEY, IconSource = "ic_info_outline_black_36dp.png", Title = it.dratefen.calibrator.I18n.get(INFO_KEY), TargetType = typeof(it.dratefen.calibrator.Pages.Commons.About) };

        private static MenuItem mnuDevice = new MenuItem { Key = DEVICE, Title = it.dratefen.calibrator.I18n.get(DEVICE), IconSource = "ic_perm_device_information_black_36dp.png", TargetType = typeof(it.dratefen.calibrator.Pages.Commons.HomeDevice) };
        private static MenuItem mnuMeasure = new MenuItem { Key = MISURE, Title = it.dratefen.calibrator.I18n.get(MISURE), IconSource = "ic_settings_ethernet_black_36dp.png", TargetType = typeof(it.dratefen.calibrator.Pages.Measures.Misurazione) };
        private static MenuItem mnuGeneration = new MenuItem { Key = GENERATION, Title = it.dratefen.calibrator.I18n.get(GENERATION), IconSource = "ic_launch_black.png", TargetType = typeof(it.dratefen.calibrator.Pages.Generazioni.Generazioni) };

        /// <summary>
        /// Static fields are initialized in textual order, so the entry fields above must stay
        /// declared before the lists; moved below them, the lists would hold nulls.
        /// </summary>
        public static List<MenuItem> disconnected = new List<MenuItem>
        {
            mnuSearchDevice,
            mnuInfo
        };
        /// <summary>
        /// Full menu once a device is connected; search is not in it.
        /// </summary>
        public static List<MenuItem> connected = new List<MenuItem>
        {
            mnuDevice,
            mnuMeasure,
            mnuGeneration,
            mnuDatalogger,
            mnuOptions,
            mnuInfo
        };


    }

}

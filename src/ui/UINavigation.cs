/*
 * Navigator gathers the platform's waiter and toast services and the Plugin.Settings store behind
 * one object, which Navigation.Istance creates once and shares. Waiter and toast calls go straight
 * to the services fetched from DependencyService in the constructor, so those services must be
 * registered before Istance is first read. Each typed SaveSetting and LoadSetting overload maps to
 * CrossSettings for its own type, and the generic versions pick among them at run time.
 */
using System;
using it.dratefen.calibrator.IOC;
using Plugin.Settings;
using Xamarin.Forms;

namespace it.dratefen.calibrator.ui {
    public class Navigator : ISWaiter, ISToast, ISSettings {
        ISWaiter waiter;
        ISToast toast;

        public Navigator() {
            toast = DependencyService.Get<ISToast>();
            waiter = DependencyService.Get<ISWaiter>();
        }

        public void Hide() {
            waiter.Hide();
        }

        public void Message(string message) {
            waiter.Message(message);
        }

        /// <summary>
        /// A single message, with an optional duration, goes to the toast. The two-string overload
        /// below goes to the waiter instead.
        /// </summary>
        public void Show(string message, TOAST_LENGHT duration = TOAST_LENGHT.LONG) {
            toast.Show(message, duration);
        }

        public void Show(string title, string message) {
            waiter.Show(title, message);
        }


        /// <summary>
        /// Each save writes through CrossSettings.Current under the given name, replacing any
        /// earlier value stored there.
        /// </summary>
        public void SaveSetting(string name , double value) {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }
        public void SaveSetting(string name ,bool value) {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }
        public void SaveSetting(string name , Guid value) {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }
        public void SaveSetting(string name ,DateTime value) {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }
        public void SaveSetting(string name ,float value) {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }
        public void SaveSetting(string name , int value) {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }
        public void SaveSetting(string name ,string value) {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }
        public void SaveSetting(string name ,long value) {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }
        public void SaveSetting(string name ,decimal value) {
            CrossSettings.Current.AddOrUpdateValue(name, value);
        }

        /// <summary>
        /// The value goes as dynamic, so the call binds at run time to the typed overload of its
        /// type (a non-generic overload wins over this one).
        /// </summary>
        public void SaveSetting<T>(string name ,T value) {
            SaveSetting(name, (dynamic)value);
        }

        /// <summary>
        /// Each load returns def when nothing is stored under the name.
        /// </summary>
        public bool LoadSetting(string name , bool def) {
            return CrossSettings.Current.GetValueOrDefault(name, def);
        }
        public double LoadSetting(string name , double def) {
            return CrossSettings.Current.GetValueOrDefault(name, def);
        }
        public Guid LoadSetting(string name , Guid def) {
            return CrossSettings.Current.GetValueOrDefault(name, def);
        }
        public DateTime LoadSetting(string name , DateTime def) {
            return CrossSettings.Current.GetValueOrDefault(name, def);
        }
        public float LoadSetting(string name , float def) {
            return CrossSettings.Current.GetValueOrDefault(name, def);
        }
        public int LoadSetting(string name , int def) {
            return CrossSettings.Current.GetValueOrDefault(name, def);
        }
        public string LoadSetting(string name , string def) {
            return CrossSettings.Current.GetValueOrDefault(name, def);
        }
        public long LoadSetting(string name , long def) {
            return CrossSettings.Current.GetValueOrDefault(name, def);
        }
        public decimal LoadSetting(string name , decimal def) {
            return CrossSettings.Current.GetValueOrDefault(name, def);
        }

        /// <summary>
        /// Same as SaveSetting&lt;T&gt;: the default goes as dynamic, so the typed overload reads
        /// the value.
        /// </summary>
        public T LoadSetting<T>(string name ,T def) {
            return LoadSetting(name, (dynamic)def);
        }
        /// <summary>
        /// Reports the waiter's own visibility state.
        /// </summary>
        public bool isShowed() {
            return waiter.isShowed();
        }
    }

    public static class Navigation {
        private static Navigator nav = null;

        static Navigation() {
        }

        /// <summary>
        /// Built on first read and reused, so every caller shares the same services.
        /// </summary>
        public static Navigator Istance {
            get {
                if (nav == null)
                    nav = new Navigator();
                return nav;
            }
        }
    }
}

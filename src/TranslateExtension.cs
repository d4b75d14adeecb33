using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace it.dratefen.calibrator
{
    /// <summary>
    /// Gives a view's fixed text from the translation table, e.g. Text="{app:Translate Home_Scan}".
    /// </summary>
    [ContentProperty("Key")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return I18n.get(Key);
        }
    }
}

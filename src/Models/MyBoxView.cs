/*
 * A BoxView used as a communication indicator. It adds a bindable, two-way CORNER_RADIUS and a
 * Blink method that shows the on colour and returns to the off colour after about 150
 * milliseconds.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace it.dratefen.calibrator.Models
{
    public class MyBoxView : BoxView
    {
        public static readonly BindableProperty CORNER_RADIUS_Property = BindableProperty.Create("CORNER_RADIUS", typeof(double), typeof(MyBoxView), 0.0, BindingMode.TwoWay, null);

        public double CORNER_RADIUS
        {
            get { return (double)GetValue(CORNER_RADIUS_Property); }
            set { SetValue(CORNER_RADIUS_Property, value); }
        }

        public async void Blink()
        {
            Device.BeginInvokeOnMainThread(() =>
           {
               this.Color = global::it.dratefen.calibrator.UI.Constants.ComunicationLedOn;
           });

            // Both colour changes are posted to the main thread, so Blink can be called from a
            // background thread. Blink is async void, so callers cannot await it.
            await Task.Delay(150);
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Color = global::it.dratefen.calibrator.UI.Constants.ComunicationLedOff;
            });

        }
    }
}

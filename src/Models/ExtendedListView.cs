/*
 * Defines a Xamarin.Forms view that carries a bindable collection of CalibrateModelGroup items.
 * Its ItemSelected event fires only when NotifyItemSelected is called.
 */
using System.Collections.ObjectModel;
using static it.dratefen.calibrator.Models.Calibrations;
using Xamarin.Forms;

namespace it.dratefen.calibrator.Models
{
	public class ExtendedListView : View
	{
		/// <summary>
		/// Every instance that never sets Items gets a default collection of its own.
		/// </summary>
		public static readonly BindableProperty ItemsProperty =
			BindableProperty.Create("Items"
			                        , typeof(ObservableCollection<CalibrateModelGroup>),
			                        typeof(ExtendedListView),
			                        null,
			                        BindingMode.OneWay,
			                        defaultValueCreator: bindable => new ObservableCollection<CalibrateModelGroup>());

		public ObservableCollection<CalibrateModelGroup> Items
		{
			get { return (ObservableCollection<CalibrateModelGroup>)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		public event System.EventHandler<SelectedItemChangedEventArgs> ItemSelected;

		[System.Obsolete]
		public void NotifyItemSelected(object item)
		{
			// Does nothing when no handler is attached. Handlers run synchronously on the caller's
			// thread and receive item unchanged, even when it is null.
			ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item));
		}
	}
}

/*
 * A Grid control shows one number over an arrow image and turns a vertical swipe on that number
 * into a ThresholdChange event. A pan that moves more than 5 units reports up when it ends above
 * its start, and it carries the control's Exponent unchanged. It then calls Vibrate(50) if
 * vibration is enabled in Settings. Each resize recomputes the font size from the control's area
 * and raises FontSizeChange.
 */
using System;
using Xamarin.Forms;
using it.dratefen.calibrator.UI;
using Xamarin.Forms.Xaml;
using it.dratefen.calibrator.IOC;

namespace it.dratefen.calibrator.Models
{
	public class SwipeNumberEventArgs : EventArgs
	{
		public double Exponent { get; set; }
		public bool Upper{ get; set; }
		public bool Down { get; set; }		
	}

	class SwipeNumber : Grid
	{
		public bool SendFeedback { get; set; } = true;
		private Color backgroundColor = Color.Transparent;
		private Color highlightedColor = Constants.ColorBackground;
		private Color labelhighlightedColor = Color.White;
		private Color labelColor = Color.Black;

		public double FontSize { get; private set; } = 90;
		public double Exponent { get; set; } = 1;
		private int value;
		public int Value {
			get { return value; }
			set {
				this.value = value;
				UpdateLabel();
			}
		}

		private bool showDecimalPoint;
		public bool ShowDecimalPoint {
			get { return showDecimalPoint; }
			set {
				showDecimalPoint = value;
				UpdateLabel();
			}
		}

		public Color ColorBackground {
			get { return backgroundColor; }
			set {
				backgroundColor = value;
				UpdateLabel();
			}
		}

		public Color ColorHighlighted {
			get { return highlightedColor; }
			set {
				highlightedColor = value;
				UpdateLabel();
			}
		}

		public Color LabelColor {
			get { return labelColor; }
			set {
				labelColor = value;
				UpdateLabel();
			}
		}

		public Color LabelhighlightedColor {
			get { return labelhighlightedColor; }
			set {
				labelhighlightedColor = value;
				UpdateLabel();
			}
		}

		public event EventHandler<SwipeNumberEventArgs> ThresholdChange;
		public event EventHandler<EventArgs> FontSizeChange;
		/// <summary>
		/// Shows the value with a leading point when ShowDecimalPoint is set, so 5 reads ".5". It
		/// also restores the normal background and label colour, so setting any property, including
		/// the highlighted colours, drops a highlight in progress.
		/// </summary>
		private void UpdateLabel() {
			BackgroundColor = ColorBackground;
			label.TextColor = labelColor;
			label.Text = string.Format((showDecimalPoint ? "." : "") + "{0}", value);
		}

		Label label;

		double y;
		public SwipeNumber() {
			VerticalOptions = LayoutOptions.CenterAndExpand;
			HorizontalOptions = LayoutOptions.Center;
			SizeChanged += SwipeNumber_SizeChanged;
			label = new Label() {
				Text = value.ToString(),
				FontSize = FontSize,
				FontFamily = Constants.MeasureFontFamily,
				TextColor = LabelColor,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0.0,0.0,0.0,5.0)

			};
			var img = new Image {
				Source = "numero_sfumato_arrow.png",				
				Opacity = 0.65,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };
			Children.Add(img, 0, 0);
			Children.Add(label, 0, 0);
			var pan = new PanGestureRecognizer();
			pan.PanUpdated += OnPanUpdated;
			// The pan is attached to the label, not the grid, so only a swipe that starts on the
			// number counts.
			label.GestureRecognizers.Add(pan);
		}

		void SwipeNumber_SizeChanged(object sender, EventArgs e)
		{
            
            // The font grows with the area: at 84 by 100 it is sqrt(8400 / 0.84) = 100.
            FontSize = label.FontSize = Math.Sqrt(Width * Height / .84);
            FontSizeChange?.Invoke(this, new EventArgs());
		}

		protected void Feedback() {
			if (!Settings.VibrationEnable())
				return;
			DependencyService.Get<IVibrate>().Vibrate(50);
		}

		/// <summary>
		/// The highlight lasts from Started until Completed or Canceled. Only Completed can raise
		/// the event, and it uses the last TotalY seen while Running.
		/// </summary>
		void OnPanUpdated(object sender, PanUpdatedEventArgs e) {
			switch (e.StatusType) {
				case GestureStatus.Started:
					// A pan with no running update, a tap, keeps no offset from an earlier swipe.
					y = 0;
					BackgroundColor = highlightedColor;
				label.TextColor = labelhighlightedColor;
					break;
				case GestureStatus.Canceled:
					BackgroundColor = backgroundColor;
					label.TextColor = labelColor;
					break;
				case GestureStatus.Running:
					y = e.TotalY;
					break;
				case GestureStatus.Completed:
					BackgroundColor = ColorBackground;
					label.TextColor = labelColor;
					// Moves of 5 units or less count as no swipe. A negative y means the finger
					// moved up.
					if (Math.Abs(y) > 5)
						RaiseEvent(y < 0);
					break;
				default:
					BackgroundColor = backgroundColor;
					label.TextColor = labelColor;
					break;
			}
		}

		void RaiseEvent(Boolean up)
		{
			ThresholdChange?.Invoke(this, new SwipeNumberEventArgs { Exponent = Exponent, Upper = up, Down = !up });
			Feedback();
		}
	}
}

/*
 * Turns an error bit mask into a comma-separated list of localized messages and keeps an alarm
 * button on a toolbar in step with that text. Setting the description adds the button at the front
 * when there is text and removes it when the text is empty. Tapping the button shows the current
 * text in a long toast. The flag constants come from the ErrorCode base class.
 */
using it.dratefen.calibrator.IOC;
using it.dratefen.calibrator.UI;
using Xamarin.Forms;
using System;
using System.Collections.Generic;

namespace it.dratefen.calibrator.Pages.Commons
{
    public class AlarmManager:ErrorCode
    {

        /// <summary>
        /// Every write, even of the same text, schedules a toolbar update, so the button's presence
        /// follows the latest description.
        /// </summary>
        private string ErrorDescription
        {
            get { return errorDescription;}
            set
            {
                errorDescription = value;
                AddRemoveItem();
            }
        }

        private string errorDescription = "";
        private readonly IList<ToolbarItem> toolbar;
        private readonly ToolbarItem item;

        public AlarmManager(IList<ToolbarItem> toolbar)
        {
            this.toolbar = toolbar;
            item = new ToolbarItem("Alarm", "ic_error_white.png", Alarm_click, ToolbarItemOrder.Default, 0);
        }

        void Alarm_click()
        {
            ISToast toast = DependencyService.Get<ISToast>();
            if (toast != null)
            {
                Device.BeginInvokeOnMainThread(() => {
                    toast.Show(ErrorDescription, TOAST_LENGHT.LONG);
                });
            }
        }


        /// <summary>
        /// Checks the three flags independently and keeps them in a fixed order. A mask with the
        /// loop and measure bits set gives their two messages joined by ", ". A mask of zero gives
        /// an empty string, which removes the button.
        /// </summary>
        public void SetErrorCode(int errorCode)
        {
            var strings = new List<string>();

            if ((errorCode & FLAG_LOOP_ERROR) != 0)
            {
                strings.Add(I18n.get("error_loop"));
            }

            if ((errorCode & FLAG_GENERATION_ERROR) != 0)
            {
                strings.Add(I18n.get("error_generation"));
            }

            if ((errorCode & FLAG_MEASURE_ERROR) != 0)
            {
                strings.Add(I18n.get("error_measure"));
            }

            ErrorDescription = string.Join(", ", strings.ToArray());

        }


        private void AddRemoveItem()
        {

            Device.BeginInvokeOnMainThread(() => {

                // ErrorDescription is read when the main thread runs this, so a burst of updates
                // ends with the button matching the last value, and the Contains checks keep it
                // from being inserted twice.
                if (ErrorDescription.Length == 0)
                {
                    if (toolbar != null && toolbar.Contains(item))
                    {
                        toolbar.Remove(item);
                    }
                }
                else
                {
                    if (toolbar != null && !toolbar.Contains(item))
                    {
                        toolbar.Insert(0, item);
                    }
                }
                
            });

        }

    }
}

/*
 * A transparent list view without separators that starts out showing the disconnected menu,
 * drawing each MenuItem with a MenuCell.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace MasterDetail
{
    public class MenuListView : Xamarin.Forms.ListView
    {
        public MenuListView()
        {
            // The shared static list itself becomes the ItemsSource, and List<T> raises no change
            // notifications, so adding items later does not refresh the view.
            List<MenuItem> data = MenuListData.disconnected;
            this.ItemsSource = data;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.BackgroundColor = Color.Transparent;
            this.SeparatorVisibility = SeparatorVisibility.None;
            var cell = new DataTemplate(typeof(MenuCell));
            // These binding paths must match the MenuItem property names; a rename breaks the
            // binding without a compile error.
            cell.SetBinding(TextCell.TextProperty, "Title");
            cell.SetBinding(ImageCell.ImageSourceProperty, "IconSource");
            this.ItemTemplate = cell;

        }
    }
}

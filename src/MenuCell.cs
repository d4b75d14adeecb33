/*
 * An image cell for menu rows whose text is drawn in light grey.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

public class MenuCell : ImageCell
{
    public MenuCell()
    {
        this.TextColor = Color.FromHex("AAAAAA");
    }
}

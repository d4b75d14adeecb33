/*
 * An Entry that carries an integer GroupId set by the code that uses it.
 */
using Xamarin.Forms;

namespace it.dratefen.calibrator.Models
{
    public class MyEntry : Entry
    {
        public int GroupId { get; set; }

    }
}

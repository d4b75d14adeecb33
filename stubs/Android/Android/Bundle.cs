// Stands in for Android.OS.Bundle, the saved instance state handed to OnCreate; the host never
// saves state, so it carries nothing.
namespace Android.OS
{
    public class Bundle
    {
    }
}

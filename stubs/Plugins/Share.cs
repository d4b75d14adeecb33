// Stands in for the Plugin.Share package (CrossShare, IShare, ShareMessage): the shared text
// goes to the host's screen, as the phone's share sheet would show it.
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static bool IsSupported
        {
            get { return true; }
        }

        public static IShare Current { get; } = new ShareImplementation();
    }

    internal class ShareImplementation : IShare
    {
        public Task<bool> Share(ShareMessage message)
        {
            AndroidHost.Screen.Print(string.Format("SHARE {0}: {1}", message.Title, message.Text));
            return Task.FromResult(true);
        }
    }
}

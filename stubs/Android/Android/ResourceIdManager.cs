// Stands in for Android.Runtime.ResourceIdManager, which renumbers the resource ids of the
// Android libraries an app links; the host links no such library.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
            // No library resource ids to renumber: the app's own ids are already final.
        }
    }
}

// Stands in for Android.Content.Res.Resources: raw resources, found by their id in the app's
// generated Resource.Raw class and opened from Resources/raw under the app's output folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Content.Res
{
    public class Resources
    {
        private readonly Assembly app;

        internal Resources(Assembly app)
        {
            this.app = app;
        }

        public Stream OpenRawResource(int id)
        {
            Type raw = app.GetTypes().First(t => t.FullName.EndsWith("Resource+Raw", StringComparison.Ordinal));
            FieldInfo field = raw.GetFields().First(f => (int)f.GetValue(null) == id);
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "raw");
            return System.IO.File.OpenRead(Directory.GetFiles(folder, field.Name + ".*").First());
        }
    }
}

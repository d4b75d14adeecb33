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
            FieldInfo field = raw.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
            if (field == null)
                throw new FileNotFoundException(string.Format("Resource ID #0x{0:x}", id));
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "raw");
            string path = Path.Combine(folder, field.Name);
            if (!System.IO.File.Exists(path))
                path = Directory.GetFiles(folder, field.Name + ".*").First();
            return System.IO.File.OpenRead(path);
        }
    }
}

// Stands in for Java.IO.File: a path on the phone's storage, worked on through System.IO.
using System.IO;
using System.Text.RegularExpressions;

namespace Java.IO
{
    public class File
    {
        private readonly string path;

        public File(string path)
        {
            // java.io.File normalizes its path: repeated separators collapse, a trailing one goes.
            path = Regex.Replace(path, "/+", "/");
            this.path = path.Length > 1 ? path.TrimEnd('/') : path;
        }

        public string AbsolutePath
        {
            get { return Path.IsPathRooted(path) ? path : System.Environment.CurrentDirectory + "/" + path; }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(path) || Directory.Exists(path);
        }

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(path);
            return true;
        }
    }
}

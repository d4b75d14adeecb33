// Stands in for Java.IO.File: a path on the phone's storage, worked on through System.IO.
using System.IO;

namespace Java.IO
{
    public class File
    {
        private readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Paths on the phone's storage are absolute already.
        /// </summary>
        public string AbsolutePath
        {
            get { return path; }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(path) || Directory.Exists(path);
        }

        public void Mkdirs()
        {
            Directory.CreateDirectory(path);
        }
    }
}

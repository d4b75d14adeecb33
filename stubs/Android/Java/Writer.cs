// Stands in for Java.IO.Writer, FileWriter and BufferedWriter: text written to a file through
// System.IO (UTF-8, as on Android).
using System.IO;
using System.Text;

namespace Java.IO
{
    public abstract class Writer
    {
        public abstract void Write(string str);

        public abstract void Close();
    }

    public class FileWriter : Writer
    {
        private readonly StreamWriter stream;

        /// <summary>
        /// Replaces any file of the same name, as new FileWriter(path) does.
        /// </summary>
        public FileWriter(string path)
        {
            stream = new StreamWriter(path, false, new UTF8Encoding(false));
        }

        public override void Write(string str)
        {
            stream.Write(str);
        }

        public override void Close()
        {
            stream.Close();
        }
    }

    /// <summary>
    /// The FileWriter's stream buffers already, so the text goes straight on to it.
    /// </summary>
    public class BufferedWriter : Writer
    {
        private readonly Writer output;

        public BufferedWriter(Writer output)
        {
            this.output = output;
        }

        public override void Write(string str)
        {
            output.Write(str);
        }

        public override void Close()
        {
            output.Close();
        }
    }
}

/*
 * Declares storage access: a permission check, a readability test and text-file writing.
 */
namespace it.dratefen.calibrator.IOC {
    public interface ISFileSystem {
        bool HasPermission();
        bool isExternalStorageReadable();
        bool WriteTextFile(string folder, string subfolder, string filename, string data);
    }
}

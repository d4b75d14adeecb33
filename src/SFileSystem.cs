/*
 * Android implementation of ISFileSystem that checks the external storage state and writes text
 * files under its root. HasPermission is true only when storage is mounted read-write.
 * WriteTextFile creates folder/subfolder under the storage root and writes the string to filename
 * there, replacing any earlier content.
 */
using System;
using Java.IO;
using it.dratefen.calibrator.IOC;

namespace it.dratefen.calibrator {
    class SFileSystem : ISFileSystem {

        private bool isExternalStorageWritable() {
            string state = Android.OS.Environment.ExternalStorageState;
            // Only the fully mounted state counts as writable. A read-only mount is still
            // readable, as the next method shows.
            if (Android.OS.Environment.MediaMounted == state) {
                return true;
            }
            return false;
        }

        public bool isExternalStorageReadable() {
            string state = Android.OS.Environment.ExternalStorageState;
            if ((Android.OS.Environment.MediaMounted == state) ||
              (Android.OS.Environment.MediaMountedReadOnly == state)) {
                return true;
            }
            return false;
        }

        public bool HasPermission() {
            return (isExternalStorageWritable() && isExternalStorageReadable());
        }

        public bool WriteTextFile(string folder, string subfolder, string filename, string data) {
            File extStorage = Android.OS.Environment.ExternalStorageDirectory;
            // For example, folder "logs" and subfolder "a" give "<root>/logs/a".
            File dir = new File(string.Format("{0}/{1}/{2}", extStorage.AbsolutePath, folder, subfolder));

            if (!dir.Exists()) {
                // Mkdirs also creates any missing parent folders.
                dir.Mkdirs();
            }

            FileWriter fileWriter = new FileWriter(System.IO.Path.Combine(dir.AbsolutePath, filename));
            BufferedWriter output = new BufferedWriter(fileWriter);
            // The writer is closed even if the write throws. Errors propagate instead of returning
            // false.
            try {
                output.Write(data);
            } finally {
                output.Close();
            }
            return true;
        }
        
    }
}

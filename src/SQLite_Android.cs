/*
 * Provides the SQLite connection on Android and seeds the database from the raw resource dbseneca
 * on first use. GetConnection copies the packaged file into the personal folder only when no file
 * exists there, so data written on later runs is kept. It then opens that file and returns null if
 * opening throws.
 */
using System;
using System.IO;
using Android.Content.Res;
using SQLite;
using it.dratefen.calibrator.IOC;

namespace it.dratefen.calibrator {
    public class SQLite_Android : ISQLite {
        public SQLite_Android() {
        }

        public SQLiteConnection GetConnection() {

            // Just use whatever directory SpecialFolder.Personal returns
            string sqliteFilename = "it.dratefen.calibrator.s3db";
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
            string path = Path.Combine(documentsPath, sqliteFilename);
            System.Console.WriteLine(path);
            // The copy happens only when the file is absent, so an updated packaged database does
            // not replace an existing one.
            if(!File.Exists(path)) {
                Stream inputStream = Droid.MainActivity.context.Resources.OpenRawResource(Resource.Raw.dbseneca);
                FileStream outputStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);

                try {
                    // On success, ReadWriteStream has already closed both streams.
                    ReadWriteStream(inputStream, outputStream);
                } catch (Exception) {
                    // A copy that fails partway, e.g. on a full disk, closes both streams and
                    // leaves no partial file, so the next run copies the database again.
                    inputStream.Close();
                    try {
                        outputStream.Close();
                    } finally {
                        File.Delete(path);
                    }
                    throw;
                }
            }
            
            try {
                // The second argument is sqlite-net's storeDateTimeAsTicks, which is off here.
                return new SQLiteConnection(path, false);
            } catch ( Exception ) {
                // Callers receive null instead of an exception and must check for it.
                return null;
            }
        }


        /// <summary>
        /// Copies in 256-byte chunks until Read returns 0, then closes both streams. A 600-byte
        /// file goes over as 256, 256 and 88 bytes.
        /// </summary>
        void ReadWriteStream(Stream readStream, Stream writeStream) {
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);
            // write the required bytes  
            while (bytesRead > 0) {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);
            }
            readStream.Close();
            writeStream.Close();
        }
    }
}

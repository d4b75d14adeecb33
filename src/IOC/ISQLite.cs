/*
 * Declares the source of the app's SQLite database connection.
 */
namespace it.dratefen.calibrator.IOC {
    public interface ISQLite {
        SQLite.SQLiteConnection GetConnection();
    }
}

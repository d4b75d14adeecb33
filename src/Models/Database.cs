/*
 * Wraps one SQLite connection, taken from the platform's ISQLite service through
 * DependencyService, and offers insert, update, delete and read calls for devices, table presets,
 * row presets and data-logger rows. The constructor must run first: it creates the four tables and
 * then caches every stored device under its Address, a cache that Add(IBLEDevice) keeps in step.
 * Row presets link to table presets through RowPreset.PresetId, and one data-logger record is
 * stored as many rows sharing an Id. Dispose closes the connection, so it must be the last call.
 */
using it.dratefen.calibrator.IOC;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using it.dratefen.calibrator;
using Xamarin.Forms;

namespace it.dratefen.calibrator.Models
{
    public class Database
    {
        private SQLite.SQLiteConnection db;

		
        /// <summary>
        /// Dictionary.Add throws on a repeated or null key, so two stored devices with the same
        /// Address make the constructor throw.
        /// </summary>
        Dictionary<string, IOC.IBLEDevice> _devices = new Dictionary<string, IOC.IBLEDevice>();

        /// <summary>
        /// Returns the live cache, not a copy; changes a caller makes to it never reach the
        /// database.
        /// </summary>
        public Dictionary<string, IOC.IBLEDevice> Devices
        {
            get
            {
                return _devices;
            }
        }

        public Database()
        {

            db = DependencyService.Get<ISQLite>().GetConnection();

            db.CreateTable<IBLEDevice>();
            db.CreateTable<TablePreset>();
            db.CreateTable<RowPreset>();
            db.CreateTable<DataLoggerRecordModel>();


            // The tables must already exist at this point, which is why this comes after the
            // CreateTable calls.
            foreach (IBLEDevice d in db.Table<IBLEDevice>())
            {
                _devices.Add(d.Address, d);
            }
        }


        public void Dispose()
        {
            db.Dispose();
        }

        #region Table Preset

        /// <summary>
        /// Each read runs a new query and returns new objects, so edits to them are stored only
        /// through Update.
        /// </summary>
        public List<TablePreset> Presets
        {
            get
            {
                List<TablePreset> Presets = new List<TablePreset>();

                foreach (TablePreset t in db.Table<TablePreset>())
                {
                    Presets.Add(t);
                }

                return Presets;
            }
        }
        #endregion

        #region DataLogger
        // ***************************** DataLogger methods **************************

        public ObservableCollection<DataLoggerRecords> DataLoggers
        {
            get {
                ObservableCollection<DataLoggerRecords> dataloggers = new ObservableCollection<DataLoggerRecords>();
                // GROUP BY Id gives one row per distinct Id, used only for that Id, and the query
                // below loads every row that has it. Rows with Ids 1, 1 and 2 become two records,
                // the first holding two rows.
                foreach(DataLoggerRecordModel dm in db.Query<DataLoggerRecordModel>("SELECT * FROM DataLoggerRecordModel GROUP BY Id"))
                {
                    DataLoggerRecords d = new DataLoggerRecords();
                    d.Id = dm.Id;
                    d.list = db.Query<DataLoggerRecordModel>("SELECT * FROM DataLoggerRecordModel WHERE Id = ?", d.Id);
                    dataloggers.Add(d);
                }

                return dataloggers;
            }
            
        }

        /// <summary>
        /// Rows are inserted as they are, and record.Id is not copied onto them, so their own Id
        /// decides how DataLoggers regroups them. A null list throws in the foreach.
        /// </summary>
        public void Add(DataLoggerRecords record)
        {
            if (record != null)
            {
                foreach (DataLoggerRecordModel drm in record.list)
                {
                    db.Insert(drm);
                }
            }
        }

        public void Delete(DataLoggerRecords record)
        {
            if (record != null)
            {
                // Rows are found by record.Id in the database, not taken from record.list, so
                // stored rows missing from the list are removed too.
                foreach (DataLoggerRecordModel drm in db.Query<DataLoggerRecordModel>("SELECT * FROM DataLoggerRecordModel WHERE Id = ?", record.Id))
                {
                    db.Delete(drm);
                }
            }
        }

        #endregion

        #region Methodes

        public int Add(TablePreset preset)
        {

            if (preset != null)
            {
                db.Insert(preset);
                // last_insert_rowid is read on the same connection straight after Insert, so it
                // gives this row's key. Another insert in between would change it.
                preset.Id = db.ExecuteScalar<int>("select last_insert_rowid()");
            }

            // A null preset returns 0.
            return preset != null ? preset.Id : 0;
        }

        public void Update(TablePreset preset)
        {

            if (preset != null)
            {
                db.Update(preset);
            }

        }

        public void Delete(TablePreset preset)
        {
            if (preset != null)
            {
                db.Delete(preset);
            }

        }

        #endregion

        #region Row Preset

        public int Add(RowPreset preset)
        {

            if (preset != null)
            {
                db.Insert(preset);
                preset.Id = db.ExecuteScalar<int>("select last_insert_rowid()");
            }

            return preset != null ? preset.Id : 0;
        }

        public void Update(RowPreset preset)
        {

            if (preset != null)
            {
                db.Update(preset);
            }

        }

        public void Delete(RowPreset preset)
        {
            if (preset != null)
            {
                db.Delete(preset);
            }

        }


        #endregion

        #region Devices

        public int Add(IBLEDevice device)
        {
            if (device != null)
            {
                db.Insert(device);
                device.Id = db.ExecuteScalar<int>("select last_insert_rowid()");
                // The cache entry is added only after the row is stored, so a repeated Address
                // throws after the insert has already happened.
                _devices.Add(device.Address, device);
            }

            return device != null ? device.Id : 0;
        }

        /// <summary>
        /// The cache is not touched, so the entry stays under the Address it was added with.
        /// </summary>
        public void Update(IBLEDevice device)
        {
            if (device != null)
            {
                db.Update(device);
            }

        }
        #endregion


        /// <summary>
        /// Loads the whole RowPreset table and filters by PresetId in memory. When nothing matches,
        /// for example for the 0 that Add returns on null, the result is an empty collection.
        /// </summary>
        public ObservableCollection<RowPreset> getRowsPreset(int presetId)
        {
            ObservableCollection<RowPreset> rows = new ObservableCollection<RowPreset>();

            foreach (RowPreset t in db.Table<RowPreset>())
            {
                if (t.PresetId == presetId)
                {
                    rows.Add(t);
                }
            }

            return rows;
        }



    }
}

/*
 * A SQLite row for a named preset whose Points collection is not stored with it. Instead, each
 * add, remove or replace on that collection is written at once to the Database as a RowPreset
 * insert, delete or update. Points must be assigned before any Add call.
 */
using System;
using System.Collections.ObjectModel;
using SQLite;

namespace it.dratefen.calibrator.Models
{
    public class TablePreset
    {
        private ObservableCollection<RowPreset> _Points;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }

        [Ignore]
        public ObservableCollection<RowPreset> Points
        {
            get
            {
                return _Points;
            }
            set
            {
                // Each assignment moves the handler to the new collection, so every later change
                // to it, and none to the one before, is saved through this handler.
                if (_Points != null)
                    _Points.CollectionChanged -= OnPresetsRowsChanged;
                // The value must not be null, since the handler is attached to it on the next
                // line.
                _Points = value;
                _Points.CollectionChanged += OnPresetsRowsChanged;
            }
        }

        /// <summary>
        /// Opens a new Database for each change and handles only the first item in it. Actions such
        /// as Move or Reset write nothing. An added row gets back, as its Id, the value db.Add
        /// returns.
        /// </summary>
        private void OnPresetsRowsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Database db = new Database();

            switch (e.Action)
            {
                //Delete row
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    RowPreset rowd = (RowPreset)e.OldItems[0];
                    db.Delete(rowd);
                    break;

                //Add new row
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    RowPreset rowa = (RowPreset)e.NewItems[0];
                    rowa.Id = db.Add(rowa);
                    break;

                //Update row
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    RowPreset row = (RowPreset)e.NewItems[0];
                    db.Update(row);
                    break;
            }

            db.Dispose();
        }

        public void Add(int NumStep, int Time, float Value)
        {
            // PresetId takes this preset's current Id, which is 0 until the preset has one. New
            // rows are created with OnOffInverted set.
            RowPreset rPreset = new RowPreset { NumStep = NumStep, Time = Time, Value = Value, PresetId = Id, OnOffInverted = true };
            Add(rPreset);
        }

        public void Add(RowPreset rPreset)
        {
            _Points.Add(rPreset);
        }
    }
}

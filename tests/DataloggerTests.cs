/*
 * End-to-end tests of the datalogger. They cover recording on a measure page, downloading the
 * records in parts into a stored set listed on the Datalogger page, reading sets back from the
 * database and deleting them, and a download whose read fails. The tests work through AppUi's
 * shared session: they set registers on the simulated calibrator and check the request lines it
 * received, tap controls, and poll the UI through WaitUntil and OnMain. Each test first erases the
 * calibrator's records and sets the registers it relies on, because the session outlives a single
 * test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.Pages.Datalogger;
using it.dratefen.calibrator.Pages.Measures;
using Xamarin.Forms;
using Xunit;
using static AndroidHost.Touch;
using static Tests.AppUi;

namespace Tests
{
    public class DataloggerTests
    {
        /// <summary>
        /// Set ids are seconds since this instant, and a listed set shows Epoch.AddSeconds(Id) as
        /// its text; id 100 is 00:01:40 on that day.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void RecordsMadeOnAMeasurePageDownloadAsOneListedSetAndReopeningKeepsTheButtonOff()
        {
            Calibrator.EraseRecords();
            Calibrator.SetRegister(RegisterMap.Flags.Register, Host.Calibrator.MASK_MEASURE_PAUSE);
            // Every sample logged from now on reads this fixed value, which the last assertion
            // expects in each stored record's MainVal.
            Calibrator.SetFloat(RegisterMap.ValueIstantFiltred.Register, 12.5f);

            // The datalogger runs on a measure page until more than one part of 15 is recorded.
            Misurazione measure = MeasureTests.OpenMeasure(Calibrations.MEAS_PASSIVE_CURRENT_420);
            Button logger = Find<Button>(measure, "btDataLogger");
            // The record icon on an enabled button means idle; after the tap the stop icon means
            // logging runs.
            Assert.True(WaitUntil(() => logger.IsEnabled && (logger.ImageSource as FileImageSource)?.File == "baseline_fiber_manual_record_white.png"));
            Tap(logger);
            Assert.True(WaitUntil(() => logger.IsEnabled && ((FileImageSource)logger.ImageSource).File == "ic_stop_white.png"));
            // More than 15 records, waited for up to 20 s, so the download must ask for at least
            // two parts.
            Assert.True(WaitUntil(() => Calibrator.GetLong(RegisterMap.DataLoggerRecordLenght.Register) > 15, 20000));
            Tap(logger);
            Assert.True(WaitUntil(() => logger.IsEnabled && ((FileImageSource)logger.ImageSource).File == "baseline_fiber_manual_record_white.png"));
            // Read after stopping, so this is the final count that the download and the stored set
            // must match.
            int made = Calibrator.GetLong(RegisterMap.DataLoggerRecordLenght.Register);

            Datalogger page = OpenDatalogger();
            Button download = Find<Button>(page, "butDownload");
            // Download is usable only once the page has hidden its waiter.
            Assert.True(WaitUntil(() => download.IsEnabled && !Session.Waiter.IsShown));
            Assert.Equal("Download", OnMain(() => download.Text));

            ListView list = Find<ListView>(page, "list");
            int sets = Rows(list).Count;
            int sent = Calibrator.ReceivedLines().Length;
            Tap(download);
            Assert.True(WaitUntil(() => Rows(list).Count == sets + 1 && !Session.Waiter.IsShown, 15000));
            string[] parts = Calibrator.ReceivedLines().Skip(sent).Where(l => l.StartsWith("R20")).ToArray();
            // Records come in parts of 15, numbered from 0, with the last part holding the rest.
            // With made = 17, (17 + 14) / 15 = 2 parts are asked for: part=0 count=15, then part=1
            // count=2, and no others.
            Assert.Equal(Enumerable.Range(0, (made + 14) / 15).Select(i => string.Format("R20 part={0} count={1}", i, Math.Min(15, made - i * 15))), parts);
            // The set just downloaded is taken to be the last row.
            long first = Rows(list).Last().Id;
            TextCell row = OnMain(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<TextCell>().Single(c => ((DataLoggerRecords)c.BindingContext).Id == first));
            // A row shows its set's start time as text and its record count as detail.
            Assert.Equal(Epoch.AddSeconds(first).ToString(), OnMain(() => row.Text));
            Assert.Equal(made.ToString(), OnMain(() => row.Detail));
            Assert.False(OnMain(() => download.IsEnabled));

            Back();
            WaitForPage<HomeDevice>();
            // On reopening, the page shows and hides its waiter, and the button must stay off.
            page = OpenDatalogger();
            download = Find<Button>(page, "butDownload");
            Assert.True(WaitUntil(() => Session.Waiter.IsShown));
            Assert.True(WaitUntil(() => !Session.Waiter.IsShown));
            Assert.False(OnMain(() => download.IsEnabled));
            // The set read back holds every record made, its earliest timestamp equals its id, and
            // each record keeps the 12.5 set at the start.
            DataLoggerRecords stored = Rows(Find<ListView>(page, "list")).Single(r => r.Id == first);
            Assert.Equal(made, stored.list.Count);
            Assert.Equal(first, stored.list.Min(r => r.TimeStamp));
            Assert.All(stored.list, r => Assert.Equal(12.5f, r.MainVal));
        }

        [Fact]
        public void NoRecordsOnTheCalibratorLeaveTheButtonOff()
        {
            ConnectToDevicePage();
            Calibrator.EraseRecords();
            int sent = Calibrator.ReceivedLines().Length;

            Datalogger page = OpenDatalogger();
            // Even with nothing recorded, the page asks for the two registers at 195; it must then
            // ask for no R20 part.
            Assert.True(WaitUntil(() => Calibrator.ReceivedLines().Skip(sent).Contains("R3 reg=195 count=2")));
            Assert.True(WaitUntil(() => !Session.Waiter.IsShown));
            Assert.False(OnMain(() => Find<Button>(page, "butDownload").IsEnabled));
            Assert.DoesNotContain(Calibrator.ReceivedLines().Skip(sent), l => l.StartsWith("R20"));
        }

        [Fact]
        public void StoredSetsAreReadBackGroupedAndDeletedBySet()
        {
            // Touches the shared session before Database is created; nothing else in this test
            // uses Session.
            _ = Session;
            var db = new Database();
            db.Add(Set(100, 2));
            db.Add(Set(200, 3));

            // Only ids 100 and 200 are looked at, because sets saved by other tests may share the
            // database.
            List<DataLoggerRecords> sets = db.DataLoggers.Where(s => s.Id == 100 || s.Id == 200).OrderBy(s => s.Id).ToList();
            Assert.Equal(new long[] { 100, 200 }, sets.Select(s => s.Id));

            // Deleting removes one whole set and leaves the other listed.
            db.Delete(sets[0]);
            Assert.Equal(new long[] { 200 }, db.DataLoggers.Select(s => s.Id).Where(id => id == 100 || id == 200));
            // Deletes the second set too, so no test set stays behind.
            db.Delete(sets[1]);
            db.Dispose();
        }

        /// <summary>
        /// Builds a set of count records. The first four bytes of each 16-byte source hold id + i
        /// in BitConverter's byte order and the rest stay zero, so Set(100, 2) makes records from
        /// 101 and 102.
        /// </summary>
        private static DataLoggerRecords Set(int id, int count)
        {
            var set = new DataLoggerRecords { Id = id, list = new List<DataLoggerRecordModel>() };
            for (int i = 1; i <= count; i++)
            {
                byte[] source = new byte[16];
                BitConverter.GetBytes(id + i).CopyTo(source, 0);
                set.list.Add(new DataLoggerRecordModel(id, source));
            }
            return set;
        }

        private static List<DataLoggerRecords> Rows(ListView list)
        {
            // Reads ItemsSource on the main thread and copies it to a list, so later changes to
            // the list do not alter the result.
            return OnMain(() => ((IEnumerable)list.ItemsSource).Cast<DataLoggerRecords>().ToList());
        }

        /// <summary>
        /// Taps the datalogger item of the side menu.
        /// </summary>
        private static Datalogger OpenDatalogger()
        {
            ListView menu = OnMain(() => ((MasterDetailPage)Application.Current.MainPage).Master.FindByName<ListView>("list"));
            // Found by its Key rather than its title, so the lookup does not depend on the
            // language shown.
            int index = OnMain(() => ((IEnumerable)menu.ItemsSource).Cast<MasterDetail.MenuItem>().ToList().FindIndex(m => m.Key == "datalogger"));
            Assert.True(index >= 0, "no datalogger item in the side menu");
            TapRow(menu, index);
            return WaitForPage<Datalogger>();
        }

        [Fact]
        public void ADownloadWhoseReadFailsSaysSoAndCanBeTriedAgain()
        {
            ConnectToDevicePage();
            Calibrator.SetRegister(RegisterMap.Flags.Register, Host.Calibrator.MASK_MEASURE_PAUSE);
            Calibrator.EraseRecords();
            // Twenty records give a non-zero count, so the page enables Download.
            for (int i = 1; i <= 20; i++)
                Calibrator.AddRecord(5000 + i, i, 0f, 0);

            Datalogger page = OpenDatalogger();
            Button download = Find<Button>(page, "butDownload");
            Assert.True(WaitUntil(() => download.IsEnabled && !Session.Waiter.IsShown));
            ListView list = Find<ListView>(page, "list");
            int sets = Rows(list).Count;
            int toasts = Session.Toast.Shown.Count;

            // The records are gone from the calibrator (erased on it) when the download reads them.
            Calibrator.EraseRecords();
            Tap(download);
            // The failed read is reported through this toast.
            Assert.True(WaitUntil(() => Session.Toast.Shown.Skip(toasts).Contains("Communication error\nCheck that the device is on and in range.")));
            Assert.True(WaitUntil(() => download.IsEnabled && !Session.Waiter.IsShown));
            // The button comes back for another try, and no partial set is added to the list.
            Assert.Equal(sets, Rows(list).Count);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using it.dratefen.calibrator.Models;
using it.dratefen.calibrator.Pages.Commons;
using it.dratefen.calibrator.Pages.Datalogger;
using Xamarin.Forms;
using Xunit;
using static AndroidHost.Touch;
using static Tests.AppUi;

namespace Tests
{
    public class DataloggerTests
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void DownloadingSavesTheRecordsAsOneListedSetAndReopeningKeepsTheButtonOff()
        {
            ConnectToDevicePage();
            Calibrator.EraseRecords();
            const int first = 1750000000;
            for (int i = 0; i < 40; i++)
                Calibrator.AddRecord(first + i, 1.5f + i, -2.25f, i);

            Datalogger page = OpenDatalogger();
            Button download = Find<Button>(page, "butDownload");
            Assert.True(WaitUntil(() => download.IsEnabled && !Session.Waiter.IsShown));
            Assert.Equal("Download", OnMain(() => download.Text));

            int sent = Calibrator.ReceivedLines().Length;
            Tap(download);
            ListView list = Find<ListView>(page, "list");
            Assert.True(WaitUntil(() => Rows(list).Any(r => r.Id == first) && !Session.Waiter.IsShown, 15000));
            string[] parts = Calibrator.ReceivedLines().Skip(sent).Where(l => l.StartsWith("R20")).ToArray();
            Assert.Equal(new[] { "R20 part=0 count=15", "R20 part=1 count=15", "R20 part=2 count=10" }, parts);
            TextCell row = OnMain(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<TextCell>().Single(c => ((DataLoggerRecords)c.BindingContext).Id == first));
            Assert.Equal(Epoch.AddSeconds(first).ToString(), OnMain(() => row.Text));
            Assert.Equal("40", OnMain(() => row.Detail));
            Assert.False(OnMain(() => download.IsEnabled));

            Back();
            WaitForPage<HomeDevice>();
            page = OpenDatalogger();
            download = Find<Button>(page, "butDownload");
            Assert.True(WaitUntil(() => Session.Waiter.IsShown));
            Assert.True(WaitUntil(() => !Session.Waiter.IsShown));
            Assert.False(OnMain(() => download.IsEnabled));
            DataLoggerRecords stored = Rows(Find<ListView>(page, "list")).Single(r => r.Id == first);
            Assert.Equal(Enumerable.Range(first, 40).Select(t => (long)t), stored.list.Select(r => r.TimeStamp).OrderBy(t => t));
            Assert.Equal(new[] { 40.5f, -2.25f, 39 }, stored.list.Where(r => r.TimeStamp == first + 39).Select(r => new[] { r.MainVal, r.AuxVal, r.AuxInfo }).Single());
        }

        [Fact]
        public void NoRecordsOnTheCalibratorLeaveTheButtonOff()
        {
            ConnectToDevicePage();
            Calibrator.EraseRecords();
            int sent = Calibrator.ReceivedLines().Length;

            Datalogger page = OpenDatalogger();
            Assert.True(WaitUntil(() => Calibrator.ReceivedLines().Skip(sent).Contains("R3 reg=195 count=2")));
            Assert.True(WaitUntil(() => !Session.Waiter.IsShown));
            Assert.False(OnMain(() => Find<Button>(page, "butDownload").IsEnabled));
            Assert.DoesNotContain(Calibrator.ReceivedLines().Skip(sent), l => l.StartsWith("R20"));
        }

        [Fact]
        public void StoredSetsAreReadBackGroupedAndDeletedBySet()
        {
            _ = Session;
            var db = new Database();
            db.Add(Set(100, 2));
            db.Add(Set(200, 3));

            List<DataLoggerRecords> sets = db.DataLoggers.Where(s => s.Id == 100 || s.Id == 200).OrderBy(s => s.Id).ToList();
            Assert.Equal(new long[] { 100, 200 }, sets.Select(s => s.Id));

            db.Delete(sets[0]);
            Assert.Equal(new long[] { 200 }, db.DataLoggers.Select(s => s.Id).Where(id => id == 100 || id == 200));
            db.Delete(sets[1]);
            db.Dispose();
        }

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
            return OnMain(() => ((IEnumerable)list.ItemsSource).Cast<DataLoggerRecords>().ToList());
        }

        /// <summary>
        /// Taps the datalogger item of the side menu.
        /// </summary>
        private static Datalogger OpenDatalogger()
        {
            ListView menu = OnMain(() => ((MasterDetailPage)Application.Current.MainPage).Master.FindByName<ListView>("list"));
            int index = OnMain(() => ((IEnumerable)menu.ItemsSource).Cast<MasterDetail.MenuItem>().ToList().FindIndex(m => m.Key == "datalogger"));
            Assert.True(index >= 0, "no datalogger item in the side menu");
            TapRow(menu, index);
            return WaitForPage<Datalogger>();
        }

    }
}

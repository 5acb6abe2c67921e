/*
 * Tests the date filter of FilterCollection as LogLoader applies it to a central's day folders,
 * and the check FilterForm makes when its accept button is clicked. The form test uses a Windows
 * Forms timer that closes any other open form. This lets a message box shown by FilterForm be
 * recorded and dismissed without a user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using be.teletask.nbtfile.doip;
using Xunit;

namespace Log_DataNet2.Tests
{
    public class FilterTests
    {
        [Fact]
        public void DateRangeOverTheEndOfAYearKeepsOnlyItsDays()
        {
            string central = Path.Combine(LogFiles.NewFolder(), "123456789");
            // The days sit just outside and just inside each end of the range, which crosses a
            // year end.
            foreach (DateTime day in new[] { new DateTime(2025, 11, 14), new DateTime(2025, 11, 15), new DateTime(2025, 12, 20),
                new DateTime(2026, 1, 20), new DateTime(2026, 2, 10), new DateTime(2026, 2, 11), new DateTime(2026, 3, 1) })
                LogFiles.WriteDay(central, day);
            DoipTable doip = new DoipTable();
            doip.centrales.Add("123456789", new CentralUnit { mSerialNr = "123456789" });
            // DateFrom has a midday time, yet both entries of that day (08:00 and 09:00) are
            // expected, so the start day is kept whole; the end day is also kept in full.
            FilterCollection filter = new FilterCollection { IsDateFilterActive = true, DateFrom = new DateTime(2025, 11, 15, 12, 0, 0), DateUntil = new DateTime(2026, 2, 10) };

            List<Log> logs = LogLoader.Load(p => { }, doip, 100, new List<FileSystemInfo> { new DirectoryInfo(central) }, filter);

            Assert.Equal(new[] { "2026-02-10 b", "2026-02-10 a", "2026-01-20 b", "2026-01-20 a", "2025-12-20 b", "2025-12-20 a",
                "2025-11-15 b", "2025-11-15 a" }, LogFiles.Texts(logs));
            // An empty FilterCollection with nothing switched on accepts the entry.
            Assert.True(new FilterCollection().IsLogValidToFilterCollection(logs[0]));
        }

        [Fact]
        public void FormRefusesAStartAfterTheEndAndTakesAValidRange()
        {
            string refusal = null;
            // The timer ticks on the UI thread while the message box pumps messages; the first
            // open form that is not a FilterForm has its title stored and is closed, so the modal
            // box cannot block the test.
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                    if (!(open is FilterForm))
                    {
                        refusal = open.Text;
                        open.Close();
                        return;
                    }
            };
            closer.Start();

            FilterForm wrong = new FilterForm(new DoipTable(), new FilterCollection { IsDateFilterActive = true, DateFrom = new DateTime(2026, 2, 1), DateUntil = new DateTime(2026, 1, 1) });
            wrong.Show();
            ((Button)wrong.AcceptButton).PerformClick();
            // The refusal is a window titled Error, and the form keeps DialogResult None and a
            // null FilterColl, so it stays open with no filter.
            Assert.Equal("Error", refusal);
            Assert.Equal(DialogResult.None, wrong.DialogResult);
            Assert.Null(wrong.FilterColl);
            wrong.Close();

            FilterForm right = new FilterForm(new DoipTable(), new FilterCollection { IsDateFilterActive = true, DateFrom = new DateTime(2026, 1, 1), DateUntil = new DateTime(2026, 2, 1) });
            right.Show();
            ((Button)right.AcceptButton).PerformClick();
            // The timer is stopped before the checks so it cannot close any later window.
            closer.Stop();
            Assert.Equal(DialogResult.OK, right.DialogResult);
            Assert.True(right.FilterColl.IsDateFilterActive);
            // Only the date parts of the returned range are compared.
            Assert.Equal(new DateTime(2026, 1, 1), right.FilterColl.DateFrom.Date);
            Assert.Equal(new DateTime(2026, 2, 1), right.FilterColl.DateUntil.Date);
            right.Close();
        }
    }
}

/*
 * Tests how LogLoader reads log entries from plain files, zip archives and per-day central
 * folders. It also tests how entry parameters are converted, how paging works and how a header
 * reaches the label of LogWorkerView. Each test builds its own data in a new temporary folder with
 * the LogFiles helpers, so no files are shared between tests. The assembly attribute turns off
 * parallel runs, so every test runs one after another, including those that open forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using be.teletask.nbtfile.doip;
using Log_DataNet2.Control;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Log_DataNet2.Tests
{
    public class FilesAndFolderTests
    {
        /// <summary>
        /// Progress callback for LogLoader that ignores every report.
        /// </summary>
        private static void NoProgress(KeyValuePair<string, int> progress)
        {
        }

        [Fact]
        public void FilesLoadNewestFirstWithLevelsAndDevices()
        {
            string folder = LogFiles.NewFolder();
            DateTime day = new DateTime(2026, 3, 5);
            // The blank line and the "niet te lezen" line carry no leading timestamp, and the
            // assertions expect neither to produce an entry, so this file gives five entries.
            string log = LogFiles.Write(Path.Combine(folder, "a.log"),
                LogFiles.Line(day.AddHours(1), "L;I;1,2,3;aan"),
                LogFiles.Line(day.AddHours(2), "*ERROR;Fout"),
                "",
                "niet te lezen",
                LogFiles.Line(day.AddHours(3), "Info;Opgestart"),
                LogFiles.Line(day.AddHours(4), "WARNING;Batterij"),
                LogFiles.Line(day.AddHours(5), "Debug;Anders"));
            // The zip entry is an hour later than the newest plain-file line, so it is expected
            // first in the result.
            string zip = LogFiles.WriteZip(Path.Combine(folder, "b.zip"),
                LogFiles.Line(day.AddHours(6), "Info;Uit zip"));

            // A limit of 100 is well above the six entries, so nothing is cut off.
            List<Log> logs = LogLoader.Load(NoProgress, new DoipTable(), 100,
                new List<FileSystemInfo> { new FileInfo(log), new FileInfo(zip) }, new FilterCollection());

            Assert.Equal(new[] { "Uit zip", "Anders", "Batterij", "Opgestart", "Fout", "Input" }, LogFiles.Texts(logs));
            Assert.Equal(new[] { "Info", "Other", "Warning", "Info", "Error", "Log" }, logs.ConvertAll(l => l.Niveau));
            // The comma-separated field 1,2,3 is turned into a device whose text uses slashes.
            Assert.Equal("1/2/3", logs[5].Parameter1.ToString());
            Assert.Equal("aan", logs[5].Parameter2);
        }

        [Fact]
        public void ParametersBecomeDevicesTextOrNull()
        {
            // From these six fields, "4,5,6" becomes a Device, "tekst" and the two-part "1,2" stay
            // strings, and the two positions past the end of the split array come back null.
            object[] parameters = LogNiveau.LogDictionary['O'].GetParameterConverted(
                "1;L;O;4,5,6;tekst;1,2".Split(';'), new DoipTable());

            Assert.IsType<Device>(parameters[0]);
            Assert.Equal("4/5/6", parameters[0].ToString());
            Assert.Equal("tekst", parameters[1]);
            Assert.Equal("1,2", parameters[2]);
            Assert.Null(parameters[3]);
            Assert.Null(parameters[4]);
        }

        [Fact]
        public void HeaderSetAfterTheViewIsShownAppears()
        {
            LogWorker worker = new LogWorker();
            LogWorkerView view = (LogWorkerView)worker.View;
            using (Form form = new Form())
            {
                form.Controls.Add(view);
                form.Show();
                // The header is set only after the form is shown, so the label must follow a
                // change made while the control is live.
                view.Header = "a.log\nb.zip";
                Label header = (Label)view.Controls.Find("mnuTxtHeader", true)[0];
                Assert.Equal("a.log\nb.zip", header.Text);
            }
        }

        [Fact]
        public void FolderOfAKnownCentralLoadsNewestFirst()
        {
            // The folder name matches the serial number registered in the DoipTable below; the
            // last Load uses an empty table and expects nothing, so the folder is read only for a
            // known central.
            string central = Path.Combine(LogFiles.NewFolder(), "123456789");
            LogFiles.WriteDay(central, new DateTime(2025, 12, 31));
            LogFiles.WriteDay(central, new DateTime(2026, 1, 2));
            DoipTable doip = new DoipTable();
            doip.centrales.Add("123456789", new CentralUnit { mSerialNr = "123456789" });

            List<Log> logs = LogLoader.Load(NoProgress, doip, 100,
                new List<FileSystemInfo> { new DirectoryInfo(central) }, new FilterCollection());

            // Two days with two entries each: newest day first, and within a day the 09:00 entry
            // before the 08:00 one.
            Assert.Equal(new[] { "2026-01-02 b", "2026-01-02 a", "2025-12-31 b", "2025-12-31 a" }, LogFiles.Texts(logs));
            List<List<Log>> batches = new List<List<Log>>();
            // This overload hands entries to batches.Add; with a limit of 2 exactly one batch is
            // expected, holding the two newest entries.
            LogLoader.Load(NoProgress, batches.Add, doip, 2, new List<FileSystemInfo> { new DirectoryInfo(central) }, new FilterCollection());
            Assert.Equal(new[] { "2026-01-02 b", "2026-01-02 a" }, LogFiles.Texts(batches[0]));
            Assert.Single(batches);
            Assert.Empty(LogLoader.Load(NoProgress, new DoipTable(), 100,
                new List<FileSystemInfo> { new DirectoryInfo(central) }, new FilterCollection()));
        }

        [Fact]
        public void PagingGoesBackToOlderAndForwardToNewerEntries()
        {
            string folder = LogFiles.NewFolder();
            List<string> lines = new List<string>();
            for (int i = 0; i < 10; i++)
                lines.Add(LogFiles.Line(new DateTime(2026, 3, 5, 10, i, 0), "Info;" + i));
            List<FileSystemInfo> files = new List<FileSystemInfo> { new FileInfo(LogFiles.Write(Path.Combine(folder, "a.log"), lines.ToArray())) };

            // Ten entries one minute apart with texts 0 to 9; a limit of 4 gives the newest four.
            List<Log> first = LogLoader.Load(NoProgress, new DoipTable(), 4, files, new FilterCollection());
            // Paging back with first[3] and first[0] as bounds gives the next four older entries,
            // 5 down to 2.
            List<Log> back = LogLoader.LoadPaged(NoProgress, new DoipTable(), 4, files, first[3], first[0], true, new FilterCollection());
            // Paging forward from the bounds of back returns the four entries just newer, 9 down
            // to 6.
            List<Log> forward = LogLoader.LoadPaged(NoProgress, new DoipTable(), 4, files, back[3], back[0], false, new FilterCollection());
            // A limit of -1 removes the cap, so every entry newer than 3 comes back, 9 down to 4.
            List<Log> allForward = LogLoader.LoadPaged(NoProgress, new DoipTable(), -1, files, back[3], back[2], false, new FilterCollection());

            Assert.Equal(new[] { "9", "8", "7", "6" }, LogFiles.Texts(first));
            Assert.Equal(new[] { "5", "4", "3", "2" }, LogFiles.Texts(back));
            Assert.Equal(new[] { "9", "8", "7", "6" }, LogFiles.Texts(forward));
            Assert.Equal(new[] { "9", "8", "7", "6", "5", "4" }, LogFiles.Texts(allForward));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Log_DataNet2.Tests
{
    /// <summary>
    /// Writes log files and central folders for the tests, in a folder of their own.
    /// </summary>
    static class LogFiles
    {
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "logtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The log line of an entry at the given local time.
        /// </summary>
        public static string Line(DateTime local, string rest)
        {
            return (long)(local.ToUniversalTime() - Epoch).TotalMilliseconds + ";" + rest;
        }

        public static string Write(string path, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return path;
        }

        public static string WriteZip(string path, params string[] lines)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                zip.PutNextEntry(new ZipEntry("today.log"));
                byte[] data = System.Text.Encoding.ASCII.GetBytes(string.Join("\n", lines));
                zip.Write(data, 0, data.Length);
            }
            return path;
        }

        /// <summary>
        /// A day file YYYY/MM/doip-DD.log under root with one entry at 08:00 and one at 09:00.
        /// </summary>
        public static void WriteDay(string root, DateTime day)
        {
            Write(Path.Combine(root, day.ToString("yyyy"), day.ToString("MM"), "doip-" + day.ToString("dd") + ".log"),
                Line(day.AddHours(8), "Info;" + day.ToString("yyyy-MM-dd") + " a"),
                Line(day.AddHours(9), "WARNING;" + day.ToString("yyyy-MM-dd") + " b"));
        }

        public static List<string> Texts(IEnumerable<Log> logs)
        {
            List<string> texts = new List<string>();
            foreach (Log log in logs)
                texts.Add(log.Logniveau.ToString());
            return texts;
        }
    }
}

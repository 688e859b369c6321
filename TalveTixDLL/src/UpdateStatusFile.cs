/*
 * Keeps one record of the last update check in a key=value text file under
 * InstallProgramBase.dirPrincipal, one line per property. Create builds a record stamped with
 * today's date, Save writes it, Read rebuilds it, and IsToday tells whether it dates from the
 * current day; Delete and DeleteIfProgram remove the file. Read and Delete swallow every error,
 * while Save lets I/O exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalveTixDLL
{
    public class UpdateStatusFile
    {
        private const string FileName = "TorriNorUpdateStatus.txt";

        public DateTime Date { get; set; }
        public string Program { get; set; }
        public string VersionCheck { get; set; }
        public string UserChoice { get; set; }
        public bool UpdateStarted { get; set; }

        public bool IsToday => Date.Date == DateTime.Today;

        private static string FilePath =>
            Path.Combine(InstallProgramBase.dirPrincipal, FileName);

        public static UpdateStatusFile Create(string program, string versionCheck, string userChoice, bool updateStarted)
        {
            return new UpdateStatusFile
            {
                Date = DateTime.Today,
                Program = program,
                VersionCheck = versionCheck,
                UserChoice = userChoice,
                UpdateStarted = updateStarted,
            };
        }

        public static UpdateStatusFile Read()
        {
            try
            {
                if (!File.Exists(FilePath)) return null;

                // Keys match case-insensitively, and a repeated key keeps its last value.
                var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    // Splitting at the first '=' keeps any later '=' inside the value; lines with
                    // no '=' or with an empty key before it are skipped.
                    int idx = line.IndexOf('=');
                    if (idx <= 0) continue;
                    string key = line.Substring(0, idx).Trim();
                    string val = line.Substring(idx + 1).Trim();
                    dict[key] = val;
                }

                var result = new UpdateStatusFile();

                // A missing or unparsable date leaves Date at DateTime.MinValue, so IsToday is
                // false for that record.
                if (dict.TryGetValue("Date", out string dateStr) && DateTime.TryParse(dateStr, out DateTime date))
                    result.Date = date.Date;

                // Absent keys leave these properties null rather than empty.
                dict.TryGetValue("Program", out string programVal);
                dict.TryGetValue("VersionCheck", out string versionCheckVal);
                dict.TryGetValue("UserChoice", out string userChoiceVal);

                result.Program = programVal;
                result.VersionCheck = versionCheckVal;
                result.UserChoice = userChoiceVal;

                // A missing or unparsable flag leaves UpdateStarted false.
                if (dict.TryGetValue("UpdateStarted", out string updateStartedStr) && bool.TryParse(updateStartedStr, out bool updateStarted))
                    result.UpdateStarted = updateStarted;

                return result;
            }
            catch
            {
                return null;
            }
        }

        public void Save()
        {
            // Creating the folder first gives WriteAllLines a place to write when the folder does
            // not exist yet.
            Directory.CreateDirectory(InstallProgramBase.dirPrincipal);
            // Date is written without its time part, matching Read, which truncates to the day;
            // UpdateStarted is written as True or False, which bool.TryParse reads back.
            var lines = new[]
            {
                $"{nameof(Date)}={Date:yyyy-MM-dd}",
                $"{nameof(Program)}={Program}",
                $"{nameof(VersionCheck)}={VersionCheck}",
                $"{nameof(UserChoice)}={UserChoice}",
                $"{nameof(UpdateStarted)}={UpdateStarted}",
            };
            File.WriteAllLines(FilePath, lines);
        }

        public static void Delete()
        {
            try
            {
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
            }
            catch { }
        }

        public static void DeleteIfProgram(string program)
        {
            var status = Read();
            // Comparison is ordinal and case-sensitive, so "torrinor" does not match "TorriNor".
            if (status == null || status.Program != program) return;
            Delete();
        }
    }
}

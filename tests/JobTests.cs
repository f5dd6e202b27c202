using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace LegacyRMDataSizeCalculate.Tests
{
    /// <summary>
    /// One test for each job, through the program's own classes.
    /// </summary>
    public class JobTests : RMTestBase
    {
        /// <summary>
        /// The tests expect the last Server row, trimmed, as the version "1.5.2". Of these nine Job
        /// values they expect 4 ongoing jobs, and of the six Radio values, with 3 twice, they
        /// expect 3 modified radios.
        /// </summary>
        private const string Rows1X = "INSERT INTO Server VALUES ('1.0'), (' 1.5.2 ');"
            + "INSERT INTO Job VALUES (0), (1), (2), (3), (4), (5), (6), (7), (8);"
            + "INSERT INTO Radio VALUES (0), (1), (2), (3), (3), (4);";

        [Fact]
        public void ProgramRecordsAllFiveValues()
        {
            string db = Make1X(Rows1X);
            Make2X("INSERT INTO MigrationInfoes VALUES (0, 0);");
            MakeRepositoryFile("a.bin", 2500000);
            Make2XConfig("<add key=\"RMVersion\" value=\"2.3.1\"/>");

            string output = RunProgram();

            Assert.Contains("Begin to check 1.X data size", output);
            Assert.Contains("Total cost:", output);
            Assert.Equal("1.5.2", ReadRegistry("LegacyRMVersion"));
            // Integer division drops the remainder. For example, a 40,960-byte database plus
            // 2,500,000 bytes is 2,540,960, which divided by 1024 twice gives 2.
            Assert.Equal(((new FileInfo(db).Length + 2500000) / 1024 / 1024).ToString(), ReadRegistry("LegacyDBSizeOfMB").ToString());
            // Both counts are compared with boxed ints, so they must be stored as integers, while
            // the size is compared through ToString.
            Assert.Equal(4, ReadRegistry("LegacyDBOngoingJobCount"));
            Assert.Equal(3, ReadRegistry("LegacyDBModifiedRadioCount"));
            Assert.Equal("2.3.1", ReadRegistry("PrevRM2XVersion"));
        }

        [Fact]
        public void Check1XDBExistenseRecordsTheLastTrimmedVersion()
        {
            Make1X(Rows1X);

            Assert.True(Check1XDataSize.Check1XDBExistense());
            Assert.Equal("1.5.2", ReadRegistry("LegacyRMVersion"));
        }

        [Fact]
        public void DataSizeAddsDatabasePagesAndRepositoryFiles()
        {
            string db = Make1X(Rows1X);
            // Three MB less 4 KB: only the database's pages carry the total past 3 MB.
            MakeRepositoryFile("a.bin", 1024 * 1024);
            // A file two folders down shows that nested repository files count as well.
            MakeRepositoryFile(Path.Combine("b", "c", "d.bin"), 2 * 1024 * 1024 - 4096);
            // A database of 4096 bytes or less would leave the sum under 3 MB, and the expected 3
            // would not hold.
            Assert.True(new FileInfo(db).Length > 4096);

            Assert.Equal(3, Check1XDataSize.CalculateLeagcyDBDiskSizeOfMB());
            Assert.Equal("3", ReadRegistry("LegacyDBSizeOfMB").ToString());
        }

        [Fact]
        public void CountsTakeOnlyOngoingJobsAndModifiedRadios()
        {
            Make1X(Rows1X);

            // This one call also writes both counts, since nothing else runs before they are read.
            Check1XDataSize.CalculateLeagcyDBDiskSizeOfMB();

            Assert.Equal(4, ReadRegistry("LegacyDBOngoingJobCount"));
            Assert.Equal(3, ReadRegistry("LegacyDBModifiedRadioCount"));
        }

        [Fact]
        public void FinishedMigrationClearsTheLegacyValues()
        {
            Make1X(Rows1X);
            string db2X = Make2X("INSERT INTO MigrationInfoes VALUES (0, 0);");
            Make2XConfig("<add key=\"RMVersion\" value=\"2.3.1\"/>");
            // The first run records the Legacy* values; this process reads none before the last run.
            Assert.Contains("1.X is exsited: True", RunProgram());
            File.Delete(db2X);
            // In the remade table, the row (0, 1) is one that IsDBUpgradeDoneBefore takes as done,
            // as the next line asserts.
            Make2X("INSERT INTO MigrationInfoes VALUES (0, 1);");

            Assert.True(Check2XDatabase.IsDBUpgradeDoneBefore());
            RunProgram();

            Assert.Null(ReadRegistry("LegacyRMVersion"));
            Assert.Null(ReadRegistry("LegacyDBSizeOfMB"));
            Assert.Null(ReadRegistry("LegacyDBOngoingJobCount"));
            Assert.Null(ReadRegistry("LegacyDBModifiedRadioCount"));
            Assert.Equal("2.3.1", ReadRegistry("PrevRM2XVersion"));
        }

        [Fact]
        public void Check2XVersionRecordsRMVersion()
        {
            Make2X("");
            // An unrelated key placed first shows that RMVersion is found by its key, not its
            // position.
            Make2XConfig("<add key=\"Other\" value=\"x\"/><add key=\"RMVersion\" value=\"2.3.1\"/>");

            RM2XUtil.Check2XVersion();

            Assert.Equal("2.3.1", ReadRegistry("PrevRM2XVersion"));
        }

        [Fact]
        public void WriteLogAppendsATimeStampedEntry()
        {
            // A fresh Guid makes the message unique, so the match can only be this entry.
            string message = Guid.NewGuid().ToString();

            CheckDBLog.WriteLog(message);

            string log = File.ReadAllText(CheckDBLog.LogFilePath);
            // The pattern needs a line break before the entry, a date and time stamp, then the
            // message with a line ending, and nothing after it, so the entry must be the last
            // line.
            Assert.Matches(new Regex(@"\n\d{4}-\d\d-\d\d \d\d:\d\d:\d\d " + message + @"\r?\n$"), log);
        }
    }
}

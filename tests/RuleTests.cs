using System;
using Microsoft.Win32;
using Xunit;

namespace LegacyRMDataSizeCalculate.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : RMTestBase
    {
        /// <summary>
        /// 1 or 2 in either column of the first row counts as done, while 3 does not. A done second
        /// row does not help when the first row is not done. An empty table or a missing instance
        /// gives false rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("INSERT INTO MigrationInfoes VALUES (1, NULL);", true)]
        [InlineData("INSERT INTO MigrationInfoes VALUES (0, 1);", true)]
        [InlineData("INSERT INTO MigrationInfoes VALUES (NULL, 2);", true)]
        [InlineData("INSERT INTO MigrationInfoes VALUES (0, 3);", false)]
        [InlineData("", false)]
        [InlineData("INSERT INTO MigrationInfoes VALUES (0, 0), (1, 1);", false)]
        [InlineData(null, false)]
        public void MigrationIsDoneOnlyWhenTheFirstRowSaysSo(string rows, bool done)
        {
            // A null row set makes no 2.X instance, so its service is not there.
            if (rows != null)
            {
                Make2X(rows);
            }

            Assert.Equal(done, Check2XDatabase.IsDBUpgradeDoneBefore());
        }

        [Fact]
        public void No1XServiceOverwritesTheVersionAndWritesNothingElse()
        {
            Util.WriteRegistry("LegacyRMVersion", "1.0");

            // With no 1.X instance folder the stub reports no service, and the old "1.0" is
            // replaced by an empty string rather than deleted.
            Assert.False(Check1XDataSize.Check1XDBExistense());
            Assert.Equal("", ReadRegistry("LegacyRMVersion"));
            // The result is 0, and none of the other three values is written.
            Assert.Equal(0, Check1XDataSize.CalculateLeagcyDBDiskSizeOfMB());
            Assert.Null(ReadRegistry("LegacyDBSizeOfMB"));
            Assert.Null(ReadRegistry("LegacyDBOngoingJobCount"));
            Assert.Null(ReadRegistry("LegacyDBModifiedRadioCount"));
        }

        [Theory]
        [InlineData(false, true, "<add key=\"RMVersion\" value=\"2.3.1\"/>")]
        [InlineData(true, false, "<add key=\"RMVersion\" value=\"2.3.1\"/>")]
        [InlineData(true, true, "<add key=\"Other\" value=\"2.3.1\"/>")]
        public void Check2XVersionClearsAnOldValueWhenAPartIsMissing(bool config, bool service, string settings)
        {
            Util.WriteRegistry("PrevRM2XVersion", "2.0");
            if (config)
            {
                Make2XConfig(settings);
            }
            if (service)
            {
                Make2X("");
            }

            RM2XUtil.Check2XVersion();

            Assert.Equal("", ReadRegistry("PrevRM2XVersion"));
        }

        [Fact]
        public void ClearRegistryGoesOnPastAnAbsentValue()
        {
            // Closing the key saves its values, as the program's own writes are saved when it exits.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubRegPath))
            {
                key.SetValue("LegacyDBSizeOfMB", "5");
                key.SetValue("LegacyDBOngoingJobCount", 2);
                key.SetValue("LegacyDBModifiedRadioCount", 3);
            }

            // LegacyRMVersion was never written, so the key lacks one value that ClearRegistry
            // removes, yet the three values after it are still removed.
            Check1XDataSize.ClearRegistry();

            Assert.Null(ReadRegistry("LegacyDBSizeOfMB"));
            Assert.Null(ReadRegistry("LegacyDBOngoingJobCount"));
            Assert.Null(ReadRegistry("LegacyDBModifiedRadioCount"));
        }

        [Fact]
        public void ExceptionMessageTakesInEachInnerMessage()
        {
            Exception ex = new Exception("outer", new Exception("inner", new Exception("innermost")));

            // The messages are joined outermost first with Environment.NewLine, and no line break
            // follows the last one.
            Assert.Equal("outer" + Environment.NewLine + "inner" + Environment.NewLine + "innermost", Util.GetExceptionMessageRecusive(ex));
        }
    }
}

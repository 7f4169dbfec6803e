/*
 * Tests that a licence file written by one Core instance is read back correctly by another, and
 * that a hand-built file in the older layout is recognised. xUnit builds a new instance for each
 * test, so each test gets its own temporary file and an invariant culture from the constructor,
 * and Dispose deletes the file afterwards. The enhanced test sets two expiry dates and two module
 * grants, then checks the reader's format flag, today's creation date, a processor ID of 16
 * uppercase hex digits matching the writer's, and the dates and modules it set.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SE_Security;
using Xunit;

namespace Tests
{
    // The licence file holds dates in the short-date form of the current culture; the tests fix it.
    public class LicenceTests : IDisposable
    {
        private readonly string path = Path.GetTempFileName();

        public LicenceTests()
        {
            // Fixing the culture makes the dates written and parsed independent of the machine's
            // regional settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void EnhancedFileRoundTripsDatesModulesAndProcessor()
        {
            var writer = new Core { LicenceFilePath = path };
            writer.SetLicenceExpiryDate(new DateTime(2027, 3, 31), Core.LicenceType.NDR);
            writer.SetLicenceExpiryDate(new DateTime(2028, 11, 5), Core.LicenceType.VSS);
            writer.GrantSEModuleLicence(Core.SEModuleType.GIS, true);
            writer.GrantSEModuleLicence(Core.SEModuleType.WLC, true);
            Assert.True(writer.CreateEnhancedLicenceFile());

            var reader = new Core { LicenceFilePath = path };
            Assert.True(reader.ReadLicenceFile());
            Assert.False(reader.IsOldLicenceFile);
            Assert.Equal(DateTime.Today.ToString("MMddyy"), reader.CreationDate);
            Assert.Matches("^[0-9A-F]{16}$", reader.ProcessorID);
            Assert.Equal(writer.ProcessorID, reader.ProcessorID);
            Assert.Equal(new DateTime(2027, 3, 31), reader.GetLicenceExpiryDate(Core.LicenceType.NDR));
            Assert.Equal(new DateTime(2028, 11, 5), reader.GetLicenceExpiryDate(Core.LicenceType.VSS));
            // An expiry date that was never set reads back as DateTime's default value.
            Assert.Equal(new DateTime(), reader.GetLicenceExpiryDate(Core.LicenceType.CVI));
            // Enum.GetValues lists values in ascending numeric order, so the expected array
            // assumes GIS has a lower value than WLC.
            var granted = Enum.GetValues(typeof(Core.SEModuleType)).Cast<Core.SEModuleType>().Where(reader.HaveSEModuleLicence).ToArray();
            Assert.Equal(new[] { Core.SEModuleType.GIS, Core.SEModuleType.WLC }, granted);
        }

        [Fact]
        public void OldFormatFileGivesCreationDateAndProcessor()
        {
            // Old format: creation date and processor ID, each character shifted by 169, then the
            // expiry date's six digits scattered at 22, 32 ... 72 plus the creation date's digits.
            const string created = "041526", processor = "BFEBFBFF000906EA", expiry = "123127";
            // The 90-character line starts filled with the shifted '0' character, and the loops
            // below overwrite only the positions that carry data.
            char[] line = Enumerable.Repeat((char)('0' + 169), 90).ToArray();
            for (int i = 0; i < 6; i++)
            {
                line[i] = (char)(created[i] + 169);
                // Each expiry digit lands in a block of ten, offset by the matching creation
                // digit: for i = 1, '2' goes to 32 + 4 = 36, and the furthest possible position,
                // 72 + 9 = 81, still falls inside the line.
                line[22 + 10 * i + (created[i] - '0')] = (char)(expiry[i] + 169);
            }
            for (int i = 0; i < 16; i++) line[6 + i] = (char)(processor[i] + 169);
            File.WriteAllText(path, new string(line) + "\r\n");

            var reader = new Core { LicenceFilePath = path };
            Assert.True(reader.ReadLicenceFile());
            Assert.True(reader.IsOldLicenceFile);
            // The six creation digits come back as month/day/year with slashes.
            Assert.Equal("04/15/26", reader.CreationDate);
            Assert.Equal(processor, reader.ProcessorID);
        }
    }
}

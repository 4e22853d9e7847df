/*
 * Builds firmware files in a temporary folder and checks three things: how EnetFile reads versions
 * from them, how EnetModuleInfo parses a module's version strings, and how Enet_FileSelection
 * lists, rates and refuses files for a module. Files are read as whole XML documents, so a file
 * that is not XML must drop out of a listing without breaking it.
 */
using System;
using System.IO;
using System.Linq;
using ENET;
using Xunit;

namespace Tests.Enet
{
    /// <summary>Writes Ethernet module firmware files (.upga) into a temporary folder.</summary>
    internal sealed class UpgaFolder : IDisposable
    {
        /// <summary>
        /// Each folder is a new temporary subdirectory, deleted with all its files by Dispose.
        /// </summary>
        public readonly string Path = Directory.CreateTempSubdirectory("enet").FullName;

        public string Write(string name, string appVersion, string hw = "411", string type = "Ethernet/IP", byte[] firmware = null)
        {
            firmware ??= new byte[] { 1, 2, 3 };
            var file = System.IO.Path.Combine(Path, name);
            // Firmware is the base64 text of a FLASH element, and its Size attribute is written in
            // hexadecimal (3 bytes give "3").
            File.WriteAllText(file,
                $"<?xml version=\"1.0\"?>\n<FLASH type=\"{type}\" Size=\"{firmware.Length:X}\" key=\"7\" SigA=\"A1\" SigB=\"B2\" " +
                $"HW_Version=\"{hw}\" LAN_Type=\"LAN9\" PBL_Version=\"1.02\" APP_Version=\"{appVersion}\" ReleaseNotes=\"n\">" +
                Convert.ToBase64String(firmware) + "</FLASH>");
            return file;
        }

        public void Dispose() => Directory.Delete(Path, true);
    }

    public class EnetFileTests
    {
        [Fact]
        public void UpgaFileGivesItsVersionsAndAMalformedVersionStaysAtZero()
        {
            using var folder = new UpgaFolder();
            // A file's APP_Version is plain "version revision SVN": "1.23 4 42" gives 123, 4 and
            // 42.
            var file = new EnetFile(folder.Write("a.upga", "1.23 4 42"));
            Assert.Equal((123, 4, 42), (file.APP_Version, file.APP_Revision, file.SVN));
            Assert.Equal("411", file.Details.HW_Version);

            // The V/R/S form that modules report is not read from a file; Details is still filled,
            // but all three numbers stay 0.
            var malformed = new EnetFile(folder.Write("b.upga", "V1.23 R004 S0042"));
            Assert.NotNull(malformed.Details);
            Assert.Equal((0, 0, 0), (malformed.APP_Version, malformed.APP_Revision, malformed.SVN));
        }

        [Fact]
        public void ModuleInfoParsesVersionHardwareAndEipStrings()
        {
            var module = new EnetModuleInfo(true, "127.0.0.1")
            {
                moduleData = new SystemConfigurationModule { FirmwareVersion = "V1.23 R004 S0042", HardwareVersion = "1041" },
                EiPData = new SystemConfigurationEIP { Version = "3.7" },
            };
            // The module form "V1.23 R004 S0042" gives 123, 4 and 42, and the hardware string
            // "1041" gives 1041.
            Assert.Equal((123, 4, 42, 1041), (module.Version, module.Revision, module.SVN, module.HardwareVersion));
            Assert.Equal("V1.23 R004 S0042", module.VersionString);
            Assert.Equal(("Ethernet/IP", 3, 7), (module.Fieldbus_Name, module.Fieldbus_Version, module.Fieldbus_Revision));
        }

        /// <summary>
        /// The module's hardware is 1041, which a file's HW_Version of "411" matches when that
        /// field is read as hexadecimal (0x411 = 1041), so "412" is refused.
        /// </summary>
        private static EnetModuleInfo Module(string firmwareVersion) => new EnetModuleInfo(true)
        {
            moduleData = new SystemConfigurationModule { FirmwareVersion = firmwareVersion, HardwareVersion = "1041" },
            EiPData = new SystemConfigurationEIP { Version = "1.0" },
        };

        [Fact]
        public void FileSelectionPrefersNewestKeepsOlderAndRefusesWrongHardwareOrType()
        {
            using var folder = new UpgaFolder();
            folder.Write("older.upga", "1.10 1 30");
            folder.Write("newest.upga", "1.30 1 50");
            folder.Write("newer.upga", "1.20 1 45");
            var wrongHw = folder.Write("wronghw.upga", "1.40 1 60", hw: "412");
            var wrongType = folder.Write("wrongtype.upga", "1.40 1 60", type: "Other");
            File.WriteAllText(System.IO.Path.Combine(folder.Path, "broken.upga"), "not xml");

            var module = Module("V1.25 R001 S0042");
            var files = Enet_FileSelection.EnetFileFilter(module, folder.Path);

            // The wrong-hardware file, the wrong-type file and the broken file are left out. With
            // the module at SVN 42, files are rated by SVN: 50 is preferred, 45 newer and 30
            // older, even though 1.20 is below the module's 1.25.
            Assert.Equal(new[] { "newest.upga", "newer.upga", "older.upga" }, files.Select(f => Path.GetFileName(f.filename)));
            Assert.Equal(new[] { EnetFile.FileRating.Preferred, EnetFile.FileRating.Newer, EnetFile.FileRating.Older },
                files.Select(f => f.fileRating));
            // CheckFileIsOk reports why a file was refused through its out parameter.
            Enet_FileSelection.CheckFileIsOk(module, wrongHw, out var status);
            Assert.Equal(Enet_FileSelection.FileStatus.IncorrectHardwareVersion, status);
            Enet_FileSelection.CheckFileIsOk(module, wrongType, out status);
            Assert.Equal(Enet_FileSelection.FileStatus.IncorrectHardwareType, status);
        }

        [Fact]
        public void FileWithNonHexHardwareVersionIsRefusedAndTheOthersStillListed()
        {
            using var folder = new UpgaFolder();
            folder.Write("newer.upga", "1.30 1 50");
            var nonHex = folder.Write("nonhex.upga", "1.40 1 60", hw: "4G1");

            var module = Module("V1.25 R001 S0042");
            var files = Enet_FileSelection.EnetFileFilter(module, folder.Path);

            // The non-hex file is dropped while the valid file is still listed.
            Assert.Equal(new[] { "newer.upga" }, files.Select(f => Path.GetFileName(f.filename)));
            Enet_FileSelection.CheckFileIsOk(module, nonHex, out var status);
            Assert.Equal(Enet_FileSelection.FileStatus.IncorrectHardwareVersion, status);
        }

        [Fact]
        public void ModuleWithoutSvnIsComparedByVersion()
        {
            using var folder = new UpgaFolder();
            folder.Write("same.upga", "1.25 1 10");
            folder.Write("newer.upga", "1.30 1 5");

            // With module SVN 0, files are rated by version: 1.25 is equal and 1.30 newer, while
            // the expected order follows SVN from 10 down to 5.
            var files = Enet_FileSelection.EnetFileFilter(Module("V1.25 R001 S0000"), folder.Path);

            Assert.Equal(new[] { ("same.upga", EnetFile.FileRating.Equal), ("newer.upga", EnetFile.FileRating.Newer) },
                files.Select(f => (Path.GetFileName(f.filename), f.fileRating)));
        }
    }
}

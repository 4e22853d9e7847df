// Stand-in for the maker's drive-communication library (not available): reads and writes PLC data
// files, the compiled program of a drive together with the drive it was read from and its lock
// and licence flags.
using System.IO;
using System.Text;

namespace DriveSupport
{
    public class PlcProgramFileManager
    {
        private const string FileTag = "PLCDATA1";

        public void WriteSecurityPlcProgram(byte[] code, string fileName, string serialNumber, string driveType, int firmware, int lockFlag, string expireDate, int invalidFlag)
        {
            using (var writer = new BinaryWriter(new FileStream(fileName, FileMode.Create), Encoding.UTF8))
            {
                writer.Write(FileTag);
                writer.Write(serialNumber ?? "");
                writer.Write(driveType ?? "");
                writer.Write(firmware);
                writer.Write(lockFlag);
                writer.Write(expireDate ?? "");
                writer.Write(invalidFlag);
                writer.Write(code.Length);
                writer.Write(code);
            }
        }

        public byte[] ReadSecurityPlcProgram(string fileName, out string serialNumber, out string driveType, out int firmwareVersion, out int lockFlag, out string expireDate, out int invalidLicense)
        {
            using (var reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read), Encoding.UTF8))
            {
                if (reader.ReadString() != FileTag)
                    throw new InvalidDataException("Not a PLC data file");
                serialNumber = reader.ReadString();
                driveType = reader.ReadString();
                firmwareVersion = reader.ReadInt32();
                lockFlag = reader.ReadInt32();
                expireDate = reader.ReadString();
                invalidLicense = reader.ReadInt32();
                int length = reader.ReadInt32();
                byte[] code = reader.ReadBytes(length);
                if (code.Length != length)
                    throw new EndOfStreamException();
                return code;
            }
        }
    }
}

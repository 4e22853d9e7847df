// Stand-in for the maker's drive-communication library (DriveSupport): the reader of the Intel HEX
// firmware files that the firmware updater sends to a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DriveSupport
{
   internal static class IntelHex
   {
      /// <summary>
      /// The data records of the file in file order, each at its full address (extended segment and
      /// linear address records applied), up to the end-of-file record; every record's checksum is
      /// checked. Null, with the reason, when the file can't be read or is not valid Intel HEX.
      /// </summary>
      internal static List<KeyValuePair<uint, byte[]>> Read(string fileName, out string error)
      {
         string[] lines;
         try
         {
            lines = File.ReadAllLines(fileName);
         }
         catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
         {
            error = exception.Message;
            return null;
         }
         var records = new List<KeyValuePair<uint, byte[]>>();
         uint baseAddress = 0;
         for (int number = 1; number <= lines.Length; number++)
         {
            var line = lines[number - 1].Trim();
            if (line.Length == 0)
            {
               continue;
            }
            byte[] bytes;
            try
            {
               bytes = line[0] == ':' ? Convert.FromHexString(line.Substring(1)) : null;
            }
            catch (FormatException)
            {
               bytes = null;
            }
            if (bytes == null || bytes.Length < 5 || bytes.Length != bytes[0] + 5)
            {
               return Invalid(fileName, "line " + number + " is not a record", out error);
            }
            if (bytes.Sum(value => value) % 256 != 0)
            {
               return Invalid(fileName, "line " + number + " has a wrong checksum", out error);
            }
            var data = bytes.Skip(4).Take(bytes[0]).ToArray();
            var type = bytes[3];
            if ((type == 2 || type == 4) && data.Length != 2)
            {
               return Invalid(fileName, "line " + number + " is not an address record", out error);
            }
            switch (type)
            {
               case 0:
                  records.Add(new KeyValuePair<uint, byte[]>(baseAddress + (uint)(bytes[1] << 8 | bytes[2]), data));
                  break;
               case 1:
                  error = "";
                  return records;
               case 2:
                  baseAddress = (uint)(data[0] << 8 | data[1]) << 4;
                  break;
               case 4:
                  baseAddress = (uint)(data[0] << 8 | data[1]) << 16;
                  break;
               case 3:
               case 5:
                  break;
               default:
                  return Invalid(fileName, "line " + number + " has an unknown record type", out error);
            }
         }
         return Invalid(fileName, "it has no end-of-file record", out error);
      }

      private static List<KeyValuePair<uint, byte[]>> Invalid(string fileName, string reason, out string error)
      {
         error = "The file " + Path.GetFileName(fileName) + " is not a valid Intel HEX file: " + reason + ".";
         return null;
      }
   }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// ReSharper disable once CheckNamespace

namespace ENET
{
    public class Enet_FileSelection
    {
        public enum FileStatus
        {
            Ok,
            ErrorOpeningFile,
            IncorrectHardwareVersion,
            IncorrectHardwareType,
            FirmwareOlderThanCurrent
        }

        /// <summary>
        /// Lists .upga/.upgas files in the top folder only, keeping those that match the module
        /// plus older ones, ordered newest SVN first.
        /// </summary>
        public static List<EnetFile> EnetFileFilter(EnetModuleInfo EnetDevice, string filePath)
        {
            var searchFilter = new[] { "*.upga", "*.upgas" };
            // AsParallel means enumeration order is not fixed; only the SVN sort below decides the
            // order.
            var files = searchFilter.AsParallel().SelectMany(searchPattern => Directory.EnumerateFiles(filePath, searchPattern, SearchOption.TopDirectoryOnly));

            var filesList = new List<EnetFile>();
            foreach (var file in files)
            {
                var enetFile = CheckFileIsOk(EnetDevice, file, out var status);
                if (status == FileStatus.Ok || status == FileStatus.FirmwareOlderThanCurrent)
                {
                    filesList.Add(enetFile);
                }
            }
            // Reversing after an ascending sort gives descending SVN. OrderBy is stable, so files
            // with equal SVN end up in reverse of their enumeration order.
            filesList = filesList.OrderBy(x => x.SVN).ToList();
            filesList.Reverse();

            // promote the newest file to prefered, if is is newer than the current file
            if (filesList.Count > 0)
            {
                // Only the first entry can become Preferred, and only when it was rated Newer, so
                // a list holding only Equal or Older files has no recommendation.
                if (filesList[0].fileRating == EnetFile.FileRating.Newer)
                {
                    filesList[0].fileRating = EnetFile.FileRating.Preferred;
                }
            }

            return filesList;
        }

        public static EnetFile CheckFileIsOk(EnetModuleInfo EnetDevice, string FilePath, out FileStatus status)
        {
            return IsFileOk(EnetDevice, FilePath, out status);
        }

        /// <summary>
        /// Files that fail to open return null with ErrorOpeningFile. Hardware or type mismatches
        /// return the file with its rating still Unknown.
        /// </summary>
        private static EnetFile IsFileOk(EnetModuleInfo EnetDevice, string FilePath, out FileStatus status)
        {
            status = FileStatus.Ok;
            EnetFile file;
            try
            {
                file = new EnetFile(FilePath);
            }
            catch (Exception)
            {
                status = FileStatus.ErrorOpeningFile;
                return null;
            }

            if (file.Details?.HW_Version == null)
            {
                status = FileStatus.IncorrectHardwareVersion;
                return file;
            }
            // HW_Version in the file is hex, while the module value is compared as an int, so
            // "411" matches 1041. A non-hex value counts as a hardware version mismatch.
            int fileHwVersion;
            try
            {
                fileHwVersion = Convert.ToInt32(file.Details.HW_Version, 16);
            }
            catch (Exception)
            {
                status = FileStatus.IncorrectHardwareVersion;
                return file;
            }
            if (fileHwVersion != EnetDevice.HardwareVersion)
            {
                status = FileStatus.IncorrectHardwareVersion;
                return file;
            }
            if (file.Details.type == null)
            {
                status = FileStatus.IncorrectHardwareType;
                return file;
            }
            // When the module reported no fieldbus name, any file type is accepted.
            if (EnetDevice.Fieldbus_Name != null)
            {
                if (file.Details.type != null)
                {
                    if (EnetDevice.Fieldbus_Name != file.Details.type)
                    {
                        status = FileStatus.IncorrectHardwareType;
                        return file;
                    }
                }
            }

            // SVN 0 means the module reported no SVN, so the scaled version number is compared
            // instead.
            if (EnetDevice.SVN == 0)
            {
                if (EnetDevice.HardwareVersion == Convert.ToInt32(file.Details.HW_Version, 16))
                {
                    // the drive has no SVN number so we cant compare, assume if the file has SVN, we are good
                    if (EnetDevice.Version < file.APP_Version)
                    {
                        // strongly advise update as SVN software
                        file.fileRating = EnetFile.FileRating.Newer;
                    }
                    else
                    {
                        // the files version is the same or older then the drive, so we wont advise an update
                        file.fileRating = EnetFile.FileRating.Equal;
                    }
                }
                else
                {
                    // shouldnt get here as we should have filtered out by now...but what to do if yup?
                    file.fileRating = EnetFile.FileRating.Unknown;
                }
            }
            else
            {
                // comparing SVN numbers as we have both to make informed decsion
                if (file.SVN < EnetDevice.SVN)
                {
                    // the files version is definitely older then the drive, so definitely dont advise
                    file.fileRating = EnetFile.FileRating.Older;
                    // Older files are still returned with this status; EnetFileFilter keeps them
                    // for display.
                    status = FileStatus.FirmwareOlderThanCurrent;
                }
                else if (file.SVN == EnetDevice.SVN)
                {
                    // while the files match cant say we need to update
                    file.fileRating = EnetFile.FileRating.Equal;
                }
                else
                {
                    // strongly advise update as SVN software
                    file.fileRating = EnetFile.FileRating.Newer;
                }
            }

            return file;
        }
    }
}

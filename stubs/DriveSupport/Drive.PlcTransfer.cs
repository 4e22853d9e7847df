// Stand-in for the maker's drive-communication library (not available): moving a drive's PLC
// program. The simulated drives keep their PLC program in memory, by drive address; the simulated
// stick (Stick.cs) keeps one.
using System.Collections.Generic;

namespace DriveSupport
{
    public partial class Drive
    {
        /// <summary>The PLC program memory of the simulated drives, by drive address.</summary>
        private static readonly Dictionary<int, byte[]> plcMemory = new Dictionary<int, byte[]>();

        /// <summary>Reads the PLC program from the drive; a locked program or an empty memory gives false.</summary>
        public bool B1REPCFMDR(IProgressFeedback progress, int address, out byte[] code)
        {
            lock (plcMemory)
            {
                if (!plcMemory.TryGetValue(address, out byte[] stored) || IsLocked(stored))
                {
                    code = new byte[0];
                    return false;
                }
                code = (byte[])stored.Clone();
                return true;
            }
        }

        /// <summary>
        /// Writes a PLC program to the drive: the given code (from a data file or read from a
        /// drive), or else the container's program, compiled and locked if protect is set.
        /// </summary>
        public bool B1WEPC2DE(IProgressFeedback progress, bool protect, int address, byte[] compileResult, bool isDataFile)
        {
            byte[] code = compileResult;
            if (code == null)
            {
                plcContainer.V7LKCTPM(protect);
                code = plcContainer.BG3CECE;
            }
            lock (plcMemory)
            {
                plcMemory[address] = (byte[])code.Clone();
            }
            return true;
        }

        /// <summary>Erases the PLC program in the drive.</summary>
        public bool B3EEPIDE(IProgressFeedback progress, int address)
        {
            lock (plcMemory)
            {
                return plcMemory.Remove(address);
            }
        }

        /// <summary>Writes the container's program, compiled and locked if protect is set, to the stick while it answers.</summary>
        public bool B1WEPCTOIK(IProgressFeedback progress, bool protect)
        {
            if (!DriveSupport.StickLinked)
            {
                return false;
            }
            B1WEPCTOIKBC(progress, protect);
            return true;
        }

        /// <summary>Writes the container's program, compiled and locked if protect is set, to the stick on the NFC reader.</summary>
        public NFC.NfcErrors B1WEPCTOIKBC(IProgressFeedback progress, bool protect)
        {
            plcContainer.V7LKCTPM(protect);
            DriveSupport.Stick.PlcProgram = (byte[])plcContainer.BG3CECE.Clone();
            return NFC.NfcErrors.None;
        }

        /// <summary>Erases the PLC program in the stick while it answers.</summary>
        public bool B1EEPLOTK(IProgressFeedback progress)
        {
            return DriveSupport.StickLinked && DriveSupport.Stick.Erase(8);
        }

        /// <summary>The lock flag follows the program ID and version in the compiled program.</summary>
        private static bool IsLocked(byte[] code)
        {
            return code.Length > 4 && code[4] != 0;
        }
    }
}

// Stand-in for Ekc.KeyCheck, the maker's licence-key check, which can't be had.
// There is no valid key: the check finds no licence and PutLicKey refuses every key, so the
// program runs unlicensed and its own checks keep the licensed-only actions refused.
// GetRegID computes the registration ID from this machine's own data.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ekc
{
    public class KeyCheck
    {
        /// <summary>
        /// Error code of "no valid licence"; the callers show the unlicensed text for it.
        /// </summary>
        private const int NoValidLicence = 74;

        private const string IdCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private const int IdLength = 16;

        private readonly uint keyId;

        private readonly int programId;

        /// <summary>
        /// NoLicence: no licence key is present (neither an evaluation nor a broken licence).
        /// </summary>
        public enum TErrType
        {
            NO_ERROR,
            Evaluation,
            KeyCheckLicenceError,
            NoLicence
        }

        public KeyCheck(uint keyId, int programId, int option1, int option2, string initialLicenseKey, string appPath)
        {
            this.keyId = keyId;
            this.programId = programId;
            SetUnlicensed();
        }

        public TErrType ErrType { get; private set; }

        public int ErrCode { get; private set; }

        public string RegistrationID { get; private set; } = "";

        public string DestroyCode { get; private set; } = "";

        /// <summary>
        /// The licence fields read 0: there is no licence, so no user, mode, or limits.
        /// </summary>
        public uint UserID { get; private set; }

        public int LicenseMode { get; private set; }

        public int DayLeft { get; private set; }

        public int ExecLeft { get; private set; }

        public int MaxDay { get; private set; }

        public int MaxExec { get; private set; }

        /// <summary>
        /// There is no key service to open or close.
        /// </summary>
        public void OpenKeySrv(IntPtr windowHandle)
        {
        }

        public void CloseKeySrv(IntPtr windowHandle)
        {
        }

        /// <summary>
        /// Finds no licence and computes this machine's registration ID.
        /// </summary>
        public void InitLicKey()
        {
            SetUnlicensed();
            GetRegID(0);
        }

        /// <summary>
        /// Without a licence there are no day or launch limits to count down.
        /// </summary>
        public void UpdateLimitKey()
        {
        }

        /// <summary>
        /// Refuses every key; ErrCode then tells "no valid licence".
        /// </summary>
        public bool PutLicKey(string key)
        {
            SetUnlicensed();
            return false;
        }

        /// <summary>
        /// Sets RegistrationID from the machine name, operating system, processor count, the key
        /// and program IDs and the given flags.
        /// </summary>
        public void GetRegID(int flags)
        {
            string machineData = string.Join("|", Environment.MachineName, Environment.OSVersion.VersionString,
                Environment.ProcessorCount, keyId, programId, flags);
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(machineData));
            StringBuilder id = new StringBuilder(IdLength);

            for (int i = 0; i < IdLength; i++)
            {
                id.Append(IdCharacters[hash[i] % IdCharacters.Length]);
            }

            RegistrationID = id.ToString();
        }

        /// <summary>
        /// Starts the licence afresh: unlicensed, with this machine's registration ID.
        /// </summary>
        public void RemakeLicense()
        {
            DestroyCode = "";
            InitLicKey();
        }

        /// <summary>
        /// There is no licence to destroy, so no destroy code is made.
        /// </summary>
        public void DestroyLicense()
        {
            DestroyCode = "";
        }

        private void SetUnlicensed()
        {
            ErrType = TErrType.NoLicence;
            ErrCode = NoValidLicence;
        }
    }
}

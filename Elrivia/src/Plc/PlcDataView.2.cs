/*
 * Links the PLC program editor to one Drive. From the drive's PLC definitions it builds a block
 * library and register source lists, holds the block diagram view, and recompiles the diagram
 * after every change to track validity and memory use. Programs are saved to and loaded from disk
 * as compressed XML of a StorableBlockSystem. Data files, drive transfers and erasures go through
 * DriveSupport and Drive calls that share the static ProgressIndicator. The constructor must build
 * the library and source lists before creating the diagram view, because the view is handed
 * lookups into both. Simulation methods drive the PLC container and report state through events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using DriveSupport;
using DriveSupport.Downloads;
using Elrivia.Geometry;
using Elrivia.OptiToolsStudio.Resources;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.Utilities;

namespace Elrivia.Plc
{
    /// <summary>
    /// This simple data view binding class provides application access to the underlying BlockSystem data class.
    /// Methods provided by this class support file loading, storing and saving of the underlying data.
    /// 
    /// This class also provides Events that determine if the block system program has changed.
    /// </summary>
    public class PlcDataView
    {
        #region ProgramMemoryUsageChangedEventHandler signal and event handler declarations

        /// <summary>
        /// Signal that the Program memory usage has changed.
        /// </summary>
        /// <param name="dataView">Data view.</param>
        /// <param name="ramPercentage">Ram percentage.</param>
        /// <param name="flashPercentage">Flash percentage.</param>
        public delegate void ProgramMemoryUsageChangedEventHandler(PlcDataView dataView, double ramPercentage,
            double flashPercentage);

        /// <summary>
        /// Event signalling that the Program memory usage has changed.
        /// </summary>
        public event ProgramMemoryUsageChangedEventHandler ProgramMemoryUsageChanged;

        #endregion ProgramMemoryUsageChangedEventHandler signal and event delegate
        #region ProgramValidStateChangedEventHandler signal and event handler declarations

        /// <summary>
        /// Signal that the state of the PLC program has changed.
        /// </summary>
        public delegate void ProgramValidStateChangedEventHandler(PlcDataView dataView, bool isValid);

        /// <summary>
        /// Event signalling that the Program valid state has changed.
        /// </summary>
        public event ProgramValidStateChangedEventHandler ProgramValidStateChanged;

        #endregion ProgramValidStateChangedEventHandler signal and event delegate
        #region SimulationStateChangedEventHandler signal and event handler declarations

        /// <summary>
        /// Signal that the simulation state has changed.
        /// </summary>
        public delegate void SimulationStateChangedEventHandler(PlcDataView dataView, bool isRunning);

        /// <summary>
        /// Event representing whether the simulation state has changed.
        /// </summary>
        public event SimulationStateChangedEventHandler SimulationStateChanged;


        /// <summary>
        /// Signal that the simulation state has changed.
        /// </summary>
        public delegate void SimulatorStateChangedEventHandler(PlcDataView dataView, SimulationStatusEnum status);

        /// <summary>
        /// Event representing whether the simulation state has changed.
        /// </summary>
        public event SimulatorStateChangedEventHandler SimulatorStateChanged;

        #endregion SimulationStateChangedEventHandler signal and event delegate
        #region DisplayErrorStateChangedEventHandler signal and event handler declarations

        /// <summary>
        /// Signal that the error display state has changed.
        /// </summary>
        public delegate void DisplayErrorStateChangedEventHandler(PlcDataView dataView, bool displayErrors);

        /// <summary>
        /// Event representing whether the error display state has changed.
        /// </summary>
        public event DisplayErrorStateChangedEventHandler DisplayErrorStateChanged;


        /// <summary>
        /// Signal that the Simulation Error state has changed.
        /// </summary>
        public delegate void SimulationErrorStatusChangedEventHandler(PlcDataView dataView, bool index);

        #endregion DisplayErrorStateChangedEventHandler signal and event delegate
        #region SimulationErrorStatusChangedEventHandler signal and event handler declarations

        /// <summary>
        /// Event representing whether the simulation error state has changed.
        /// </summary>
        public event SimulationErrorStatusChangedEventHandler SimulationErrorStatusChanged;

        #endregion SimulationErrorStatusChangedEventHandler signal and event delegate

        /// <summary>
        /// Logic input sources and their descriptions.
        /// </summary>
        private Dictionary<string, string> logicInputSourceList;

        /// <summary>
        /// Logic output sources and their descriptions.
        /// </summary>
        private Dictionary<string, string> logicOutputSourceList;

        /// <summary>
        /// Data input sources and their descriptions.
        /// </summary>
        private Dictionary<string, string> dataInputSourceList;

        /// <summary>
        /// Data output sources and their descriptions.
        /// </summary>
        private Dictionary<string, string> dataOutputSourceList;

        /// <summary>
        /// The Drive that this PLC Program is associated with.
        /// </summary>
        public Drive PLCDrive
        {
            // Set only by the constructor, and left null when it receives no drive.
            // UpdatePLCProgram checks for null, but most other members dereference it directly, so
            // they need an instance built with a drive.
            get;
        }

        /// <summary>
        /// Property is used when a program has been read from the drive. Used to prevent a program update notification.
        /// It has no use outside of the Drive Editor.
        /// </summary>
        public bool PLCHasPaused
        {
            get;
            set;
        }

        /// <summary>
        /// Instance member to keep track of whether the program is valid.
        /// </summary>
        private bool isProgramValid;

        /// <summary>
        /// Instance member to keep track of whether the simulation is running.
        /// </summary>
        private bool isSimulationRunning;

        /// <summary>
        /// Instance member to keep track of the simulation status.
        /// </summary>
        private SimulationStatusEnum simulatorStatus;

        /// <summary>
        /// Instance member to keep track of whether the errors are displayed.
        /// </summary>
        private bool displayErrors;

        /// <summary>
        /// Gets a value indicating whether this <see cref="PlcDataView"/> is program valid.
        /// </summary>
        /// <value><c>true</c> if is program valid; otherwise, <c>false</c>.</value>
        public bool IsProgramValid
        {
            get
            {
                return this.isProgramValid;
            }
            private set
            {
                // Raises ProgramValidStateChanged only when the value actually flips.
                // UpdateCompiler assigns this after every recompile, so two valid compiles in a
                // row produce one event, not two.
                if (value != this.isProgramValid)
                {
                    this.isProgramValid = value;
                    if (this.ProgramValidStateChanged != null)
                    {
                        this.ProgramValidStateChanged(this, this.isProgramValid);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this simulation is running.
        /// </summary>
        /// <value><c>true</c> if is simulation running; otherwise, <c>false</c>.</value>
        public bool IsSimulationRunning
        {
            get
            {
                return this.isSimulationRunning;
            }
            private set
            {
                if (value != this.isSimulationRunning)
                {
                    this.isSimulationRunning = value;
                    // Pushes the new flag into the diagram view before raising
                    // SimulationStateChanged, so handlers already see the diagram in its
                    // simulation state. The view exists only when the constructor received a
                    // drive.
                    this.BlockDiagramSystemView.IsSimulationRunning = this.isSimulationRunning;
                    if (this.SimulationStateChanged != null)
                    {
                        this.SimulationStateChanged(this, this.isSimulationRunning);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the simulator status.
        /// </summary>
        /// <value>The simulator status.</value>
        public SimulationStatusEnum SimulatorStatus
        {
            get
            {
                return this.simulatorStatus;
            }
            private set
            {
                // Unlike IsProgramValid, there is no equality check here: every assignment raises
                // SimulatorStateChanged, so calling PauseSimulation twice reports Paused twice.
                this.simulatorStatus = value;

                if (this.SimulatorStateChanged != null)
                {
                    this.SimulatorStateChanged(this, this.simulatorStatus);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the errors are shown.
        /// </summary>
        /// <value><c>true</c> if errors are shown; otherwise, <c>false</c>.</value>
        public bool ShowErrors
        {
            get
            {
                return this.displayErrors;
            }
            set
            {
                // Stores the flag, mirrors it into the diagram view through
                // UpdateErrorIndications, and only then raises DisplayErrorStateChanged. The event
                // fires on every assignment, even when the value is unchanged.
                this.displayErrors = value;
                this.UpdateErrorIndications();
                if (this.DisplayErrorStateChanged != null)
                {
                    this.DisplayErrorStateChanged(this, this.displayErrors);
                }
            }
        }

        /// <summary>
        /// Gets the amount of RAM used in %.
        /// </summary>
        /// <value>The amount of RAM memory used in %.</value>
        public double RamPercentageUsed { get; private set; }

        /// <summary>
        /// Gets the amount of Flash memory used in %.
        /// </summary>
        /// <value>The amount of used flash memory used in %.</value>
        public double FlashPercentageUsed { get; private set; }

        /// <summary>
        /// A method for getting the Device number from drive name.
        /// </summary>
        public int GetDriveCode(string name)
        {
            // Delegates straight to the drive's DriveSupport lookup; what an unrecognised name
            // returns depends on GetDriveCodeBasedOnName.
            return this.PLCDrive.DriveSupport.GetDriveCodeBasedOnName(name);
        }

        /// <summary>
        /// Instantiates an empty program.
        /// </summary>
        public void NewProgram()
        {
            // Resets the diagram using the drive id and firmware from the drive's supported
            // definition. Error display and a recompile follow, as after a load, so validity, the
            // simulation view and the memory figures all describe the new empty program.
            this.BlockDiagramSystemView.New(this.PLCDrive.GetSupportedPlcDefinitions().driveID,
                this.PLCDrive.GetSupportedPlcDefinitions().firmwareVersion);
            this.UpdateErrorIndications();
            this.UpdateCompiler();
        }

        /// <summary>
        /// The view model for the block diagram.
        /// </summary>
        public BlockDiagramSystemView BlockDiagramSystemView { get; }

        /// <summary>
        /// The block based data for the simulation.
        /// </summary>
        public SimulationView SimulationView { get; private set; }

        /// <summary>
        /// Block library.
        /// </summary>
        public BlockLibrary BlockLibrary { get; private set; }

        /// <summary>
        /// Storable register entry mapping.
        /// </summary>
        public PlcEntryMapping PlcEntryMapping { get; private set; }

        /// <summary>
        /// Association between Drive register values and User register entries.
        /// </summary>
        public PlcRegisterMapping PlcRegisterMapping { get; private set; }

        /// <summary>
        /// Update PLC Program with new settings.
        /// </summary>
        public void UpdatePLCProgram()
        {
            // Without a drive there are no definitions to refresh. The order matters:
            // UpdateBlockLibrary empties and refills the register and entry mappings,
            // CreateIOSourceList rebuilds the description dictionaries, and UpdateBlockSystemView
            // then refreshes the placed blocks from the same current definition.
            if (this.PLCDrive == null) return;
            this.UpdateBlockLibrary();
            this.CreateIOSourceList();
            this.UpdateBlockSystemView();
        }

        /// <summary>
        /// Filename to use when saving with no user provided file name.
        /// </summary>
        public string SourceFileName { get; set; }

        /// <summary>
        /// Filename to use when saving data file with no user provided file name.
        /// </summary>
        public string DataFileName { get; set; }

        /// <summary>
        /// Gets the default filename.
        /// </summary>
        public string DefaultFilename
        {
            get
            {
                // Uses the diagram name, or the localised default when the name is empty, and
                // appends the id only when one is set. Example: name "" and id "" give the default
                // name plus the program extension; name "Pump" and id "7" give "Pump - PLC ID 7"
                // plus the extension.
                var baseName = (this.BlockDiagramSystemView.DiagramSystem.Name == "") ?
                    Strings.plcProgramDefaultFileName : this.BlockDiagramSystemView.DiagramSystem.Name;
                if (this.BlockDiagramSystemView.DiagramSystem.Id == "")
                {
                    return baseName + BrandingStrings.plcProgramFileExtension;
                }
                var badgeName = this.BlockDiagramSystemView.DiagramSystem.Id;
                return baseName + " - PLC ID " + badgeName + BrandingStrings.plcProgramFileExtension;
            }
        }

        /// <summary>
        /// Holds only the suffix text that DefaultDataFilename appends after " - SN "; the empty
        /// string means no suffix is added.
        /// </summary>
        private string defaultDataFileName = "";

        /// <summary>
        /// Gets the default filename.
        /// </summary>
        public string DefaultDataFilename
        {
            get
            {
                // Builds the name from three optional layers: base name, id and stored suffix.
                // Example: name "Pump", id "7" and stored suffix "1234" give "Pump - PLC ID 7 - SN
                // 1234" plus the data file extension. With id and suffix empty, the result is just
                // the base name and extension.
                var baseName = (this.BlockDiagramSystemView.DiagramSystem.Name == "") ?
                    Strings.plcProgramDefaultFileName : this.BlockDiagramSystemView.DiagramSystem.Name;
                if (this.BlockDiagramSystemView.DiagramSystem.Id != "")
                {
                    var id = this.BlockDiagramSystemView.DiagramSystem.Id;
                    baseName += " - PLC ID " + id;
                }
                if (this.defaultDataFileName != "")
                {
                    baseName += " - SN " + this.defaultDataFileName;
                }
                return baseName + BrandingStrings.plcProgramDataFileExtension;
            }
            set
            {
                // The setter does not replace the whole name. It stores only the suffix, so
                // reading the property back returns the composed name, not the assigned value.
                this.defaultDataFileName = value;
            }
        }

        /// <summary>
        /// Gets the firmware version of the PLC associated with this program.
        /// </summary>
        /// <value>The firmware version.</value>
        public decimal FirmwareVersion
        {
            get
            {
                // Comes from the drive's supported definitions, not from the diagram, so it can
                // differ from the firmware value SaveProgram writes into a file.
                return this.PLCDrive.GetSupportedPlcDefinitions().firmwareVersion;
            }
        }

        /// <summary>
        /// Max of Plctag and IntExt minimum firmware requirements.
        /// </summary>
        /// <value>The minimum firmware version requried.</value>
        public int MinFirmwareVersion
        {
            get
            {
                // Takes the larger of two requirements reported by the PLC container; for example,
                // 5 and 7 give 7.
                return Math.Max(PLCDrive.plcContainer.CompilerMinVersion(), 
                    this.PLCDrive.plcContainer.MinVersionRequested());
            }
        }

        /// <summary>
        /// Gets the drive type this PLC is associated with.
        /// </summary>
        public string DriveType
        {
            get
            {
                // Reads the id from the drive's supported definitions, the same value passed to
                // the diagram view by the constructor and by NewProgram.
                return this.PLCDrive.GetSupportedPlcDefinitions().driveID;
            }
        }

        /// <summary>
        /// Characterise program file details.
        /// </summary>
        public void GetProgramDetails(string fileName, out decimal firmwareVersion, out string driveType, out string badgeName)
        {
            StorableBlockSystem storableBlockSystem;
            Stream stream = null;
            try
            {
                // Reads the same compressed XML format that SaveProgram writes, but only to pull
                // out three header values. No BlockDiagramSystem is built, so the block library is
                // not consulted and the current diagram is untouched.
                stream = CompressionUtils.Decompress(new FileStream(fileName, FileMode.Open));
                var serializer = new XmlSerializer(typeof(StorableBlockSystem));
                // DTD processing is prohibited and no resolver is set, so a document that declares
                // a DTD is rejected and no external resource is fetched while parsing.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                storableBlockSystem = (StorableBlockSystem)serializer.Deserialize(XmlReader.Create(stream, readerSettings));
            }
            catch (Exception exception)
            {
                // Any failure while opening, decompressing or deserialising reaches the caller as
                // a PlcFileLoadException built from the original message.
                throw new PlcFileLoadException(exception.Message);
            }
            finally
            {
                // Runs on both success and failure. The stream is still null if the FileStream
                // constructor or Decompress threw, and then there is nothing to close here.
                if (stream != null)
                {
                    stream.Close();
                }
            }
            // Reached only when deserialisation succeeded. On failure the exception propagates, so
            // the caller never reads the out parameters.
            firmwareVersion = storableBlockSystem.FirmwareVersion;
            driveType = storableBlockSystem.DriveType;
            badgeName = storableBlockSystem.PLCBadgeName;
        }

        /// <summary>
        /// Save Data to file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="serialNumber">Serial Number to include before writing file.</param>
        /// <param name="driveType">Drive Type to include before writing file.</param>
        /// <param name="firmware">Drive Firmware to include before writing file.</param>
        /// <param name="lockFlag">Flag on whether file locking should be performed when read.</param>
        /// <param name="code">If no code has been compiled this is a null array. When it is checked in final stick
        /// this byte array contains the program.</param>
        /// <param name="expireDate">Expire date.</param>
        /// <param name="invalidFlag">Invalid flag.</param>
        public void SaveDataFile(string fileName, string serialNumber, string driveType, int firmware, int lockFlag, byte[] code,
                string expireDate, int invalidFlag)
        {
            // Any exception from either branch is caught and dropped. The method returns normally
            // whether or not the file was written, so this call gives callers no way to tell the
            // outcome.
            try
            {
                var plcfilemanager = new DriveSupport.PlcProgramFileManager();
                // With no code supplied, the bytes come from the PLC container. V11CEPM runs
                // first, then V7LKCTPM with true for any non-zero lockFlag, and only then is
                // BG3CECE read for the write.
                if (code == null)
                {
                    this.PLCDrive.plcContainer.V11CEPM();
                    this.PLCDrive.plcContainer.V7LKCTPM(lockFlag != 0);
                    plcfilemanager.WriteSecurityPlcProgram(this.PLCDrive.plcContainer.BG3CECE, fileName, serialNumber, driveType, firmware, lockFlag,
                        expireDate, invalidFlag);
                }
                else
                {
                    // A supplied code array is written as it is, without touching the container.
                    plcfilemanager.WriteSecurityPlcProgram(code, fileName, serialNumber, driveType, firmware, lockFlag, expireDate, invalidFlag);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the Data file.
        /// </summary>
        /// <returns>The data file.</returns>
        /// <param name="fileName">File name.</param>
        /// <param name="serialNumber">Serial number.</param>
        /// <param name="driveType">Drive type.</param>
        /// <param name="firmwareVersion">Firmware version.</param>
        /// <param name="lockFlag">Lock flag.</param>
        /// <param name="expireDate">Expire date.</param>
        /// <param name="invalidLicense">Invalid license.</param>
        public byte[] LoadDataFile(string fileName, out string serialNumber, out string driveType, out int firmwareVersion, out int lockFlag, out string expireDate, out int invalidLicense)
        {
            // Every out value gets a default before the read, so a failed read still leaves
            // defined outputs: empty strings, zeros, and a null drive type.
            byte[] code = null;
            serialNumber = "";
            firmwareVersion = 0;
            driveType = null;
            lockFlag = 0;
            expireDate = "";
            invalidLicense = 0;
            var plcfilemanager = new DriveSupport.PlcProgramFileManager();


            try
            {
                // The reader fills the values through ref parameters. Values it set before
                // throwing remain, because ref writes are not rolled back when an exception
                // occurs.
                code = plcfilemanager.ReadSecurityPlcProgram(fileName, ref serialNumber, ref driveType, ref firmwareVersion, ref lockFlag, ref expireDate, ref invalidLicense);
            }
            catch (Exception)
            {
            }

            // Null means the read threw or the reader itself returned null. Check for it before
            // using the out values.
            return code;
        }

        /// <summary>
        /// Get Drive type, serial number from drive
        /// </summary>
        /// <param name="address">Address.</param>
        /// <param name="serialNumber">Serial number.</param>
        /// <param name="firmwareVersion">Firmware version.</param>
        /// <param name="driveType">Drive type.</param>
        public bool ReadDriveInformation(int address, out string serialNumber, out int firmwareVersion, out string driveType)
        {
            // Outputs get defaults first, so every false return still leaves them assigned.
            serialNumber = "";
            firmwareVersion = 0;
            driveType = "";
            // No drive communication is attempted unless a COM port is configured.
            if (!this.PLCDrive.DriveSupport.IsCOMportSet)
            {
                return false;
            }
            try
            {
                // B0GTSLNRFDE fills the three values by ref and reports success. A false result or
                // any exception becomes false here, so callers see a single failure signal.
                if (!this.PLCDrive.B0GTSLNRFDE(address, ref serialNumber, ref firmwareVersion, ref driveType))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads a program from file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void LoadProgram(string fileName)
        {
            BlockDiagramSystem blockDiagramSystem;
            Stream stream = null;
            try
            {
                // The file is decompressed and deserialised exactly as in GetProgramDetails, but
                // the stored system is then turned into a live BlockDiagramSystem.
                stream = CompressionUtils.Decompress(new FileStream(fileName, FileMode.Open));
                var serializer = new XmlSerializer(typeof(StorableBlockSystem));
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                var storableBlockSystem = (StorableBlockSystem)serializer.Deserialize(XmlReader.Create(stream, readerSettings));
                // Create resolves stored blocks through BlockLibrary.FindSimpleBlock, so the
                // library built in the constructor must already contain every block the file
                // refers to.
                blockDiagramSystem = storableBlockSystem.Create(this.BlockLibrary.FindSimpleBlock);
            }
            catch (Exception exception)
            {
                // The exception is wrapped before the diagram is touched, so a failed load leaves
                // the current program in place.
                throw new PlcFileLoadException(exception.Message);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            // The view switches to the loaded system only after a successful parse. Error display
            // and a recompile follow, so validity, the simulation view and the memory figures
            // match the new program.
            this.BlockDiagramSystemView.Load(blockDiagramSystem);
            this.UpdateErrorIndications();
            this.UpdateCompiler();
        }

        /// <summary>
        /// Saves the program to file.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="newfirmware">Firmware version to store with the program.</param>
        public void SaveProgram(string fileName, decimal newfirmware)
        {
            XmlWriter writer = null;
            try
            {
                var storableBlockSystem = new StorableBlockSystem();
                // The chosen firmware is written into the live DiagramSystem before storing, so it
                // stays on the in-memory program even if the save fails later.
                this.BlockDiagramSystemView.DiagramSystem.FirmwareVersion = newfirmware;
                storableBlockSystem.Store(this.BlockDiagramSystemView.DiagramSystem);
                // The XML is built in memory, read back into one byte array, compressed as a
                // whole, and only then written, so the target file is not opened until
                // serialisation has succeeded.
                var memoryStream = new MemoryStream();
                var settings = new XmlWriterSettings
                {
                    Indent = true,
                    Encoding = Encoding.UTF8,
                    ConformanceLevel = ConformanceLevel.Document,
                    OmitXmlDeclaration = false
                };
                writer = XmlWriter.Create(memoryStream, settings);
                var serializer = new XmlSerializer(typeof(StorableBlockSystem));
                serializer.Serialize(writer, storableBlockSystem);
                // Rewinds the stream because serialisation left its position at the end; without
                // this, the read would copy no bytes.
                memoryStream.Seek(0, SeekOrigin.Begin);
                var data = new byte[memoryStream.Length];
                memoryStream.Read(data, 0, data.Length);
                var compressed = CompressionUtils.Compress(data);
                // FileMode.Create makes a new file, or truncates an existing one, before the
                // compressed bytes are written.
                var fileStream = new FileStream(fileName, FileMode.Create);
                fileStream.Write(compressed, 0, compressed.Length);
                fileStream.Close();
            }
            catch (Exception exception)
            {
                // Any failure reaches the caller as a PlcFileSaveException with the original
                // message, and IsModified keeps its previous value.
                throw new PlcFileSaveException(exception.Message);
            }
            finally
            {
                // The XML writer is closed whether serialisation succeeded or not.
                if (writer != null)
                {
                    writer.Close();
                }
            }
            // Cleared only after the file was written, so the diagram is marked unmodified only by
            // a successful save.
            this.BlockDiagramSystemView.IsModified = false;
        }

        /// <summary>
        /// Read the specified PLC information from drive
        /// </summary>
        /// <returns><c>true</c>, if succeed <c>false</c> otherwise.</returns>
        /// <param name="address">Address.</param>
        /// <param name="code">Code.</param>
        public bool ReadDataFromDrive(int address, out byte[] code)
        {
            // The array is allocated before any check, so even a false return hands back a
            // 2048-byte array. B1REPCFMDR receives it by ref and may fill or replace it.
            code = new byte[2048];
            
            if (!this.PLCDrive.DriveSupport.IsCOMportSet) {
                return false;
            }

            try
            {
                // show the progress indicati bar
                ProgressIndicator.Message = "";
                // ProgressIndicator is static, shared by every instance, and has to be assigned
                // before any transfer. Its message is cleared and it is enabled for the duration
                // of the read.
                ProgressIndicator.IsEnabled = true;

                // The indicator is disabled again on both result paths, and the result of
                // B1REPCFMDR becomes this method's result.
                if (!this.PLCDrive.B1REPCFMDR(ProgressIndicator, address, ref code))
                {
                    ProgressIndicator.IsEnabled = false;
                    return false;
                }

                ProgressIndicator.IsEnabled = false;
                return true;
            }
            catch (Exception)
            {
                // Any exception raised during the read becomes a false result.
                return false;
            }
        }

        /// <summary>
        /// Write Data to drive
        /// </summary>
        /// <param name="address">Address.</param>
        /// <param name="protect">If set to <c>true</c> protect.</param>
        /// <param name="compileResult">Compiled program.</param>
        /// <param name="isDataFile">Whether the program comes from a data file.</param>
        public void WriteDataToDrive(int address, bool protect, byte[] compileResult, bool isDataFile)
        {
            // With no COM port configured, this returns without acting or reporting anything; the
            // other write and erase methods below behave the same way.
            if (!this.PLCDrive.DriveSupport.IsCOMportSet) {
                return;
            }

            // show the progress indicati bar
            ProgressIndicator.Message = "";
            // The message is cleared and the indicator enabled around the transfer. B1WEPC2DE
            // receives the indicator, the protect flag, the address, the compiled bytes, and
            // whether those bytes came from a data file.
            ProgressIndicator.IsEnabled = true;

            this.PLCDrive.B1WEPC2DE(ProgressIndicator, protect, address, compileResult, isDataFile);

            // Reached only if the transfer returns normally; exceptions from it propagate to the
            // caller.
            ProgressIndicator.IsEnabled = false;
        }

        /// <summary>
        /// Write Data to OptiStick
        /// </summary>
        /// <param name="protect">If set to <c>true</c> protect.</param>
        public void WriteDataToOptiStick(bool protect)
        {
            if (!this.PLCDrive.DriveSupport.IsCOMportSet) {
                return;
            }

            // show the progress indicati bar
            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;

            // Same COM port guard and progress handling as WriteDataToDrive, but B1WEPCTOIK takes
            // no address and no program bytes.
            this.PLCDrive.B1WEPCTOIK(ProgressIndicator, protect);

            ProgressIndicator.IsEnabled = false;
        }

        /// <summary>
        /// Write Data to NFC
        /// </summary>
        /// <param name="protect">If set to <c>true</c> protect.</param>
        public void WriteDataToNFC(bool protect)
        {
            if (!this.PLCDrive.DriveSupport.IsCOMportSet) {
                return;
            }

            // show the progress indicati bar
            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;

            // Same pattern again with B1WEPCTOIKBC; only the indicator and the protect flag are
            // passed.
            this.PLCDrive.B1WEPCTOIKBC(ProgressIndicator, protect);

            ProgressIndicator.IsEnabled = false;
        }

        /// <summary>
        /// Erase Data from drive
        /// </summary>
        /// <param name="address">Address.</param>
        public void EraseDataInDrive(int address)
        {
            if (!this.PLCDrive.DriveSupport.IsCOMportSet) {
                return;
            }

            // show the progress indicati bar
            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;

            // B3EEPIDE gets the indicator and the address. As with the writes, nothing is returned
            // to report success.
            this.PLCDrive.B3EEPIDE(ProgressIndicator, address);

            ProgressIndicator.IsEnabled = false;
        }

        /// <summary>
        /// Erase Data in OptiStick
        /// </summary>
        public void EraseDataInOptiStick()
        {
            if (!this.PLCDrive.DriveSupport.IsCOMportSet) {
                return;
            }

            // show the progress indicati bar
            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;


            // B1EEPLOTK gets only the indicator; the guard and progress handling match the other
            // erase call.
            this.PLCDrive.B1EEPLOTK(ProgressIndicator);

            ProgressIndicator.IsEnabled = false;
        }

        /// <summary>
        /// Enters simulation mode in the paused state.
        /// </summary>
        public void EnterSimulation()
        {
            // Simulation can begin only from a valid program; otherwise the call does nothing.
            // Simulate(false) starts it in the paused state.
            if (this.IsProgramValid)
            {
                this.PLCDrive.plcContainer.Simulate(false);
                // Status is set before the running flag, so SimulatorStateChanged fires before
                // SimulationStateChanged. The container's error flag is then reset.
                this.SimulatorStatus = SimulationStatusEnum.Paused;
                this.IsSimulationRunning = true;
                this.PLCDrive.plcContainer.HasError = false;
            }
        }

        /// <summary>
        /// Start the simulation.
        /// </summary>
        public void StartSimulation()
        {
            if (this.IsProgramValid)
            {
                // Simulate(true) starts execution immediately; events fire in the same order as in
                // EnterSimulation.
                this.PLCDrive.plcContainer.Simulate(true);
                this.SimulatorStatus = SimulationStatusEnum.Running;
                this.IsSimulationRunning = true;
                this.PLCDrive.plcContainer.HasError = false;
            }
        }

        /// <summary>
        /// Pause the Simulation.
        /// </summary>
        public void PauseSimulation()
        {
            if (this.IsProgramValid)
            {
                // Only the status changes. IsSimulationRunning stays true, so the diagram remains
                // in simulation mode.
                this.PLCDrive.plcContainer.PauseSimulation();
                this.SimulatorStatus = SimulationStatusEnum.Paused;
            }
        }

        /// <summary>
        /// Stops the simulation.
        /// </summary>
        public void StopSimulation()
        {
            // Stopping has no validity check and leaves IsSimulationRunning true. Only
            // ExitSimulation clears it and takes the diagram out of simulation mode.
            this.PLCDrive.plcContainer.StopSimulation();
            this.SimulatorStatus = SimulationStatusEnum.Stopped;
        }

        /// <summary>
        /// Exits the simulation mode.
        /// </summary>
        public void ExitSimulation()
        {
            // The container leaves simulation before the flag is cleared. SimulatorStatus is not
            // changed here and keeps its last value.
            this.PLCDrive.plcContainer.ExitSimulation();
            this.IsSimulationRunning = false;
        }

        /// <summary>
        /// Get the Plc Progress Indicator external reference.
        /// Used for long term processing.
        /// </summary>
        public static IProgressFeedback ProgressIndicator { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlcDataView"/> class.
        /// </summary>
        /// <param name="drive">The Drive this PLC Program should be associated with.</param>
        public PlcDataView(Drive drive)
        {
            this.PLCDrive = drive;
            // The source file name starts empty, while the data file name starts as null.
            this.SourceFileName = "";
            this.DataFileName = null;
            this.RamPercentageUsed = 0;
            this.FlashPercentageUsed = 0;
            // With a null drive nothing else is built: no library, source lists, diagram view, or
            // event wiring.
            if (drive != null) {
                // Order matters here. CreateBlockLibrary creates the mappings and the library that
                // FindSimpleBlock searches. CreateIOSourceList fills the dictionaries that
                // FindSourceDescription reads. Both lookups are handed to the view below.
                this.CreateBlockLibrary();
                this.CreateIOSourceList();
                var programName = drive.plcContainer.ProgramName;
                this.BlockDiagramSystemView =
                    new BlockDiagramSystemView(programName, drive.GetSupportedPlcDefinitions().driveID,
                        drive.GetSupportedPlcDefinitions().firmwareVersion, BlockLibrary.FindSimpleBlock, FindSourceDescription);
                // Handlers are attached only after the view exists. From then on, every diagram
                // change triggers a recompile, and container simulation errors are relayed through
                // SimulationErrorStatusChanged.
                this.BlockDiagramSystemView.Changed += this.OnBlockSystemChanged;
                drive.plcContainer.SimulationErrorChanged += this.OnSimulationErrorChanged;
            }
        }

        /// <summary>
        /// Find Source Description.
        /// </summary>
        private string FindSourceDescription(SignalDirection direction, SignalType type, string source)
        {
            // Picks one of four dictionaries by direction and signal type. Any direction other
            // than Input uses the output lists, and any type other than Data uses the logic lists.
            // CreateIOSourceList keys each list by register name, with the tooltip as the value.
            if (direction == SignalDirection.Input)
            {
                if (type == SignalType.Data)
                {
                    if (this.dataInputSourceList.ContainsKey(source))
                    {
                        return this.dataInputSourceList[source];
                    }
                }
                else
                {
                    if (this.logicInputSourceList.ContainsKey(source))
                    {
                        return this.logicInputSourceList[source];
                    }
                }
            }
            else
            {
                if (type == SignalType.Data)
                {
                    if (this.dataOutputSourceList.ContainsKey(source))
                    {
                        return this.dataOutputSourceList[source];
                    }
                }
                else
                {
                    if (this.logicOutputSourceList.ContainsKey(source))
                    {
                        return this.logicOutputSourceList[source];
                    }
                }
            }
            // An unknown name yields an empty string instead of throwing, for example a source
            // stored in a file that the current register array no longer lists.
            return "";
        }

        /// <summary>
        /// Called when the block system has changed.
        /// </summary>
        private void OnBlockSystemChanged()
        {
            // Error display is synchronised before recompiling, the same order NewProgram and
            // LoadProgram use.
            this.UpdateErrorIndications();
            this.UpdateCompiler();
        }

        /// <summary>
        /// Called when the simulation error status has changed.
        /// </summary>
        private void OnSimulationErrorChanged(bool error)
        {
            // Forwards the container's flag unchanged, with this view as the sender; nothing is
            // stored here.
            if (this.SimulationErrorStatusChanged != null)
            {
                this.SimulationErrorStatusChanged(this, error);
            }
        }

        /// <summary>
        /// Updates the error indications.
        /// </summary>
        void UpdateErrorIndications()
        {
            // Copies the current ShowErrors flag into the diagram view, which performs the actual
            // marking.
            this.BlockDiagramSystemView.ShowErrors = this.ShowErrors;
        }

        /// <summary>
        /// Update Compiler to reflect change of language
        /// </summary>
        public void UpdateComilerAfterLanguageChange()
        {
            // Runs a full recompile, which also refreshes the memory figures and may raise the
            // validity and memory events.
            this.UpdateCompiler();
        }

        /// <summary>
        /// Updates the compiler.
        /// </summary>
        void UpdateCompiler()
        {
            // Recompiles from scratch on every call. The diagram is wrapped in a
            // MappableBlockSystem and mapped onto the PLC container through the entry and register
            // mappings built by CreateBlockLibrary or UpdateBlockLibrary.
            var mappableBlockSystem = new MappableBlockSystem(this.BlockDiagramSystemView.DiagramSystem);
            var plcMapping = new PlcContainerMapping(this.PLCDrive.plcContainer, this.PlcEntryMapping, this.PlcRegisterMapping);
            plcMapping.Map(mappableBlockSystem);
            // A simulation view is created only when mapping succeeded and every connection is
            // made; otherwise SimulationView is set to null, so check it before use.
            if (plcMapping.IsProgramValid && mappableBlockSystem.IsFullyConnected)
            {
                this.SimulationView = new SimulationView(this.PLCDrive.plcContainer);
                this.BlockDiagramSystemView.ClearCompilationErrors();
            }
            else
            {
                this.SimulationView = null;
                List<Net> invalidNets;
                List<BlockInstantiation> invalidBlocks;
                // On failure, blocks that drive one net from more than one Output are reported;
                // only the block list is passed on to the view.
                this.CheckForMultipleOutputBlocksOnNets(mappableBlockSystem, out invalidNets, out invalidBlocks);
                this.BlockDiagramSystemView.NotifyCompilationErrors(invalidBlocks);
            }

            // The previous figures are kept so the code can decide afterwards whether the memory
            // event should fire.
            var oldramPercentageUsed = this.RamPercentageUsed;
            var oldflashPercentageUsed = this.FlashPercentageUsed;
            // Figures are computed whenever mapping succeeded, even if the system is not fully
            // connected. After a failed mapping, both read 0.
            if (plcMapping.IsProgramValid)
            {
                int size;
                int flashSize;
                int ramSize;
                int ramSizeRequired;
                this.PLCDrive.plcContainer.MemoryUsage(out size, out flashSize, out ramSize, out ramSizeRequired);
                // Percentages are computed in floating point from the container's counts. Example:
                // ramSizeRequired 512 of ramSize 2048 gives 25, and flashSize 3000 of size 12000
                // gives 25.
                this.RamPercentageUsed = ramSizeRequired / (double)ramSize * 100;
                this.FlashPercentageUsed = flashSize / (double)size * 100;
            }
            else
            {
                this.RamPercentageUsed = 0;
                this.FlashPercentageUsed = 0;
            }
            // Fires only when at least one figure changed. Going from 25/25 to 25/30 raises the
            // event; a repeat of 25/25 does not.
            if ((oldramPercentageUsed != this.RamPercentageUsed) || (oldflashPercentageUsed != this.FlashPercentageUsed))
            {
                // These variables now hold the new values, so handlers receive the current
                // percentages, not the previous ones.
                oldramPercentageUsed = this.RamPercentageUsed;
                oldflashPercentageUsed = this.FlashPercentageUsed;
                if (this.ProgramMemoryUsageChanged != null)
                {
                    this.ProgramMemoryUsageChanged(this, oldramPercentageUsed, oldflashPercentageUsed);
                }
            }

            // Assigned last, so memory handlers run before ProgramValidStateChanged. The setter
            // raises that event only on an actual change.
            this.IsProgramValid = plcMapping.IsProgramValid;
        }

        /// <summary>
        /// Checks for multiple output blocks on nets.
        /// </summary>
        void CheckForMultipleOutputBlocksOnNets(MappableBlockSystem mappableBlockSystem, out List<Net> invalidNets, out List<BlockInstantiation> invalidBlocks)
        {
            // Both lists start empty, so callers get empty lists rather than null when nothing
            // conflicts.
            invalidNets = new List<Net>();
            invalidBlocks = new List<BlockInstantiation>();
            foreach (var net in mappableBlockSystem.Nets)
            {
                // A net is flagged when more than one of its input connection points belongs to an
                // Output block. Example: points from two Output blocks and one Function block flag
                // the net, add all its Nets, and add both Output blocks. A block on several
                // flagged nets is added once per net.
                if (net.InputConnectionPoints.Count(connectionPoint =>
                        connectionPoint.Block.Type == BlockType.Output) > 1)
                {
                    invalidNets.AddRange(net.Nets);
                    foreach (MappableConnectionPoint connectionPoint in net.InputConnectionPoints)
                    {
                        if (connectionPoint.Block.Type == BlockType.Output)
                        {
                            invalidBlocks.Add(connectionPoint.Block.Block);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the block library from the PLC definitions of the drive.
        /// </summary>
        void CreateBlockLibrary()
        {
            // Replaces any earlier library and both mappings with fresh instances.
            // UpdateBlockLibrary, by contrast, refreshes the existing ones in place.
            this.BlockLibrary = new BlockLibrary();
            this.PlcEntryMapping = new PlcEntryMapping();
            this.PlcRegisterMapping = new PlcRegisterMapping();

            // Each definition group becomes one library group, in definition order;
            // UpdateBlockLibrary later relies on this order when it renames groups by index.
            foreach (var plcGroup in this.PLCDrive.plcContainer.currentPlcDef.group)
            {
                var groupName = plcGroup.caption;
                var stream = new MemoryStream(plcGroup.icon);

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad makes the bitmap read the whole icon stream at EndInit instead of on
                // first use.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();

                var blockLibraryGroup = new BlockLibraryGroup(groupName, image);
                this.BlockLibrary.Groups.Add(blockLibraryGroup);

                foreach (plcEntry entry in plcGroup.entry)
                {
                    // Five entry types become simple blocks, group becomes an empty composite, and
                    // left and right become internal connectors. Any other type aborts the whole
                    // library build with an exception.
                    switch (entry.type)
                    {
                        case plcEntryType.numTrig:
                        case plcEntryType.@out:
                        case plcEntryType.fun:
                        case plcEntryType.linkOut:
                        case plcEntryType.linkIn:
                            this.CreateSimpleBlock(entry, blockLibraryGroup);
                            break;
                        case plcEntryType.group:
                            this.CreateCompositeBlock(entry, blockLibraryGroup);
                            break;
                        case plcEntryType.left:
                        case plcEntryType.right:
                            this.CreateInternalConnector(entry, blockLibraryGroup);
                            break;
                        default:
                            throw new ApplicationException("Unrecognised block type");
                    }
                }
            }
        }

        /// <summary>
        /// Updates the block library.
        /// </summary>
        void UpdateBlockLibrary()
        {
            // Both mappings are emptied first. Simple entries are re-added below, and register
            // mappings come back through UpdatePropertyData, which calls UpdatePossibleSources
            // with addMapping true for Input and Output blocks.
            this.PlcRegisterMapping.EmptyMapping();
            this.PlcEntryMapping.EmptyMapping();
            // Renames groups by position, so the current definition must list at least as many
            // groups, in the same order, as when CreateBlockLibrary ran; otherwise indexing
            // group[j] throws.
            for (int j = 0; j < this.BlockLibrary.Groups.Count; j++)
            {
                this.BlockLibrary.Groups[j].Name = this.PLCDrive.plcContainer.currentPlcDef.group[j].caption;
            }

            // Each library entry is matched by id against every entry in every current group. The
            // first match wins, and found stops both the inner and the outer loop.
            foreach (var libraryEntry in this.BlockLibrary.Groups.SelectMany(blg => blg.Entries))
            {
                foreach (plcGroup plcGroup in this.PLCDrive.plcContainer.currentPlcDef.group)
                {
                    bool found = false;
                    foreach (plcEntry entry in plcGroup.entry)
                    {
                        // Internal connector entries match neither branch, so they are never
                        // updated, and the search runs through all groups for them.
                        if (libraryEntry is SimpleBlockLibraryEntry)
                        {
                            var simpleEntry = libraryEntry as SimpleBlockLibraryEntry;
                            if (entry.id == simpleEntry.Block.Id)
                            {
                                // Name and description are refreshed from the definition, then the
                                // properties, and finally the entry mapping that EmptyMapping
                                // cleared is added back.
                                if (simpleEntry.Block.Name != entry.name)
                                {
                                    simpleEntry.Block.Name = entry.name;
                                }
                                if (simpleEntry.Block.Description != entry.caption)
                                {
                                    simpleEntry.Block.Description = entry.caption;
                                }
                                this.UpdatePropertyData(entry, simpleEntry.Block);

                                this.PlcEntryMapping.AddMapping(simpleEntry.Block, entry);
                                found = true;
                                break;
                            }
                        }
                        else if (libraryEntry is CompositeBlockLibraryEntry)
                        {
                            var compositeEntry = libraryEntry as CompositeBlockLibraryEntry;
                            // Composite entries match on TemplateBlock.ID. Only their name and
                            // description are refreshed; no mapping or properties are touched.
                            if (entry.id == compositeEntry.TemplateBlock.ID)
                            {
                                compositeEntry.TemplateBlock.Name = entry.name;
                                compositeEntry.TemplateBlock.Description = entry.caption;
                                found = true;
                                break;
                            }
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the block system view.
        /// </summary>
        void UpdateBlockSystemView()
        {
            // Walks every block placed in every diagram and refreshes its properties from the
            // definition entry with the same id. Blocks with no matching id are left as they are.
            foreach (var view in this.BlockDiagramSystemView.Diagrams)
            {
                foreach (var block in view.BlockViews)
                {
                    foreach (var plcGroup in this.PLCDrive.plcContainer.currentPlcDef.group)
                    {
                        bool found = false;
                        foreach (var entry in plcGroup.entry)
                        {
                            if (entry.id == block.Block.Block.ID)
                            {
                                // Instance properties are updated without adding register
                                // mappings, because UpdateBlockLibrary has already rebuilt them.
                                this.UpdatePLCProgramPropertyData(entry, block.Block);
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns one definition entry into a library block. It maps the entry type to a BlockType,
        /// fills in description and help, then symbol, connectors and properties, and records the
        /// pairing in PlcEntryMapping.
        /// </summary>
        void CreateSimpleBlock(plcEntry entry, BlockLibraryGroup blockLibraryGroup)
        {
            BlockType blockType;
            switch (entry.type)
            {
                case plcEntryType.numTrig:
                    blockType = BlockType.Function;
                    break;
                case plcEntryType.fun:
                    // A fun entry with id 251 becomes a Constant block; every other fun entry
                    // becomes an Input block.
                    blockType = (entry.id == 251) ? BlockType.Constant : BlockType.Input;
                    break;
                case plcEntryType.@out:
                    blockType = BlockType.Output;
                    break;
                case plcEntryType.linkOut:
                    blockType = BlockType.LinkFrom;
                    break;
                case plcEntryType.linkIn:
                    blockType = BlockType.LinkTo;
                    break;
                default:
                    // The caller dispatches exactly the same five types here, so this branch runs
                    // only if the two switches fall out of step.
                    throw new ApplicationException("Unknown block type");
            }
            var simpleBlock = new SimpleBlock(entry.name, entry.id, blockType);
            {
                simpleBlock.Description = entry.caption;
                simpleBlock.HelpInfo = entry.helpInfo;
            }
            // Connectors must be extracted before properties. ExtractPropertyData calls
            // LookupPossibleSources for Input and Output blocks, which reads Connectors[0] and
            // throws on a block without connectors.
            this.ExtractSymbolData(entry, simpleBlock);
            this.ExtractConnectors(entry, simpleBlock);
            this.ExtractPropertyData(entry, simpleBlock);
            blockLibraryGroup.Entries.Add(new SimpleBlockLibraryEntry(simpleBlock));
            // The mapping is keyed by this SimpleBlock instance, the same object held by the
            // library entry added above.
            this.PlcEntryMapping.AddMapping(simpleBlock, entry);
        }

        /// <summary>
        /// Create a composite block.
        /// </summary>
        /// <param name="entry">Entry.</param>
        /// <param name="blockLibraryGroup">Block library group.</param>
        void CreateCompositeBlock(plcEntry entry, BlockLibraryGroup blockLibraryGroup)
        {
            // A composite entry carries only its name; no connectors, symbol, properties or
            // mapping are taken from the definition.
            var compositeBlock = new CompositeBlock(entry.name);
            blockLibraryGroup.Entries.Add(new CompositeBlockLibraryEntry(compositeBlock));
        }


        /// <summary>
        /// Create an internal connector.
        /// </summary>
        /// <param name="entry">Entry.</param>
        /// <param name="blockLibraryGroup">Block library group.</param>
        void CreateInternalConnector(plcEntry entry, BlockLibraryGroup blockLibraryGroup)
        {
            SimpleBlock simpleBlock;
            // A temporary block with id -1 is used only to parse the entry's pins through
            // ExtractConnectors.
            simpleBlock = new SimpleBlock(entry.name, -1, BlockType.Function);
            this.ExtractConnectors(entry, simpleBlock);
            // Only the first connector's direction and type are kept, and an entry without pins
            // adds nothing to the group. If InputEnablePin is set, that enable input is the first
            // connector.
            if (simpleBlock.Connectors.Count > 0)
            {
                var internalConnectorParameters = new InternalConnectorLibraryEntry(
                    simpleBlock.Connectors[0].Direction, simpleBlock.Connectors[0].Type);
                blockLibraryGroup.Entries.Add(internalConnectorParameters);
            }
        }

        /// <summary>
        /// Adds connectors in a fixed order: the optional enable input, then input pins from Items,
        /// then output pins from Items1. Connectors[0] is therefore the enable input whenever
        /// InputEnablePin is set.
        /// </summary>
        void ExtractConnectors(plcEntry entry, SimpleBlock block)
        {
            if (entry.InputEnablePin)
            {
                var connector = new Connector("", SignalDirection.Input, SignalType.Logic);
                {
                    connector.IsEnableInput = true;
                }
                block.Connectors.Add(connector);
                block.HasEnableInput = true;
            }

            if (entry.Items != null)
            {
                foreach (var item in entry.Items)
                {
                    // A null item, or any item that is neither plcPin nor plcDynamicPinBlock,
                    // aborts with an exception.
                    if (item == null)
                    {
                        throw new ApplicationException("Unknown pin type");
                    }
                    var plcPin = item as plcPin;

                    if (plcPin != null)
                    {
                        // numData pins become Data signals; every other pin type becomes Logic.
                        var type = (plcPin.type == plcPinType.numData) ? SignalType.Data : SignalType.Logic;
                        var connector = new Connector(plcPin.label, SignalDirection.Input, type);
                        block.Connectors.Add(connector);
                        continue;
                    }
                    var numPlcPin = item as plcDynamicPinBlock;
                    if (numPlcPin != null)
                    {
                        var type = (numPlcPin.type == plcPinType.numData) ? SignalType.Data : SignalType.Logic;
                        // Dynamic pins carry their minimum, maximum and default pin counts into
                        // the connector.
                        var connector = new Connector(numPlcPin.label, SignalDirection.Input, type, numPlcPin.minNumPins,
                            numPlcPin.maxNumPins, numPlcPin.defaultNumPins);
                        block.Connectors.Add(connector);
                        continue;
                    }
                    throw new ApplicationException("Unknown pin type");
                }
            }

            // A missing output list ends the method; the inputs already added stay in place.
            if (entry.Items1 == null) return;
            foreach (var item in entry.Items1)
            {
                if (item == null)
                {
                    throw new ApplicationException("Unknown pin type");
                }
                var plcPin = item as plcPin;
                if (plcPin != null)
                {
                    var type = (plcPin.type == plcPinType.numData) ? SignalType.Data : SignalType.Logic;
                    var connector = new Connector(plcPin.label, SignalDirection.Output, type);
                    // Only Function blocks may leave outputs intentionally unconnected; Input,
                    // Constant and the other block types get ordinary outputs.
                    if (block.Type == BlockType.Function)
                    {
                        connector.CanMarkIntentionallyUnconnected = true;
                    }
                    block.Connectors.Add(connector);
                    continue;
                }
                var numPlcPin = item as plcDynamicPinBlock;
                if (numPlcPin != null)
                {
                    var type = (numPlcPin.type == plcPinType.numData) ? SignalType.Data : SignalType.Logic;
                    var connector = new Connector(numPlcPin.label, SignalDirection.Output, type, numPlcPin.minNumPins,
                        numPlcPin.maxNumPins, numPlcPin.defaultNumPins);
                    if (block.Type == BlockType.Function)
                    {
                        connector.CanMarkIntentionallyUnconnected = true;
                    }
                    block.Connectors.Add(connector);
                    continue;
                }
                throw new ApplicationException("Unknown pin type");
            }
        }

        /// <summary>
        /// Converts the entry's drawing items into symbol geometry for the normal and the flipped
        /// orientation.
        /// </summary>
        void ExtractSymbolData(plcEntry entry, SimpleBlock block)
        {
            // Symbol is always created, so it exists, possibly empty, even when the entry has no
            // symbol data.
            block.Symbol = new SymbolGeometry();
            if (entry.Symbol != null)
            {
                // Each item must be a line, circle or label; anything else, including null,
                // reaches the final throw.
                foreach (var symbolEntry in entry.Symbol)
                {
                    var plcLine = symbolEntry as plcLine;
                    if (plcLine != null)
                    {
                        var lineGeometry = new LineGeometry
                        {
                            StartX = plcLine.X1,
                            StartY = plcLine.Y1,
                            EndX = plcLine.X2,
                            EndY = plcLine.Y2
                        };
                        // The style string is parsed by name into the LineStyle enum type, taken
                        // from the default style value; an unknown name makes Enum.Parse throw.
                        lineGeometry.Style =
                            (LineGeometry.LineStyle)
                            Enum.Parse(lineGeometry.Style.GetType(), plcLine.Style);
                        block.Symbol.Lines.Add(lineGeometry);
                    }
                    else
                    {
                        var plcCircle = symbolEntry as plcCircle;
                        if (plcCircle != null)
                        {
                            var circleGeometry = new CircleGeometry
                            {
                                CentreX = plcCircle.X,
                                CentreY = plcCircle.Y,
                                Radius = plcCircle.Radius
                            };
                            block.Symbol.Circles.Add(circleGeometry);
                        }
                        else
                        {
                            var plcLabel = symbolEntry as plcLabel;
                            if (plcLabel != null)
                            {
                                var labelGeometry = new LabelGeometry
                                {
                                    CentreX = plcLabel.X,
                                    CentreY = plcLabel.Y,
                                    FontSize = plcLabel.FontSize,
                                    Text = plcLabel.Text
                                };
                                // Property is copied only when present; otherwise the
                                // LabelGeometry keeps its own default.
                                if (plcLabel.Property != null)
                                {
                                    labelGeometry.Property = plcLabel.Property;
                                }
                                block.Symbol.Labels.Add(labelGeometry);
                            }
                            else
                            {
                                throw new ApplicationException("Unknown symbol entry type");
                            }
                        }
                    }
                }
            }
            // The flipped list is parsed with the same rules as the normal one, with an explicit
            // null check before the type tests.
            if (entry.FlippedSymbol != null)
            {
                block.FlippedSymbol = new SymbolGeometry();
                foreach (var symbolEntry in entry.FlippedSymbol)
                {
                    if (symbolEntry == null)
                    {
                        throw new ApplicationException("Unknown symbol entry type");
                    }
                    var plcLine = symbolEntry as plcLine;
                    if (plcLine != null)
                    {
                        var lineGeometry = new LineGeometry
                        {
                            StartX = plcLine.X1,
                            StartY = plcLine.Y1,
                            EndX = plcLine.X2,
                            EndY = plcLine.Y2
                        };
                        lineGeometry.Style = (LineGeometry.LineStyle)Enum.Parse(lineGeometry.Style.GetType(),
                            plcLine.Style);
                        block.FlippedSymbol.Lines.Add(lineGeometry);
                        continue;
                    }
                    var plcCircle = symbolEntry as plcCircle;
                    if (plcCircle != null)
                    {
                        var circleGeometry = new CircleGeometry
                        {
                            CentreX = plcCircle.X,
                            CentreY = plcCircle.Y,
                            Radius = plcCircle.Radius
                        };
                        block.FlippedSymbol.Circles.Add(circleGeometry);
                        continue;
                    }
                    var plcLabel = symbolEntry as plcLabel;
                    if (plcLabel != null)
                    {
                        var labelGeometry = new LabelGeometry
                        {
                            CentreX = plcLabel.X,
                            CentreY = plcLabel.Y,
                            FontSize = plcLabel.FontSize,
                            Text = plcLabel.Text
                        };
                        if (plcLabel.Property != null)
                        {
                            labelGeometry.Property = plcLabel.Property;
                        }
                        block.FlippedSymbol.Labels.Add(labelGeometry);
                        continue;
                    }

                    throw new ApplicationException("Unknown symbol entry type");
                }
            }
            else
            {
                // Without flipped data, both properties reference the same SymbolGeometry object,
                // so a change made through one is seen through the other.
                block.FlippedSymbol = block.Symbol;
            }
        }

        /// <summary>
        /// Appends property definitions in a fixed order: indexed selections, typed properties from
        /// Items2, constant decimal selections, Sign, then Source or Label by block type.
        /// UpdatePropertyData later finds them again by these same names.
        /// </summary>
        void ExtractPropertyData(plcEntry entry, SimpleBlock block)
        {
            if (entry.indexList != null)
            {
                foreach (var index in entry.indexList)
                {
                    var text = new List<string>(index.text);
                    // The first text is the default; an empty text list gives an empty default.
                    string defaultValue = (text.Count > 0) ? text[0] : "";
                    var property = new SelectionProperty(index.id, defaultValue, text);
                    {
                        property.Description = index.description;
                    }
                    block.Properties.Add(property);
                }
            }

            if (entry.Items2 != null)
            {
                foreach (var element in entry.Items2)
                {
                    // Elements are dispatched by runtime type; null or an unlisted type throws.
                    if (element == null)
                    {
                        throw new ApplicationException("Unknown property type");
                    }
                    if (element is plcDoubleProperty)
                    {
                        var p = element as plcDoubleProperty;
                        var property = new RealProperty(p.id, p.@default)
                        {
                            Description = p.description,
                            HasMinRange = p.minSpecified,
                            HasMaxRange = p.maxSpecified,
                            MinRange = p.min,
                            MaxRange = p.max,
                            DecimalPlace = p.decimalPlaces
                        };
                        // The decimal place limit equals the number of constant decimal lists on
                        // the entry; for example, three lists allow up to three decimal places.
                        if (entry.constantDecimalList != null)
                        {
                            property.MaxDecimalPlaces = entry.constantDecimalList.Length;
                        }
                        block.Properties.Add(property);
                        continue;
                    }
                    if (element is plcStringProperty)
                    {
                        var p = element as plcStringProperty;
                        var property = new StringProperty(p.id, p.defaultText)
                        {
                            Description = p.description,
                            MaxLength = p.maxLength
                        };
                        block.Properties.Add(property);
                        continue;
                    }
                    if (element is plcLookUp)
                    {
                        var p = element as plcLookUp;
                        // Lookup tables start with one row, allow up to maxLength rows, and hold
                        // unsigned values from 0 to 65535.
                        var property = new TableProperty(p.id)
                        {
                            Description = p.description,
                            MinRowCount = 1,
                            MaxRowCount = p.maxLength,
                            DefaultRowCount = 1,
                            SignFlag = Strings.unsignedLabel,
                            MinValue = 0,
                            MaxValue = 65535
                        };
                        block.Properties.Add(property);
                        continue;
                    }
                    if (element is plcInterpolation)
                    {
                        var p = element as plcInterpolation;
                        // Interpolation tables need at least two rows and start with two.
                        var property = new InterpolationProperty(p.id)
                        {
                            Description = p.description,
                            MinRowCount = 2,
                            MaxRowCount = p.maxLength,
                            DefaultRowCount = 2
                        };
                        // The entry's useSign flag chooses the signed 16-bit range -32768 to 32767
                        // or the unsigned range 0 to 65535.
                        if (entry.useSign)
                        {
                            property.SignFlag = Strings.signedLabel;
                            property.MinValue = -32768;
                            property.MaxValue = 32767;
                        }
                        else
                        {
                            property.SignFlag = Strings.unsignedLabel;
                            property.MinValue = 0;
                            property.MaxValue = 65535;
                        }
                        block.Properties.Add(property);
                        continue;
                    }
                    if (element is plcReadModbus)
                    {
                        var p = element as plcReadModbus;
                        // Read and write Modbus properties share the same limits: slave address up
                        // to 255, start register up to 65535, and register length capped by
                        // maxPolls. Every poll field starts at 1.
                        var property = new ReadModbusProperty(p.id)
                        {
                            Description = p.description,
                            MaxPollCount = p.maxPolls,
                            MaxSlaveAddress = 255,
                            MaxRegisterStartAddress = 65535,
                            MaxRegisterLength = p.maxPolls,
                            CurrentPollIndex = 1,
                            PollMemoryStartAdr = 1,
                            PollSlaveAddress = 1,
                            PollRegisterStartAddress = 1,
                            PollRegisterLength = 1
                        };
                        block.Properties.Add(property);
                        continue;
                    }
                    if (element is plcWriteModbus)
                    {
                        var p = element as plcWriteModbus;
                        var property = new WriteModbusProperty(p.id)
                        {
                            Description = p.description,
                            MaxPollCount = p.maxPolls,
                            MaxSlaveAddress = 255,
                            MaxRegisterStartAddress = 65535,
                            MaxRegisterLength = p.maxPolls,
                            CurrentPollIndex = 1,
                            PollMemoryStartAdr = 1,
                            PollSlaveAddress = 1,
                            PollRegisterStartAddress = 1,
                            PollRegisterLength = 1
                        };
                        block.Properties.Add(property);
                        continue;
                    }
                    throw new ApplicationException("Unknown property type");
                }
            }

            // Constant decimal lists become selections only on Constant blocks. Other block types
            // skip them here but still use their count for real properties above.
            if (entry.constantDecimalList != null && block.Type == BlockType.Constant)
            {
                foreach (var pl in entry.constantDecimalList)
                {
                    var dp = new List<string>(pl.text);
                    string defaultValue = (dp.Count > 0) ? dp[0] : "";
                    var property = new SelectionProperty(pl.id, defaultValue, dp);
                    property.Description = pl.description;
                    block.Properties.Add(property);
                }
            }

            // A Sign selection is added when useSign is set. It offers the signed and unsigned
            // labels, with signed as the default; the count test is always true for this two-item
            // list.
            if (entry.useSign)
            {
                var signTexts = new List<string> { Strings.signedLabel, Strings.unsignedLabel };
                string defaultValue = (signTexts.Count > 0) ? signTexts[0] : "";
                var property = new SelectionProperty("Sign", defaultValue, signTexts)
                {
                    Description = Strings.signPropertyDescription
                };
                block.Properties.Add(property);
            }

            // Input and Output blocks get a Source selection with no default.
            // LookupPossibleSources supplies the options and, as a side effect, records each
            // register in PlcRegisterMapping.
            if (block.Type == BlockType.Input)
            {
                var source = this.LookupPossibleSources(block);
                var property = new SelectionProperty("Source", "", source);
                property.Description = Strings.plcInputSourceLabel;
                block.Properties.Add(property);
            }

            if (block.Type == BlockType.Output)
            {
                var source = this.LookupPossibleSources(block);
                string undefinedOption = Strings.plcUndefinedOption;
                var property = new SelectionProperty("Source", "", source);
                property.Description = Strings.plcOutputSourceLabel;
                block.Properties.Add(property);
            }
            // Link blocks get a free-text Label property with an empty default.
            if (block.Type == BlockType.LinkFrom || block.Type == BlockType.LinkTo)
            {
                block.Properties.Add(new StringProperty("Label", ""));
            }
        }

        /// <summary>
        /// Lists the register names a Source property may take, filtered by the first connector's
        /// direction and type. Every listed register is also recorded in PlcRegisterMapping for
        /// this block.
        /// </summary>
        List<string> LookupPossibleSources(SimpleBlock block)
        {
            var registerData = this.PLCDrive.plcContainer.RegisterArray;

            // A block without connectors cannot be classified, so this throws; CreateSimpleBlock
            // prevents that by extracting connectors first.
            if (block.Connectors.Count == 0)
            {
                throw new ApplicationException("Invalid I/O block");
            }
            var connector = block.Connectors[0];
            var options = new List<string>();
            // Input connectors offer writeable registers and output connectors offer readable
            // ones. Each is then split by isData: Data connectors take data registers, and Logic
            // connectors take the rest.
            if (connector.Direction == SignalDirection.Input)
            {
                if (connector.Type == SignalType.Data)
                {
                    foreach (var register in registerData)
                    {
                        if (register.isData && register.isWriteable)
                        {
                            options.Add(register.RegisterName);
                            this.PlcRegisterMapping.AddMapping(block, register.RegisterName, register);
                        }
                    }
                }
                else
                {
                    foreach (var register in registerData)
                    {
                        if (register.isData == false && register.isWriteable)
                        {
                            options.Add(register.RegisterName);
                            this.PlcRegisterMapping.AddMapping(block, register.RegisterName, register);
                        }
                    }
                }
            }
            else
            {
                if (connector.Type == SignalType.Data)
                {
                    foreach (var register in registerData)
                    {
                        if (register.isData && register.isReadable)
                        {
                            options.Add(register.RegisterName);
                            this.PlcRegisterMapping.AddMapping(block, register.RegisterName, register);
                        }
                    }
                }
                else
                {
                    foreach (var register in registerData)
                    {
                        if (register.isData == false && register.isReadable)
                        {
                            options.Add(register.RegisterName);
                            this.PlcRegisterMapping.AddMapping(block, register.RegisterName, register);
                        }
                    }
                }
            }
            // An empty option list throws, so a register array that offers nothing for a block's
            // kind stops the library build.
            if (options.Count == 0)
            {
                throw new ApplicationException("Must be at least one source");
            }
            return options;
        }

        /// <summary>
        /// Uses the same filtering as LookupPossibleSources, but adding to PlcRegisterMapping is
        /// optional. UpdatePropertyData passes true after the mapping was emptied;
        /// UpdatePLCProgramPropertyData passes false for placed blocks.
        /// </summary>
        List<string> UpdatePossibleSources(SimpleBlock block, bool addMapping)
        {
            var registerData = this.PLCDrive.plcContainer.RegisterArray;

            if (block.Connectors.Count == 0)
            {
                throw new ApplicationException("Invalid I/O block");
            }
            var connector = block.Connectors[0];
            var options = new List<string>();
            if (connector.Direction == SignalDirection.Input)
            {
                if (connector.Type == SignalType.Data)
                {
                    foreach (var register in registerData)
                    {
                        if (register.isData && register.isWriteable)
                        {
                            options.Add(register.RegisterName);
                            // With addMapping false, registers are only listed, and the mapping
                            // built during the library refresh is left as it is.
                            if (addMapping)
                            {
                                this.PlcRegisterMapping.AddMapping(block, register.RegisterName, register);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var register in registerData)
                    {
                        if (register.isData == false && register.isWriteable)
                        {
                            options.Add(register.RegisterName);
                            if (addMapping)
                            {
                                this.PlcRegisterMapping.AddMapping(block, register.RegisterName, register);
                            }
                        }
                    }
                }
            }
            else
            {
                if (connector.Type == SignalType.Data)
                {
                    foreach (var register in registerData)
                    {
                        if (register.isData && register.isReadable)
                        {
                            options.Add(register.RegisterName);
                            if (addMapping)
                                this.PlcRegisterMapping.AddMapping(block, register.RegisterName, register);
                        }
                    }
                }
                else
                {
                    foreach (var register in registerData)
                    {
                        if (register.isData == false && register.isReadable)
                        {
                            options.Add(register.RegisterName);
                            if (addMapping)
                            {
                                this.PlcRegisterMapping.AddMapping(block, register.RegisterName, register);
                            }
                        }
                    }
                }
            }
            // Throws, like LookupPossibleSources, when no register qualifies.
            if (options.Count == 0)
            {
                throw new ApplicationException("Must be at least one source");
            }
            return options;
        }

        /// <summary>
        /// Rebuilds, from the container's register array, the four name-to-tooltip dictionaries
        /// that FindSourceDescription reads, replacing the previous instances.
        /// </summary>
        void CreateIOSourceList()
        {
            PlcRegisterEntryWrapper[] registerData = this.PLCDrive.plcContainer.RegisterArray;
            this.logicInputSourceList = new Dictionary<string, string>();
            this.logicOutputSourceList = new Dictionary<string, string>();
            this.dataInputSourceList = new Dictionary<string, string>();
            this.dataOutputSourceList = new Dictionary<string, string>();

            // One register can land in several dictionaries; for example, a readable and writeable
            // logic register goes into both logic lists. Dictionary.Add throws if two registers
            // with the same name qualify for the same list.
            foreach (var register in registerData)
            {
                if (register.isData == false && register.isReadable)
                {
                    this.logicInputSourceList.Add(register.RegisterName, register.RegisterTooltip);
                }
                if (register.isData == false && register.isWriteable)
                {
                    this.logicOutputSourceList.Add(register.RegisterName, register.RegisterTooltip);
                }
                if (register.isData && register.isReadable)
                {
                    this.dataInputSourceList.Add(register.RegisterName, register.RegisterTooltip);
                }
                if (register.isData && register.isWriteable)
                {
                    this.dataOutputSourceList.Add(register.RegisterName, register.RegisterTooltip);
                }
            }
        }

        /// <summary>
        /// Refreshes an existing library block's property definitions from the current entry
        /// without creating new ones. Each property is found by name and type, and only its option
        /// list and description are assigned.
        /// </summary>
        void UpdatePropertyData(plcEntry entry, SimpleBlock block)
        {
            if (entry.indexList != null)
            {
                foreach (var index in entry.indexList)
                {
                    List<string> text = new List<string>(index.text);
                    // Updates the first property whose name and type match; an id with no matching
                    // property is skipped.
                    foreach (Property property in block.Properties)
                    {
                        if (property.Name == index.id)
                        {
                            if (property is SelectionProperty)
                            {
                                (property as SelectionProperty).DefaultPossibleValues = text;
                                (property as SelectionProperty).Description = index.description;
                                break;
                            }
                        }
                    }
                }
            }

            if (entry.Items2 != null)
            {
                foreach (var element in entry.Items2)
                {
                    if (element is plcDoubleProperty)
                    {
                        plcDoubleProperty p = element as plcDoubleProperty;
                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == p.id)
                            {
                                if (property is RealProperty)
                                {
                                    (property as RealProperty).Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcStringProperty)
                    {
                        plcStringProperty p = element as plcStringProperty;
                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == p.id)
                            {
                                if (property is StringProperty)
                                {
                                    (property as StringProperty).Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcLookUp)
                    {
                        plcLookUp p = element as plcLookUp;
                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == p.id)
                            {
                                if (property is TableProperty)
                                {
                                    (property as TableProperty).Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcInterpolation)
                    {
                        plcInterpolation p = element as plcInterpolation;
                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == p.id)
                            {
                                if (property is InterpolationProperty)
                                {
                                    (property as InterpolationProperty).Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcReadModbus)
                    {
                        plcReadModbus p = element as plcReadModbus;
                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == p.id)
                            {
                                if (property is ReadModbusProperty)
                                {
                                    (property as ReadModbusProperty).Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcWriteModbus)
                    {
                        plcWriteModbus p = element as plcWriteModbus;
                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == p.id)
                            {
                                if (property is WriteModbusProperty)
                                {
                                    (property as WriteModbusProperty).Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    // Items2 elements of any other type, including null, throw here, matching the
                    // rules ExtractPropertyData applied when the block was created.
                    throw new ApplicationException("Unknown property type");
                }
            }

            if (entry.constantDecimalList != null && block.Type == BlockType.Constant)
            {
                foreach (plcIndexedList index in entry.constantDecimalList)
                {
                    var text = new List<string>(index.text);
                    foreach (Property property in block.Properties)
                    {
                        if (property.Name == index.id)
                        {
                            if (property is SelectionProperty)
                            {
                                (property as SelectionProperty).DefaultPossibleValues = text;
                                (property as SelectionProperty).Description = index.description;
                                break;
                            }
                        }
                    }
                }
            }

            // The sign labels are read again, so a change of localised strings reaches the Sign
            // property.
            if (entry.useSign)
            {
                var signTexts = new List<string>();
                signTexts.Add(Strings.signedLabel);
                signTexts.Add(Strings.unsignedLabel);

                foreach (Property property in block.Properties)
                {
                    if (property.Name == "Sign")
                    {
                        if (property is SelectionProperty)
                        {
                            (property as SelectionProperty).DefaultPossibleValues = signTexts;
                            (property as SelectionProperty).Description = Strings.signPropertyDescription;
                            break;
                        }
                    }
                }
            }
            // Source options are rebuilt with addMapping true, which refills the register mapping
            // that UpdateBlockLibrary emptied.
            if (block.Type == BlockType.Input)
            {
                var source = this.UpdatePossibleSources(block, true);
                foreach (Property property in block.Properties)
                {
                    if (property.Name == "Source")
                    {
                        if (property is SelectionProperty)
                        {
                            ((SelectionProperty)property).DefaultPossibleValues = source;
                            (property as SelectionProperty).Description = Strings.plcInputSourceLabel;
                            break;
                        }
                    }
                }
            }

            if (block.Type == BlockType.Output)
            {
                var source = this.UpdatePossibleSources(block, true);
                foreach (Property property in block.Properties)
                {
                    if (property.Name == "Source")
                    {
                        if (property is SelectionProperty)
                        {
                            ((SelectionProperty)property).DefaultPossibleValues = source;
                            (property as SelectionProperty).Description = Strings.plcOutputSourceLabel;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of UpdatePropertyData for a block placed in a diagram. Option lists are set
        /// on the instantiation's PossibleValues, while descriptions are written to its Property
        /// definition.
        /// </summary>
        private void UpdatePLCProgramPropertyData(plcEntry entry, BlockInstantiation block)
        {
            if (entry.indexList != null)
            {
                foreach (var index in entry.indexList)
                {
                    List<string> text = new List<string>(index.text);
                    foreach (PropertyInstantiation property in block.Properties)
                    {
                        if (property.Property.Name == index.id)
                        {
                            // Matching uses the definition's name and the instantiation's runtime
                            // type; only the first match per id is updated.
                            if (property is SelectionPropertyInstantiation)
                            {
                                (property as SelectionPropertyInstantiation).PossibleValues = text;
                                (property as SelectionPropertyInstantiation).Property.Description = index.description;
                                break;
                            }
                        }
                    }
                }
            }

            if (entry.Items2 != null)
            {
                foreach (var element in entry.Items2)
                {
                    if (element is plcDoubleProperty)
                    {
                        plcDoubleProperty p = element as plcDoubleProperty;
                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == p.id)
                            {
                                if (property is RealPropertyInstantiation)
                                {
                                    (property as RealPropertyInstantiation).Property.Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcStringProperty)
                    {
                        plcStringProperty p = element as plcStringProperty;
                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == p.id)
                            {
                                if (property is StringPropertyInstantiation)
                                {
                                    (property as StringPropertyInstantiation).Property.Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcLookUp)
                    {
                        plcLookUp p = element as plcLookUp;
                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == p.id)
                            {
                                if (property is TablePropertyInstantiation)
                                {
                                    (property as TablePropertyInstantiation).Property.Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcInterpolation)
                    {
                        plcInterpolation p = element as plcInterpolation;
                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == p.id)
                            {
                                if (property is InterpolationPropertyInstantiation)
                                {
                                    (property as InterpolationPropertyInstantiation).Property.Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcReadModbus)
                    {
                        plcReadModbus p = element as plcReadModbus;
                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == p.id)
                            {
                                if (property is ReadModbusPropertyInstantiation)
                                {
                                    (property as ReadModbusPropertyInstantiation).Property.Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    if (element is plcWriteModbus)
                    {
                        plcWriteModbus p = element as plcWriteModbus;
                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == p.id)
                            {
                                if (property is WriteModbusPropertyInstantiation)
                                {
                                    (property as WriteModbusPropertyInstantiation).Property.Description = p.description;
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    // Unknown element types throw here as well, which stops UpdateBlockSystemView
                    // partway through the diagram.
                    throw new ApplicationException("Unknown property type");
                }
            }

            if (entry.constantDecimalList != null && block.Block.Type == BlockType.Constant)
            {
                foreach (plcIndexedList index in entry.constantDecimalList)
                {
                    List<string> text = new List<string>(index.text);
                    foreach (PropertyInstantiation property in block.Properties)
                    {
                        if (property.Property.Name == index.id)
                        {
                            if (property is SelectionPropertyInstantiation)
                            {
                                (property as SelectionPropertyInstantiation).PossibleValues = text;
                                (property as SelectionPropertyInstantiation).Property.Description = index.description;
                                break;
                            }
                        }
                    }
                }
            }

            if (entry.useSign)
            {
                var signTexts = new List<string>();
                signTexts.Add(Strings.signedLabel);
                signTexts.Add(Strings.unsignedLabel);

                foreach (PropertyInstantiation property in block.Properties)
                {
                    if (property.Property.Name == "Sign")
                    {
                        if (property is SelectionPropertyInstantiation)
                        {
                            (property as SelectionPropertyInstantiation).PossibleValues = signTexts;
                            (property as SelectionPropertyInstantiation).Property.Description = Strings.signPropertyDescription;
                            break;
                        }
                    }
                }
            }
            // Sources are listed without touching PlcRegisterMapping, because UpdateBlockLibrary
            // has already rebuilt it. The cast expects a SimpleBlock behind every Input or Output
            // instance.
            if (block.Block.Type == BlockType.Input)
            {
                var source = this.UpdatePossibleSources((block.Block as SimpleBlock), false);
                foreach (PropertyInstantiation property in block.Properties)
                {
                    if (property.Property.Name == "Source")
                    {
                        if (property is SelectionPropertyInstantiation)
                        {
                            (property as SelectionPropertyInstantiation).PossibleValues = source;
                            (property as SelectionPropertyInstantiation).Property.Description = Strings.plcInputSourceLabel;
                            break;
                        }
                    }
                }
            }

            if (block.Block.Type == BlockType.Output)
            {
                var source = this.UpdatePossibleSources((block.Block as SimpleBlock), false);
                foreach (PropertyInstantiation property in block.Properties)
                {
                    if (property.Property.Name == "Source")
                    {
                        if (property is SelectionPropertyInstantiation)
                        {
                            (property as SelectionPropertyInstantiation).PossibleValues = source;
                            (property as SelectionPropertyInstantiation).Property.Description = Strings.plcOutputSourceLabel;
                            break;
                        }
                    }
                }
            }
        }
    }
}

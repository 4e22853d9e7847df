/*
 * Connects a drive's PLC definition to the block-diagram editor, the compiler mapping and the
 * simulator. When given a drive, the constructor builds a block library with entry and register
 * mappings from the definition's groups. It also fills register-name-to-tooltip tables and creates
 * the diagram view, wired to the library finder and the tooltip lookup. Each diagram change reruns
 * UpdateCompiler, which maps the diagram into the drive's PLC container, updates validity, memory
 * percentages, error marks and the simulation view, and raises change events. Other members load
 * and save compressed XML program files, read and write security data files, move data to and from
 * the drive under a shared progress indicator, and drive the simulator state. UpdatePLCProgram
 * refreshes names, descriptions and option lists of library and placed blocks from the current
 * definition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using DriveSupport;
using static DriveSupport.NFC;
using Elrivia.Geometry;
using Elrivia.OptiToolsStudio.Resources.Branding_Resources;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio.Resources.StringResources.EnumToString;
using Elrivia.Utilities;

namespace Elrivia.Plc
{
    /// <summary>
    /// One instance per drive; the diagram view, library and mappings are only created when a
    /// non-null drive is passed to the public constructor.
    /// </summary>
    public class PlcDataView
    {
        /// <summary>
        /// Raised by the ShowErrors setter on every assignment, carrying the newly set flag.
        /// </summary>
        public delegate void DisplayErrorStateChangedEventHandler(PlcDataView dataView, bool displayErrors);

        /// <summary>
        /// Carries RAM and flash usage as percentages of the container's limits, raised from
        /// UpdateCompiler only when either figure changes.
        /// </summary>
        public delegate void ProgramMemoryUsageChangedEventHandler(PlcDataView dataView, double ramPercentage, double flashPercentage);

        /// <summary>
        /// Raised only when IsProgramValid actually flips, never on a repeated equal result.
        /// </summary>
        public delegate void ProgramValidStateChangedEventHandler(PlcDataView dataView, bool isValid);

        /// <summary>
        /// The bool argument is the error flag forwarded from the PLC container's
        /// SimulationErrorChanged event by OnSimulationErrorChanged.
        /// </summary>
        public delegate void SimulationErrorStatusChangedEventHandler(PlcDataView dataView, bool index);

        /// <summary>
        /// Raised when IsSimulationRunning flips between running and not running.
        /// </summary>
        public delegate void SimulationStateChangedEventHandler(PlcDataView dataView, bool isRunning);

        /// <summary>
        /// Unlike the running-state event, this one fires on every SimulatorStatus assignment, even
        /// when the status repeats.
        /// </summary>
        public delegate void SimulatorStateChangedEventHandler(PlcDataView dataView, SimulationStatusEnum status);

        /// <summary>
        /// Serial-number suffix for DefaultDataFilename; while empty, no " - SN" part is added. It
        /// is written only through DefaultDataFilename's setter.
        /// </summary>
        private string defaultDataFileName = "";
        /// <summary>
        /// The four dictionaries map register name to register tooltip; CreateIOSourceList rebuilds
        /// them and FindSourceDescription reads them. They stay null when no drive is given.
        /// </summary>
        private Dictionary<string, string> dataInputSourceList;
        private Dictionary<string, string> dataOutputSourceList;
        /// <summary>
        /// Backs ShowErrors and is pushed to the diagram view by UpdateErrorIndications.
        /// </summary>
        private bool displayErrors;
        /// <summary>
        /// Set only at the end of UpdateCompiler from the container mapping's verdict; it gates
        /// EnterSimulation, StartSimulation and PauseSimulation.
        /// </summary>
        private bool isProgramValid;
        private bool isSimulationRunning;

        private Dictionary<string, string> logicInputSourceList;
        private Dictionary<string, string> logicOutputSourceList;
        /// <summary>
        /// Backs SimulatorStatus, changed by the enter, start, pause and stop calls.
        /// </summary>
        private SimulationStatusEnum simulatorStatus;

        /// <summary>
        /// With a null drive only the file name and memory fields are initialised; library,
        /// mappings, tooltip tables and diagram view all stay null.
        /// </summary>
        public PlcDataView(Drive drive)
        {
            PLCDrive = drive;


            // SourceFileName starts empty while DataFileName starts null rather than empty.
            SourceFileName = "";
            DataFileName = null;
            RamPercentageUsed = 0;
            FlashPercentageUsed = 0;

            // may not have a drive object
            if (drive != null)
            {
                // The library must exist before the diagram view because
                // BlockLibrary.FindSimpleBlock is handed to it, and CreateBlockLibrary also
                // creates the two mappings UpdateCompiler needs.
                CreateBlockLibrary();
                // Fills the tooltip tables read through FindSourceDescription, which the diagram
                // view receives below.
                CreateIOSourceList();

                string programName = drive.plcContainer.ProgramName;
                // The view gets the container's program name, the drive id and firmware from the
                // supported definitions, and two lookups: library blocks through the library's
                // finder and source tooltips through FindSourceDescription.
                BlockDiagramSystemView = new BlockDiagramSystemView(programName,
                                                                    drive.GetSupportedPlcDefinitions().driveID,
                                                                    drive.GetSupportedPlcDefinitions()
                                                                        .firmwareVersion, BlockLibrary.FindSimpleBlock,
                                                                    FindSourceDescription);
                // From here on every diagram change reruns the error display and compilation, and
                // simulation errors from the container are forwarded as
                // SimulationErrorStatusChanged.
                BlockDiagramSystemView.Changed += OnBlockSystemChanged;
                drive.plcContainer.SimulationErrorChanged += OnSimulationErrorChanged;
            }
        }

        /// <summary>
        /// The drive's block creation alone (CreateSimpleBlock into the given mappings), without
        /// the block library, whose group icons need WPF.
        /// </summary>
        internal PlcDataView(Drive drive, PlcEntryMapping entryMapping, PlcRegisterMapping registerMapping)
        {
            // BlockLibrary, BlockDiagramSystemView and the tooltip tables stay null here, so only
            // CreateSimpleBlock and members that avoid them can be used on such an instance.
            PLCDrive = drive;
            PlcEntryMapping = entryMapping;
            PlcRegisterMapping = registerMapping;
        }

        /// <summary>
        /// Static, so one progress indicator is shared by every instance; it must be set before any
        /// transfer or erase method runs, since those dereference it directly.
        /// </summary>
        public static IProgressFeedback ProgressIndicator { get; set; }

        public Drive PLCDrive { get; }

        public bool PLCHasPaused { get; set; }

        public bool IsProgramValid
        {
            get { return isProgramValid; }
            private set
            {
                // Raises ProgramValidStateChanged only on a real change, so repeated compiles with
                // the same result stay silent.
                if (value != isProgramValid)
                {
                    isProgramValid = value;
                    if (null != ProgramValidStateChanged)
                    {
                        ProgramValidStateChanged(this, isProgramValid);
                    }
                }
            }
        }

        public bool IsSimulationRunning
        {
            get { return isSimulationRunning; }
            private set
            {
                if (value != isSimulationRunning)
                {
                    isSimulationRunning = value;

                    // Keeps the diagram view's simulation flag in step before listeners are told.
                    BlockDiagramSystemView.IsSimulationRunning = isSimulationRunning;

                    if (null != SimulationStateChanged)
                    {
                        SimulationStateChanged(this, isSimulationRunning);
                    }
                }
            }
        }

        public SimulationStatusEnum SimulatorStatus
        {
            get { return simulatorStatus; }
            private set
            {
                // No change check here: every assignment raises SimulatorStateChanged.
                simulatorStatus = value;

                if (null != SimulatorStateChanged)
                {
                    SimulatorStateChanged(this, simulatorStatus);
                }
            }
        }

        public bool ShowErrors
        {
            get { return displayErrors; }
            set
            {
                // The flag reaches the diagram view before DisplayErrorStateChanged fires, so
                // handlers see the view already updated; the event fires on every set, even if the
                // value is unchanged.
                displayErrors = value;

                UpdateErrorIndications();

                if (null != DisplayErrorStateChanged)
                {
                    DisplayErrorStateChanged(this, displayErrors);
                }
            }
        }


        /// <summary>
        /// Both stay 0 while the program is invalid; UpdateCompiler recomputes them after each
        /// compile.
        /// </summary>
        public double RamPercentageUsed { get; private set; }
        public double FlashPercentageUsed { get; private set; }

        /// <summary>
        /// Null when the public constructor got no drive; most members below assume it is set.
        /// </summary>
        public BlockDiagramSystemView BlockDiagramSystemView { get; }

        /// <summary>
        /// Non-null only after a compile that is both valid and fully connected; reset to null by
        /// any other compile.
        /// </summary>
        public SimulationView SimulationView { get; private set; }

        public BlockLibrary BlockLibrary { get; private set; }

        /// <summary>
        /// Filled by CreateSimpleBlock and UpdateBlockLibrary, while PlcRegisterMapping is filled
        /// by the source lookups; both are passed to every PlcContainerMapping built in
        /// UpdateCompiler.
        /// </summary>
        public PlcEntryMapping PlcEntryMapping { get; private set; }

        public PlcRegisterMapping PlcRegisterMapping { get; private set; }

        public string SourceFileName { get; set; }

        public string DataFileName { get; set; }

        public string DefaultFilename
        {
            get
            {
                // Falls back to the localized default name when the diagram has no name. Example:
                // Name "Pump" with Id "7" gives "Pump - PLC ID 7" plus the program extension; an
                // empty Id gives "Pump" plus the extension.
                string filename = BlockDiagramSystemView.DiagramSystem.Name == ""
                                      ? Strings.plcProgramDefaultFileName
                                      : BlockDiagramSystemView.DiagramSystem.Name;

                if (BlockDiagramSystemView.DiagramSystem.Id == "")
                {
                    return filename + BrandingStrings.plcProgramFileExtension;
                }

                string id = BlockDiagramSystemView.DiagramSystem.Id;
                return filename + " - PLC ID " + id + BrandingStrings.plcProgramFileExtension;
            }
        }

        public string DefaultDataFilename
        {
            get
            {
                // Uses the same base name rule as DefaultFilename, then appends the stored serial
                // suffix. Example: Name "Pump", Id "7", serial "123" gives "Pump - PLC ID 7 - SN
                // 123" plus the data-file extension.
                string filename = BlockDiagramSystemView.DiagramSystem.Name == ""
                                      ? Strings.plcProgramDefaultFileName
                                      : BlockDiagramSystemView.DiagramSystem.Name;

                if (BlockDiagramSystemView.DiagramSystem.Id != "")
                {
                    string id = BlockDiagramSystemView.DiagramSystem.Id;
                    filename += " - PLC ID " + id;
                }

                if (defaultDataFileName != "")
                {
                    filename += " - SN " + defaultDataFileName;
                }

                return filename + BrandingStrings.plcProgramDataFileExtension;
            }
            // The setter stores only the serial suffix; the getter always rebuilds the full name
            // from the current diagram name and id.
            set { defaultDataFileName = value; }
        }


        /// <summary>
        /// Read from the drive's supported definitions on each access rather than cached.
        /// </summary>
        public decimal FirmwareVersion
        {
            get { return PLCDrive.GetSupportedPlcDefinitions().firmwareVersion; }
        }


        public int MinFirmwareVersion
        {
            // The higher of the compiler's minimum and the requested minimum; for example 3 and 5
            // give 5.
            get { return Math.Max(PLCDrive.plcContainer.CompilerMinVersion(), PLCDrive.plcContainer.MinVersionRequested()); } 
        }


        public string DriveType
        {
            get { return PLCDrive.GetSupportedPlcDefinitions().driveID; }
        }

        public event DisplayErrorStateChangedEventHandler DisplayErrorStateChanged;

        public event ProgramValidStateChangedEventHandler ProgramValidStateChanged;

        public event ProgramMemoryUsageChangedEventHandler ProgramMemoryUsageChanged;

        public event SimulationStateChangedEventHandler SimulationStateChanged;

        public event SimulatorStateChangedEventHandler SimulatorStateChanged;

        public event SimulationErrorStatusChangedEventHandler SimulationErrorStatusChanged;


        /// <summary>
        /// Delegates the name-to-code lookup to the drive's support object.
        /// </summary>
        public int GetDriveCode(string name)
        {
            return this.PLCDrive.DriveSupport.GetDriveCodeBasedOnName(name);
        }

        public void NewProgram()
        {
            // Starts a blank diagram for the current drive id and firmware, then re-applies the
            // error display and recompiles so validity, memory figures and simulation view match
            // the empty program.
            BlockDiagramSystemView.New(PLCDrive.GetSupportedPlcDefinitions().driveID, PLCDrive.GetSupportedPlcDefinitions().firmwareVersion);
            UpdateErrorIndications();
            UpdateCompiler();
        }

        public void UpdatePLCProgram()
        {
            // No-op without a drive, since the public constructor then built no library or
            // mappings to refresh.
            if (PLCDrive == null)
            {
                return;
            }

            // Order matters: UpdateBlockLibrary empties and refills both mappings,
            // CreateIOSourceList rebuilds the tooltip tables, and only then are placed block
            // instances refreshed from the same definition.
            UpdateBlockLibrary();
            CreateIOSourceList();
            UpdateBlockSystemView();
        }


        /// <summary>
        /// Reads only the header fields of a program file without touching the current diagram. The
        /// file is decompressed and deserialized as StorableBlockSystem; any failure is rethrown as
        /// PlcFileLoadException carrying only the original message.
        /// </summary>
        public void GetProgramDetails(string fileName, out decimal firmwareVersion, out string driveType, out string badgeName)
        {
            Stream fileStream = null;

            StorableBlockSystem storableBlockSystem;
            try
            {
                fileStream = CompressionUtils.Decompress(new FileStream(fileName, FileMode.Open));

                var serializer = new XmlSerializer(typeof(StorableBlockSystem));
                storableBlockSystem = (StorableBlockSystem)serializer.Deserialize(fileStream);
            }
            catch (Exception ex)
            {
                throw new PlcFileLoadException(ex.Message);
            }
            finally
            {
                // Null when opening or decompressing failed, in which case there is nothing to
                // close.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            // The outputs are assigned after the finally block, so they are reached only on a
            // successful read.
            firmwareVersion = storableBlockSystem.FirmwareVersion;
            driveType = storableBlockSystem.DriveType;
            badgeName = storableBlockSystem.PLCBadgeName;
        }


        /// <summary>
        /// Writes a security data file through PlcProgramFileManager. Any exception inside is
        /// caught and dropped, so the method returns normally whether or not the file was written.
        /// </summary>
        public void SaveDataFile(string fileName, string serialNumber, string driveType, int firmware, int lockFlag, byte[] code, string expireDate, int invalidFlag)
        {

            try
            {
                
                PlcProgramFileManager programFileManager = new PlcProgramFileManager();
                // With no code given, the container's own code is prepared through V11CEPM and
                // V7LKCTPM, the latter taking lockFlag as a bool where any non-zero value is true,
                // and BG3CECE is written; otherwise the given bytes are written as they are.
                if (code == null)
                {
                    PLCDrive.plcContainer.V11CEPM();
                    PLCDrive.plcContainer.V7LKCTPM(lockFlag != 0);
                    programFileManager.WriteSecurityPlcProgram(PLCDrive.plcContainer.BG3CECE, fileName, serialNumber, driveType, firmware, lockFlag, expireDate, invalidFlag);
                }
                else
                    programFileManager.WriteSecurityPlcProgram(code, fileName, serialNumber, driveType, firmware, lockFlag, expireDate, invalidFlag);


            }
            catch (Exception )
            {
            }
        }

        public byte[] LoadDataFile(string fileName, out string serialNumber, out string driveType, out int firmwareVersion, out int lockFlag, out string expireDate, out int invalidLicense)
        {
            // Outputs are preset to empty strings, zeros and a null drive type so they hold
            // defined values if the read throws; the exception is then dropped and null is
            // returned.
            byte[] code = null;
            serialNumber = "";
            firmwareVersion = 0;
            driveType = null;
            lockFlag = 0;
            expireDate = "";
            invalidLicense = 0;
            try
            {
                PlcProgramFileManager programFileManager = new PlcProgramFileManager();
                code = programFileManager.ReadSecurityPlcProgram(fileName, out serialNumber, out driveType, out firmwareVersion, out lockFlag, out expireDate, out invalidLicense);

            }
            catch (Exception )
            {

            }

            return code;
        }



        /// <summary>
        /// Returns false without a set COM port, when B0GTSLNRFDE reports false, or when it throws;
        /// the outputs are preset so they are defined on every path.
        /// </summary>
        public bool ReadDriveInformation(int address, out string serialNumber, out int firmwareVersion, out string driveType)
        {
            serialNumber = "";
            firmwareVersion = 0;
            driveType = "";
            if (!PLCDrive.DriveSupport.IsCOMportSet)
            {
                return false;
            }
            try
            {


                if (!PLCDrive.B0GTSLNRFDE(address, out serialNumber, out firmwareVersion, out driveType))
                {

                    return false;
                }


            }
            catch (Exception )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the current diagram from a program file; read or parse failures become
        /// PlcFileLoadException.
        /// </summary>
        public void LoadProgram(string fileName)
        {
            Stream fileStream = null;
            BlockDiagramSystem blockDiagramSystem;
            try
            {
                fileStream = CompressionUtils.Decompress(new FileStream(fileName, FileMode.Open));

                var serializer = new XmlSerializer(typeof(StorableBlockSystem));
                // Blocks are resolved through BlockLibrary.FindSimpleBlock while the system is
                // created, so the library must already exist.
                blockDiagramSystem = ((StorableBlockSystem)serializer.Deserialize(fileStream)).Create(BlockLibrary.FindSimpleBlock);
            }
            catch (Exception ex)
            {
                throw new PlcFileLoadException(ex.Message);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            // Loading happens only after parsing succeeded and the stream was closed, so a bad
            // file leaves the current diagram unchanged; afterwards the error display and compile
            // pass are rerun.
            BlockDiagramSystemView.Load(blockDiagramSystem);
            UpdateErrorIndications();
            UpdateCompiler();
        }


        public void SaveProgram(string fileName, decimal newfirmware)
        {
            XmlWriter fileWriter = null;

            try
            {
                var storableBlockSystem = new StorableBlockSystem();
                // Writes newfirmware into the live diagram system before storing, so the version
                // stays changed in memory even if the save later fails.
                BlockDiagramSystemView.DiagramSystem.FirmwareVersion = newfirmware;
                storableBlockSystem.Store(BlockDiagramSystemView.DiagramSystem);

                var memoryStream = new MemoryStream();
                // Produces indented UTF-8 XML with an XML declaration.
                var settings = new XmlWriterSettings
                                   {
                                       Indent = true,
                                       Encoding = System.Text.Encoding.UTF8,
                                       ConformanceLevel = ConformanceLevel.Document,
                                       OmitXmlDeclaration = false
                                   };

                fileWriter = XmlWriter.Create(memoryStream, settings);

                var serializer = new XmlSerializer(typeof(StorableBlockSystem));


                serializer.Serialize(fileWriter, storableBlockSystem);


                // Rewinds the memory stream and copies its whole content into a byte array for
                // compression.
                memoryStream.Seek(0, SeekOrigin.Begin);
                var uncompressedPayload = new byte[memoryStream.Length];

                memoryStream.Read(uncompressedPayload, 0, uncompressedPayload.Length);


                byte[] compressedPayload = CompressionUtils.Compress(uncompressedPayload);


                // FileMode.Create overwrites an existing file of the same name.
                var stream = new FileStream(fileName, FileMode.Create);

                stream.Write(compressedPayload, 0, compressedPayload.Length);
                stream.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including file write errors, surfaces as PlcFileSaveException
                // carrying only the message.
                throw new PlcFileSaveException(ex.Message);
            }
            finally
            {
                if (fileWriter != null)
                {
                    fileWriter.Close();
                }
            }



           // Reached only when no exception escaped, so the modified flag is cleared only after a
           // completed write.
           BlockDiagramSystemView.IsModified = false;
        }


        public bool ReadDataFromDrive(int address, out byte[] code)
        {
            // This 2048-byte buffer is what the caller receives when the COM port is not set;
            // otherwise B1REPCFMDR's output replaces it. Exceptions are swallowed and reported as
            // false.
            code = new byte[2048];
            if (!PLCDrive.DriveSupport.IsCOMportSet)
            {
                return false;
            }
            try
            {
                // Each drive operation clears the shared progress message and enables the
                // indicator for the duration of the call, then disables it when the call returns.
                ProgressIndicator.Message = "";
                ProgressIndicator.IsEnabled = true;

                if (!PLCDrive.B1REPCFMDR(ProgressIndicator, address, out code))
                {
                    ProgressIndicator.IsEnabled = false;
                    return false;
                }

                ProgressIndicator.IsEnabled = false;
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }


        /// <summary>
        /// Silently does nothing when no COM port is set; otherwise hands the protect flag,
        /// address, payload and isDataFile flag to B1WEPC2DE.
        /// </summary>
        public void WriteDataToDrive(int address, bool protect, byte[] compileResult, bool isDataFile)
        {
            if (!PLCDrive.DriveSupport.IsCOMportSet)
            {
                return;
            }

            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;

            PLCDrive.B1WEPC2DE(ProgressIndicator, protect, address, compileResult, isDataFile);
            ProgressIndicator.IsEnabled = false;
        }


        /// <summary>
        /// Same guard and progress handling as WriteDataToDrive, with B1WEPCTOIK taking only the
        /// protect flag.
        /// </summary>
        public void WriteDataToOptiStick(bool protect)
        {
            if (!PLCDrive.DriveSupport.IsCOMportSet)
            {
                return;
            }

            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;

            PLCDrive.B1WEPCTOIK(ProgressIndicator, protect);
            ProgressIndicator.IsEnabled = false;
        }

        /// <summary>
        /// Same guard and progress handling, but the transfer result is shown to the user before
        /// the indicator is disabled.
        /// </summary>
        public void WriteDataToNFC(bool protect)
        {
            if (!PLCDrive.DriveSupport.IsCOMportSet)
            {
                return;
            }

            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;

            // Only NfcErrors.None counts as success. Every other code is turned into text and
            // shown as an error.
            NfcErrors result = PLCDrive.B1WEPCTOIKBC(ProgressIndicator, protect);

            if (result == NfcErrors.None)
            {
                // Success uses the localized message key with the formatted optiStickName
                // inserted.
                Notification.ShowMessage("OptistickPlcTransferSuccessMsgBox", Notification.NotificationIcons.Information,
                                    Notification.GetFormattedString("optiStickName"));
            }
            else
            {
                Notification.ShowDirectMessage(NfcErrorToString.ParseErrorCode(result),
                                               Notification.NotificationIcons.Error);
            }

            ProgressIndicator.IsEnabled = false;
        }


        /// <summary>
        /// Guarded by the COM port check like the other transfers; passes the address to B3EEPIDE.
        /// </summary>
        public void EraseDataInDrive(int address)
        {
            if (!PLCDrive.DriveSupport.IsCOMportSet)
            {
                return;
            }

            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;

            PLCDrive.B3EEPIDE(ProgressIndicator, address);
            ProgressIndicator.IsEnabled = false;
        }


        /// <summary>
        /// Same pattern again, calling B1EEPLOTK with only the progress indicator.
        /// </summary>
        public void EraseDataInOptiStick()
        {
            if (!PLCDrive.DriveSupport.IsCOMportSet)
            {
                return;
            }

            ProgressIndicator.Message = "";
            ProgressIndicator.IsEnabled = true;

            PLCDrive.B1EEPLOTK(ProgressIndicator);
            ProgressIndicator.IsEnabled = false;
        }

        /// <summary>
        /// Only for a valid program: Simulate(false) enters simulation in Paused status, marks it
        /// running and clears the container's error flag. Status is set before IsSimulationRunning,
        /// so SimulatorStateChanged fires before SimulationStateChanged.
        /// </summary>
        public void EnterSimulation()
        {
            if (IsProgramValid)
            {
                PLCDrive.plcContainer.Simulate(false);
                SimulatorStatus = SimulationStatusEnum.Paused;
                IsSimulationRunning = true;
                PLCDrive.plcContainer.HasError = false;
            }
        }

        /// <summary>
        /// Like EnterSimulation but calls Simulate(true) and reports Running; also ignored for an
        /// invalid program.
        /// </summary>
        public void StartSimulation()
        {
            if (IsProgramValid)
            {
                PLCDrive.plcContainer.Simulate(true);
                SimulatorStatus = SimulationStatusEnum.Running;
                IsSimulationRunning = true;
                PLCDrive.plcContainer.HasError = false;
            }
        }

        /// <summary>
        /// Pauses only for a valid program; IsSimulationRunning stays true.
        /// </summary>
        public void PauseSimulation()
        {
            if (IsProgramValid)
            {
                PLCDrive.plcContainer.PauseSimulation();
                SimulatorStatus = SimulationStatusEnum.Paused;
            }
        }

        /// <summary>
        /// No validity check here; it sets Stopped but leaves IsSimulationRunning unchanged, which
        /// only ExitSimulation clears.
        /// </summary>
        public void StopSimulation()
        {
            PLCDrive.plcContainer.StopSimulation();
            SimulatorStatus = SimulationStatusEnum.Stopped;
        }

        /// <summary>
        /// Clears IsSimulationRunning without touching SimulatorStatus, so the last status stays as
        /// it was.
        /// </summary>
        public void ExitSimulation()
        {
            PLCDrive.plcContainer.ExitSimulation();
            IsSimulationRunning = false;
        }


        /// <summary>
        /// Handed to the diagram view as its tooltip lookup. Picks one of the four tables by
        /// direction and signal type and returns the register's tooltip, or an empty string when
        /// the name is not in that table. Example: Input with Data looks only in
        /// dataInputSourceList.
        /// </summary>
        private string FindSourceDescription(SignalDirection direction, SignalType type, string source)
        {
            if (direction == SignalDirection.Input)
            {
                if (type == SignalType.Data)
                {
                    if (dataInputSourceList.ContainsKey(source))
                    {
                        return dataInputSourceList[source];
                    }
                }
                else
                {
                    if (logicInputSourceList.ContainsKey(source))
                    {
                        return logicInputSourceList[source];
                    }
                }
            }
            else
            {
                if (type == SignalType.Data)
                {
                    if (dataOutputSourceList.ContainsKey(source))
                    {
                        return dataOutputSourceList[source];
                    }
                }
                else
                {
                    if (logicOutputSourceList.ContainsKey(source))
                    {
                        return logicOutputSourceList[source];
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Handler for the diagram view's Changed event; the error display is refreshed before
        /// recompiling.
        /// </summary>
        private void OnBlockSystemChanged()
        {
            UpdateErrorIndications();
            UpdateCompiler();
        }


        /// <summary>
        /// Relays the container's error flag to this class's own listeners, if any.
        /// </summary>
        private void OnSimulationErrorChanged(bool error)
        {
            if (null != SimulationErrorStatusChanged)
            {
                SimulationErrorStatusChanged(this, error);
            }
        }


        /// <summary>
        /// Mirrors ShowErrors onto the diagram view.
        /// </summary>
        private void UpdateErrorIndications()
        {
            BlockDiagramSystemView.ShowErrors = ShowErrors;
        }

        /// <summary>
        /// Public entry that reruns the full compile pass, including memory figures and validity
        /// events.
        /// </summary>
        public void UpdateComilerAfterLanguageChange()
        {
            UpdateCompiler();
        }

        private void UpdateCompiler()
        {
            // Compiles into the drive's PLC container through a fresh PlcContainerMapping that
            // shares this view's entry and register mappings; simulation view, error marks, memory
            // figures and validity are then updated in that order.
            var mappableSystem = new MappableBlockSystem(BlockDiagramSystemView.DiagramSystem);

            var plcContainerMapping = new PlcContainerMapping(PLCDrive.plcContainer, PlcEntryMapping, PlcRegisterMapping);
            plcContainerMapping.Map(mappableSystem);

            // A simulation view needs both a valid mapping and a fully connected diagram;
            // otherwise it is dropped and offending blocks are flagged on the view.
            if (plcContainerMapping.IsProgramValid && mappableSystem.IsFullyConnected)
            {
                SimulationView = new SimulationView(PLCDrive.plcContainer);
                BlockDiagramSystemView.ClearCompilationErrors();
            }
            else
            {
                SimulationView = null;

                // work out which blocks and which nets are causing us difficulties
                List<Net> invalidNets;
                List<BlockInstantiation> invalidBlocks;
                // The blocks found here are passed to the view as compilation errors.
                CheckForMultipleOutputBlocksOnNets(mappableSystem, out invalidNets, out invalidBlocks);

                BlockDiagramSystemView.NotifyCompilationErrors(invalidBlocks);
            }

            double oldRamPercentageUsed = RamPercentageUsed;
            double oldFlashPercentageUsed = FlashPercentageUsed;

            // Memory figures depend only on mapping validity, not on full connection, so a valid
            // but unconnected program still reports usage.
            if (plcContainerMapping.IsProgramValid)
            {
                int maxEPFsize;
                int maxEEOTsize;
                int maxCPMsize;
                int cpmoffset;
                PLCDrive.plcContainer.MemoryUsage(out maxEPFsize, out maxEEOTsize, out maxCPMsize, out cpmoffset);

                // RAM is cpmoffset over maxCPMsize and flash is maxEEOTsize over maxEPFsize, both
                // times 100. Example: cpmoffset 512 of maxCPMsize 2048 gives 25; maxEEOTsize 300
                // of maxEPFsize 1200 gives 25. A zero maximum gives infinity or NaN under double
                // division rather than an exception.
                RamPercentageUsed = (double)cpmoffset / (double)maxCPMsize * 100;
                FlashPercentageUsed = (double)maxEEOTsize / (double)maxEPFsize * 100;
            }
            else
            {
                RamPercentageUsed = 0;
                FlashPercentageUsed = 0;
            }


            // The event fires only if either figure moved since before this compile, and it sends
            // the new values.
            if (oldRamPercentageUsed != RamPercentageUsed || oldFlashPercentageUsed != FlashPercentageUsed)
            {
                oldRamPercentageUsed = RamPercentageUsed;
                oldFlashPercentageUsed = FlashPercentageUsed;

                if (null != ProgramMemoryUsageChanged)
                {
                    ProgramMemoryUsageChanged(this, oldRamPercentageUsed, oldFlashPercentageUsed);
                }
            }


            // Set last, so ProgramValidStateChanged handlers see SimulationView and memory figures
            // already updated; it reflects mapping validity only, so it can be true while
            // SimulationView is null.
            IsProgramValid = plcContainerMapping.IsProgramValid;
        }


        /// <summary>
        /// Flags every net whose input connection points include more than one Output-type block.
        /// Example: a net with two Output blocks and one Function block adds that net's underlying
        /// nets and both Output blocks; a net with a single Output block adds nothing. Both lists
        /// start empty and come back empty when no net qualifies.
        /// </summary>
        private void CheckForMultipleOutputBlocksOnNets(MappableBlockSystem mappableBlockSystem, out List<Net> invalidNets,
                                                        out List<BlockInstantiation> invalidBlocks)
        {
            invalidNets = new List<Net>();
            invalidBlocks = new List<BlockInstantiation>();

            foreach (MappableNet net in mappableBlockSystem.Nets)
            {
                // Counts only points whose block type is Output; other block types on the same net
                // never count.
                int outputCount = net.InputConnectionPoints.Count(
                    connectionPoint => connectionPoint.Block.Type == BlockType.Output);

                if (outputCount > 1)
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
        /// Builds one library group per definition group in definition order, plus fresh entry and
        /// register mappings that fill as blocks are created. UpdateBlockLibrary relies on this
        /// group order matching the definition.
        /// </summary>
        private void CreateBlockLibrary()
        {
            BlockLibrary = new BlockLibrary();
            PlcEntryMapping = new PlcEntryMapping();
            PlcRegisterMapping = new PlcRegisterMapping();

            foreach (plcGroup plcGroup in PLCDrive.plcContainer.currentPlcDef.group)
            {
                string groupName = plcGroup.caption;

                // Decodes the group icon from its bytes; OnLoad caching reads the image fully at
                // EndInit.
                var stream = new MemoryStream(plcGroup.icon);
                var iconImage = new System.Windows.Media.Imaging.BitmapImage();
                iconImage.BeginInit();
                iconImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                iconImage.StreamSource = stream;
                iconImage.EndInit();

                var blockLibraryGroup = new BlockLibraryGroup(groupName, iconImage);
                BlockLibrary.Groups.Add(blockLibraryGroup);

                foreach (plcEntry entry in plcGroup.entry)
                {
                    // Function, constant/input, data input and link entries become simple blocks;
                    // composite entries become composite templates; subroutine connectors become
                    // internal connector entries. Any other type throws and aborts the whole
                    // library build.
                    switch (entry.type)
                    {
                        case plcEntryType.FunctionBlock:
                        case plcEntryType.ConstantInput:
                        case plcEntryType.DataInput:
                        case plcEntryType.LinkFrom:
                        case plcEntryType.LinkTo:
                            blockLibraryGroup.Entries.Add(new SimpleBlockLibraryEntry(CreateSimpleBlock(entry)));
                            break;
                        case plcEntryType.CompositeBlock:
                            CreateCompositeBlock(entry, blockLibraryGroup);
                            break;
                        case plcEntryType.LogicSubroutineOut:
                        case plcEntryType.LogicSubroutineIn:
                            CreateInternalConnector(entry, blockLibraryGroup);
                            break;
                        default:
                            throw new ApplicationException("Unrecognised block type");
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the existing library in place from the current definition. Both mappings are
        /// emptied first and rebuilt only for simple entries found again in the definition.
        /// </summary>
        private void UpdateBlockLibrary()
        {
            PlcRegisterMapping.EmptyMapping();
            PlcEntryMapping.EmptyMapping();

            for (int i = 0; i < BlockLibrary.Groups.Count; i++)
            {
                // Group names are copied by index, which requires the definition to list at least
                // as many groups as the library, in the same order.
                BlockLibrary.Groups[i].Name = PLCDrive.plcContainer.currentPlcDef.group[i].caption;
            }

            // For each library entry the definition is searched group by group; the first entry
            // with a matching id is applied and breakOut ends the search. Internal connector
            // entries match neither cast and are left unchanged.
            foreach (BlockLibraryEntry part in BlockLibrary.Groups.SelectMany(blg => blg.Entries))
            {
                foreach (plcGroup plcGroup in PLCDrive.plcContainer.currentPlcDef.group)
                {
                    bool breakOut = false;

                    foreach (plcEntry entry in plcGroup.entry)
                    {
                        var simpleBlockLibraryEntry = part as SimpleBlockLibraryEntry;
                        if (simpleBlockLibraryEntry != null)
                        {
                            // inner loop for updates of functions blocks
                            if (entry.id != simpleBlockLibraryEntry.Block.Id)
                            {
                                continue;
                            }
                            if (simpleBlockLibraryEntry.Block.Name != entry.name)
                            {
                                simpleBlockLibraryEntry.Block.Name = entry.name;
                            }
                            if (simpleBlockLibraryEntry.Block.Description != entry.caption)
                            {
                                simpleBlockLibraryEntry.Block.Description = entry.caption;
                            }

                            // Refreshes option lists and descriptions and, for Input and Output
                            // blocks, re-adds register mappings; then the entry mapping is
                            // restored.
                            UpdatePropertyData(entry, simpleBlockLibraryEntry.Block);

                            PlcEntryMapping.AddMapping(simpleBlockLibraryEntry.Block, entry);

                            breakOut = true;
                            break;
                        }

                        var compositeLibraryEntry = part as CompositeBlockLibraryEntry;
                        if (compositeLibraryEntry != null)
                        {
                            if (entry.id != compositeLibraryEntry.TemplateBlock.ID)
                            {
                                continue;
                            }
                            // inner loop for updates of subroutine blocks
                            compositeLibraryEntry.TemplateBlock.Name = entry.name;
                            compositeLibraryEntry.TemplateBlock.Description = entry.caption;
                            breakOut = true;
                            break;
                        }

                        // connector blocks are not updated
                    }
                    if (breakOut)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks every placed block in every diagram and refreshes its property instances from the
        /// first definition entry whose id equals the instance's block id; blocks with no matching
        /// id keep their current data.
        /// </summary>
        private void UpdateBlockSystemView()
        {
            // find all the blocks that exist in the diagram system view
            // and update it accordingly
            foreach (BlockDiagramView diagram in BlockDiagramSystemView.Diagrams)
            {
                foreach (BlockView blockView in diagram.BlockViews)
                {
                    foreach (plcGroup plcGroup in PLCDrive.plcContainer.currentPlcDef.group)
                    {
                        bool breakOut = false;

                        foreach (plcEntry entry in plcGroup.entry)
                        {
                            // inner loop for updates of functions blocks
                            if (entry.id != blockView.Block.Block.ID)
                            {
                                continue;
                            }

                            // update the values of the block view property instances based on the block view
                            UpdatePLCProgramPropertyData(entry, blockView.Block);
                            breakOut = true;
                            break;
                        }
                        if (breakOut)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a library block from a definition entry and records it in PlcEntryMapping.
        /// </summary>
        internal SimpleBlock CreateSimpleBlock(plcEntry entry)
        {
            BlockType type;

            switch (entry.type)
            {
                case plcEntryType.FunctionBlock:
                    type = BlockType.Function;
                    break;
                case plcEntryType.ConstantInput:
                    // Entry id 251 becomes a Constant block and every other ConstantInput entry
                    // becomes an Input block; a DataInput entry becomes an Output block.
                    type = entry.id == 251 ? BlockType.Constant : BlockType.Input;
                    break;
                case plcEntryType.DataInput:
                    type = BlockType.Output;
                    break;
                case plcEntryType.LinkFrom:
                    type = BlockType.LinkFrom;
                    break;
                case plcEntryType.LinkTo:
                    type = BlockType.LinkTo;
                    break;
                default:
                    throw new ApplicationException("Unknown block type");
            }

            var simpleBlock = new SimpleBlock(entry.name, entry.id, type)
                                  {
                                      Description = entry.caption,
                                      HelpInfo = entry.helpInfo
                                  };


            // Connectors are extracted before properties because the Input and Output source
            // lookups read the block's first connector and throw if there is none.
            ExtractSymbolData(entry, simpleBlock);
            ExtractConnectors(entry, simpleBlock);
            ExtractPropertyData(entry, simpleBlock);

            // Recorded after extraction, so a throwing entry leaves no mapping behind.
            PlcEntryMapping.AddMapping(simpleBlock, entry);
            return simpleBlock;
        }

        /// <summary>
        /// Only the entry name is used; the composite is not added to PlcEntryMapping.
        /// </summary>
        private void CreateCompositeBlock(plcEntry entry, BlockLibraryGroup blockLibraryGroup)
        {
            var subroutineCompositeBlock = new CompositeBlock(entry.name);

            blockLibraryGroup.Entries.Add(new CompositeBlockLibraryEntry(subroutineCompositeBlock));
        }

        /// <summary>
        /// Uses a temporary function block with id -1 only to reuse ExtractConnectors; the block
        /// itself is not kept or mapped.
        /// </summary>
        private void CreateInternalConnector(plcEntry entry, BlockLibraryGroup blockLibraryGroup)
        {
            var simpleBlock = new SimpleBlock(entry.name, -1, BlockType.Function);
            ExtractConnectors(entry, simpleBlock);

            // The library entry takes the direction and type of the first connector; an entry with
            // no connectors adds nothing to the group.
            if (simpleBlock.Connectors.Count > 0)
            {
                var entry2 = new InternalConnectorLibraryEntry(simpleBlock.Connectors[0].Direction,
                                                               simpleBlock.Connectors[0].Type);
                blockLibraryGroup.Entries.Add(entry2);
            }
        }

        /// <summary>
        /// Appends connectors in a fixed order: the enable input if the entry has one, then Items
        /// as inputs, then Items1 as outputs. Items may hold fixed pins or dynamic pin blocks with
        /// min, max and default counts; anything else throws.
        /// </summary>
        private void ExtractConnectors(plcEntry entry, SimpleBlock block)
        {
            // When present, the enable input is added first and therefore sits at index 0 of
            // Connectors.
            if (entry.InputEnablePin)
            {
                var enableInput = new Connector("", SignalDirection.Input, SignalType.Logic) { IsEnableInput = true };
                block.Connectors.Add(enableInput);
                block.HasEnableInput = true;
            }


            if (entry.Items != null)
            {
                foreach (object inputPin in entry.Items)
                {
                    var plcpin = inputPin as plcPin;
                    if (plcpin != null)
                    {
                        var type = plcpin.type == plcPinType.Data ? SignalType.Data : SignalType.Logic;
                        var connector = new Connector(plcpin.label, SignalDirection.Input, type);
                        block.Connectors.Add(connector);
                        continue;
                    }

                    var dynamicPinBlock = inputPin as plcDynamicPinBlock;
                    if (dynamicPinBlock != null)
                    {
                        var type = dynamicPinBlock.type == plcPinType.Data ? SignalType.Data : SignalType.Logic;
                        var connector = new Connector(dynamicPinBlock.label, SignalDirection.Input, type,
                                                      dynamicPinBlock.minNumPins, dynamicPinBlock.maxNumPins,
                                                      dynamicPinBlock.defaultNumPins);
                        block.Connectors.Add(connector);
                        continue;
                    }

                    throw new ApplicationException("Unknown pin type");
                }
            }

            if (entry.Items1 != null)
            {
                foreach (object outputPin in entry.Items1)
                {
                    var plcpin = outputPin as plcPin;
                    if (plcpin != null)
                    {
                        var type = plcpin.type == plcPinType.Data ? SignalType.Data : SignalType.Logic;
                        var connector = new Connector(plcpin.label, SignalDirection.Output, type);
                        // Only outputs of Function blocks may be marked intentionally unconnected;
                        // outputs of other block types never get this flag.
                        if (block.Type == BlockType.Function)
                        {
                            connector.CanMarkIntentionallyUnconnected = true;
                        }
                        block.Connectors.Add(connector);
                        continue;
                    }

                    var dynamicPinBlock = outputPin as plcDynamicPinBlock;
                    if (dynamicPinBlock != null)
                    {
                        var type = dynamicPinBlock.type == plcPinType.Data ? SignalType.Data : SignalType.Logic;
                        var connector = new Connector(dynamicPinBlock.label, SignalDirection.Output, type,
                                                      dynamicPinBlock.minNumPins, dynamicPinBlock.maxNumPins,
                                                      dynamicPinBlock.defaultNumPins);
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
        }


        private void ExtractSymbolData(plcEntry entry, SimpleBlock block)
        {
            // Symbol is always replaced with a new geometry; lines, circles and labels are copied
            // in order and an unknown item throws.
            block.Symbol = new SymbolGeometry();

            if (entry.Symbol != null)
            {
                foreach (object symbolValue in entry.Symbol)
                {
                    var plcline = symbolValue as plcLine;
                    if (plcline != null)
                    {
                        var line = new LineGeometry
                                       {
                                           StartX = plcline.X1,
                                           StartY = plcline.Y1,
                                           EndX = plcline.X2,
                                           EndY = plcline.Y2
                                       };
                        // Parses the style text as a LineGeometry.LineStyle member name, taking
                        // the type from the default Style value; text that matches no member makes
                        // Enum.Parse throw.
                        line.Style = (LineGeometry.LineStyle)Enum.Parse(line.Style.GetType(), plcline.Style);
                        block.Symbol.Lines.Add(line);

                        continue;
                    }

                    var plccircle = symbolValue as plcCircle;
                    if (plccircle != null)
                    {
                        var circle = new CircleGeometry
                                         {
                                             CentreX = plccircle.X,
                                             CentreY = plccircle.Y,
                                             Radius = plccircle.Radius
                                         };
                        block.Symbol.Circles.Add(circle);

                        continue;
                    }

                    var plclabel = symbolValue as plcLabel;
                    if (plclabel != null)
                    {
                        var label = new LabelGeometry
                                        {
                                            CentreX = plclabel.X,
                                            CentreY = plclabel.Y,
                                            FontSize = plclabel.FontSize,
                                            Text = plclabel.Text
                                        };
                        // Keeps the label's default Property when the definition gives none.
                        if (plclabel.Property != null)
                        {
                            label.Property = plclabel.Property;
                        }
                        block.Symbol.Labels.Add(label);

                        continue;
                    }

                    throw new ApplicationException("Unknown symbol entry type");
                }
            }


            // A separate flipped geometry is built only when defined; otherwise the same Symbol
            // object is shared, so a change to one shows in the other.
            if (entry.FlippedSymbol != null)
            {
                block.FlippedSymbol = new SymbolGeometry();

                foreach (object symbolValue in entry.FlippedSymbol)
                {
                    var plcline = symbolValue as plcLine;
                    if (plcline != null)
                    {
                        var line = new LineGeometry
                                       {
                                           StartX = plcline.X1,
                                           StartY = plcline.Y1,
                                           EndX = plcline.X2,
                                           EndY = plcline.Y2
                                       };
                        line.Style = (LineGeometry.LineStyle)Enum.Parse(line.Style.GetType(), plcline.Style);
                        block.FlippedSymbol.Lines.Add(line);

                        continue;
                    }

                    var plccircle = symbolValue as plcCircle;
                    if (plccircle != null)
                    {
                        var circle = new CircleGeometry
                                         {
                                             CentreX = plccircle.X,
                                             CentreY = plccircle.Y,
                                             Radius = plccircle.Radius
                                         };
                        block.FlippedSymbol.Circles.Add(circle);

                        continue;
                    }

                    var plclabel = symbolValue as plcLabel;
                    if (plclabel != null)
                    {
                        var label = new LabelGeometry
                                        {
                                            CentreX = plclabel.X,
                                            CentreY = plclabel.Y,
                                            FontSize = plclabel.FontSize,
                                            Text = plclabel.Text
                                        };
                        if (plclabel.Property != null)
                        {
                            label.Property = plclabel.Property;
                        }
                        block.FlippedSymbol.Labels.Add(label);

                        continue;
                    }

                    throw new ApplicationException("Unknown symbol entry type");
                }
            }
            else
            {
                block.FlippedSymbol = block.Symbol;
            }
        }


        /// <summary>
        /// Adds properties in a fixed order: index-list selections, typed properties from Items2,
        /// constant decimal selections for Constant blocks, Sign when useSign is set, Source for
        /// Input and Output blocks, Label for link blocks. UpdatePropertyData later finds them
        /// again by name and type.
        /// </summary>
        private void ExtractPropertyData(plcEntry entry, SimpleBlock block)
        {
            if (entry.indexList != null)
            {
                foreach (plcIndexedList plcIndexedList in entry.indexList)
                {
                    var possibleValues = new List<string>(plcIndexedList.text);

                    // The first option becomes the default; an empty option list gives an empty
                    // default.
                    string defaultValue = possibleValues.Count > 0 ? possibleValues[0] : "";

                    var property = new SelectionProperty(plcIndexedList.id, defaultValue, possibleValues)
                                       {
                                           Description = plcIndexedList.description
                                       };
                    block.Properties.Add(property);
                }
            }

            if (entry.Items2 != null)
            {
                foreach (object plcProperty in entry.Items2)
                {
                    var plcdoubleProperty = plcProperty as plcDoubleProperty;
                    if (plcdoubleProperty != null)
                    {
                        var property = new RealProperty(plcdoubleProperty.id, plcdoubleProperty.@default)
                                           {
                                               Description = plcdoubleProperty.description,
                                               HasMinRange = plcdoubleProperty.minSpecified,
                                               HasMaxRange = plcdoubleProperty.maxSpecified,
                                               MinRange = plcdoubleProperty.min,
                                               MaxRange = plcdoubleProperty.max,
                                               DecimalPlace = plcdoubleProperty.decimalPlaces
                                           };

                        // The decimal-place limit is the number of constant decimal lists, not
                        // their contents; for example three lists give 3.
                        if (entry.constantDecimalList != null)
                        {
                            property.MaxDecimalPlaces = entry.constantDecimalList.Length;
                        }

                        block.Properties.Add(property);
                        continue;
                    }

                    var plcstringProperty = plcProperty as plcStringProperty;
                    if (plcstringProperty != null)
                    {
                        var property = new StringProperty(plcstringProperty.id, plcstringProperty.defaultText)
                                           {
                                               Description = plcstringProperty.description,
                                               MaxLength = plcstringProperty.maxLength
                                           };
                        block.Properties.Add(property);
                        continue;
                    }

                    var plclookUpProperty = plcProperty as plcLookUp;
                    if (plclookUpProperty != null)
                    {
                        // Lookup tables allow 1 to maxLength rows, start with 1, and are always
                        // unsigned in the range 0 to 65535.
                        var tablProperty = new TableProperty(plclookUpProperty.id)
                                               {
                                                   Description = plclookUpProperty.description,
                                                   MinRowCount = 1,
                                                   MaxRowCount = plclookUpProperty.maxLength,
                                                   DefaultRowCount = 1,
                                                   SignFlag = Strings.unsignedLabel,
                                                   MinValue = 0,
                                                   MaxValue = 65535
                                               };

                        block.Properties.Add(tablProperty);
                        continue;
                    }
                    var plcinterpolationProperty = plcProperty as plcInterpolation;
                    if (plcinterpolationProperty != null)
                    {
                        var tablProperty = new InterpolationProperty(plcinterpolationProperty.id)
                                               {
                                                   Description = plcinterpolationProperty.description,
                                                   MinRowCount = 2,
                                                   MaxRowCount = plcinterpolationProperty.maxLength,
                                                   DefaultRowCount = 2
                                               };

                        // Interpolation tables need at least 2 rows; useSign picks the signed
                        // 16-bit range -32768 to 32767, otherwise 0 to 65535.
                        if (entry.useSign)
                        {
                            tablProperty.SignFlag = Strings.signedLabel;
                            tablProperty.MinValue = -32768;
                            tablProperty.MaxValue = 32767;
                        }
                        else
                        {
                            tablProperty.SignFlag = Strings.unsignedLabel;
                            tablProperty.MinValue = 0;
                            tablProperty.MaxValue = 65535;
                        }

                        block.Properties.Add(tablProperty);
                        continue;
                    }

                    var plcreadModbusProperty = plcProperty as plcReadModbus;
                    if (plcreadModbusProperty != null)
                    {
                        // Modbus reads cap the slave address at 255 and the register start at
                        // 65535, use maxPolls for both poll count and register length, and start
                        // every poll field at 1.
                        var modbusProperty = new ReadModbusProperty(plcreadModbusProperty.id)
                                                 {
                                                     Description = plcreadModbusProperty.description,
                                                     MaxPollCount = plcreadModbusProperty.maxPolls,
                                                     MaxSlaveAddress = 255,
                                                     MaxRegisterStartAddress = 65535,
                                                     MaxRegisterLength = plcreadModbusProperty.maxPolls,
                                                     CurrentPollIndex = 1,
                                                     PollMemoryStartAdr = 1,
                                                     PollSlaveAddress = 1,
                                                     PollRegisterStartAddress = 1,
                                                     PollRegisterLength = 1
                                                 };
                        block.Properties.Add(modbusProperty);
                        continue;
                    }

                    var plcwriteModbusProperty = plcProperty as plcWriteModbus;
                    if (plcwriteModbusProperty != null)
                    {
                        // Same limits and starting values as the read variant.
                        var modbusProperty = new WriteModbusProperty(plcwriteModbusProperty.id)
                                                 {
                                                     Description = plcwriteModbusProperty.description,
                                                     MaxPollCount = plcwriteModbusProperty.maxPolls,
                                                     MaxSlaveAddress = 255,
                                                     MaxRegisterStartAddress = 65535,
                                                     MaxRegisterLength = plcwriteModbusProperty.maxPolls,
                                                     CurrentPollIndex = 1,
                                                     PollMemoryStartAdr = 1,
                                                     PollSlaveAddress = 1,
                                                     PollRegisterStartAddress = 1,
                                                     PollRegisterLength = 1
                                                 };
                        block.Properties.Add(modbusProperty);
                        continue;
                    }

                    throw new ApplicationException("Unknown property type");
                }
            }

            // Constant decimal selections are added only to Constant blocks, though the list still
            // set MaxDecimalPlaces on real properties above for any block type.
            if (entry.constantDecimalList != null && block.Type == BlockType.Constant)
            {
                foreach (plcIndexedList plcIndexedList in entry.constantDecimalList)
                {
                    var possibleValues = new List<string>(plcIndexedList.text);

                    string defaultValue = possibleValues.Count > 0 ? possibleValues[0] : "";

                    var property = new SelectionProperty(plcIndexedList.id, defaultValue, possibleValues);
                    property.Description = plcIndexedList.description;

                    block.Properties.Add(property);
                }
            }

            if (entry.useSign)
            {
                var possibleValues = new List<string>
                                         {
                                             Strings.signedLabel,
                                             Strings.unsignedLabel
                                         };

                // Defaults to the signed label, the first of the two options.
                var property = new SelectionProperty("Sign", possibleValues[0], possibleValues)
                                   {
                                       Description = Strings.signPropertyDescription
                                   };
                block.Properties.Add(property);
            }

            if (block.Type == BlockType.Input)
            {
                List<string> possibleValues = LookupPossibleSources(block);

                // Source starts as an empty string, which is not one of the offered register
                // names.
                var property = new SelectionProperty("Source", "", possibleValues);
                property.Description = Strings.plcInputSourceLabel;

                block.Properties.Add(property);
            }

            if (block.Type == BlockType.Output)
            {
                List<string> possibleValues = LookupPossibleSources(block);

                var property = new SelectionProperty("Source", "", possibleValues);
                property.Description = Strings.plcOutputSourceLabel;

                block.Properties.Add(property);
            }

            if (block.Type == BlockType.LinkFrom || block.Type == BlockType.LinkTo)
            {
                // Link blocks get a free-text Label that starts empty.
                var property = new StringProperty("Label", "");
                block.Properties.Add(property);
            }
        }

        /// <summary>
        /// Lists register names usable by an Input or Output block and maps each one to the block
        /// in PlcRegisterMapping. An Input connector takes writeable registers and an Output
        /// connector readable ones, each split by isData into Data or Logic. Example: a data
        /// register that is writeable but not readable is offered only for a Data Input connector.
        /// </summary>
        private List<string> LookupPossibleSources(SimpleBlock block)
        {
            PlcRegisterEntryWrapper[] registerEntries = PLCDrive.plcContainer.RegisterArray;

            if (block.Connectors.Count == 0)
            {
                throw new ApplicationException("Invalid I/O block");
            }

            // Only the first connector decides the filter; if ExtractConnectors added an enable
            // input, that connector is the one used.
            Connector connector = block.Connectors[0];

            var possibleSources = new List<string>();

            foreach (PlcRegisterEntryWrapper registerEntry in registerEntries)
            {
                // filter the values based on the connector type and direction
                switch (connector.Direction)
                {
                    case SignalDirection.Input:
                        switch (connector.Type)
                        {
                            case SignalType.Data:
                                if (registerEntry.isData && registerEntry.isWriteable)
                                {
                                    possibleSources.Add(registerEntry.RegisterName);
                                    PlcRegisterMapping.AddMapping(block, registerEntry.RegisterName, registerEntry);
                                }
                                break;
                            case SignalType.Logic:
                                if (registerEntry.isData == false && registerEntry.isWriteable)
                                {
                                    possibleSources.Add(registerEntry.RegisterName);
                                    PlcRegisterMapping.AddMapping(block, registerEntry.RegisterName, registerEntry);
                                }
                                break;
                        }
                        break;
                    case SignalDirection.Output:
                        switch (connector.Type)
                        {
                            case SignalType.Data:
                                if (registerEntry.isData && registerEntry.isReadable)
                                {
                                    possibleSources.Add(registerEntry.RegisterName);
                                    PlcRegisterMapping.AddMapping(block, registerEntry.RegisterName, registerEntry);
                                }
                                break;
                            case SignalType.Logic:
                                if (registerEntry.isData == false && registerEntry.isReadable)
                                {
                                    possibleSources.Add(registerEntry.RegisterName);
                                    PlcRegisterMapping.AddMapping(block, registerEntry.RegisterName, registerEntry);
                                }
                                break;
                        }
                        break;
                }
            }

            // An empty result throws instead of returning, so an I/O entry with no matching
            // registers aborts the library build.
            if (possibleSources.Count == 0)
            {
                throw new ApplicationException("Must be at least one source");
            }


            return possibleSources;
        }


        /// <summary>
        /// Same filter and failure cases as LookupPossibleSources; addMapping decides whether
        /// matches are also recorded in PlcRegisterMapping, so a refresh can reuse the filter
        /// without adding mappings.
        /// </summary>
        private List<string> UpdatePossibleSources(SimpleBlock block, bool addMapping)
        {
            PlcRegisterEntryWrapper[] registerEntries = PLCDrive.plcContainer.RegisterArray;

            if (block.Connectors.Count == 0)
            {
                throw new ApplicationException("Invalid I/O block");
            }

            Connector connector = block.Connectors[0];

            var possibleSources = new List<string>();


            foreach (PlcRegisterEntryWrapper registerEntry in registerEntries)
            {
                // filter the values based on the connector type and direction
                switch (connector.Direction)
                {
                    case SignalDirection.Input:
                        switch (connector.Type)
                        {
                            case SignalType.Data:
                                if (registerEntry.isData && registerEntry.isWriteable)
                                {
                                    possibleSources.Add(registerEntry.RegisterName);
                                    if (addMapping)
                                    {
                                        PlcRegisterMapping.AddMapping(block, registerEntry.RegisterName,
                                                                      registerEntry);
                                    }
                                }
                                break;
                            case SignalType.Logic:
                                if (registerEntry.isData == false && registerEntry.isWriteable)
                                {
                                    possibleSources.Add(registerEntry.RegisterName);
                                    if (addMapping)
                                    {
                                        PlcRegisterMapping.AddMapping(block, registerEntry.RegisterName,
                                                                      registerEntry);
                                    }
                                }
                                break;
                        }
                        break;
                    case SignalDirection.Output:
                        switch (connector.Type)
                        {
                            case SignalType.Data:
                                if (registerEntry.isData && registerEntry.isReadable)
                                {
                                    possibleSources.Add(registerEntry.RegisterName);
                                    if (addMapping)
                                    {
                                        PlcRegisterMapping.AddMapping(block, registerEntry.RegisterName,
                                                                      registerEntry);
                                    }
                                }
                                break;
                            case SignalType.Logic:
                                if (registerEntry.isData == false && registerEntry.isReadable)
                                {
                                    possibleSources.Add(registerEntry.RegisterName);
                                    if (addMapping)
                                    {
                                        PlcRegisterMapping.AddMapping(block, registerEntry.RegisterName,
                                                                      registerEntry);
                                    }
                                }
                                break;
                        }
                        break;
                }
            }

            if (possibleSources.Count == 0)
            {
                throw new ApplicationException("Must be at least one source");
            }


            return possibleSources;
        }


        /// <summary>
        /// Rebuilds the four tooltip tables from the register array. Here readable registers feed
        /// the input tables and writeable ones the output tables, and one register can land in
        /// several; a readable and writeable logic register goes into both logic tables.
        /// Dictionary.Add throws on a repeated register name within one table.
        /// </summary>
        private void CreateIOSourceList()
        {
            PlcRegisterEntryWrapper[] registerEntries = PLCDrive.plcContainer.RegisterArray;

            logicInputSourceList = new Dictionary<string, string>();
            logicOutputSourceList = new Dictionary<string, string>();
            dataInputSourceList = new Dictionary<string, string>();
            dataOutputSourceList = new Dictionary<string, string>();

            foreach (PlcRegisterEntryWrapper registerEntry in registerEntries)
            {
                // filter the values based on the register type and access

                if (registerEntry.isData == false && registerEntry.isReadable)
                {
                    logicInputSourceList.Add(registerEntry.RegisterName, registerEntry.RegisterTooltip);
                }

                if (registerEntry.isData == false && registerEntry.isWriteable)
                {
                    logicOutputSourceList.Add(registerEntry.RegisterName, registerEntry.RegisterTooltip);
                }

                if (registerEntry.isData && registerEntry.isReadable)
                {
                    dataInputSourceList.Add(registerEntry.RegisterName, registerEntry.RegisterTooltip);
                }

                if (registerEntry.isData && registerEntry.isWriteable)
                {
                    dataOutputSourceList.Add(registerEntry.RegisterName, registerEntry.RegisterTooltip);
                }
            }
        }

        /// <summary>
        /// Refreshes an existing library block without replacing its property objects. Each
        /// definition item updates only the first property with the same name and matching type,
        /// and a definition item with no such property is skipped.
        /// </summary>
        private void UpdatePropertyData(plcEntry entry, SimpleBlock block)
        {
            // update the dropdown lists
            if (entry.indexList != null)
            {
                // look for a corresponding selection properties for each of these
                // definitions. When we find one, overwrite the properties with the
                // values loaded from the slave libraries
                foreach (plcIndexedList plcIndexedList in entry.indexList)
                {
                    var possibleValues = new List<string>(plcIndexedList.text);
                    foreach (Property property in block.Properties)
                    {
                        if (property.Name == plcIndexedList.id && property is SelectionProperty)
                        {
                            (property as SelectionProperty).DefaultPossibleValues = possibleValues;
                            (property as SelectionProperty).Description = plcIndexedList.description;

                            break;
                        }
                    }
                }
            }

            if (entry.Items2 != null)
            {
                // look for a corresponding properties for each of these
                // definitions. When we find one, overwrite the approrpiate values
                // values loaded from the slave libraries
                foreach (object plcProperty in entry.Items2)
                {
                    // For Items2 only descriptions change; ranges, defaults and lengths set at
                    // creation stay as they were.
                    if (plcProperty is plcDoubleProperty)
                    {
                        plcDoubleProperty plcdoubleProperty = plcProperty as plcDoubleProperty;

                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == plcdoubleProperty.id && property is RealProperty)
                            {
                                (property as RealProperty).Description = plcdoubleProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcStringProperty)
                    {
                        plcStringProperty plcstringProperty = plcProperty as plcStringProperty;

                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == plcstringProperty.id && property is StringProperty)
                            {
                                (property as StringProperty).Description = plcstringProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcLookUp)
                    {
                        plcLookUp plclookUpProperty = plcProperty as plcLookUp;

                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == plclookUpProperty.id && property is TableProperty)
                            {
                                (property as TableProperty).Description = plclookUpProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcInterpolation)
                    {
                        plcInterpolation plcinterpolationProperty = plcProperty as plcInterpolation;

                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == plcinterpolationProperty.id && property is InterpolationProperty)
                            {
                                (property as InterpolationProperty).Description =
                                    plcinterpolationProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcReadModbus)
                    {
                        plcReadModbus plcreadModbusProperty = plcProperty as plcReadModbus;

                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == plcreadModbusProperty.id && property is ReadModbusProperty)
                            {
                                (property as ReadModbusProperty).Description = plcreadModbusProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcWriteModbus)
                    {
                        plcWriteModbus plcwriteModbusProperty = plcProperty as plcWriteModbus;

                        foreach (Property property in block.Properties)
                        {
                            if (property.Name == plcwriteModbusProperty.id && property is WriteModbusProperty)
                            {
                                (property as WriteModbusProperty).Description = plcwriteModbusProperty.description;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Same rule as at creation: an unrecognized item type aborts the refresh.
                        throw new ApplicationException("Unknown property type");
                    }
                }
            }

            if (entry.constantDecimalList != null && block.Type == BlockType.Constant)
            {
                foreach (plcIndexedList plcIndexedList in entry.constantDecimalList)
                {
                    var possibleValues = new List<string>(plcIndexedList.text);

                    foreach (Property property in block.Properties)
                    {
                        if (property.Name == plcIndexedList.id && property is SelectionProperty)
                        {
                            (property as SelectionProperty).DefaultPossibleValues = possibleValues;
                            (property as SelectionProperty).Description = plcIndexedList.description;

                            break;
                        }
                    }
                }
            }

            if (entry.useSign)
            {
                var possibleValues = new List<string>();
                possibleValues.Add(Strings.signedLabel);
                possibleValues.Add(Strings.unsignedLabel);

                foreach (Property property in block.Properties)
                {
                    if (property.Name == "Sign" && property is SelectionProperty)
                    {
                        (property as SelectionProperty).DefaultPossibleValues = possibleValues;
                        (property as SelectionProperty).Description = Strings.signPropertyDescription;

                        break;
                    }
                }
            }


            if (block.Type == BlockType.Input)
            {
                // Passing true re-adds the register mappings that UpdateBlockLibrary emptied.
                List<string> possibleValues = UpdatePossibleSources(block, true);

                foreach (Property property in block.Properties)
                {
                    if (property.Name == "Source" && property is SelectionProperty)
                    {
                        (property as SelectionProperty).DefaultPossibleValues = possibleValues;
                        (property as SelectionProperty).Description = Strings.plcInputSourceLabel;

                        break;
                    }
                }
            }


            if (block.Type == BlockType.Output)
            {
                List<string> possibleValues = UpdatePossibleSources(block, true);

                foreach (Property property in block.Properties)
                {
                    if (property.Name == "Source" && property is SelectionProperty)
                    {
                        (property as SelectionProperty).DefaultPossibleValues = possibleValues;
                        (property as SelectionProperty).Description = Strings.plcOutputSourceLabel;

                        break;
                    }
                }
            }

            
        }


        /// <summary>
        /// Applies the same refresh to a placed block instance: selection instances get new
        /// PossibleValues, and descriptions are written onto each instance's underlying Property.
        /// Instances are matched by that Property's name and by instantiation type.
        /// </summary>
        private void UpdatePLCProgramPropertyData(plcEntry entry, BlockInstantiation block)
        {
            // update the dropdown lists
            if (entry.indexList != null)
            {
                // look for a corresponding selection properties for each of these
                // definitions. When we find one, overwrite the properties with the
                // values loaded from the slave libraries
                foreach (plcIndexedList plcIndexedList in entry.indexList)
                {
                    var possibleValues = new List<string>(plcIndexedList.text);
                    foreach (PropertyInstantiation property in block.Properties)
                    {
                        if (property.Property.Name == plcIndexedList.id && property is SelectionPropertyInstantiation)
                        {
                            (property as SelectionPropertyInstantiation).PossibleValues = possibleValues;
                            (property as SelectionPropertyInstantiation).Property.Description =
                                plcIndexedList.description;

                            break;
                        }
                    }
                }
            }

            if (entry.Items2 != null)
            {
                // look for a corresponding properties for each of these
                // definitions. When we find one, overwrite the approrpiate values
                // values loaded from the slave libraries
                foreach (object plcProperty in entry.Items2)
                {
                    if (plcProperty is plcDoubleProperty)
                    {
                        plcDoubleProperty plcdoubleProperty = plcProperty as plcDoubleProperty;

                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == plcdoubleProperty.id && property is RealPropertyInstantiation)
                            {
                                (property as RealPropertyInstantiation).Property.Description =
                                    plcdoubleProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcStringProperty)
                    {
                        plcStringProperty plcstringProperty = plcProperty as plcStringProperty;

                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == plcstringProperty.id && property is StringPropertyInstantiation)
                            {
                                (property as StringPropertyInstantiation).Property.Description =
                                    plcstringProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcLookUp)
                    {
                        plcLookUp plclookUpProperty = plcProperty as plcLookUp;

                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == plclookUpProperty.id && property is TablePropertyInstantiation)
                            {
                                (property as TablePropertyInstantiation).Property.Description =
                                    plclookUpProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcInterpolation)
                    {
                        plcInterpolation plcinterpolationProperty = plcProperty as plcInterpolation;

                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == plcinterpolationProperty.id &&
                                property is InterpolationPropertyInstantiation)
                            {
                                (property as InterpolationPropertyInstantiation).Property.Description =
                                    plcinterpolationProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcReadModbus)
                    {
                        plcReadModbus plcreadModbusProperty = plcProperty as plcReadModbus;

                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == plcreadModbusProperty.id &&
                                property is ReadModbusPropertyInstantiation)
                            {
                                (property as ReadModbusPropertyInstantiation).Property.Description =
                                    plcreadModbusProperty.description;
                                break;
                            }
                        }
                    }
                    else if (plcProperty is plcWriteModbus)
                    {
                        plcWriteModbus plcwriteModbusProperty = plcProperty as plcWriteModbus;

                        foreach (PropertyInstantiation property in block.Properties)
                        {
                            if (property.Property.Name == plcwriteModbusProperty.id &&
                                property is WriteModbusPropertyInstantiation)
                            {
                                (property as WriteModbusPropertyInstantiation).Property.Description =
                                    plcwriteModbusProperty.description;
                                break;
                            }
                        }
                    }
                    else
                    {
                        throw new ApplicationException("Unknown property type");
                    }
                }
            }

            // Tests the type of the instance's library block, matching the rule used at creation.
            if (entry.constantDecimalList != null && block.Block.Type == BlockType.Constant)
            {
                foreach (plcIndexedList plcIndexedList in entry.constantDecimalList)
                {
                    var possibleValues = new List<string>(plcIndexedList.text);

                    foreach (PropertyInstantiation property in block.Properties)
                    {
                        if (property.Property.Name == plcIndexedList.id && property is SelectionPropertyInstantiation)
                        {
                            (property as SelectionPropertyInstantiation).PossibleValues = possibleValues;
                            (property as SelectionPropertyInstantiation).Property.Description =
                                plcIndexedList.description;

                            break;
                        }
                    }
                }
            }

            if (entry.useSign)
            {
                var possibleValues = new List<string>();
                possibleValues.Add(Strings.signedLabel);
                possibleValues.Add(Strings.unsignedLabel);

                foreach (PropertyInstantiation property in block.Properties)
                {
                    if (property.Property.Name == "Sign" && property is SelectionPropertyInstantiation)
                    {
                        (property as SelectionPropertyInstantiation).PossibleValues = possibleValues;
                        (property as SelectionPropertyInstantiation).Property.Description =
                            Strings.signPropertyDescription;

                        break;
                    }
                }
            }

            // updated the drop down for all the sources for read/write 
            // information for PLC
            if (block.Block.Type == BlockType.Input)
            {
                // Passes false so the source list is only filtered here; register mappings were
                // already rebuilt during the library refresh.
                List<string> possibleValues = UpdatePossibleSources(block.Block as SimpleBlock, false);

                foreach (PropertyInstantiation property in block.Properties)
                {
                    if (property.Property.Name == "Source" && property is SelectionPropertyInstantiation)
                    {
                        (property as SelectionPropertyInstantiation).PossibleValues = possibleValues;
                        (property as SelectionPropertyInstantiation).Property.Description = Strings.plcInputSourceLabel;

                        break;
                    }
                }
            }


            if (block.Block.Type == BlockType.Output)
            {
                List<string> possibleValues = UpdatePossibleSources(block.Block as SimpleBlock, false);

                foreach (PropertyInstantiation property in block.Properties)
                {
                    if (property.Property.Name == "Source" && property is SelectionPropertyInstantiation)
                    {
                        (property as SelectionPropertyInstantiation).PossibleValues = possibleValues;
                        (property as SelectionPropertyInstantiation).Property.Description = Strings.plcOutputSourceLabel;
                        break;
                    }
                }
            }
        }
    }
}

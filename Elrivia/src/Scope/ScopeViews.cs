/*
 * Builds the scope view, mini scope, logging controller and logging view for one drive from that
 * drive's scope settings, so all of them get the same channel count and grid intervals. The
 * constructor copies the values once, and the properties are read-only afterward. The logging view
 * is built after the logging controller because it takes that controller.
 */
using DriveSupport;

namespace Elrivia.Scope
	{
	/// <summary>
	///   Facilitates creation and linking of plot, logging and file I/O objects
	/// </summary>
	public class ScopeViews
		{
		public ScopeViews(Drive drive)
			{
			IsScopeLastTwoChannelsLimitedToIo = drive.ScopeDefinition.isScopeLastTwoChannelsLimitedToIo;
			int initialChannels = drive.ScopeProperty.NumbersScopeChannel;
			int initial_triggerdatas = drive.ScopeProperty.NumbersTriggerDatas;
			int gridV = drive.ScopeProperty.NumbersGridIntervals;

			int maxPlotValues = drive.ScopeProperty.MaxDisplayWidth;

			// The drive code goes in the high 16 bits and the parsed type code is added below it:
			// a drive code of 2 with a parsed value of 26 gives 131072 + 26 = 131098.
			DriveIDAndCode = (drive.DriveCode << 16) + DriveSupport.DriveSupport.ParseHexValue(drive.Definition.driveTypeCode);
			DriveCommsProtocol = drive.DriveCommsProtocol;
			ScopeView = new ScopeView(initialChannels,gridV);
			MiniScopeView = new MiniScopeView(initialChannels,gridV,maxPlotValues);
			MiniScopeView.TriggerDataCount = initial_triggerdatas;
			LoggingController = new LoggingController(drive,maxPlotValues,initialChannels,initial_triggerdatas);
			LoggingControllerView = new LoggingControllerView(LoggingController,initialChannels,drive);

			LoggableItemList = drive.ScopeItemList;
			LoggingTripCodeList = drive.ScopeTripCodeList;
			}
		public ScopeView ScopeView { get; }
		public MiniScopeView MiniScopeView { get; }
		public LoggingControllerView LoggingControllerView { get; }
		public LoggingController LoggingController { get; }
		public LoggableItemList LoggableItemList { get; }
		public LoggingTripCodeList LoggingTripCodeList { get; }
		public int DriveIDAndCode { get; }
		public string DriveCommsProtocol { get; }

		public bool IsScopeLastTwoChannelsLimitedToIo { get; }
		}
	}

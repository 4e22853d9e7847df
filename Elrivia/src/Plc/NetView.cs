/*
 * Shows a model net on the diagram. It wraps a NetRepresentation, builds a LineView for each line
 * and a JunctionView for each junction, and turns model coordinates into view coordinates by
 * multiplying by the shared static Scaling. Line selection is stored as a set of selected input
 * connection points, and each LineView's IsSelected is derived from that set. Model events drive
 * the view: a configuration change rebuilds the line and junction views and reapplies the
 * selection, a value change is passed on with its display text, and removed inputs are dropped
 * from the selection. Mouse input reaches listeners through the Notify methods.
 */
using System.Collections.Generic;
using System.Windows;

using Elrivia.OptiToolsStudio.Resources.StringResources;

namespace Elrivia.Plc
{
	public class NetView
	{
		public List<LineView> Lines { get; } = new List<LineView>();
		public List<JunctionView> Junctions { get; } = new List<JunctionView>();

		private bool isSimulationRunning;
		/// <summary>
		/// Selection is kept as input connection points, not LineView objects, because the line
		/// views are recreated on every configuration change.
		/// </summary>
		private readonly List<ConnectionPoint> selectedInputs = new List<ConnectionPoint>();

		public NetView(NetRepresentation netRepresentation)
		{
			this.NetRepresentation = netRepresentation;

			// Views are built before the event subscriptions, so the lists and ValuePosition are
			// set as soon as the constructor returns.
			CreateLineAndJunctionViews();

			netRepresentation.ConfigurationChanged += OnNetConfigurationChanged;
			netRepresentation.Net.InputConnectionPoints.Removed += OnInputConnectionPointsRemoved;
			netRepresentation.ValueChanged += OnValueChanged;
		}

		/// <summary>
		/// Multiplier from model to view coordinates, shared by all nets. LineView and JunctionView
		/// positions read it on every access, while ValuePosition picks it up only when the views
		/// are rebuilt.
		/// </summary>
		public static double Scaling { get; set; }

		public SignalType SignalType { get { return NetRepresentation.Net.Type; } }

		public NetRepresentation NetRepresentation { get; }
		public Net Net { get { return NetRepresentation.Net; } }

		public IEnumerable<ConnectionPoint> SelectedInputs { get { return selectedInputs; } }
		public bool IsSimulationRunning
		{
			get
			{
				return isSimulationRunning;
			}
			set
			{
				if (value != isSimulationRunning)
				{
					isSimulationRunning = value;
					SimulationStateChanged?.Invoke(this, isSimulationRunning);
				}
			}
		}
		public int Value { get { return NetRepresentation.Net.Value; } }
		public string ValueAsString
		{
			get
			{
				// For logic nets any non-zero value reads as true; other types use the net's own
				// display string.
				if (NetRepresentation.Net.Type == SignalType.Logic)
				{
					return NetRepresentation.Net.Value != 0
						? Strings.plcNetValueTrue
						: Strings.plcNetValueFalse;
				}
				else
				{
					return NetRepresentation.Net.DisplayString;
				}
			}
		}
		public Point ValuePosition { get; private set; }
		public bool IsValueFlipped { get; private set; }
		public bool IsShapeLocked
		{
			get
			{
				return NetRepresentation.Net.IsShapeLocked;
			}
			set
			{
				NetRepresentation.Net.IsShapeLocked = value;
			}
		}

		public event MouseLeftButtonPressedEventHandler MouseLeftButtonPressed;
		public delegate void MouseLeftButtonPressedEventHandler(NetView netView, LineView link, Point position);
		public event MouseLeftButtonReleasedEventHandler MouseLeftButtonReleased;
		public delegate void MouseLeftButtonReleasedEventHandler(NetView netView, LineView link, Point position);
		public event MouseDoubleClickedEventHandler MouseDoubleClicked;
		public delegate void MouseDoubleClickedEventHandler(NetView netView, LineView link, Point position);
		public event SelectionStateChangedEventHandler SelectionStateChanged;
		public delegate void SelectionStateChangedEventHandler(NetView netView);
		public event SimulationStateChangedEventHandler SimulationStateChanged;
		public delegate void SimulationStateChangedEventHandler(NetView netView, bool isSimulationRunning);
		public event ValueChangedEventHandler ValueChanged;
		public delegate void ValueChangedEventHandler(NetView netView, int value, string valueAsString);
		public event ConfigurationChangedEventHandler ConfigurationChanged;
		public delegate void ConfigurationChangedEventHandler(NetView netView);

		/// <summary>
		/// Appends every input of the net to the selection without clearing it first, then
		/// recomputes line states and notifies listeners.
		/// </summary>
		public void SelectAllLines()
		{
			foreach (ConnectionPoint connectionPoint in NetRepresentation.Net.InputConnectionPoints)
			{
				selectedInputs.Add(connectionPoint);
			}
			UpdateLineSelectionStates();
			SelectionStateChanged?.Invoke(this);
		}

		/// <summary>
		/// Replaces the selection with the inputs of one line. Other lines whose inputs are all
		/// among them become selected too.
		/// </summary>
		public void SelectLine(LineView line)
		{
			selectedInputs.Clear();
			selectedInputs.AddRange(line.Line.InputConnectionPoints);
			UpdateLineSelectionStates();
			SelectionStateChanged?.Invoke(this);
		}

		public void DeselectAllLines()
		{
			selectedInputs.Clear();
			UpdateLineSelectionStates();
			SelectionStateChanged?.Invoke(this);
		}

		/// <summary>
		/// Turns a view coordinate into a model coordinate by dividing by Scaling and truncating
		/// toward zero. With Scaling 4, position 37 gives 9.25 and then 9.
		/// </summary>
		public void MoveLink(LineView line, double position)
		{
			int modelPosition = (int)(position / Scaling);
			NetRepresentation.MoveLine(line.Line, modelPosition);
		}

		/// <summary>
		/// Calls Simplify on the model net; both move managers call this when a drag ends.
		/// </summary>
		public void Finalise()
		{
			NetRepresentation.Net.Simplify();
		}

		public void NotifyMouseLeftButtonPressed(LineView line, Point position)
		{
			MouseLeftButtonPressed?.Invoke(this, line, position);
		}

		public void NotifyMouseDoubleClicked(LineView line, Point position)
		{
			MouseDoubleClicked?.Invoke(this, line, position);
		}

		public void NotifyMouseLeftButtonReleased(LineView line, Point position)
		{
			MouseLeftButtonReleased?.Invoke(this, line, position);
		}

		/// <summary>
		/// Keeps the selection free of connection points that are no longer inputs of the net.
		/// </summary>
		private void OnInputConnectionPointsRemoved(ConnectionPoint connectionPoint)
		{
			if (selectedInputs.Contains(connectionPoint))
			{
				selectedInputs.Remove(connectionPoint);
			}
		}

		/// <summary>
		/// The rebuilt LineViews start unselected, so the selection is reapplied before listeners
		/// are told.
		/// </summary>
		private void OnNetConfigurationChanged(NetRepresentation net)
		{
			CreateLineAndJunctionViews();
			UpdateLineSelectionStates();
			ConfigurationChanged?.Invoke(this);
		}

		private void OnValueChanged(NetRepresentation net, int value)
		{
			ValueChanged?.Invoke(this, value, ValueAsString);
		}

		private void CreateLineAndJunctionViews()
		{
			Junctions.Clear();
			Lines.Clear();
			foreach (NetRepresentation.Line line in NetRepresentation.Lines)
			{
				Lines.Add(new LineView(line));
			}
			foreach (NetRepresentation.Junction junction in NetRepresentation.Junctions)
			{
				Junctions.Add(new JunctionView(junction));
			}
			// The value label is placed at the output connection point, scaled to view
			// coordinates, and follows that point's flip state.
			ValuePosition = new Point(NetRepresentation.Net.OutputConnectionPoint.Position.X * Scaling, NetRepresentation.Net.OutputConnectionPoint.Position.Y * Scaling);
			IsValueFlipped = NetRepresentation.Net.OutputConnectionPoint.IsFlipped;
		}

		/// <summary>
		/// A line is selected when every one of its inputs is in the selection. A line with no
		/// inputs stays selected, because the inner loop never clears the flag.
		/// </summary>
		private void UpdateLineSelectionStates()
		{
			foreach (LineView lineView in Lines)
			{
				lineView.IsSelected = true;
				foreach (ConnectionPoint connectionPoint in lineView.Line.InputConnectionPoints)
				{
					if (!selectedInputs.Contains(connectionPoint))
					{
						lineView.IsSelected = false;
						break;
					}
				}
			}
		}

		public class LineView
		{
			public LineView(NetRepresentation.Line line)
			{
				Line = line;
			}

			public NetRepresentation.Line Line { get; }
			/// <summary>
			/// Computed on each read from the model line, so it reflects the current Scaling and
			/// line position.
			/// </summary>
			public Point StartPosition { get { return new Point(Line.StartPosition.X * Scaling, Line.StartPosition.Y * Scaling); } }
			public Point EndPosition { get { return new Point(Line.EndPosition.X * Scaling, Line.EndPosition.Y * Scaling); } }
			public Orientation Orientation { get { return Line.Orientation; } }
			public List<Segment.Link> Links { get { return Line.Links; } }
			public bool IsSelected
			{
				get
				{
					return isSelected;
				}
				set
				{
					// SelectionStateChanged fires only when the value actually changes.
					if (value != isSelected)
					{
						isSelected = value;
						SelectionStateChanged?.Invoke(this, isSelected);
					}
				}
			}

			private bool isSelected;

			public event SelectionStateChangedEventHandler SelectionStateChanged;
			public delegate void SelectionStateChangedEventHandler(LineView line, bool isSelected);
		}

		public class JunctionView
		{
			public JunctionView(NetRepresentation.Junction junction)
			{
				Junction = junction;
			}

			public NetRepresentation.Junction Junction { get; }
			public Point Position { get { return new Point(Junction.Position.X * Scaling, Junction.Position.Y * Scaling); } }
		}
	}
}

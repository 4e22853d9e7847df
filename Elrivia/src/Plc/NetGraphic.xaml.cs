/*
 * Draws a NetView's lines, junctions and value label on canvases and keeps them in step with the
 * model's events. Update rebuilds everything: one wide selection stroke per line, recorded in
 * lineSelectionAreas, then the visible wires, the junction dots and a fresh value TextBlock.
 * SetHighlights reads that map to show selected lines, and during a logic simulation it puts a red
 * or blue glow on the line canvas. Update must run before SetHighlights, so the constructor and
 * the configuration handler call them in that order. Mouse presses on selection strokes go back to
 * NetView in mainCanvas coordinates, but not while a simulation runs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;



namespace Elrivia.Plc {

/// <summary>
///   Graphical representation of a PLC Designer view.
/// </summary>
public partial class NetGraphic : UserControl {
    #region Constants

    /// <summary>
    /// Update centres the solid logic dot by subtracting half of this, so a junction at (40,60)
    /// gets Left 37 and Top 57.
    /// </summary>
    private const double LogicJunctionDiameter = 6.0;

    /// <summary>
    /// Data junctions are gray-filled rings with a 2.0 black stroke, offset by half this (5.0) on
    /// each axis.
    /// </summary>
    private const double DataJunctionDiameter = 10.0;

    private const double HighlightOpacity = 0.2;

    private const double SimulationOpacity = 0.3;

    /// <summary>
    /// Selection strokes are far wider than the 2.0 logic wire, so a click near the wire still
    /// lands on a stroke.
    /// </summary>
    private const double SelectionLogicLineThickness = 10.0;

    /// <summary>
    /// Wider than the 6.0 data bus so the bus stays easy to click.
    /// </summary>
    private const double SelectionDataLineThickness = 14.0;

    /// <summary>
    /// Opacity of a selected line's stroke; unselected strokes get 0.0, which hides them but still
    /// lets them receive clicks.
    /// </summary>
    private const double SelectionOpacity = 0.2;

    /// <summary>
    /// Gap between ValuePosition and the text's near edge, on the right side or, when flipped, on
    /// the left.
    /// </summary>
    private const double ValueOffsetX = 5.0;

    private const double ValueOffsetY = -18.0;

    private const double ValueWidth = 150.0;

    #endregion



  /// <summary>
  ///   Constructor.
  /// </summary>
  /// <param name="netView">
  ///   The model associated with this graphical representation.
  /// </param>
  public NetGraphic(NetView netView) {
      InitializeComponent();

      NetView = netView;

      // These two effects are built once and reused: red when the value is nonzero, blue when it
      // is zero.
      onGlowEffect = new DropShadowEffect {
          ShadowDepth = 0.0,
          Color = Colors.Red,
          BlurRadius = 10.0
      };

      offGlowEffect = new DropShadowEffect {
          ShadowDepth = 0.0,
          Color = Colors.Blue,
          BlurRadius = 10.0
      };

      // The first Update fills lineSelectionAreas and creates valueTextBlock, which SetHighlights
      // and the handlers then use.
      Update();
      SetHighlights();

      netView.ConfigurationChanged += OnConfigurationChanged;
      netView.SelectionStateChanged += OnSelectionStateChanged;
      netView.SimulationStateChanged += OnSimulationStateChanged;
      netView.ValueChanged += OnValueChanged;
  } // NetGraphic


  /// <summary>
  /// The associated NetView.
  /// </summary>
  public NetView NetView { get; }

  /// <summary>
  /// The glow and the text go through SetGlowEffect and SetText, which run on the controls'
  /// dispatcher, so this handler can be called from another thread. The text is set even for data
  /// nets and when no simulation runs.
  /// </summary>
  private void OnValueChanged(NetView netView, int value, string valueAsString)
  {
    if (netView.IsSimulationRunning && netView.SignalType == SignalType.Logic)
    {
      SetGlowEffect(value == 0 ? offGlowEffect : onGlowEffect);
    }

    SetText(valueTextBlock, valueAsString);
  }

  private void OnSimulationStateChanged(NetView netView, bool isSimulationRunning)
  {
    SetHighlights();

    // On start the label shows the value at once; on stop it is emptied and collapsed.
    if (isSimulationRunning)
    {
      valueTextBlock.Visibility = Visibility.Visible;
      valueTextBlock.Text = netView.ValueAsString;
    }
    else
    {
      valueTextBlock.Visibility = Visibility.Collapsed;
      valueTextBlock.Text = "";
    } 
  } 

  private void OnSelectionStateChanged(NetView netView)
  {
    SetHighlights();
  } 


  /// <summary>
  /// Rebuilt selection strokes start at opacity 1.0, so SetHighlights must follow to hide the
  /// unselected ones.
  /// </summary>
  private void OnConfigurationChanged(NetView netView) {
      Update();
      SetHighlights();
  } 

  private void Update() {
      // Canvas and map are cleared together, so no old stroke stays mapped to a LineView.
      lineCanvas.Children.Clear();
      lineSelectionAreas.Clear();

      // Selection strokes are added first, so they lie beneath the wires. The wires are not
      // hit-testable, so clicks pass through to the strokes.
      foreach (var lineModel in NetView.Lines) {
          var selectionArea = new Line {
              X1 = lineModel.StartPosition.X,
              Y1 = lineModel.StartPosition.Y,
              X2 = lineModel.EndPosition.X,
              Y2 = lineModel.EndPosition.Y,
              Stroke = Brushes.Black,
              StrokeThickness = NetView.SignalType == SignalType.Data
                                  ? SelectionDataLineThickness
                                  : SelectionLogicLineThickness,
              StrokeEndLineCap = PenLineCap.Round,
              StrokeStartLineCap = PenLineCap.Round,
              Cursor = Cursors.Hand
          };

          selectionArea.MouseLeftButtonDown += OnMouseLeftButtonDown;
          selectionArea.MouseLeftButtonUp += OnMouseLeftButtonUp;

          lineSelectionAreas.Add(selectionArea, lineModel);

          lineCanvas.Children.Add(selectionArea);
      } // foreach

      if (NetView.SignalType == SignalType.Logic) {
          foreach (var lineModel in NetView.Lines) {
              var wire = new Line {
                  X1 = lineModel.StartPosition.X,
                  Y1 = lineModel.StartPosition.Y,
                  X2 = lineModel.EndPosition.X,
                  Y2 = lineModel.EndPosition.Y,
                  Stroke = Brushes.Black,
                  StrokeThickness = 2.0,
                  StrokeEndLineCap = PenLineCap.Round,
                  StrokeStartLineCap = PenLineCap.Round,
                  IsHitTestVisible = false
              };

              lineCanvas.Children.Add(wire);
          }
      }
      else {
          // A data bus is a 6.0 black line with a 2.0 light-gray line drawn over it, which looks
          // like a gray line with a black outline.
          foreach (var lineModel in NetView.Lines) {
              var bus = new Line {
                  X1 = lineModel.StartPosition.X,
                  Y1 = lineModel.StartPosition.Y,
                  X2 = lineModel.EndPosition.X,
                  Y2 = lineModel.EndPosition.Y,
                  Stroke = Brushes.Black,
                  StrokeThickness = 6.0,
                  StrokeEndLineCap = PenLineCap.Round,
                  StrokeStartLineCap = PenLineCap.Round,
                  IsHitTestVisible = false
              };

              lineCanvas.Children.Add(bus);
          }

          foreach (var lineModel in NetView.Lines) {
              var wire = new Line {
                  X1 = lineModel.StartPosition.X,
                  Y1 = lineModel.StartPosition.Y,
                  X2 = lineModel.EndPosition.X,
                  Y2 = lineModel.EndPosition.Y,
                  Stroke = Brushes.LightGray,
                  StrokeThickness = 2.0,
                  StrokeEndLineCap = PenLineCap.Round,
                  StrokeStartLineCap = PenLineCap.Round,
                  IsHitTestVisible = false
              };

              lineCanvas.Children.Add(wire);
          }
      } // else

      if (NetView.SignalType == SignalType.Logic) {
          foreach (var junctionModel in NetView.Junctions) {
              var junction = new Ellipse {
                  Width = LogicJunctionDiameter,
                  Height = LogicJunctionDiameter
              };
              // Canvas Top and Left place the ellipse's top-left corner, so the radius is
              // subtracted to centre it on the junction.
              junction.SetValue(Canvas.TopProperty, junctionModel.Position.Y - 0.5 * LogicJunctionDiameter);
              junction.SetValue(Canvas.LeftProperty, junctionModel.Position.X - 0.5 * LogicJunctionDiameter);
              junction.Fill = Brushes.Black;
              junction.IsHitTestVisible = false;

              lineCanvas.Children.Add(junction);
          }
      }
      else {
          foreach (var junctionModel in NetView.Junctions) {
              var junction = new Ellipse {
                  Width = DataJunctionDiameter,
                  Height = DataJunctionDiameter
              };
              junction.SetValue(Canvas.TopProperty, junctionModel.Position.Y - 0.5 * DataJunctionDiameter);
              junction.SetValue(Canvas.LeftProperty, junctionModel.Position.X - 0.5 * DataJunctionDiameter);
              junction.Stroke = Brushes.Black;
              junction.StrokeThickness = 2.0;
              junction.Fill = Brushes.LightGray;
              junction.IsHitTestVisible = false;

              lineCanvas.Children.Add(junction);
          }
      } // else

      // A new block replaces the field on each rebuild; the old one is removed when textCanvas is
      // cleared below. Its text stays empty until the next value or simulation event.
      valueTextBlock = new TextBlock {
          IsHitTestVisible = false,
          Width = ValueWidth
      };
      valueTextBlock.SetValue(Canvas.TopProperty, NetView.ValuePosition.Y + ValueOffsetY);

      if (NetView.IsValueFlipped) {
          valueTextBlock.TextAlignment = TextAlignment.Right;
          // With ValuePosition (100,50) this gives Left -55 and Top 32, and the text is
          // right-aligned so it ends 5 units left of the point. Unflipped, Left is 105.
          valueTextBlock.SetValue(Canvas.LeftProperty, NetView.ValuePosition.X - ValueOffsetX - ValueWidth);
      }
      else {
          valueTextBlock.TextAlignment = TextAlignment.Left;
          valueTextBlock.SetValue(Canvas.LeftProperty, NetView.ValuePosition.X + ValueOffsetX);
      }

      textCanvas.Children.Clear();
      textCanvas.Children.Add(valueTextBlock);
    } // Update

    private void SetHighlights() {
        // Only lines whose LineView is selected get a visible stroke.
        foreach (var line in lineSelectionAreas.Keys) {
            if (lineSelectionAreas.ContainsKey(line)) {
                var netLine = lineSelectionAreas[line];
                line.Opacity = netLine.IsSelected ? SelectionOpacity : 0.0;
            }
        }

        // The effect covers the whole line canvas, so every wire, junction and visible selection
        // stroke glows together.
        if (NetView.IsSimulationRunning && NetView.SignalType == SignalType.Logic) {
            lineCanvas.Effect = NetView.Value == 0 ? offGlowEffect : onGlowEffect;
        }
        else {
            lineCanvas.Effect = null;
        }
    } // SetHighlights

    #region Connect lines

    /// <summary>
    /// A press on a selection stroke is sent to NetView with its LineView: a double click as a
    /// double-click notice, any other press as a press. Both are ignored while a simulation runs.
    /// </summary>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments) {
        if (NetView.IsSimulationRunning)
            return;

        var selectionArea = sender as Line;
        NetView.LineView line = null;
        if ((selectionArea != null) && lineSelectionAreas.ContainsKey(selectionArea)) {
            line = lineSelectionAreas[selectionArea];
        }

        if (line == null)
            return;

        if (eventArguments.ClickCount == 2) {
            NetView.NotifyMouseDoubleClicked(line, eventArguments.GetPosition(mainCanvas));
        }
        else {
            NetView.NotifyMouseLeftButtonPressed(line, eventArguments.GetPosition(mainCanvas));
        }
    } // OnMouseLeftButtonDowm

    /// <summary>
    /// A release is forwarded only when it lands on a mapped selection stroke; a release elsewhere
    /// sends nothing.
    /// </summary>
    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments) {
        if (NetView.IsSimulationRunning)
            return;

        var selectionArea = sender as Line;

        if ((selectionArea != null) && lineSelectionAreas.ContainsKey(selectionArea))
        {
            NetView.NotifyMouseLeftButtonReleased(lineSelectionAreas[selectionArea], eventArguments.GetPosition(mainCanvas));
        }
    } // OnMouseLeftButtonUp
    #endregion
    private delegate void SetTextDelegate(object[] arguments);

    private delegate void SetGlowEffectDelegate(object[] arguments);

    /// <summary>
    /// Invoke is synchronous, so the caller waits until the effect is set on the dispatcher's
    /// thread. Nothing happens if the Dispatcher is null.
    /// </summary>
    private void SetGlowEffect(Effect effect)
    {
      lineCanvas.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
        new SetGlowEffectDelegate(GlowEffectUpdate), new object[] { lineCanvas, effect });
    }

    /// <summary>
    /// The argument array must hold exactly a Canvas and an Effect; any other content is ignored
    /// without error.
    /// </summary>
    private void GlowEffectUpdate(object[] arguments)
    {
      // Check that the array has the correct number of elements.
      if (arguments.Length != 2)
      {
        return;
      }

      // Convert the arguments to the right types.
      if ((arguments[0] is Canvas) && (arguments[1] is Effect))
      {
        ((Canvas)arguments[0]).Effect = (arguments[1] as Effect);
      }
    }

    private void SetText(TextBlock textBlock, string text)
    {
      // Like SetGlowEffect, this waits until the text is set on the text block's dispatcher
      // thread.
      textBlock.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
        new SetTextDelegate(TextUpdate), new object[] { textBlock, text });
    }

    private void TextUpdate(object[] arguments)
    {
      // Check that the array has the correct number of elements.
      if (arguments.Length != 2)
      {
        return;
      }

      // Convert the arguments to the right types.
      if ((arguments[0] is TextBlock) && (arguments[1] is string))
      {
        ((TextBlock)arguments[0]).Text = arguments[1] as string;
      }
    }

    private readonly DropShadowEffect offGlowEffect;

    private readonly DropShadowEffect onGlowEffect;

    /// <summary>
    /// Maps each selection stroke to the line model it stands for. Keys are matched by object
    /// reference, and Update rebuilds the whole map.
    /// </summary>
    private readonly Dictionary<Line,NetView.LineView> lineSelectionAreas = new Dictionary<Line,NetView.LineView>();

    /// <summary>
    /// The first Update in the constructor replaces this initial instance.
    /// </summary>
    private TextBlock valueTextBlock = new TextBlock();
  } // class NetGraphic

} // namespace Elrivia.Plc

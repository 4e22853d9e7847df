using System.Collections.Generic;

namespace Elrivia.Geometry
	{
	/// <summary>
	///    Represents a circle in symbol geometry coordinates
	/// </summary>
	public class CircleGeometry
		{
		/// <summary>
		/// Default constructor - properties set to 0
		/// </summary>
		public CircleGeometry()
			: this(0.0, 0.0, 0.0)
			{
			}

		/// <summary>
		/// Constructor with parameters - allows properties to be set
		/// </summary>
		/// <param name="centreX">Circle centre X coord in symbol geometry coordinate space</param>
		/// <param name="centreY">Circle centre Y coord in symbol geometry coordinate space</param>
		/// <param name="radius">Circle radius</param>
		public CircleGeometry(double centreX, double centreY, double radius)
			{
			// No range check is made; a negative radius is stored as given.
			this.CentreX = centreX;
			this.CentreY = centreY;
			this.Radius = radius;
			}

		// Circle centre, X coordinate
		public double CentreX { get; set; }

		// Circle centre Y coordinate
		public double CentreY { get; set; }

		// Circle radius
		public double Radius { get; set; }
		}

	/// <summary>
	///    Represents a symbol label in symbol geometry coordinates.
	///    Can contain a static text label, and a field containing a link to a 
	///    drive property which will be used an the displayed label if provided.
	/// </summary>
	public class LabelGeometry
		{
		/// <summary>
		/// Default constructor - position set to 0, font size 10, empty text
		/// </summary>
		public LabelGeometry()
			: this(0.0, 0.0, 10.0, "")
			{
			}

		/// <summary>
		/// Constructor with parameters - allows properties to be set
		/// </summary>
		/// <param name="centreX">Text centre X coord in symbol geometry coordinate space</param>
		/// <param name="centreY">Text centre Y coord in symbol geometry coordinate space</param>
		/// <param name="fontSize">Text font size</param>
		/// <param name="text">Text string</param>
		public LabelGeometry(double centreX, double centreY, double fontSize, string text)
			{
			this.CentreX = centreX;
			this.CentreY = centreY;
			this.FontSize = fontSize;
			this.Text = text;
			// Property starts empty, so the Text value is the one displayed until a drive property
			// is set.
			this.Property = "";
			}

		// Text centre, X coordinate
		public double CentreX { get; set; }

		// Text centre, Y coordinate
		public double CentreY { get; set; }


		// Text font size;
		public double FontSize { get; set; }

		// Text string;
		public string Text { get; set; }

		// Reference a drive property to provide the displayed text.
		// If this field is provided, the Text field is ignored.
		public string Property { get; set; }
		}


	/// <summary>
	///    Represents a line in symbol geometry coordinates.  The properties support both
	///    solid and dashed lines.
	/// </summary>
	public class LineGeometry
		{
		/// <summary>
		/// The default line is zero length from the origin and solid.
		/// </summary>
		public LineGeometry()
			: this(0.0, 0.0, 0.0, 0.0)
			{
			}

		public LineGeometry(double startX, double startY, double endX, double endY)
			: this(startX, startY, endX, endY, LineStyle.Solid)
			{
			}

		public LineGeometry(double startX, double startY, double endX, double endY, LineStyle style)
			{
			this.StartX = startX;
			this.StartY = startY;
			this.EndX = endX;
			this.EndY = endY;
			this.Style = style;
			}

		// Line start X coordinate
		public double StartX { get; set; }

		// Line start Y coordinate
		public double StartY { get; set; }

		// Line end X coordinate
		public double EndX { get; set; }

		// Line end Y coordinate
		public double EndY { get; set; }

		public LineStyle Style { get; set; }

		// Defines the line style types.
		public enum LineStyle
			{
			Solid,
			Dashed
			}
		}

	/// <summary>
	///   Represents the geometry of a symbol.  This is made up from a collection of lines,
	///   circles and labels.  The items will have been defined to fit within a symbol geometry
	///   coordinate space  of 64 x 70.  This will be scaled to fit the size of the symbol on the GUI.
	/// </summary>
	public class SymbolGeometry
		{
		/// <summary>
		/// The lists start empty rather than null, but the setters accept null.
		/// </summary>
		public SymbolGeometry()
			{
			Lines = new List<LineGeometry>();
			Circles = new List<CircleGeometry>();
			Labels = new List<LabelGeometry>();
			}

		public List<LineGeometry> Lines { get; set; }
		public List<CircleGeometry> Circles { get; set; }
		public List<LabelGeometry> Labels { get; set; }
		}
	}

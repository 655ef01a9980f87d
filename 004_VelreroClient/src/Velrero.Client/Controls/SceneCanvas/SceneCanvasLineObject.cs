using System.Numerics;
using Windows.Foundation;
using Windows.UI;

namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Canvas object that renders a line segment in world meters.
/// </summary>
public sealed class SceneCanvasLineObject : SceneCanvasObject
{
	/// <summary>
	/// All stored coordinates are snapped to this 0.01 m grid. It also serves as the minimum
	/// thickness.
	/// </summary>
	private const double CoordinatePrecision = 0.01;

	private Vector2 _startOffsetMeters;
	private Vector2 _endOffsetMeters;
	private double _thicknessMeters;

	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasLineObject"/> class.
	/// </summary>
	/// <param name="startPointMeters">The start point in world meters.</param>
	/// <param name="endPointMeters">The end point in world meters.</param>
	/// <param name="thicknessMeters">The line thickness in meters.</param>
	/// <param name="strokeColor">The line color.</param>
	public SceneCanvasLineObject(Vector2 startPointMeters, Vector2 endPointMeters, double thicknessMeters, Color strokeColor)
	{
		StrokeColor = strokeColor;
		ThicknessMeters = thicknessMeters;
		CanMove = true;
		CanResize = false;
		CanRotate = false;
		SetPoints(startPointMeters, endPointMeters);
	}

	/// <summary>
	/// Gets or sets the line color.
	/// </summary>
	public Color StrokeColor { get; set; }

	/// <summary>
	/// Gets or sets the line thickness in meters.
	/// </summary>
	public double ThicknessMeters
	{
		get => _thicknessMeters;
		// The value is rounded first, then floored. For example, 0.004 rounds to 0.00 and becomes
		// 0.01, and any negative value also becomes 0.01.
		set => _thicknessMeters = Math.Max(CoordinatePrecision, RoundTo2(value));
	}

	/// <summary>
	/// Gets or sets the start point in world meters.
	/// </summary>
	public Vector2 StartPointMeters
	{
		// A point is the bounds origin plus its offset. It is re-rounded because float addition
		// can leave residue: X 1.25 plus offset 0.5 gives 1.75.
		get => new(
			(float)RoundTo2(BoundsMeters.X + _startOffsetMeters.X),
			(float)RoundTo2(BoundsMeters.Y + _startOffsetMeters.Y));
		set => SetPoints(value, EndPointMeters);
	}

	/// <summary>
	/// Gets or sets the end point in world meters.
	/// </summary>
	public Vector2 EndPointMeters
	{
		get => new(
			(float)RoundTo2(BoundsMeters.X + _endOffsetMeters.X),
			(float)RoundTo2(BoundsMeters.Y + _endOffsetMeters.Y));
		set => SetPoints(StartPointMeters, value);
	}

	/// <summary>
	/// Gets or sets the start point Z coordinate in meters.
	/// </summary>
	public double StartPointZMeters
	{
		get => RoundTo2(PositionZMeters);
		set
		{
			// End Z is stored as a height above PositionZMeters, so it is captured before the
			// start moves and then restored. For example, start 1 and end 3, then start set to 2,
			// leaves end at 3 with height 1.
			var endPointZMeters = EndPointZMeters;
			PositionZMeters = RoundTo2(value);
			EndPointZMeters = endPointZMeters;
		}
	}

	/// <summary>
	/// Gets or sets the end point Z coordinate in meters.
	/// </summary>
	public double EndPointZMeters
	{
		get => RoundTo2(PositionZMeters + HeightMeters);
		set => HeightMeters = RoundTo2(value - PositionZMeters);
	}

	/// <summary>
	/// Gets the spatial bounds including line thickness.
	/// </summary>
	public override Rect SpatialBoundsMeters
	{
		get
		{
			var start = StartPointMeters;
			var end = EndPointMeters;

			var minX = Math.Min(start.X, end.X);
			var minY = Math.Min(start.Y, end.Y);
			var maxX = Math.Max(start.X, end.X);
			var maxY = Math.Max(start.Y, end.Y);

			// Padding by half the thickness on every side keeps a flat line from having zero area.
			// For example, (0,0)-(4,0) with thickness 0.2 gives (-0.1, -0.1, 4.2, 0.2).
			var halfThickness = ThicknessMeters * 0.5;

			return new Rect(
				minX - halfThickness,
				minY - halfThickness,
				Math.Max(0, (maxX - minX) + (halfThickness * 2)),
				Math.Max(0, (maxY - minY) + (halfThickness * 2)));
		}
	}

	/// <summary>
	/// Performs a hit-test against the line segment.
	/// </summary>
	public override bool HitTest(Vector2 worldPointMeters, float toleranceMeters = 0.05f)
	{
		var start = StartPointMeters;
		var end = EndPointMeters;
		// Half the thickness plus the caller's margin. For example, thickness 0.1 with the default
		// 0.05 gives 0.1. The floor keeps a negative margin from producing a negative tolerance.
		var tolerance = (float)Math.Max(0.0001, (ThicknessMeters * 0.5) + toleranceMeters);
		return DistancePointToSegment(worldPointMeters, start, end) <= tolerance;
	}

	/// <summary>
	/// Renders this line object.
	/// </summary>
	public override void OnDraw(SceneCanvasDrawContext context)
	{
		var strokeWidth = (float)Math.Max(0.0001, ThicknessMeters);
		context.DrawingSession.DrawLine(StartPointMeters, EndPointMeters, StrokeColor, strokeWidth);
	}

	/// <summary>
	/// Creates a copy of this line object.
	/// </summary>
	public override SceneCanvasObject Clone()
	{
		var clone = new SceneCanvasLineObject(StartPointMeters, EndPointMeters, ThicknessMeters, StrokeColor);
		// Runs after construction so the shared base state is carried over on top of the line
		// fields.
		CopyBasePropertiesTo(clone);
		return clone;
	}

	/// <summary>
	/// Updates line endpoints and recalculates bounds and local offsets.
	/// </summary>
	public void SetPoints(Vector2 startPointMeters, Vector2 endPointMeters)
	{
		// Bounds are the min corner plus size, and the endpoints are stored as offsets from that
		// corner. For example, start (3,1) and end (1,2) give bounds (1,1,2,1), a start offset of
		// (2,0) and an end offset of (0,1).
		var startX = RoundTo2(startPointMeters.X);
		var startY = RoundTo2(startPointMeters.Y);
		var endX = RoundTo2(endPointMeters.X);
		var endY = RoundTo2(endPointMeters.Y);

		var minX = Math.Min(startX, endX);
		var minY = Math.Min(startY, endY);
		var maxX = Math.Max(startX, endX);
		var maxY = Math.Max(startY, endY);

		minX = RoundTo2(minX);
		minY = RoundTo2(minY);
		maxX = RoundTo2(maxX);
		maxY = RoundTo2(maxY);

		BoundsMeters = new Rect(
			minX,
			minY,
			RoundTo2(Math.Max(0, maxX - minX)),
			RoundTo2(Math.Max(0, maxY - minY)));

		_startOffsetMeters = new Vector2((float)RoundTo2(startX - minX), (float)RoundTo2(startY - minY));
		_endOffsetMeters = new Vector2((float)RoundTo2(endX - minX), (float)RoundTo2(endY - minY));
	}

	private static float DistancePointToSegment(Vector2 point, Vector2 segmentStart, Vector2 segmentEnd)
	{
		var segment = segmentEnd - segmentStart;
		var lengthSquared = segment.LengthSquared();
		// A near-zero length would make the projection divide by almost nothing, so a degenerate
		// segment is treated as its start point.
		if (lengthSquared < 0.0000001f)
		{
			return Vector2.Distance(point, segmentStart);
		}

		// This is the fraction t along the segment. Clamping t to 0..1 makes points beyond either
		// end measure to the nearer endpoint.
		var projection = Vector2.Dot(point - segmentStart, segment) / lengthSquared;
		projection = Math.Clamp(projection, 0f, 1f);
		var closest = segmentStart + (segment * projection);
		return Vector2.Distance(point, closest);
	}

	private static double RoundTo2(double value)
	{
		// Midpoints round away from zero: 0.125 becomes 0.13 and -0.125 becomes -0.13, rather than
		// 0.12 and -0.12 under banker's rounding.
		return Math.Round(value, 2, MidpointRounding.AwayFromZero);
	}
}

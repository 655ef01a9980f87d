using System.Numerics;
using Windows.Foundation;

namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Base item rendered by the SceneCanvas.
/// </summary>
public abstract class SceneCanvasObject
{
	private Rect _boundsMeters;
	private double _rotationRadians;
	private int _layoutId;
	private string _id = CreateGuidId();

	/// <summary>
	/// Gets or sets the unique id for the object that owns it.
	/// All objects have default ids that give it bare minimum validation in case id is unrelated to the canvas.
	/// </summary>
	public string Id
	{
		get => _id;
		set
		{
			if (Guid.TryParse(value, out var guid))
			{
				_id = guid.ToString("N");
				return;
			}

			_id = CreateGuidId();
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this object can be drawn.
	/// </summary>
	public bool IsVisible { get; set; } = true;

	/// <summary>
	/// Gets or sets the layout id where this object belongs.
	/// </summary>
	public int LayoutId
	{
		get => _layoutId;
		set => _layoutId = value;
	}

	/// <summary>
	/// Gets or sets the draw layer.
	/// This compatibility property alias maps to <see cref="LayoutId"/>.
	/// </summary>
	public int Layer
	{
		get => _layoutId;
		set => _layoutId = value;
	}

	/// <summary>
	/// Gets or sets an explicit draw order inside the same layer.
	/// </summary>
	public int ZIndex { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this object can be moved by default editor interactions.
	/// </summary>
	public bool CanMove { get; set; } = true;

	/// <summary>
	/// Gets or sets a value indicating whether this object can be resized by default editor interactions.
	/// </summary>
	public bool CanResize { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this object can be rotated by default editor interactions.
	/// </summary>
	public bool CanRotate { get; set; }

	/// <summary>
	/// Gets or sets the vertical object position in meters.
	/// </summary>
	public double PositionZMeters { get; set; }

	/// <summary>
	/// Gets or sets the vertical object height in meters.
	/// </summary>
	public double HeightMeters { get; set; }

	/// <summary>
	/// Gets or sets the object bounds in world meters.
	/// </summary>
	public Rect BoundsMeters
	{
		get => _boundsMeters;
		set => _boundsMeters = NormalizeRect(value);
	}

	/// <summary>
	/// Gets or sets the object rotation in radians.
	/// </summary>
	public double RotationRadians
	{
		get => _rotationRadians;
		set => _rotationRadians = double.IsFinite(value) ? value : 0d;
	}

	/// <summary>
	/// Gets the object bounds used for spatial query, transformed by <see cref="RotationRadians"/>.
	/// </summary>
	public virtual Rect SpatialBoundsMeters => CalculateSpatialBounds(BoundsMeters, RotationRadians);

	/// <summary>
	/// Gets or sets the last query token that evaluated this object.
	/// Internally used to deduplicate spatial query candidates.
	/// </summary>
	internal int LastQueryToken { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasObject"/> class.
	/// </summary>
	protected SceneCanvasObject()
	{
		_boundsMeters = new Rect(0, 0, 0, 0);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasObject"/> class.
	/// </summary>
	/// <param name="boundsMeters">The initial object bounds in meters.</param>
	protected SceneCanvasObject(Rect boundsMeters)
	{
		_boundsMeters = NormalizeRect(boundsMeters);
	}

	/// <summary>
	/// Renders this object using the provided context.
	/// </summary>
	public abstract void OnDraw(SceneCanvasDrawContext context);

	/// <summary>
	/// Performs a hit-test for the provided world point.
	/// </summary>
	public virtual bool HitTest(Vector2 worldPointMeters, float toleranceMeters = 0.05f)
	{
		var point = worldPointMeters;

		// Unrotate the pointer when testing against a rotated object.
		if (Math.Abs(RotationRadians) > 0.0001)
		{
			var center = new Vector2(
				(float)(BoundsMeters.X + (BoundsMeters.Width * 0.5)),
				(float)(BoundsMeters.Y + (BoundsMeters.Height * 0.5)));
			point = RotatePoint(point, center, -RotationRadians);
		}

		var left = BoundsMeters.X - toleranceMeters;
		var right = BoundsMeters.X + BoundsMeters.Width + toleranceMeters;
		var top = BoundsMeters.Y - toleranceMeters;
		var bottom = BoundsMeters.Y + BoundsMeters.Height + toleranceMeters;

		return point.X >= left && point.X <= right && point.Y >= top && point.Y <= bottom;
	}

	/// <summary>
	/// Creates a copy of this object.
	/// </summary>
	public abstract SceneCanvasObject Clone();

	/// <summary>
	/// Copies shared base properties to another object.
	/// </summary>
	/// <param name="target">The object receiving copied base properties.</param>
	protected void CopyBasePropertiesTo(SceneCanvasObject? target)
	{
		if (target is null)
		{
			return;
		}

		target.IsVisible = IsVisible;
		target.LayoutId = LayoutId;
		target.ZIndex = ZIndex;
		target.CanMove = CanMove;
		target.CanResize = CanResize;
		target.CanRotate = CanRotate;
		target.PositionZMeters = PositionZMeters;
		target.HeightMeters = HeightMeters;
		target.BoundsMeters = BoundsMeters;
		target.RotationRadians = RotationRadians;
	}

	private static Rect CalculateSpatialBounds(Rect bounds, double rotationRadians)
	{
		if (Math.Abs(rotationRadians) <= 0.0001)
		{
			return bounds;
		}

		var center = new Vector2(
			(float)(bounds.X + (bounds.Width * 0.5)),
			(float)(bounds.Y + (bounds.Height * 0.5)));

		var p1 = RotatePoint(new Vector2((float)bounds.X, (float)bounds.Y), center, rotationRadians);
		var p2 = RotatePoint(new Vector2((float)(bounds.X + bounds.Width), (float)bounds.Y), center, rotationRadians);
		var p3 = RotatePoint(new Vector2((float)(bounds.X + bounds.Width), (float)(bounds.Y + bounds.Height)), center, rotationRadians);
		var p4 = RotatePoint(new Vector2((float)bounds.X, (float)(bounds.Y + bounds.Height)), center, rotationRadians);

		var minX = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
		var minY = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
		var maxX = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
		var maxY = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));

		return new Rect(minX, minY, Math.Max(0, maxX - minX), Math.Max(0, maxY - minY));
	}

	private static Vector2 RotatePoint(Vector2 point, Vector2 center, double angleRadians)
	{
		var translated = point - center;
		var sin = Math.Sin(angleRadians);
		var cos = Math.Cos(angleRadians);

		var rotated = new Vector2(
			(float)((translated.X * cos) - (translated.Y * sin)),
			(float)((translated.X * sin) + (translated.Y * cos)));

		return rotated + center;
	}

	private static Rect NormalizeRect(Rect rect)
	{
		var x = double.IsFinite(rect.X) ? rect.X : 0d;
		var y = double.IsFinite(rect.Y) ? rect.Y : 0d;
		var width = double.IsFinite(rect.Width) ? rect.Width : 0d;
		var height = double.IsFinite(rect.Height) ? rect.Height : 0d;

		if (width < 0)
		{
			x += width;
			width = -width;
		}

		if (height < 0)
		{
			y += height;
			height = -height;
		}

		return new Rect(x, y, width, height);
	}

	private static string CreateGuidId() => Guid.NewGuid().ToString("N");
}

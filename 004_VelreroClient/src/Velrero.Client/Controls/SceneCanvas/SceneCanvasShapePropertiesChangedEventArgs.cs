namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Event payload that describes changed spatial and shape properties for the current selection.
/// </summary>
public sealed class SceneCanvasShapePropertiesChangedEventArgs : EventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasShapePropertiesChangedEventArgs"/> class.
	/// </summary>
	/// <param name="x">Left coordinate in meters.</param>
	/// <param name="y">Top coordinate in meters.</param>
	/// <param name="z">Depth coordinate in meters.</param>
	/// <param name="width">Width in meters.</param>
	/// <param name="height">Height in meters.</param>
	/// <param name="rotationDegrees">Rotation in degrees.</param>
	public SceneCanvasShapePropertiesChangedEventArgs(double x, double y, double z, double width, double height, double rotationDegrees)
	{
		// Values are stored exactly as given, without rounding or range checks. X and Y are the
		// left and top corner in meters, and Z is depth.
		X = x;
		Y = y;
		Z = z;
		Width = width;
		Height = height;
		// Rotation is in degrees, not radians, and is passed through unchanged.
		RotationDegrees = rotationDegrees;
	}

	/// <summary>
	/// Gets the left coordinate in meters.
	/// </summary>
	public double X { get; }

	/// <summary>
	/// Gets the top coordinate in meters.
	/// </summary>
	public double Y { get; }

	/// <summary>
	/// Gets the depth coordinate in meters.
	/// </summary>
	public double Z { get; }

	/// <summary>
	/// Gets the width in meters.
	/// </summary>
	public double Width { get; }

	/// <summary>
	/// Gets the height in meters.
	/// </summary>
	public double Height { get; }

	/// <summary>
	/// Gets the rotation in degrees.
	/// </summary>
	public double RotationDegrees { get; }
}

namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Event payload that describes changed line geometry from interactive canvas editing.
/// </summary>
public sealed class SceneCanvasLinePropertiesChangedEventArgs : EventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasLinePropertiesChangedEventArgs"/> class.
	/// </summary>
	/// <param name="startX">Start X in meters.</param>
	/// <param name="startY">Start Y in meters.</param>
	/// <param name="startZ">Start Z in meters.</param>
	/// <param name="endX">End X in meters.</param>
	/// <param name="endY">End Y in meters.</param>
	/// <param name="endZ">End Z in meters.</param>
	/// <param name="thickness">Thickness in meters.</param>
	public SceneCanvasLinePropertiesChangedEventArgs(double startX, double startY, double startZ, double endX, double endY, double endZ, double thickness)
	{
		StartX = startX;
		StartY = startY;
		StartZ = startZ;
		EndX = endX;
		EndY = endY;
		EndZ = endZ;
		Thickness = thickness;
	}

	/// <summary>
	/// Gets the start X in meters.
	/// </summary>
	public double StartX { get; }

	/// <summary>
	/// Gets the start Y in meters.
	/// </summary>
	public double StartY { get; }

	/// <summary>
	/// Gets the start Z in meters.
	/// </summary>
	public double StartZ { get; }

	/// <summary>
	/// Gets the end X in meters.
	/// </summary>
	public double EndX { get; }

	/// <summary>
	/// Gets the end Y in meters.
	/// </summary>
	public double EndY { get; }

	/// <summary>
	/// Gets the end Z in meters.
	/// </summary>
	public double EndZ { get; }

	/// <summary>
	/// Gets the thickness in meters.
	/// </summary>
	public double Thickness { get; }
}

namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Event payload that requests a keyboard-driven movement for selected objects by the provided world-space delta.
/// </summary>
public sealed class SceneCanvasMoveSelectionRequestedEventArgs : EventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasMoveSelectionRequestedEventArgs"/> class.
	/// </summary>
	/// <param name="deltaX">Relative X movement in meters.</param>
	/// <param name="deltaY">Relative Y movement in meters.</param>
	public SceneCanvasMoveSelectionRequestedEventArgs(double deltaX, double deltaY)
	{
		DeltaX = deltaX;
		DeltaY = deltaY;
	}

	/// <summary>
	/// Gets the requested relative X movement in meters.
	/// </summary>
	public double DeltaX { get; }

	/// <summary>
	/// Gets the requested relative Y movement in meters.
	/// </summary>
	public double DeltaY { get; }
}

using System.Numerics;

namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Event payload fired when an object on the canvas is clicked.
/// </summary>
public sealed class SceneCanvasObjectClickedEventArgs : EventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasObjectClickedEventArgs"/> class.
	/// </summary>
	/// <param name="sceneObject">The clicked object.</param>
	/// <param name="worldPointMeters">World point where the object was clicked.</param>
	/// <param name="screenPointPixels">Canvas-local screen point where the object was clicked.</param>
	public SceneCanvasObjectClickedEventArgs(SceneCanvasObject sceneObject, Vector2 worldPointMeters, Vector2 screenPointPixels)
	{
		// Both points refer to the same click. The world point is in meters and the screen point
		// in canvas-local pixels, so handlers can use either without converting.
		SceneObject = sceneObject;
		WorldPointMeters = worldPointMeters;
		ScreenPointPixels = screenPointPixels;
	}

	/// <summary>
	/// Gets the clicked object.
	/// </summary>
	public SceneCanvasObject SceneObject { get; }

	/// <summary>
	/// Gets the world-space click point in meters.
	/// </summary>
	public Vector2 WorldPointMeters { get; }

	/// <summary>
	/// Gets the canvas-local screen click point in pixels.
	/// </summary>
	public Vector2 ScreenPointPixels { get; }
}

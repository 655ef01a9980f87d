using System.Numerics;
using Microsoft.Graphics.Canvas;
using Windows.Foundation;

namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Shared drawing context passed to all scene objects.
/// </summary>
public readonly struct SceneCanvasDrawContext
{
	private readonly Matrix3x2 _worldToScreen;
	private readonly Matrix3x2 _screenToWorld;

	internal SceneCanvasDrawContext(
		CanvasDrawingSession drawingSession,
		Rect visibleWorldBoundsMeters,
		Rect viewportPixels,
		float zoomPixelsPerMeter,
		Matrix3x2 worldToScreen,
		Matrix3x2 screenToWorld)
	{
		DrawingSession = drawingSession;
		VisibleWorldBoundsMeters = visibleWorldBoundsMeters;
		ViewportPixels = viewportPixels;
		ZoomPixelsPerMeter = zoomPixelsPerMeter;
		_worldToScreen = worldToScreen;
		_screenToWorld = screenToWorld;
	}

	/// <summary>
	/// Gets the drawing session used for Win2D rendering.
	/// </summary>
	public CanvasDrawingSession DrawingSession { get; }

	/// <summary>
	/// Gets the currently visible canvas region in world meters.
	/// </summary>
	public Rect VisibleWorldBoundsMeters { get; }

	/// <summary>
	/// Gets the viewport size in pixels.
	/// </summary>
	public Rect ViewportPixels { get; }

	/// <summary>
	/// Gets the current zoom level in pixels per meter.
	/// </summary>
	public float ZoomPixelsPerMeter { get; }

	/// <summary>
	/// Converts a world position in meters to a screen pixel position.
	/// </summary>
	public Vector2 WorldToScreen(Vector2 worldMeters)
	{
		return Vector2.Transform(worldMeters, _worldToScreen);
	}

	/// <summary>
	/// Converts a screen pixel position to a world position in meters.
	/// </summary>
	public Vector2 ScreenToWorld(Vector2 screenPixels)
	{
		return Vector2.Transform(screenPixels, _screenToWorld);
	}
}

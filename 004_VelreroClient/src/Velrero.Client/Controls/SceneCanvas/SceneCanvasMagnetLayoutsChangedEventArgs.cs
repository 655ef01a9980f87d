namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Event payload describing which layout magnets are enabled for object snapping.
/// </summary>
public sealed class SceneCanvasMagnetLayoutsChangedEventArgs : EventArgs
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasMagnetLayoutsChangedEventArgs"/> class.
	/// </summary>
	/// <param name="activeLayoutOnly">True when only the currently active layout should participate in magnets.</param>
	/// <param name="layoutIds">Magnet-enabled layout ids when <paramref name="activeLayoutOnly"/> is false.</param>
	public SceneCanvasMagnetLayoutsChangedEventArgs(bool activeLayoutOnly, IReadOnlyList<int>? layoutIds)
	{
		ActiveLayoutOnly = activeLayoutOnly;
		LayoutIds = layoutIds ?? Array.Empty<int>();
	}

	/// <summary>
	/// Gets a value indicating whether only the active layout should participate in magnets.
	/// </summary>
	public bool ActiveLayoutOnly { get; }

	/// <summary>
	/// Gets layout ids that currently participate in magnets when <see cref="ActiveLayoutOnly"/> is false.
	/// </summary>
	public IReadOnlyList<int> LayoutIds { get; }
}

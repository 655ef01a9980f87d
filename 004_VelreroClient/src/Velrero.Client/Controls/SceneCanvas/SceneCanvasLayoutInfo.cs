namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Metadata describing a scene layout (named spatial frame).
/// </summary>
public sealed class SceneCanvasLayoutInfo
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasLayoutInfo"/> class.
	/// </summary>
	public SceneCanvasLayoutInfo(int id, string name, string? description = null, bool isVisible = true)
	{
		Id = id;
		Name = string.IsNullOrWhiteSpace(name) ? $"Layout {id}" : name.Trim();
		Description = string.IsNullOrWhiteSpace(description) ? string.Empty : description.Trim();
		IsVisible = isVisible;
	}

	/// <summary>
	/// Gets the layout id.
	/// </summary>
	public int Id { get; }

	/// <summary>
	/// Gets or sets the layout name.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Gets or sets the layout description.
	/// </summary>
	public string Description { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this layout is currently visible.
	/// </summary>
	public bool IsVisible { get; set; } = true;
}

/*
 * Defines the nested types that the partial SceneCanvas control shares across its parts. These are
 * a guide line kept in world meters, two cached text formats for labels, an undo/redo snapshot
 * record, and enums for interaction state and selection commands. Guide lines and snapshots carry
 * their own next-id counters, so ids stay tied to the content they number. The text formats are
 * static and are created once for every canvas instance.
 */
using System.Numerics;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.System;
using Windows.UI;
using PointerUpdateKind = Microsoft.UI.Input.PointerUpdateKind;
using VirtualKey = Windows.System.VirtualKey;
using VirtualKeyModifiers = Windows.System.VirtualKeyModifiers;

namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Reusable WinUI canvas for world-space geometry rendering and interactions.
/// </summary>
public sealed partial class SceneCanvas : UserControl
{
	/// <summary>
	/// Represents a persistent vertical or horizontal guideline.
	/// Internally stored as world position in meters; screen-friendly APIs convert to pixels.
	/// </summary>
	private sealed class SceneGuideLine
	{
		public SceneGuideLine(int id, bool isVertical, double positionMeters)
		{
			// Ids below 1 are clamped to 1, so id 0 or -5 both become 1. Clone passes the already
			// clamped Id back in, so a copy keeps the same id.
			Id = Math.Max(1, id);
			IsVertical = isVertical;
			PositionMeters = positionMeters;
		}

		public int Id { get; }

		public bool IsVertical { get; }

		/// <summary>
		/// Only the position can change after construction. The id and orientation are fixed, so
		/// moving a guide never turns it from vertical into horizontal.
		/// </summary>
		public double PositionMeters { get; set; }

		/// <summary>
		/// Returns a separate instance, so later edits to PositionMeters on the live guide do not
		/// alter a copy held elsewhere.
		/// </summary>
		public SceneGuideLine Clone()
		{
			return new SceneGuideLine(Id, IsVertical, PositionMeters);
		}
	}

	/// <summary>
	/// Text is centred on both axes with no wrapping and no trimming, so a label is never broken
	/// across lines or cut to an ellipsis.
	/// </summary>
	private static readonly CanvasTextFormat RulerTextFormat = new()
	{
		FontFamily = "Consolas",
		FontSize = 10f,
		HorizontalAlignment = CanvasHorizontalAlignment.Center,
		VerticalAlignment = CanvasVerticalAlignment.Center,
		WordWrapping = CanvasWordWrapping.NoWrap,
		TrimmingGranularity = CanvasTextTrimmingGranularity.None
	};

	/// <summary>
	/// Same settings as the ruler format except for the 11-point size.
	/// </summary>
	private static readonly CanvasTextFormat OverlayCenteredTextFormat = new()
	{
		FontFamily = "Consolas",
		FontSize = 11f,
		HorizontalAlignment = CanvasHorizontalAlignment.Center,
		VerticalAlignment = CanvasVerticalAlignment.Center,
		WordWrapping = CanvasWordWrapping.NoWrap,
		TrimmingGranularity = CanvasTextTrimmingGranularity.None
	};

	/// <summary>
	/// Stores one undo/redo snapshot of scene content, selection, and layer state.
	/// </summary>
	private sealed class SceneCanvasHistorySnapshot
	{
		public SceneCanvasHistorySnapshot(
			List<SceneCanvasObject> objects,
			List<string> selectedObjectIds,
			string primarySelectedObjectId,
			int activeLayer,
			List<SceneCanvasLayoutInfo> layouts,
			int nextLayoutId,
			List<SceneGuideLine> guides,
			int nextGuideId)
		{
			// The snapshot keeps the exact list instances it is given, so callers must pass lists
			// that are not later mutated.
			Objects = objects;
			SelectedObjectIds = selectedObjectIds;
			PrimarySelectedObjectId = primarySelectedObjectId;
			ActiveLayer = activeLayer;
			Layouts = layouts;
			NextLayoutId = nextLayoutId;
			Guides = guides;
			NextGuideId = nextGuideId;
		}

		public List<SceneCanvasObject> Objects { get; }

		public List<string> SelectedObjectIds { get; }

		public string PrimarySelectedObjectId { get; }

		public int ActiveLayer { get; }

		public List<SceneCanvasLayoutInfo> Layouts { get; }

		public int NextLayoutId { get; }

		public List<SceneGuideLine> Guides { get; }

		public int NextGuideId { get; }
	}

	private enum InteractionMode
	{
		None,
		Panning,
		AreaSelection,
		MovingObject,
		MovingGuideLine,
		MovingLinePoint,
		ResizingObject,
		RotatingObject
	}

	/// <summary>
	/// Covers the two line endpoints, eight box edges and corners, a rotation handle, and None when
	/// no handle is hit.
	/// </summary>
	private enum ResizeHandle
	{
		None,
		LineStart,
		LineEnd,
		Left,
		Right,
		Top,
		Bottom,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		Rotate
	}

	/// <summary>
	/// Edge or center used when aligning the current selection.
	/// </summary>
	public enum SelectionAlignment
	{
		Left,
		Center,
		Right,
		Top,
		Middle,
		Bottom
	}

	/// <summary>
	/// Arrangement applied to the current selection.
	/// </summary>
	public enum SelectionLayout
	{
		PackLeftToRight,
		PackRightToLeft,
		DistributeHorizontal,
		PackTopToBottom,
		PackBottomToTop,
		DistributeVertical,
		CenterActiveHorizontal,
		CenterActiveVertical
	}
}

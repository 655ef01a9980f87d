/*
 * Renders SVG markup stretched over the object's bounds in world meters, drawing a red crossed box
 * when the markup cannot be loaded. The setter normalizes the markup and discards the cached
 * document when it changes. OnDraw rotates the session about the bounds center when needed, draws,
 * and restores the prior transform. TryEnsureSvgDocument parses lazily and caches the result for
 * each resource creator and markup pair.
 */
using System.Numerics;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Svg;
using Windows.Foundation;
using Windows.UI;

namespace Velrero.Client.Controls.SceneCanvas;

/// <summary>
/// Canvas object that renders SVG markup in world meters.
/// </summary>
public sealed class SceneCanvasSvgObject : SceneCanvasObject
{
	public const string DefaultSvgCode = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 100 100\" preserveAspectRatio=\"xMidYMid meet\">\n  <rect x=\"8\" y=\"8\" width=\"84\" height=\"84\" rx=\"12\" fill=\"#7ab6ff\" stroke=\"#2b5d9b\" stroke-width=\"6\"/>\n  <circle cx=\"50\" cy=\"50\" r=\"18\" fill=\"#ffffff\"/>\n</svg>";

	private string _svgCode = DefaultSvgCode;
	/// <summary>
	/// The cached document is valid only while _cachedResourceCreator is the same instance and
	/// _cachedSvgCode equals _svgCode.
	/// </summary>
	private CanvasSvgDocument? _cachedDocument;
	private ICanvasResourceCreator? _cachedResourceCreator;
	private string _cachedSvgCode = string.Empty;

	/// <summary>
	/// Initializes a new instance of the <see cref="SceneCanvasSvgObject"/> class.
	/// </summary>
	/// <param name="boundsMeters">The initial object bounds in meters.</param>
	/// <param name="svgCode">The initial SVG markup.</param>
	public SceneCanvasSvgObject(Rect boundsMeters, string? svgCode = null) : base(boundsMeters)
	{
		CanMove = true;
		CanResize = true;
		CanRotate = true;

		// Goes through the setter, so null or whitespace markup becomes DefaultSvgCode.
		SvgCode = svgCode ?? DefaultSvgCode;
	}

	/// <summary>
	/// Gets or sets the SVG markup rendered by this object.
	/// </summary>
	public string SvgCode
	{
		get => _svgCode;
		set
		{
			var normalized = NormalizeSvgCode(value);
			// An unchanged value returns early, so a valid cached document is not disposed.
			if (string.Equals(_svgCode, normalized, StringComparison.Ordinal))
			{
				return;
			}

			_svgCode = normalized;
			ResetSvgCache();
		}
	}

	/// <summary>
	/// Creates a copy of this SVG object.
	/// </summary>
	public override SceneCanvasObject Clone()
	{
		var clone = new SceneCanvasSvgObject(BoundsMeters, SvgCode);
		CopyBasePropertiesTo(clone);
		return clone;
	}

	/// <summary>
	/// Renders this SVG object.
	/// </summary>
	public override void OnDraw(SceneCanvasDrawContext context)
	{
		var width = (float)BoundsMeters.Width;
		var height = (float)BoundsMeters.Height;
		// Zero or negative size draws nothing.
		if (width <= 0f || height <= 0f)
		{
			return;
		}

		var session = context.DrawingSession;
		var x = (float)BoundsMeters.X;
		var y = (float)BoundsMeters.Y;
		var previousTransform = session.Transform;

		if (Math.Abs(RotationRadians) > 0.0001)
		{
			var pivot = new Vector2(
				(float)(BoundsMeters.X + (BoundsMeters.Width * 0.5)),
				(float)(BoundsMeters.Y + (BoundsMeters.Height * 0.5)));

			// Apply object rotation around its local center.
			var rotation = Matrix3x2.CreateRotation((float)RotationRadians, pivot);
			// Rotation comes first in the product, so it acts in world meters before the existing
			// world-to-screen transform.
			session.Transform = rotation * previousTransform;
		}

		if (TryEnsureSvgDocument(session) && _cachedDocument is not null)
		{
			session.DrawSvg(_cachedDocument, new Size(width, height), x, y);
		}
		else
		{
			// Fallback marker in case SVG parsing/rasterization fails.
			var fillColor = Color.FromArgb(64, 210, 35, 35);
			var strokeColor = Color.FromArgb(255, 210, 35, 35);
			// Keeps the stroke near one screen pixel but at least 0.02 m: at 10 px/m it is 0.1 m
			// (1 px), and at 100 px/m 0.01 is raised to 0.02 m (2 px).
			var strokeWidth = MathF.Max(0.02f, 1f / context.ZoomPixelsPerMeter);

			session.FillRectangle(x, y, width, height, fillColor);
			session.DrawRectangle(x, y, width, height, strokeColor, strokeWidth);
			session.DrawLine(x, y, x + width, y + height, strokeColor, strokeWidth);
			session.DrawLine(x + width, y, x, y + height, strokeColor, strokeWidth);
		}

		if (!previousTransform.Equals(session.Transform))
		{
			session.Transform = previousTransform;
		}
	}

	private bool TryEnsureSvgDocument(ICanvasResourceCreator resourceCreator)
	{
		// A failed load is cached too, so it returns false without retrying until the creator or
		// markup changes.
		if (ReferenceEquals(_cachedResourceCreator, resourceCreator)
			&& string.Equals(_cachedSvgCode, _svgCode, StringComparison.Ordinal))
		{
			return _cachedDocument is not null;
		}

		_cachedDocument?.Dispose();
		_cachedDocument = null;
		_cachedResourceCreator = resourceCreator;
		// Recorded before loading so a failure is remembered.
		_cachedSvgCode = _svgCode;

		try
		{
			if (!CanvasSvgDocument.IsSupported(resourceCreator.Device))
			{
				return false;
			}

			_cachedDocument = CanvasSvgDocument.LoadFromXml(resourceCreator, _svgCode);
			return _cachedDocument is not null;
		}
		catch
		{
			_cachedDocument = null;
			return false;
		}
	}

	private static string NormalizeSvgCode(string? svgCode)
	{
		if (string.IsNullOrWhiteSpace(svgCode))
		{
			return DefaultSvgCode;
		}

		return svgCode.Trim();
	}

	private void ResetSvgCache()
	{
		_cachedDocument?.Dispose();
		_cachedDocument = null;
		_cachedResourceCreator = null;
		_cachedSvgCode = string.Empty;
	}
}

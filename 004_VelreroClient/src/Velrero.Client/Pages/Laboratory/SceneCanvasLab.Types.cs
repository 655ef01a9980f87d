/*
 * Nested helper types for the SceneCanvasLab page: a row model for the layer list, a library entry
 * whose defaults size the scene objects built from it, the three entry kinds, and a rectangle
 * scene object. The page code reads these defaults when it turns a library entry into a line, SVG
 * or rectangle object. DemoRectangleObject draws in meter coordinates and rotates about its own
 * center by changing the drawing session transform for the duration of the draw.
 */
using System.Numerics;
using Velrero.Client.Controls.SceneCanvas;
using Windows.UI;

namespace Velrero.Client.Pages.Laboratory;

public sealed partial class SceneCanvasLab
{
    /// <summary>
    /// Row model for the layer list: Id is fixed once built, while name, description and visibility
    /// can change; null text becomes empty.
    /// </summary>
    private sealed class LayerListItem
    {
        public LayerListItem(int id, string name, string description, bool isVisible)
        {
            Id = id;
            Name = name ?? string.Empty;
            Description = description ?? string.Empty;
            IsVisible = isVisible;
        }

        public int Id { get; }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsVisible { get; set; }
    }

    private sealed class ObjectLibraryItem
    {
        /// <summary>
        /// Blank category or name fall back to "Basic" and "Object", so every entry has a non-empty
        /// category for filtering.
        /// </summary>
        public ObjectLibraryItem(string category, string name, string description, ObjectLibraryKind kind)
        {
            Category = string.IsNullOrWhiteSpace(category) ? "Basic" : category.Trim();
            Name = string.IsNullOrWhiteSpace(name) ? "Object" : name.Trim();
            Description = description?.Trim() ?? string.Empty;
            Kind = kind;
        }

        public string Category { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ObjectLibraryKind Kind { get; set; }
        /// <summary>
        /// Zero by default, which gives a horizontal line; 90 gives a vertical one.
        /// </summary>
        public double DefaultLineAngleDegrees { get; set; }
        public string SvgCode { get; set; } = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 100 100\" preserveAspectRatio=\"xMidYMid meet\">\n  <rect x=\"8\" y=\"8\" width=\"84\" height=\"84\" rx=\"12\" fill=\"#7ab6ff\" stroke=\"#2b5d9b\" stroke-width=\"6\"/>\n  <circle cx=\"50\" cy=\"50\" r=\"18\" fill=\"#ffffff\"/>\n</svg>";
        public double DefaultWidthMeters { get; set; } = 1.5d;
        public double DefaultHeightMeters { get; set; } = 1.0d;
        public double DefaultLengthMeters { get; set; } = 1.8d;
        public double DefaultThicknessMeters { get; set; } = 0.08d;
    }

    private enum ObjectLibraryKind
    {
        Rectangle,
        Line,
        Svg
    }

    private sealed class DemoRectangleObject : SceneCanvasObject
    {
        public DemoRectangleObject(Windows.Foundation.Rect boundsMeters, Color fillColor, Color borderColor)
            : base(boundsMeters)
        {
            FillColor = fillColor;
            BorderColor = borderColor;
            CanMove = true;
            CanResize = true;
            CanRotate = true;
        }

        public Color FillColor { get; }

        public Color BorderColor { get; }

        /// <summary>
        /// Rebuilds from the bounds and colors, then applies CopyBasePropertiesTo to the new
        /// instance.
        /// </summary>
        public override SceneCanvasObject Clone()
        {
            var clone = new DemoRectangleObject(BoundsMeters, FillColor, BorderColor);
            CopyBasePropertiesTo(clone);
            return clone;
        }

        public override void OnDraw(SceneCanvasDrawContext context)
        {
            var x = (float)BoundsMeters.X;
            var y = (float)BoundsMeters.Y;
            var width = (float)BoundsMeters.Width;
            var height = (float)BoundsMeters.Height;

            // Empty or inverted bounds draw nothing.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // The border is at least 0.02 m or one screen pixel in meters: at 20 px/m it is 0.05
            // m, and at 100 px/m it is 0.02 m.
            var borderThickness = MathF.Max(0.02f, 1f / context.ZoomPixelsPerMeter);
            var drawingSession = context.DrawingSession;
            var originalTransform = drawingSession.Transform;

            if (Math.Abs(RotationRadians) > 0.0001d)
            {
                var center = new Vector2(
                    (float)(BoundsMeters.X + (BoundsMeters.Width * 0.5d)),
                    (float)(BoundsMeters.Y + (BoundsMeters.Height * 0.5d)));

                // The rotation is multiplied before the existing transform, so it turns the shape
                // about its center in world space before the view transform applies.
                var rotationMatrix = Matrix3x2.CreateRotation((float)RotationRadians, center);
                drawingSession.Transform = rotationMatrix * originalTransform;
            }
            drawingSession.FillRoundedRectangle(x, y, width, height, 0f, 0f, FillColor);
            drawingSession.DrawRoundedRectangle(x, y, width, height, 0f, 0f, BorderColor, borderThickness);

            // The transform is put back only when it was changed, so later objects draw unrotated.
            if (!originalTransform.Equals(drawingSession.Transform))
            {
                drawingSession.Transform = originalTransform;
            }
        }
    }
}

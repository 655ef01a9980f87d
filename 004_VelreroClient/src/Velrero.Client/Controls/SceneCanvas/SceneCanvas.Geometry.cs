/*
 * Geometry support for the scene canvas. It maps between world meters and screen pixels, keeps the
 * view origin within the scene, orders objects for drawing and hit testing, places and hit-tests
 * the selection handles, resizes rotated bounds, and snaps pointers, moved bounds and dragged
 * points to nearby geometry. Screen position is (world − _viewOriginMeters) × _zoomPixelsPerMeter
 * + viewport offset, and ScreenToWorld is its inverse. The three magnet methods share one pattern:
 * convert a pixel radius to meters, query _spatialIndex into the shared _snapCandidates list with
 * a fresh _queryToken, keep the nearest target within the radius, and then either set or clear the
 * magnet guide.
 */
using System;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using System.Linq;
using System.Numerics;
using Windows.Foundation;

namespace Velrero.Client.Controls.SceneCanvas;

public sealed partial class SceneCanvas
{
    /// <summary>
    /// Converts the viewport size to meters and limits the view origin so the scene can scroll at
    /// most 10 m past its bounds on each side. For example, bounds X = −10 and width 20 with a 400
    /// px viewport at 20 px/m (20 m wide) gives minX = −20 and maxX = −10 + 20 + 10 − 20 = 0.
    /// </summary>
    private void ClampViewOriginToScene(Rect sceneViewportPixels)
    {
        // The bounds must be current before the limits are derived from them, and
        // EnsureSceneBounds rebuilds them only when they are marked dirty.
        EnsureSceneBounds();

        double viewportWidthMeters = sceneViewportPixels.Width / _zoomPixelsPerMeter;
        double viewportHeightMeters = sceneViewportPixels.Height / _zoomPixelsPerMeter;

        // The margin is added to bounds in meters, so it is 10 meters and does not depend on zoom.
        const float margin = 10f;

        float minX = (float)(_sceneBoundsMeters.X - margin);
        float minY = (float)(_sceneBoundsMeters.Y - margin);
        float maxX = (float)(_sceneBoundsMeters.X + _sceneBoundsMeters.Width + margin - viewportWidthMeters);
        float maxY = (float)(_sceneBoundsMeters.Y + _sceneBoundsMeters.Height + margin - viewportHeightMeters);

        // When the viewport is wider than the bounds plus both margins, maxX falls below minX.
        // Collapsing it pins the origin at the left margin, and it also keeps Math.Clamp from
        // throwing, because Math.Clamp rejects a minimum greater than its maximum.
        if (maxX < minX)
            maxX = minX;

        if (maxY < minY)
            maxY = minY;

        _viewOriginMeters.X = Math.Clamp(_viewOriginMeters.X, minX, maxX);
        _viewOriginMeters.Y = Math.Clamp(_viewOriginMeters.Y, minY, maxY);
    }

    /// <summary>
    /// Lazily rebuilds the cached scene bounds as the union of SpatialBoundsMeters over the visible
    /// objects, then clears the dirty flag. Each axis is widened to at least 20 m around its
    /// content center, so zoom limits and clamping always have a usable extent.
    /// </summary>
    private void EnsureSceneBounds()
    {
        if (!_sceneBoundsDirty)
            return;

        // An empty scene gets a default 20 × 20 m square centered on the origin.
        if (_objects.Count == 0)
        {
            _sceneBoundsMeters = new Rect(-10, -10, 20, 20);
            _sceneBoundsDirty = false;
            return;
        }

        double minX = double.PositiveInfinity;
        double minY = double.PositiveInfinity;
        double maxX = double.NegativeInfinity;
        double maxY = double.NegativeInfinity;

        foreach (var sceneObject in _objects)
        {
            // Hidden objects do not count, so hiding an object can shrink the scrollable area.
            if (!IsSceneObjectVisible(sceneObject))
                continue;

            Rect b = sceneObject.SpatialBoundsMeters;

            minX = Math.Min(minX, b.X);
            minY = Math.Min(minY, b.Y);
            maxX = Math.Max(maxX, b.X + b.Width);
            maxY = Math.Max(maxY, b.Y + b.Height);
        }

        // If every object was skipped as hidden, the accumulators still hold infinities, and the
        // same default square is used instead.
        if (!double.IsFinite(minX) ||
            !double.IsFinite(minY) ||
            !double.IsFinite(maxX) ||
            !double.IsFinite(maxY))
        {
            _sceneBoundsMeters = new Rect(-10, -10, 20, 20);
            _sceneBoundsDirty = false;
            return;
        }

        // Example: a single visible object spanning X 5 to 7 has a 2 m span, so cx = 6 and the X
        // range becomes −4 to 16.
        if (maxX - minX < 20)
        {
            double cx = (minX + maxX) * 0.5;
            minX = cx - 10;
            maxX = cx + 10;
        }

        if (maxY - minY < 20)
        {
            double cy = (minY + maxY) * 0.5;
            minY = cy - 10;
            maxY = cy + 10;
        }

        _sceneBoundsMeters = new Rect(
            minX,
            minY,
            maxX - minX,
            maxY - minY);

        _sceneBoundsDirty = false;
    }

    /// <summary>
    /// Builds the same mapping as WorldToScreen as a matrix: a uniform zoom scale plus the
    /// translation viewport offset − origin × zoom. A drawing session using this transform puts
    /// world coordinates where the per-point helpers do. For example, at zoom 50, origin (2, 1) and
    /// viewport (0, 40), world (3, 1) lands at (50, 40).
    /// </summary>
    private Matrix3x2 CreateWorldToScreenMatrix(Rect sceneViewportPixels)
    {
        return new Matrix3x2(
            _zoomPixelsPerMeter,
            0,
            0,
            _zoomPixelsPerMeter,
            (float)sceneViewportPixels.X - (_viewOriginMeters.X * _zoomPixelsPerMeter),
            (float)sceneViewportPixels.Y - (_viewOriginMeters.Y * _zoomPixelsPerMeter)
        );
    }

    /// <summary>
    /// Subtracts the view origin, scales by zoom and adds the viewport's top-left. For example, at
    /// zoom 20, origin (−5, 0) and viewport X 100, world X 0 maps to 200.
    /// </summary>
    private Vector2 WorldToScreen(Vector2 worldMeters, Rect sceneViewportPixels)
    {
        float x = ((worldMeters.X - _viewOriginMeters.X) * _zoomPixelsPerMeter) + (float)sceneViewportPixels.X;
        float y = ((worldMeters.Y - _viewOriginMeters.Y) * _zoomPixelsPerMeter) + (float)sceneViewportPixels.Y;
        return new Vector2(x, y);
    }

    /// <summary>
    /// Single-axis forms of WorldToScreen, for callers that only need one coordinate.
    /// </summary>
    private float WorldToScreenX(float worldX, Rect sceneViewportPixels)
    {
        return ((worldX - _viewOriginMeters.X) * _zoomPixelsPerMeter) + (float)sceneViewportPixels.X;
    }

    private float WorldToScreenY(float worldY, Rect sceneViewportPixels)
    {
        return ((worldY - _viewOriginMeters.Y) * _zoomPixelsPerMeter) + (float)sceneViewportPixels.Y;
    }

    /// <summary>
    /// Exact inverse of WorldToScreen: remove the viewport offset, divide by zoom and add the
    /// origin back, so a round trip returns the input up to float rounding.
    /// </summary>
    private Vector2 ScreenToWorld(Vector2 screenPixels, Rect sceneViewportPixels)
    {
        float x = ((screenPixels.X - (float)sceneViewportPixels.X) / _zoomPixelsPerMeter) + _viewOriginMeters.X;
        float y = ((screenPixels.Y - (float)sceneViewportPixels.Y) / _zoomPixelsPerMeter) + _viewOriginMeters.Y;
        return new Vector2(x, y);
    }

    private static Vector2 ToVector2(Point point)
    {
        return new Vector2((float)point.X, (float)point.Y);
    }

    /// <summary>
    /// Comparison for an ascending sort, where earlier items are drawn first. The keys are, in
    /// order: active layer, layout position, numeric layer, ZIndex, and finally GetObjectDrawOrder
    /// as the tie-break.
    /// </summary>
    private int CompareObjectsForDraw(SceneCanvasObject a, SceneCanvasObject b)
    {
        // Draw the active layout last so its objects remain visually frontmost
        // without changing any per-layout or per-layer stored order.
        int aActive = a.Layer == ActiveLayer ? 1 : 0;
        int bActive = b.Layer == ActiveLayer ? 1 : 0;
        if (aActive != bActive)
            return aActive.CompareTo(bActive);

        if (a.Layer != b.Layer)
        {
            // Layer numbers are shared across layouts, so draw order must follow
            // the visible layout order, not numeric Layer alone.
            int aLayoutIndex = FindLayoutIndex(a.Layer);
            int bLayoutIndex = FindLayoutIndex(b.Layer);

            // Layers that do not resolve to a layout sort last, ordered by
            // their numeric value.
            if (aLayoutIndex < 0) aLayoutIndex = int.MaxValue;
            if (bLayoutIndex < 0) bLayoutIndex = int.MaxValue;

            if (aLayoutIndex != bLayoutIndex)
                return aLayoutIndex.CompareTo(bLayoutIndex);

            // Reached when both layers resolve to the same layout index, including when both are
            // unresolved and sit at int.MaxValue.
            return a.Layer.CompareTo(b.Layer);
        }

        // Within one layer, a higher ZIndex sorts later and is therefore painted over lower ones.
        if (a.ZIndex != b.ZIndex)
            return a.ZIndex.CompareTo(b.ZIndex);

        // The stored draw order settles the remaining ties, so objects with equal ZIndex keep a
        // stable relative order.
        return GetObjectDrawOrder(a).CompareTo(GetObjectDrawOrder(b));
    }

    /// <summary>
    /// Mirrors CompareObjectsForDraw with every key reversed, so an ascending sort lists the
    /// visually topmost object first. Objects that IsHitTestPriorityObject accepts are placed ahead
    /// of all others.
    /// </summary>
    private int CompareObjectsForHitTest(SceneCanvasObject a, SceneCanvasObject b)
    {
        // The object currently being resized/rotated and the current selection
        // keep hit-test priority even when another visible object is topmost
        // by normal draw order.
        // Without this, a manipulation handle can vanish behind an overlapping
        // object or make clicking that handle select the wrong object.
        int aPriorityObject = IsHitTestPriorityObject(a) ? 1 : 0;
        int bPriorityObject = IsHitTestPriorityObject(b) ? 1 : 0;
        // Comparing b to a puts the object with flag 1 before flag 0.
        if (aPriorityObject != bPriorityObject)
            return bPriorityObject.CompareTo(aPriorityObject);

        // Normal editor hit testing follows reversed draw order: the active
        // layout first, then the other layouts from the topmost down.
        // This means clicks land on the object the user actually sees on top.
        int aActive = a.Layer == ActiveLayer ? 1 : 0;
        int bActive = b.Layer == ActiveLayer ? 1 : 0;
        if (aActive != bActive)
            return bActive.CompareTo(aActive);

        if (a.Layer != b.Layer)
        {
            // This uses the same layout lookup and the same int.MaxValue substitution as drawing.
            // Because the comparison is reversed, unresolved layers come first here, just as they
            // are drawn last among the inactive layers.
            int aLayoutIndex = FindLayoutIndex(a.Layer);
            int bLayoutIndex = FindLayoutIndex(b.Layer);

            if (aLayoutIndex < 0) aLayoutIndex = int.MaxValue;
            if (bLayoutIndex < 0) bLayoutIndex = int.MaxValue;

            if (aLayoutIndex != bLayoutIndex)
                return bLayoutIndex.CompareTo(aLayoutIndex);

            return b.Layer.CompareTo(a.Layer);
        }

        // Within the same layer, the higher ZIndex object is visually above.
        if (a.ZIndex != b.ZIndex)
            return b.ZIndex.CompareTo(a.ZIndex);

        // Reversed stored draw order: the object drawn later is tested first.
        return GetObjectDrawOrder(b).CompareTo(GetObjectDrawOrder(a));
    }

    /// <summary>
    /// Matching is by reference, against the object being manipulated and the selected object. A
    /// null field never matches.
    /// </summary>
    private bool IsHitTestPriorityObject(SceneCanvasObject sceneObject)
    {
        if (_activeObject != null && ReferenceEquals(sceneObject, _activeObject))
            return true;

        return SelectedObject != null && ReferenceEquals(sceneObject, SelectedObject);
    }

    /// <summary>
    /// Takes the axis-aligned BoundsMeters, rotates its four corners about the bounds center by
    /// RotationRadians, and maps them and the center to pixels. Corners are returned as top-left,
    /// top-right, bottom-right and bottom-left of the unrotated box. This is the frame that handle
    /// drawing and handle hit testing both build on.
    /// </summary>
    private void GetSelectionFramePixels(
        SceneCanvasObject sceneObject,
        Rect sceneViewportPixels,
        out Vector2 topLeft,
        out Vector2 topRight,
        out Vector2 bottomRight,
        out Vector2 bottomLeft,
        out Vector2 center)
    {
        // Keep the selection frame attached to the object bounds, because the
        // resize/rotate handles are calculated from these points.
        Rect worldBounds = sceneObject.BoundsMeters;

        var localCornersWorld = new[]
        {
            new Vector2((float)worldBounds.X, (float)worldBounds.Y),
            new Vector2((float)(worldBounds.X + worldBounds.Width), (float)worldBounds.Y),
            new Vector2((float)(worldBounds.X + worldBounds.Width), (float)(worldBounds.Y + worldBounds.Height)),
            new Vector2((float)worldBounds.X, (float)(worldBounds.Y + worldBounds.Height))
        };

        Vector2 centerWorld = GetObjectCenterWorld(sceneObject);

        // Rotations below 0.0001 rad are treated as none, which skips the trigonometry.
        if (Math.Abs(sceneObject.RotationRadians) > 0.0001d)
        {
            for (int i = 0; i < localCornersWorld.Length; i++)
                localCornersWorld[i] = RotatePointAround(localCornersWorld[i], centerWorld, sceneObject.RotationRadians);
        }

        topLeft = WorldToScreen(localCornersWorld[0], sceneViewportPixels);
        topRight = WorldToScreen(localCornersWorld[1], sceneViewportPixels);
        bottomRight = WorldToScreen(localCornersWorld[2], sceneViewportPixels);
        bottomLeft = WorldToScreen(localCornersWorld[3], sceneViewportPixels);
        center = WorldToScreen(centerWorld, sceneViewportPixels);
    }

    /// <summary>
    /// Pushes each corner outward by offsetPixels along the line from the center through that
    /// corner, a diagonal push rather than a move perpendicular to the edges. For example, center
    /// (0, 0), top-left (−30, −40) and offset 5 give a direction of (−0.6, −0.8) and a result of
    /// (−33, −44). The fixed diagonals are used only when a corner coincides with the center.
    /// </summary>
    private static void ExpandSelectionFrame(
        Vector2 topLeft,
        Vector2 topRight,
        Vector2 bottomRight,
        Vector2 bottomLeft,
        Vector2 center,
        float offsetPixels,
        out Vector2 topLeftOuter,
        out Vector2 topRightOuter,
        out Vector2 bottomRightOuter,
        out Vector2 bottomLeftOuter)
    {
        topLeftOuter = topLeft + NormalizeOrFallback(topLeft - center, new Vector2(-1f, -1f)) * offsetPixels;
        topRightOuter = topRight + NormalizeOrFallback(topRight - center, new Vector2(1f, -1f)) * offsetPixels;
        bottomRightOuter = bottomRight + NormalizeOrFallback(bottomRight - center, new Vector2(1f, 1f)) * offsetPixels;
        bottomLeftOuter = bottomLeft + NormalizeOrFallback(bottomLeft - center, new Vector2(-1f, 1f)) * offsetPixels;
    }

    /// <summary>
    /// Normalizes only vectors longer than about 0.001, which avoids dividing by a near-zero
    /// length. Vector2.Zero is returned only when the fallback is degenerate as well.
    /// </summary>
    private static Vector2 NormalizeOrFallback(Vector2 vector, Vector2 fallback)
    {
        if (vector.LengthSquared() > 0.000001f)
            return Vector2.Normalize(vector);

        if (fallback.LengthSquared() > 0.000001f)
            return Vector2.Normalize(fallback);

        return Vector2.Zero;
    }

    /// <summary>
    /// Draws a 10 × 10 px square at each of the eight handle positions, filled with the background
    /// color and outlined in the selection color. Positions come from GetHandlePosition, the same
    /// source HitTestManipulationHandle uses, so clicks line up with the drawn squares.
    /// </summary>
    private void DrawResizeHandles(CanvasDrawingSession ds, Vector2 topLeft, Vector2 topRight, Vector2 bottomRight, Vector2 bottomLeft, Vector2 center)
    {
        var handles = new[]
        {
            ResizeHandle.TopLeft,
            ResizeHandle.Top,
            ResizeHandle.TopRight,
            ResizeHandle.Right,
            ResizeHandle.BottomRight,
            ResizeHandle.Bottom,
            ResizeHandle.BottomLeft,
            ResizeHandle.Left
        };

        const float halfHandleSize = 5f;

        foreach (var h in handles)
        {
            Vector2 p = GetHandlePosition(
                topLeft,
                topRight,
                bottomRight,
                bottomLeft,
                center,
                h);

            var rect = new Rect(
                p.X - halfHandleSize,
                p.Y - halfHandleSize,
                halfHandleSize * 2f,
                halfHandleSize * 2f);

            ds.FillRectangle(rect, _sceneBackgroundColor);
            ds.DrawRectangle(rect, _selectionColor, 1f);
        }
    }

    /// <summary>
    /// Draws a connector from the top-edge midpoint to the rotate handle and a 6 px circle there.
    /// Both points come from GetHandlePosition, so the handle follows the object's rotation.
    /// </summary>
    private void DrawRotateHandle(CanvasDrawingSession ds, Vector2 topLeft, Vector2 topRight, Vector2 bottomRight, Vector2 bottomLeft, Vector2 center)
    {
        Vector2 handlePosition = GetHandlePosition(
            topLeft,
            topRight,
            bottomRight,
            bottomLeft,
            center,
            ResizeHandle.Rotate);

        Vector2 topEdgeMid = GetHandlePosition(
            topLeft,
            topRight,
            bottomRight,
            bottomLeft,
            center,
            ResizeHandle.Top);

        ds.DrawLine(topEdgeMid, handlePosition, _selectionColor, 1f);
        ds.FillCircle(handlePosition, 6f, _sceneBackgroundColor);
        ds.DrawCircle(handlePosition, 6f, _selectionColor, 1f);
    }

    /// <summary>
    /// Line objects are tested only at their endpoints. For other objects the rotate handle is
    /// checked first, when CanRotate allows it, and the resize handles follow only when CanResize
    /// allows them. The first match wins, and None is returned when nothing is hit.
    /// </summary>
    private ResizeHandle HitTestManipulationHandle(
        SceneCanvasObject sceneObject,
        Point pointerPixels,
        Rect sceneViewportPixels)
    {
        if (sceneObject is SceneCanvasLineObject lineObject)
            return HitTestLinePointHandle(lineObject, pointerPixels, sceneViewportPixels);

        GetSelectionFramePixels(
            sceneObject,
            sceneViewportPixels,
            out Vector2 topLeft,
            out Vector2 topRight,
            out Vector2 bottomRight,
            out Vector2 bottomLeft,
            out Vector2 center);

        var p = new Vector2((float)pointerPixels.X, (float)pointerPixels.Y);

        if (sceneObject.CanRotate)
        {
            Vector2 rotateHandlePos = GetHandlePosition(
                topLeft,
                topRight,
                bottomRight,
                bottomLeft,
                center,
                ResizeHandle.Rotate);

            const float rotateHitRadius = 9f;
            // The hit circle has a 9 px radius, slightly larger than the 6 px circle drawn, so the
            // handle is easier to grab.
            if (Vector2.Distance(p, rotateHandlePos) <= rotateHitRadius)
                return ResizeHandle.Rotate;
        }

        // An object that can rotate but not resize still reaches the rotate test above before this
        // exit.
        if (!sceneObject.CanResize)
            return ResizeHandle.None;

        var handles = new[]
        {
            ResizeHandle.TopLeft,
            ResizeHandle.Top,
            ResizeHandle.TopRight,
            ResizeHandle.Right,
            ResizeHandle.BottomRight,
            ResizeHandle.Bottom,
            ResizeHandle.BottomLeft,
            ResizeHandle.Left
        };

        const float handleHitRadius = 6f;

        foreach (var h in handles)
        {
            Vector2 hp = GetHandlePosition(
                topLeft,
                topRight,
                bottomRight,
                bottomLeft,
                center,
                h);

            // Each resize handle is hit within a ±6 px square aligned to the screen axes, not
            // rotated with the frame; the drawn square has a 5 px half size. The array order
            // decides overlaps, so on a tiny object whose corners coincide, TopLeft wins.
            if (Math.Abs(p.X - hp.X) <= handleHitRadius && Math.Abs(p.Y - hp.Y) <= handleHitRadius)
                return h;
        }

        return ResizeHandle.None;
    }

    /// <summary>
    /// Hit-tests each line endpoint within a 9 px screen radius. The start point is checked first,
    /// so when both endpoints lie within reach, LineStart is returned.
    /// </summary>
    private ResizeHandle HitTestLinePointHandle(
        SceneCanvasLineObject lineObject,
        Point pointerPixels,
        Rect sceneViewportPixels)
    {
        Vector2 pointer = new((float)pointerPixels.X, (float)pointerPixels.Y);
        Vector2 startScreen = WorldToScreen(lineObject.StartPointMeters, sceneViewportPixels);
        Vector2 endScreen = WorldToScreen(lineObject.EndPointMeters, sceneViewportPixels);

        const float pointHitRadius = 6f + 3f;
        if (Vector2.Distance(pointer, startScreen) <= pointHitRadius)
            return ResizeHandle.LineStart;

        if (Vector2.Distance(pointer, endScreen) <= pointHitRadius)
            return ResizeHandle.LineEnd;

        return ResizeHandle.None;
    }

    /// <summary>
    /// Edge midpoints are averages of adjacent corners, so they stay correct on a rotated frame.
    /// The rotate handle sits 20 px beyond the top midpoint, away from the center. Any handle
    /// without its own case, such as None, LineStart or LineEnd, resolves to the center.
    /// </summary>
    private Vector2 GetHandlePosition(
        Vector2 topLeft,
        Vector2 topRight,
        Vector2 bottomRight,
        Vector2 bottomLeft,
        Vector2 center,
        ResizeHandle handle)
    {
        Vector2 top = (topLeft + topRight) * 0.5f;
        Vector2 right = (topRight + bottomRight) * 0.5f;
        Vector2 bottom = (bottomLeft + bottomRight) * 0.5f;
        Vector2 left = (topLeft + bottomLeft) * 0.5f;

        switch (handle)
        {
            case ResizeHandle.TopLeft: return topLeft;
            case ResizeHandle.Top: return top;
            case ResizeHandle.TopRight: return topRight;
            case ResizeHandle.Right: return right;
            case ResizeHandle.BottomRight: return bottomRight;
            case ResizeHandle.Bottom: return bottom;
            case ResizeHandle.BottomLeft: return bottomLeft;
            case ResizeHandle.Left: return left;
            case ResizeHandle.Rotate: return top + GetOutwardDirection(center, top) * 20f;
            default: return center;
        }
    }

    /// <summary>
    /// The center of the axis-aligned bounds; GetSelectionFramePixels rotates the frame about this
    /// point.
    /// </summary>
    private static Vector2 GetObjectCenterWorld(SceneCanvasObject sceneObject)
    {
        Rect bounds = sceneObject.BoundsMeters;

        return new Vector2(
            (float)(bounds.X + (bounds.Width * 0.5)),
            (float)(bounds.Y + (bounds.Height * 0.5)));
    }

    /// <summary>
    /// Works in the object's unrotated local frame, centered on startCenterWorld. The pointer is
    /// rotated back by −rotation, and each dragged edge moves to the pointer's local coordinate
    /// while the other edges stay at ±half size. Snapping rounds the local edge offsets, not world
    /// coordinates. The new local center is then rotated forward and added to the start center,
    /// which keeps the undragged edges fixed in the world. Example: a 4 × 2 box at center (10, 5)
    /// with no rotation, Right handle and pointer (13, 5) gives left −2, right 3, width 5, new
    /// center (10.5, 5), and Rect(8, 4, 5, 2).
    /// </summary>
    private Rect ResizeBounds(
        Rect start,
        double rotationRadians,
        Vector2 startCenterWorld,
        ResizeHandle handle,
        Vector2 pointerWorld,
        bool snapToStep,
        double stepMeters)
    {
        bool affectsLeft =
            handle == ResizeHandle.Left ||
            handle == ResizeHandle.TopLeft ||
            handle == ResizeHandle.BottomLeft;

        bool affectsRight =
            handle == ResizeHandle.Right ||
            handle == ResizeHandle.TopRight ||
            handle == ResizeHandle.BottomRight;

        bool affectsTop =
            handle == ResizeHandle.Top ||
            handle == ResizeHandle.TopLeft ||
            handle == ResizeHandle.TopRight;

        bool affectsBottom =
            handle == ResizeHandle.Bottom ||
            handle == ResizeHandle.BottomLeft ||
            handle == ResizeHandle.BottomRight;

        // Rotate, None and the line-point handles move no edge, so the start bounds are returned
        // unchanged.
        if (!affectsLeft && !affectsRight && !affectsTop && !affectsBottom)
            return start;

        Vector2 unrotatedPointerOffset =
            RotatePointAround(pointerWorld, startCenterWorld, -rotationRadians) - startCenterWorld;

        double hw = start.Width * 0.5;
        double hh = start.Height * 0.5;

        double left = -hw;
        double right = hw;
        double top = -hh;
        double bottom = hh;

        if (affectsLeft) left = unrotatedPointerOffset.X;
        if (affectsRight) right = unrotatedPointerOffset.X;
        if (affectsTop) top = unrotatedPointerOffset.Y;
        if (affectsBottom) bottom = unrotatedPointerOffset.Y;

        // Steps are counted from the start center. On an odd-sized box, a snapped edge therefore
        // need not land on a world grid line.
        if (snapToStep && stepMeters > 0d)
        {
            if (affectsLeft) left = SnapToStep(left, stepMeters);
            if (affectsRight) right = SnapToStep(right, stepMeters);
            if (affectsTop) top = SnapToStep(top, stepMeters);
            if (affectsBottom) bottom = SnapToStep(bottom, stepMeters);
        }

        const float minSize = 0.1f;

        // If the dragged edge crosses the fixed one, it is placed minSize away from it, which
        // keeps the box from flipping. Each handle moves at most one edge per axis.
        if (right - left < minSize)
        {
            if (affectsLeft && !affectsRight) left = right - minSize;
            else if (affectsRight && !affectsLeft) right = left + minSize;
        }

        if (bottom - top < minSize)
        {
            if (affectsTop && !affectsBottom) top = bottom - minSize;
            else if (affectsBottom && !affectsTop) bottom = top + minSize;
        }

        // A final floor that still guarantees the 0.1 m minimum, even on paths the adjustment
        // above left unchanged.
        double newWidth = Math.Max(minSize, right - left);
        double newHeight = Math.Max(minSize, bottom - top);

        Vector2 localCenterOffset = new(
            (float)((left + right) * 0.5),
            (float)((top + bottom) * 0.5));

        // Rotates the local center shift back into world orientation. With no rotation it is added
        // as it stands.
        Vector2 rotatedCenterOffset = RotateVector(localCenterOffset, rotationRadians);
        Vector2 newCenter = startCenterWorld + rotatedCenterOffset;

        return new Rect(
            newCenter.X - (newWidth * 0.5),
            newCenter.Y - (newHeight * 0.5),
            newWidth,
            newHeight);
    }

    /// <summary>
    /// Rounds to the nearest multiple of step. MathF.Round sends exact halves to the even multiple,
    /// for example 1.3 with step 0.5 gives 2.6, then 3, then 1.5. Steps at or below 0.0001 leave
    /// the value unchanged.
    /// </summary>
    private static float SnapToStep(float value, float step)
    {
        if (step <= 0.0001f)
            return value;

        return MathF.Round(value / step) * step;
    }

    /// <summary>
    /// Double-precision twin of the float overload, with the same rounding and the same small-step
    /// pass-through.
    /// </summary>
    private static double SnapToStep(double value, double step)
    {
        if (step <= 0.0001)
            return value;

        return Math.Round(value / step) * step;
    }

    /// <summary>
    /// Moves the point into the center's frame, rotates it, and moves it back.
    /// </summary>
    private static Vector2 RotatePointAround(Vector2 point, Vector2 center, double angleRadians)
    {
        Vector2 local = point - center;
        Vector2 rotated = RotateVector(local, angleRadians);
        return rotated + center;
    }

    /// <summary>
    /// Standard 2D rotation, computed in double and cast to float. With Y pointing down on screen,
    /// a positive angle turns clockwise visually.
    /// </summary>
    private static Vector2 RotateVector(Vector2 vector, double angleRadians)
    {
        double cos = Math.Cos(angleRadians);
        double sin = Math.Sin(angleRadians);

        return new Vector2(
            (float)((vector.X * cos) - (vector.Y * sin)),
            (float)((vector.X * sin) + (vector.Y * cos)));
    }

    /// <summary>
    /// Keeps the distance from the anchor and rounds the direction to the nearest multiple of
    /// stepRadians, measured from +X. Example: anchor (0, 0) and point (1, 0.9) with a π/4 step
    /// give an angle of about 0.733 rad, which rounds to π/4, and a length of about 1.345, so the
    /// result is about (0.951, 0.951).
    /// </summary>
    private static Vector2 SnapLinePointAngle(Vector2 anchor, Vector2 point, double stepRadians)
    {
        if (stepRadians <= 0)
            return point;

        Vector2 delta = point - anchor;
        float length = delta.Length();
        // A point on or next to the anchor has no meaningful angle, so it is returned as is.
        if (length < 0.0001f)
            return point;

        double angle = Math.Atan2(delta.Y, delta.X);
        angle = SnapToStep(angle, stepRadians);

        return new Vector2(
            anchor.X + (float)(Math.Cos(angle) * length),
            anchor.Y + (float)(Math.Sin(angle) * length));
    }

    /// <summary>
    /// Snap radius is MeasureSnapDistancePixels converted to meters, with a 0.001 m floor. The
    /// targets are magnet points of visible objects on magnet-enabled layouts, the nearest point
    /// along line segments, the four edges of the quad formed by other objects' first four magnet
    /// points, and projections onto guides. The closest target within the radius wins, and snapped
    /// reports whether one was found.
    /// </summary>
    private Vector2 ResolveMeasurePoint(
        Vector2 pointerWorldMeters,
        bool allowSnap,
        out bool snapped)
    {
        snapped = false;

        if (!allowSnap || !MagnetEnabled)
        {
            ClearMagnetGuide();
            return pointerWorldMeters;
        }

        // Keep this fairly tight so measuring does not pick up geometry
        // that is visually far from the pointer.
        double snapRadius = double.Max(
            0.001,
            MeasureSnapDistancePixels / _zoomPixelsPerMeter);

        var queryRect = new Rect(
            pointerWorldMeters.X - snapRadius,
            pointerWorldMeters.Y - snapRadius,
            snapRadius * 2d,
            snapRadius * 2d);

        _snapCandidates.Clear();

        // Every spatial query gets a new token. After int.MaxValue it wraps to 1 instead of
        // overflowing.
        if (_queryToken == int.MaxValue)
            _queryToken = 1;
        else
            _queryToken++;

        _spatialIndex.Query(queryRect, _snapCandidates, _queryToken);

        // Squared distances avoid square roots. For example, with 8 px at 40 px/m the radius is
        // 0.2 m and the threshold is 0.04.
        double snapThresholdSquared = snapRadius * snapRadius;
        double bestDistanceSquared = double.MaxValue;
        bool hasBest = false;
        Vector2 bestPoint = pointerWorldMeters;

        // Captures the pointer and the running best. A strict less-than keeps the first candidate
        // found when distances tie.
        void TryApplyCandidate(Vector2 candidate)
        {
            float dx = candidate.X - pointerWorldMeters.X;
            float dy = candidate.Y - pointerWorldMeters.Y;
            float distanceSquared = (dx * dx) + (dy * dy);

            if (distanceSquared <= snapThresholdSquared)
            {
                if (!hasBest || distanceSquared < bestDistanceSquared)
                {
                    hasBest = true;
                    bestDistanceSquared = distanceSquared;
                    bestPoint = candidate;
                }
            }
        }

        foreach (var candidate in _snapCandidates)
        {
            if (!IsSceneObjectVisible(candidate))
                continue;

            // Only measure against geometry from layouts enabled for the magnet.
            if (!IsLayoutEnabledForMagnet(candidate.Layer))
                continue;

            _magnetPointBuffer.Clear();
            CollectMagnetPoints(candidate, _magnetPointBuffer);

            foreach (Vector2 magnetPoint in _magnetPointBuffer)
                TryApplyCandidate(magnetPoint);

            // A line offers every point along its length. The continue skips the quad-edge tests,
            // which apply only to non-line objects.
            if (candidate is SceneCanvasLineObject candidateLine)
            {
                TryApplyCandidate(ClosestPointOnSegment(
                    pointerWorldMeters,
                    candidateLine.StartPointMeters,
                    candidateLine.EndPointMeters));
                continue;
            }

            // Objects with fewer than four magnet points can snap only to those points.
            if (_magnetPointBuffer.Count < 4)
                continue;

            // Other objects also snap to the edges between their first four magnet points.
            Vector2 topLeftCorner = _magnetPointBuffer[0];
            Vector2 topRightCorner = _magnetPointBuffer[1];
            Vector2 bottomRightCorner = _magnetPointBuffer[2];
            Vector2 bottomLeftCorner = _magnetPointBuffer[3];

            TryApplyCandidate(ClosestPointOnSegment(
                pointerWorldMeters,
                topLeftCorner,
                topRightCorner));

            TryApplyCandidate(ClosestPointOnSegment(
                pointerWorldMeters,
                topRightCorner,
                bottomRightCorner));

            TryApplyCandidate(ClosestPointOnSegment(
                pointerWorldMeters,
                bottomRightCorner,
                bottomLeftCorner));

            TryApplyCandidate(ClosestPointOnSegment(
                pointerWorldMeters,
                bottomLeftCorner,
                topLeftCorner));
        }

        // Custom manual guides are allowed targets too.
        foreach (var guideLine in _guideLines)
        {
            // The perpendicular projection onto the guide: a vertical guide keeps the pointer's Y,
            // and a horizontal guide keeps its X.
            Vector2 candidate;
            if (guideLine.IsVertical)
                candidate = new Vector2((float)guideLine.PositionMeters, pointerWorldMeters.Y);
            else
                candidate = new Vector2(pointerWorldMeters.X, (float)guideLine.PositionMeters);

            TryApplyCandidate(candidate);
        }

        if (!hasBest)
        {
            ClearMagnetGuide();
            return pointerWorldMeters;
        }

        snapped = true;
        SetMagnetGuide(pointerWorldMeters, bestPoint);
        return bestPoint;
    }

    /// <summary>
    /// Projects onto the segment's line and clamps t to [0, 1], so the result never leaves the
    /// segment. Example: segment (0, 0)–(10, 0) with point (4, 3) gives t = 0.4 and (4, 0); point
    /// (−2, 1) clamps to (0, 0). A near-zero-length segment returns its start.
    /// </summary>
    private static Vector2 ClosestPointOnSegment(Vector2 point, Vector2 segmentStart, Vector2 segmentEnd)
    {
        Vector2 segment = segmentEnd - segmentStart;
        float segmentLengthSquared = segment.LengthSquared();

        if (segmentLengthSquared < 1E-07f)
            return segmentStart;

        float t = Vector2.Dot(point - segmentStart, segment) / segmentLengthSquared;
        t = Math.Clamp(t, 0f, 1f);
        return segmentStart + segment * t;
    }

    /// <summary>
    /// Unit vector from the center to the edge midpoint. A degenerate frame gets straight up, (0,
    /// −1).
    /// </summary>
    private static Vector2 GetOutwardDirection(Vector2 center, Vector2 edgeMidpoint)
    {
        Vector2 outward = edgeMidpoint - center;
        float lengthSquared = outward.LengthSquared();

        if (lengthSquared < 0.0001f)
            return new Vector2(0f, -1f);

        return outward / MathF.Sqrt(lengthSquared);
    }

    /// <summary>
    /// Snaps by translation only: the size of candidateBounds never changes. Magnet points of the
    /// moving object are taken at the candidate bounds and paired with every target point, and each
    /// guide projection is tested too. The closest pair within the radius gives the shift. Other
    /// members of the current move set are skipped, so a group being moved never snaps to itself.
    /// </summary>
    private Rect ApplyMagnetToMove(SceneCanvasObject movingObject, Rect candidateBounds)
    {
        if (!MagnetEnabled || MagnetDistancePixels <= 0f)
        {
            ClearMagnetGuide();
            return candidateBounds;
        }

        double magnetRadius = Math.Max(
            0.001,
            MagnetDistancePixels / _zoomPixelsPerMeter);

        double magnetRadiusSquared = magnetRadius * magnetRadius;

        _movingMagnetPointBuffer.Clear();
        CollectMovedObjectMagnetPoints(movingObject, candidateBounds, _movingMagnetPointBuffer);

        if (_movingMagnetPointBuffer.Count == 0)
        {
            ClearMagnetGuide();
            return candidateBounds;
        }

        // The query area is the moving points' bounds grown through ExpandRect by twice the magnet
        // radius.
        var movingBounds = GetBoundsFromPoints(_movingMagnetPointBuffer);
        var queryBounds = ExpandRect(movingBounds, magnetRadius * 2d);

        _snapCandidates.Clear();

        if (_queryToken == int.MaxValue)
            _queryToken = 1;
        else
            _queryToken++;

        _spatialIndex.Query(queryBounds, _snapCandidates, _queryToken);

        bool foundSnap = false;
        double bestDistanceSquared = double.MaxValue;
        Vector2 snappedDelta = Vector2.Zero;
        Vector2 bestMovingPoint = Vector2.Zero;
        Vector2 bestTargetPoint = Vector2.Zero;

        foreach (var candidate in _snapCandidates)
        {
            if (ReferenceEquals(candidate, movingObject))
                continue;

            if (IsObjectInCurrentMoveSet(candidate))
                continue;

            if (!IsSceneObjectVisible(candidate))
                continue;

            if (!IsLayoutEnabledForMagnet(candidate.Layer))
                continue;

            _magnetPointBuffer.Clear();
            CollectMagnetPoints(candidate, _magnetPointBuffer);

            foreach (Vector2 movingPoint in _movingMagnetPointBuffer)
            {
                foreach (Vector2 targetPoint in _magnetPointBuffer)
                {
                    float dx = targetPoint.X - movingPoint.X;
                    float dy = targetPoint.Y - movingPoint.Y;
                    float distanceSquared = (dx * dx) + (dy * dy);

                    if (distanceSquared > magnetRadiusSquared)
                        continue;

                    if (!foundSnap || distanceSquared < bestDistanceSquared)
                    {
                        foundSnap = true;
                        bestDistanceSquared = distanceSquared;
                        // The delta points from the moving point to the target. Adding it to the
                        // bounds lands that point on the target. For example, a corner at (4.95,
                        // 2) near target (5, 2) shifts X by 0.05.
                        snappedDelta = new Vector2(dx, dy);
                        bestMovingPoint = movingPoint;
                        bestTargetPoint = targetPoint;
                    }
                }
            }
        }

        foreach (var guideLine in _guideLines)
        {
            foreach (Vector2 movingPoint in _movingMagnetPointBuffer)
            {
                // A guide target differs from its moving point on one axis only, so a guide snap
                // moves the bounds horizontally or vertically, never both.
                Vector2 targetPoint = guideLine.IsVertical
                    ? new Vector2((float)guideLine.PositionMeters, movingPoint.Y)
                    : new Vector2(movingPoint.X, (float)guideLine.PositionMeters);

                float dx = targetPoint.X - movingPoint.X;
                float dy = targetPoint.Y - movingPoint.Y;
                float distanceSquared = (dx * dx) + (dy * dy);

                if (distanceSquared > magnetRadiusSquared)
                    continue;

                if (!foundSnap || distanceSquared < bestDistanceSquared)
                {
                    foundSnap = true;
                    bestDistanceSquared = distanceSquared;
                    snappedDelta = new Vector2(dx, dy);
                    bestMovingPoint = movingPoint;
                    bestTargetPoint = targetPoint;
                }
            }
        }

        if (!foundSnap)
        {
            ClearMagnetGuide();
            return candidateBounds;
        }

        SetMagnetGuide(bestMovingPoint, bestTargetPoint);

        return new Rect(
            candidateBounds.X + snappedDelta.X,
            candidateBounds.Y + snappedDelta.Y,
            candidateBounds.Width,
            candidateBounds.Height);
    }

    /// <summary>
    /// Snaps one point to the nearest magnet point of another visible, magnet-enabled object, or to
    /// a guide projection, within the magnet radius. Unlike ResolveMeasurePoint it ignores edges
    /// and line segments, and unlike ApplyMagnetToMove it excludes only movingObject itself, not
    /// the rest of the move set.
    /// </summary>
    private Vector2 ApplyMagnetToPoint(
        SceneCanvasObject movingObject,
        Vector2 candidatePointMeters)
    {
        if (!MagnetEnabled || MagnetDistancePixels <= 0f)
        {
            ClearMagnetGuide();
            return candidatePointMeters;
        }

        double magnetRadius = Math.Max(
            0.001,
            MagnetDistancePixels / _zoomPixelsPerMeter);

        var queryRect = new Rect(
            candidatePointMeters.X - magnetRadius,
            candidatePointMeters.Y - magnetRadius,
            magnetRadius * 2d,
            magnetRadius * 2d);

        _snapCandidates.Clear();

        if (_queryToken == int.MaxValue)
            _queryToken = 1;
        else
            _queryToken++;

        _spatialIndex.Query(queryRect, _snapCandidates, _queryToken);

        double magnetRadiusSquared = magnetRadius * magnetRadius;
        double bestDistanceSquared = double.MaxValue;
        bool foundSnap = false;
        Vector2 snappedPoint = candidatePointMeters;

        foreach (var candidate in _snapCandidates)
        {
            if (ReferenceEquals(candidate, movingObject))
                continue;

            if (!IsSceneObjectVisible(candidate))
                continue;

            if (!IsLayoutEnabledForMagnet(candidate.Layer))
                continue;

            _magnetPointBuffer.Clear();
            CollectMagnetPoints(candidate, _magnetPointBuffer);

            foreach (Vector2 magnetPoint in _magnetPointBuffer)
            {
                float dx = magnetPoint.X - candidatePointMeters.X;
                float dy = magnetPoint.Y - candidatePointMeters.Y;
                float distanceSquared = (dx * dx) + (dy * dy);

                if (distanceSquared > magnetRadiusSquared)
                    continue;

                if (!foundSnap || distanceSquared < bestDistanceSquared)
                {
                    foundSnap = true;
                    bestDistanceSquared = distanceSquared;
                    snappedPoint = magnetPoint;
                }
            }
        }

        foreach (var guideLine in _guideLines)
        {
            Vector2 candidate = guideLine.IsVertical
                ? new Vector2((float)guideLine.PositionMeters, candidatePointMeters.Y)
                : new Vector2(candidatePointMeters.X, (float)guideLine.PositionMeters);

            float dx = candidate.X - candidatePointMeters.X;
            float dy = candidate.Y - candidatePointMeters.Y;
            float distanceSquared = (dx * dx) + (dy * dy);

            if (distanceSquared > magnetRadiusSquared)
                continue;

            if (!foundSnap || distanceSquared < bestDistanceSquared)
            {
                foundSnap = true;
                bestDistanceSquared = distanceSquared;
                snappedPoint = candidate;
            }
        }

        // The guide is drawn from the unsnapped input to the chosen target, which shows how far
        // the point jumped.
        if (foundSnap)
        {
            SetMagnetGuide(candidatePointMeters, snappedPoint);
            return snappedPoint;
        }

        ClearMagnetGuide();
        return candidatePointMeters;
    }
}

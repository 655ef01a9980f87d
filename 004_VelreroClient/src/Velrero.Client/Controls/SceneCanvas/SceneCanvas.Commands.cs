/*
 * Implements the scene canvas's public editing and navigation commands and the start of pointer
 * input, all working on the shared object list, selection, spatial index, zoom and view origin.
 * View commands such as zooming, fitting, centering and scrolling to a point change
 * _zoomPixelsPerMeter and _viewOriginMeters, clamp the origin to the scene, then refresh the
 * scroll bars and request a render. Editing commands first check CanEditObjects and take a history
 * snapshot before changing anything. They then update the spatial index and mark the scene bounds
 * dirty, and they push one undo step only when something actually changed. The pointer-pressed
 * handler chooses one interaction mode, such as panning, measuring, handle manipulation, area
 * selection or moving. Later pointer handling continues from the state that mode sets.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Generic;
using System.Numerics;
using Windows.Foundation;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;

namespace Velrero.Client.Controls.SceneCanvas;

public sealed partial class SceneCanvas : UserControl
{
    public void ClearObjects()
    {
        // The snapshot is taken before anything is cleared so that undo can restore the full
        // scene.
        var before = CaptureHistorySnapshot();
        var hadObjects = _objects.Count > 0;
        var hadSelection = _selectedObjects.Count > 0;

        _objects.Clear();
        _spatialIndex.Clear();
        _objectDrawOrder.Clear();
        // Draw-order ids restart at 1 because the draw-order map was just emptied, so no old id
        // can collide with a new one.
        _nextObjectDrawOrderId = 1L;
        _sceneBoundsDirty = true;
        ClearSelection();
        UpdateScrollBars();
        RequestRender();

        // An undo step is recorded only if there were objects or a selection to lose; clearing an
        // empty canvas leaves history unchanged.
        PushUndoSnapshot(before, hadObjects || hadSelection);
    }

    /// <summary>
    /// Refreshes an existing object after its state changed outside of the
    /// canvas's own creation/manipulation paths: updates its spatial-index entry,
    /// marks the scene bounds dirty, re-renders and records an undo step.
    /// </summary>
    public void InvalidateObject(SceneCanvasObject sceneObject)
    {
        // Edits are refused while editing is disabled, unless the call comes while history is
        // being applied, so undo and redo can still refresh objects.
        if (!CanEditObjects() && !_isApplyingHistory)
        {
            return;
        }

        if (sceneObject == null)
        {
            return;
        }

        // Objects that are not part of this canvas are ignored, which keeps the spatial index
        // limited to owned objects.
        if (!_objects.Contains(sceneObject))
        {
            return;
        }

        // A before-snapshot is taken only when no pointer interaction is running; during a drag,
        // null is passed to PushUndoSnapshot instead of a fresh snapshot.
        SceneCanvasHistorySnapshot? before = _interactionMode == InteractionMode.None
            ? CaptureHistorySnapshot()
            : null;

        // The index entry is refreshed before the scene bounds are recomputed and before
        // rendering, so hit-testing and scroll ranges see the new geometry.
        _spatialIndex.Update(sceneObject);
        _sceneBoundsDirty = true;
        UpdateScrollBars();
        RequestRender();
        RaiseSelectionGeometryChanged(sceneObject);
        PushUndoSnapshot(before, changed: true);
    }

    public void SetZoom(float zoomPixelsPerMeter, Windows.Foundation.Point? anchorScreenPixels = null)
    {
        // The zoom is kept between 2 and MaxZoomPixelsPerMeter pixels per meter; any change
        // smaller than 0.0001 is treated as no change.
        var nextZoom = Math.Clamp(zoomPixelsPerMeter, 2.0f, MaxZoomPixelsPerMeter);
        if (Math.Abs(_zoomPixelsPerMeter - nextZoom) < 0.0001f)
        {
            return;
        }

        var sceneViewport = GetSceneViewportPixels();
        // With no usable viewport there is nothing to anchor against, so only the zoom value is
        // stored and the origin stays where it was.
        if (sceneViewport.Width < 1 || sceneViewport.Height < 1)
        {
            _zoomPixelsPerMeter = nextZoom;
            UpdateScrollBars();
            RequestRender();
            return;
        }

        // With no anchor given, the zoom is centred on the middle of the scene viewport.
        var anchorPixels = ToVector2(anchorScreenPixels ?? new Windows.Foundation.Point(sceneViewport.X + (sceneViewport.Width * 0.5), sceneViewport.Y + (sceneViewport.Height * 0.5)));
        var anchorWorldBeforeZoom = ScreenToWorld(anchorPixels, sceneViewport);
        _zoomPixelsPerMeter = nextZoom;
        var anchorWorldAfterZoom = ScreenToWorld(anchorPixels, sceneViewport);
        // The origin moves by the anchor's drift in world space, so the same world point stays
        // under the anchor pixel. For example, if the anchor read 10 m before doubling the zoom
        // and 5 m after, the origin moves by +5 m.
        _viewOriginMeters += anchorWorldBeforeZoom - anchorWorldAfterZoom;
        ClampViewOriginToScene(sceneViewport);
        UpdateScrollBars();
        RequestRender();
    }

    public void ZoomIn(Windows.Foundation.Point? anchorScreenPixels = null)
    {
        // Zoom in and zoom out multiply or divide by the same WheelZoomFactor, so one step each
        // way returns to the previous zoom unless clamping cut one of the steps short.
        SetZoom(_zoomPixelsPerMeter * WheelZoomFactor, anchorScreenPixels);
    }

    public void ZoomInToSelection()
    {
        if (TryGetSelectedObjectsBounds(out Rect selectedBounds))
        {
            // Centering happens first, so the anchorless ZoomIn that follows zooms about the
            // viewport centre, which is now the selection's centre. With no selection, only the
            // zoom changes.
            CenterOn(selectedBounds);
        }

        ZoomIn();
    }

    public void ZoomOut(Windows.Foundation.Point? anchorScreenPixels = null)
    {
        SetZoom(_zoomPixelsPerMeter / WheelZoomFactor, anchorScreenPixels);
    }

    public void FitToAllObjects()
    {
        var viewport = GetSceneViewportPixels();
        if (viewport.Width < 1 || viewport.Height < 1)
        {
            return;
        }

        if (!TryGetVisibleObjectsBounds(out Rect sceneBounds))
        {
            // An empty scene falls back to the default zoom, centred on a 20 m by 20 m square
            // around the world origin.
            SetZoom(DefaultZoomPixelsPerMeter);
            CenterOn(new Rect(-10, -10, 20, 20));
            return;
        }

        // Each side gets 8% of the extent as padding, but never less than 0.5 m. For example, 100
        // m of content gets 8 m per side, giving 116 m in total; 2 m of content gets 0.5 m per
        // side.
        var paddingX = Math.Max(0.5, sceneBounds.Width * 0.08);
        var paddingY = Math.Max(0.5, sceneBounds.Height * 0.08);
        var paddedBounds = new Rect(
            sceneBounds.X - paddingX,
            sceneBounds.Y - paddingY,
            sceneBounds.Width + (paddingX * 2.0),
            sceneBounds.Height + (paddingY * 2.0));

        // The 0.001 m floor keeps the division finite for zero-width or zero-height content.
        var paddedWidth = Math.Max(0.001, paddedBounds.Width);
        var paddedHeight = Math.Max(0.001, paddedBounds.Height);
        var fittedWidth = viewport.Width / paddedWidth;
        var fittedHeight = viewport.Height / paddedHeight;
        // The smaller of the two ratios is used so that both axes fit. For example, a 1160 by 600
        // px viewport over 116 m by 20 m gives min(10, 30) = 10 px/m. SetZoom then clamps the
        // result again against its own limits.
        var fittedZoom = (float)Math.Clamp(Math.Min(fittedWidth, fittedHeight), 2.0, 4096.0);
        SetZoom(fittedZoom);

        // Centering has to follow SetZoom, because CenterOn computes the visible half-extent from
        // the zoom that is current at that moment.
        CenterOn(paddedBounds);
    }

    public void FitToSelection()
    {
        var viewport = GetSceneViewportPixels();
        if (viewport.Width < 1 || viewport.Height < 1)
        {
            return;
        }

        if (!TryGetSelectedObjectsBounds(out Rect selectionBounds))
        {
            return;
        }

        var paddedBounds = selectionBounds;
        // Dividing by 0.5 doubles each extent, so the selection fills about half the viewport on
        // its limiting axis. For example, a 4 m selection in 800 px gives 800 / 8 = 100 px/m, and
        // the selection spans 400 px.
        var paddedWidth = Math.Max(0.001, paddedBounds.Width / 0.5);
        var paddedHeight = Math.Max(0.001, paddedBounds.Height / 0.5);
        var fittedWidth = viewport.Width / paddedWidth;
        var fittedHeight = viewport.Height / paddedHeight;
        var fittedZoom = (float)Math.Clamp(Math.Min(fittedWidth, fittedHeight), 2.0, 4096.0);
        SetZoom(fittedZoom);
        // CenterOn receives the unscaled selection bounds; the doubling above only affects the
        // zoom.
        CenterOn(paddedBounds);
    }

    public bool MoveSelectionBy(double deltaXMeters, double deltaYMeters)
    {
        // NaN or infinite offsets are rejected before the float conversion below, so they cannot
        // corrupt object positions.
        if (!CanEditObjects()
            || !double.IsFinite(deltaXMeters)
            || !double.IsFinite(deltaYMeters))
        {
            return false;
        }

        // Offsets under a micrometre on both axes count as no movement and record nothing.
        if (Math.Abs(deltaXMeters) < 0.000001d && Math.Abs(deltaYMeters) < 0.000001d)
        {
            return false;
        }

        return MoveSelectedObjectsWithHistory((float)deltaXMeters, (float)deltaYMeters);
    }

    public bool ScrollToPoint(double xMeters, double yMeters, string? layoutName, double zoomPixelsPerMeter)
    {
        if (!double.IsFinite(xMeters)
            || !double.IsFinite(yMeters)
            || !double.IsFinite(zoomPixelsPerMeter)
            || zoomPixelsPerMeter <= 0.0d)
        {
            return false;
        }

        // A named layout must exist, or the whole call fails before the view is changed. A blank
        // or null name keeps the current active layer.
        if (!string.IsNullOrWhiteSpace(layoutName))
        {
            var targetLayout = FindLayoutByName(layoutName);
            if (targetLayout == null)
            {
                return false;
            }

            ActiveLayer = targetLayout.Id;
        }

        var sceneViewport = GetSceneViewportPixels();
        // If the viewport has no size yet, only the zoom and the pin are stored; the view origin
        // is not recomputed.
        if (sceneViewport.Width < 1 || sceneViewport.Height < 1)
        {
            _zoomPixelsPerMeter = (float)Math.Clamp(zoomPixelsPerMeter, 2.0d, 4096.0d);
            _hasNavigationPin = true;
            _navigationPinMeters = new Vector2((float)xMeters, (float)yMeters);
            RequestRender();
            return true;
        }

        _zoomPixelsPerMeter = (float)Math.Clamp(zoomPixelsPerMeter, 2.0d, 4096.0d);
        // The visible extent in meters is the viewport size divided by the zoom. For example, 1000
        // by 600 px at 50 px/m shows 20 m by 12 m, so a target of (30, 40) gives an origin of (20,
        // 34). Clamping may then move the target off centre.
        var visibleWidth = sceneViewport.Width / _zoomPixelsPerMeter;
        var visibleHeight = sceneViewport.Height / _zoomPixelsPerMeter;
        _viewOriginMeters = new Vector2(
            (float)(xMeters - (visibleWidth * 0.5)),
            (float)(yMeters - (visibleHeight * 0.5)));
        ClampViewOriginToScene(sceneViewport);

        UpdateScrollBars();
        // The pin marks the requested point for rendering until ClearNavigationPin hides it.
        _hasNavigationPin = true;
        _navigationPinMeters = new Vector2((float)xMeters, (float)yMeters);
        RequestRender();
        return true;
    }

    public void ClearNavigationPin()
    {
        // Nothing is re-rendered when no pin is shown.
        if (!_hasNavigationPin)
        {
            return;
        }

        _hasNavigationPin = false;
        RequestRender();
    }

    public bool AddVerticalGuide(double? xMeters = null)
    {
        if (!CanEditObjects())
        {
            return false;
        }

        var viewport = GetSceneViewportPixels();
        var visibleBounds = GetVisibleWorldBounds(viewport);
        // Without an explicit position, the guide is placed at the horizontal centre of the
        // visible world area.
        var guideX = xMeters ?? (visibleBounds.X + (visibleBounds.Width * 0.5));
        // The snapped value is checked for finiteness after snapping, so both a bad input and a
        // degenerate viewport are rejected before history is touched.
        guideX = SnapToStep(guideX, PrecisionMeters);
        if (!double.IsFinite(guideX))
        {
            return false;
        }

        var before = CaptureHistorySnapshot();
        // Guide ids come from a counter that is incremented after each use, so every guide added
        // this way gets a new id. The true flag marks the guide as vertical.
        _guideLines.Add(new SceneGuideLine(_nextGuideId++, true, guideX));
        RequestRender();
        PushUndoSnapshot(before, changed: true);
        return true;
    }

    public bool AddHorizontalGuide(double? yMeters = null)
    {
        if (!CanEditObjects())
        {
            return false;
        }

        var viewport = GetSceneViewportPixels();
        var visibleBounds = GetVisibleWorldBounds(viewport);
        // Without an explicit position, the guide is placed at the vertical centre of the visible
        // world area.
        var guideY = yMeters ?? (visibleBounds.Y + (visibleBounds.Height * 0.5));
        guideY = SnapToStep(guideY, PrecisionMeters);
        if (!double.IsFinite(guideY))
        {
            return false;
        }

        var before = CaptureHistorySnapshot();
        // The false flag marks the guide as horizontal; the id counter is shared with vertical
        // guides.
        _guideLines.Add(new SceneGuideLine(_nextGuideId++, false, guideY));
        RequestRender();
        PushUndoSnapshot(before, changed: true);
        return true;
    }

    public bool MatchSelectionWidth()
    {
        return MatchSelectionDimension(matchWidth: true);
    }

    public bool MatchSelectionHeight()
    {
        return MatchSelectionDimension(matchWidth: false);
    }

    public bool RotateSelectionLeft()
    {
        return RotateSelectionBy(-RotationSnapStepRadians);
    }

    public bool RotateSelectionRight()
    {
        return RotateSelectionBy(RotationSnapStepRadians);
    }

    public bool AlignSelection(SelectionAlignment alignment)
    {
        if (!CanEditObjects())
        {
            return false;
        }

        // SelectedObject is synced with _selectedObjects before the reference object is chosen.
        SyncSelectedObject();
        if (_selectedObjects.Count < 2)
        {
            return false;
        }

        var before = CaptureHistorySnapshot();
        // The reference is SelectedObject when it is still in the selection; otherwise the most
        // recently added selected object is used.
        var reference = SelectedObject;
        if (reference == null || !_selectedObjects.Contains(reference))
        {
            reference = _selectedObjects[^1];
        }

        // A reference on another layer aborts the whole alignment.
        if (reference == null || reference.Layer != ActiveLayer)
        {
            return false;
        }

        // Alignment uses SpatialBoundsMeters, the bounds used for spatial lookups, rather than
        // BoundsMeters.
        var referenceBounds = reference.SpatialBoundsMeters;
        var referenceLeft = referenceBounds.X;
        var referenceRight = referenceBounds.X + referenceBounds.Width;
        var referenceCenterX = referenceBounds.X + (referenceBounds.Width * 0.5);
        var referenceTop = referenceBounds.Y;
        var referenceBottom = referenceBounds.Y + referenceBounds.Height;
        var referenceCenterY = referenceBounds.Y + (referenceBounds.Height * 0.5);

        var anyChanged = false;
        foreach (var sceneObject in _selectedObjects)
        {
            // The reference itself, objects on other layers and objects that cannot move are left
            // where they are.
            if (ReferenceEquals(sceneObject, reference) || sceneObject.Layer != ActiveLayer || !sceneObject.CanMove)
            {
                continue;
            }

            var bounds = sceneObject.SpatialBoundsMeters;
            var deltaX = 0d;
            var deltaY = 0d;

            switch (alignment)
            {
                case SelectionAlignment.Left:
                    // Each case moves along one axis only. For example, Right with a reference at
                    // X = 2 and W = 3 has its right edge at 5, so an object at X = 0 and W = 1
                    // gets deltaX = 5 − 1 = 4.
                    deltaX = referenceLeft - bounds.X;
                    break;
                case SelectionAlignment.Center:
                    deltaX = referenceCenterX - (bounds.X + (bounds.Width * 0.5));
                    break;
                case SelectionAlignment.Right:
                    deltaX = referenceRight - (bounds.X + bounds.Width);
                    break;
                case SelectionAlignment.Top:
                    deltaY = referenceTop - bounds.Y;
                    break;
                case SelectionAlignment.Middle:
                    deltaY = referenceCenterY - (bounds.Y + (bounds.Height * 0.5));
                    break;
                case SelectionAlignment.Bottom:
                    deltaY = referenceBottom - (bounds.Y + bounds.Height);
                    break;
            }

            // The result of MoveObjectBy decides whether anything counted as changed; nothing is
            // recorded unless at least one object moved.
            if (MoveObjectBy(sceneObject, deltaX, deltaY))
            {
                anyChanged = true;
            }
        }

        if (!anyChanged)
        {
            return false;
        }

        _sceneBoundsDirty = true;

        UpdateScrollBars();
        RequestRender();
        RaiseSelectionGeometryChanged(reference: null);
        PushUndoSnapshot(before, changed: true);
        return true;
    }

    private bool MatchSelectionDimension(bool matchWidth)
    {
        if (!CanEditObjects())
        {
            return false;
        }

        SyncSelectedObject();
        if (_selectedObjects.Count < 2)
        {
            return false;
        }

        var reference = SelectedObject;
        // If SelectedObject cannot serve as the reference, because it is missing, on another layer
        // or not resizable, the first resizable selected object on the active layer is used
        // instead.
        if (reference == null || !_selectedObjects.Contains(reference) || reference.Layer != ActiveLayer || !reference.CanResize)
        {
            reference = null;
            foreach (var candidate in _selectedObjects)
            {
                if (candidate.Layer == ActiveLayer && candidate.CanResize)
                {
                    reference = candidate;
                    break;
                }
            }
        }

        if (reference == null)
        {
            return false;
        }

        // Matching reads BoundsMeters, not the spatial bounds used by alignment, so rotation does
        // not inflate the target size.
        var referenceBounds = reference.BoundsMeters;
        var targetSize = matchWidth ? referenceBounds.Width : referenceBounds.Height;
        if (!double.IsFinite(targetSize))
        {
            return false;
        }

        // The target is snapped to PrecisionMeters and held at no less than 0.1 m.
        targetSize = Math.Max(0.1f, SnapToStep(targetSize, PrecisionMeters));
        var before = CaptureHistorySnapshot();
        var anyChanged = false;

        foreach (var sceneObject in _selectedObjects)
        {
            if (ReferenceEquals(sceneObject, reference) || sceneObject.Layer != ActiveLayer || !sceneObject.CanResize)
            {
                continue;
            }

            var bounds = sceneObject.BoundsMeters;
            // Each object is resized about its own centre. For example, an object centred at x = 5
            // with width 1, matched to width 2, becomes X = 4 and W = 2.
            var centerX = bounds.X + (bounds.Width * 0.5);
            var centerY = bounds.Y + (bounds.Height * 0.5);

            var width = matchWidth ? targetSize : bounds.Width;
            var height = matchWidth ? bounds.Height : targetSize;
            width = Math.Max(0.1f, width);
            height = Math.Max(0.1f, height);

            var next = new Rect(centerX - (width * 0.5), centerY - (height * 0.5), width, height);
            next = ApplyPrecision(next);

            // An object whose new rect is close to its old one is not written back, so a selection
            // that already matches reports no change.
            if (!AreRectsClose(bounds, next))
            {
                sceneObject.BoundsMeters = next;
                _spatialIndex.Update(sceneObject);
                anyChanged = true;
            }
        }

        if (!anyChanged)
        {
            return false;
        }

        _sceneBoundsDirty = true;

        UpdateScrollBars();
        RequestRender();
        RaiseSelectionGeometryChanged(reference: null);
        PushUndoSnapshot(before, changed: true);
        return true;
    }

    private bool RotateSelectionBy(double deltaRadians)
    {
        if (!CanEditObjects())
        {
            return false;
        }

        SyncSelectedObject();
        if (_selectedObjects.Count == 0)
        {
            return false;
        }

        var before = CaptureHistorySnapshot();
        var anyChanged = false;
        foreach (var sceneObject in _selectedObjects)
        {
            if (sceneObject.Layer != ActiveLayer || !sceneObject.CanRotate)
            {
                continue;
            }

            // The new rotation is run through SnapToStep with RotationSnapStepRadians. Objects
            // whose value moves by less than 1e-5 rad are skipped.
            var rotation = SnapToStep(sceneObject.RotationRadians + deltaRadians, RotationSnapStepRadians);
            if (Math.Abs(sceneObject.RotationRadians - rotation) < 0.00001)
            {
                continue;
            }

            sceneObject.RotationRadians = rotation;
            // Rotation can change an object's spatial footprint, so its index entry is refreshed.
            _spatialIndex.Update(sceneObject);
            anyChanged = true;
        }

        if (!anyChanged)
        {
            return false;
        }

        _sceneBoundsDirty = true;

        UpdateScrollBars();
        RequestRender();
        RaiseSelectionGeometryChanged(reference: null);
        PushUndoSnapshot(before, changed: true);
        return true;
    }

    public bool LayoutSelection(SelectionLayout layout)
    {
        if (!CanEditObjects())
        {
            return false;
        }

        SyncSelectedObject();
        var before = CaptureHistorySnapshot();
        // The bounds are captured once here, so every layout helper works from the same pre-layout
        // geometry.
        var movable = new List<(SceneCanvasObject Object, Rect Bounds)>();
        foreach (var sceneObject in _selectedObjects)
        {
            if (sceneObject.Layer != ActiveLayer || !sceneObject.CanMove)
            {
                continue;
            }

            movable.Add((sceneObject, sceneObject.SpatialBoundsMeters));
        }

        // Packing and distributing need at least two movable objects on the active layer.
        if (movable.Count < 2)
        {
            return false;
        }

        // Unknown layout values fall through to false, so they record nothing.
        var changed = layout switch
        {
            SelectionLayout.PackLeftToRight => PackSelectionLeftToRight(movable),
            SelectionLayout.PackRightToLeft => PackSelectionRightToLeft(movable),
            SelectionLayout.DistributeHorizontal => DistributeSelectionHorizontally(movable),
            SelectionLayout.PackTopToBottom => PackSelectionTopToBottom(movable),
            SelectionLayout.PackBottomToTop => PackSelectionBottomToTop(movable),
            SelectionLayout.DistributeVertical => DistributeSelectionVertically(movable),
            SelectionLayout.CenterActiveHorizontal => CenterActiveSelectionHorizontally(movable),
            SelectionLayout.CenterActiveVertical => CenterActiveSelectionVertically(movable),
            _ => false
        };

        if (!changed)
        {
            return false;
        }

        _sceneBoundsDirty = true;

        UpdateScrollBars();
        RequestRender();
        RaiseSelectionGeometryChanged(reference: null);
        PushUndoSnapshot(before, changed: true);

        return true;
    }

    public bool BringSelectionToFront()
    {
        if (!CanEditObjects())
        {
            return false;
        }

        var ordered = new List<SceneCanvasObject>();
        foreach (var sceneObject in _selectedObjects)
        {
            if (sceneObject.Layer == ActiveLayer)
            {
                ordered.Add(sceneObject);
            }
        }

        if (ordered.Count == 0)
        {
            return false;
        }

        var before = CaptureHistorySnapshot();

        // Sorting by ZIndex and then by draw order keeps the objects' current relative stacking
        // when they are renumbered.
        ordered.Sort((left, right) =>
        {
            var zCompare = left.ZIndex.CompareTo(right.ZIndex);
            return zCompare != 0
                ? zCompare
                : GetObjectDrawOrder(left).CompareTo(GetObjectDrawOrder(right));
        });

        // The maximum is taken over every active-layer object, including the selected ones. It
        // falls back to 0 when the layer has no objects.
        var maxZ = int.MinValue;
        foreach (var sceneObject in _objects)
        {
            if (sceneObject.Layer == ActiveLayer)
            {
                maxZ = Math.Max(maxZ, sceneObject.ZIndex);
            }
        }

        if (maxZ == int.MinValue)
        {
            maxZ = 0;
        }

        var anyChanged = false;
        // The objects get consecutive indices above the maximum. For example, with a maximum of 7
        // and three selected objects at Z 2, 5 and 5, they become 8, 9 and 10 in their existing
        // order.
        var nextZ = maxZ + 1;
        foreach (var sceneObject in ordered)
        {
            if (sceneObject.ZIndex != nextZ)
            {
                sceneObject.ZIndex = nextZ;
                anyChanged = true;
            }

            nextZ++;
        }

        if (!anyChanged)
        {
            return false;
        }

        RequestRender();
        PushUndoSnapshot(before, changed: true);
        RaiseSelectionGeometryChanged(reference: null);
        return true;
    }

    public bool SendSelectionToBack()
    {
        if (!CanEditObjects())
        {
            return false;
        }

        var ordered = new List<SceneCanvasObject>();
        foreach (var sceneObject in _selectedObjects)
        {
            if (sceneObject.Layer == ActiveLayer)
            {
                ordered.Add(sceneObject);
            }
        }

        if (ordered.Count == 0)
        {
            return false;
        }

        var before = CaptureHistorySnapshot();

        ordered.Sort((left, right) =>
        {
            var zCompare = left.ZIndex.CompareTo(right.ZIndex);
            return zCompare != 0
                ? zCompare
                : GetObjectDrawOrder(left).CompareTo(GetObjectDrawOrder(right));
        });

        // The minimum is taken over all active-layer objects. It falls back to 0 when the layer
        // has none.
        var minZ = int.MaxValue;
        foreach (var sceneObject in _objects)
        {
            if (sceneObject.Layer == ActiveLayer)
            {
                minZ = Math.Min(minZ, sceneObject.ZIndex);
            }
        }

        if (minZ == int.MaxValue)
        {
            minZ = 0;
        }

        var anyChanged = false;
        // The block starts ordered.Count below the minimum, so the last object lands just under
        // it. For example, with a minimum of 0 and three selected objects, they become −3, −2 and
        // −1.
        var nextZ = minZ - ordered.Count;
        foreach (var sceneObject in ordered)
        {
            if (sceneObject.ZIndex != nextZ)
            {
                sceneObject.ZIndex = nextZ;
                anyChanged = true;
            }

            nextZ++;
        }

        if (!anyChanged)
        {
            return false;
        }

        RequestRender();
        PushUndoSnapshot(before, changed: true);
        RaiseSelectionGeometryChanged(reference: null);
        return true;
    }

    public void CenterOn(Rect worldBoundsMeters)
    {
        var viewport = GetSceneViewportPixels();
        if (viewport.Width < 1 || viewport.Height < 1)
        {
            return;
        }

        var centerX = (float)(worldBoundsMeters.X + (worldBoundsMeters.Width * 0.5));
        var centerY = (float)(worldBoundsMeters.Y + (worldBoundsMeters.Height * 0.5));
        // Half the visible extent is half the viewport divided by the zoom. For example, 800 px at
        // 40 px/m gives 10 m, so a centre at x = 25 m puts the origin at 15 m.
        var halfVisibleWidthMeters = (float)(viewport.Width * 0.5 / _zoomPixelsPerMeter);
        var halfVisibleHeightMeters = (float)(viewport.Height * 0.5 / _zoomPixelsPerMeter);
        _viewOriginMeters = new Vector2(centerX - halfVisibleWidthMeters, centerY - halfVisibleHeightMeters);
        // Clamping may keep the bounds from being exactly centred near the scene edges.
        ClampViewOriginToScene(viewport);

        UpdateScrollBars();
        RequestRender();
    }

    private void SceneCanvas_Loaded(object sender, RoutedEventArgs e)
    {
        // _isReleased is cleared on load and set again on unload.
        _isReleased = false;
        UpdateScrollBars();
        RequestRender();
    }

    private void SceneCanvas_Unloaded(object sender, RoutedEventArgs e)
    {
        // Unloading drops any active drag, guide or resize state and cancels pending interaction
        // history, so a later load starts with no interaction in progress.
        _isReleased = true;
        _interactionMode = InteractionMode.None;
        _activeObject = null;
        _activeGuideId = -1;
        _activeResizeHandle = ResizeHandle.None;
        _movingObjects.Clear();
        CancelInteractionHistory();
    }

    private void SceneCanvas_ActualThemeChanged(FrameworkElement sender, object args)
    {
        // Theme resources are refreshed before the render request, so the next frame uses the new
        // theme's colours.
        RefreshThemeResources();
        RequestRender();
    }

    private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateScrollBars();
        RequestRender();
    }

    private void HorizontalScrollBar_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Scroll events are ignored while _isScrollSyncInProgress is set. Otherwise the scroll
        // value is used directly as the view origin in meters.
        if (_isScrollSyncInProgress)
        {
            return;
        }

        _viewOriginMeters.X = (float)e.NewValue;
        RequestRender();
    }

    private void VerticalScrollBar_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_isScrollSyncInProgress)
        {
            return;
        }

        _viewOriginMeters.Y = (float)e.NewValue;
        RequestRender();
    }

    private void Canvas_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        var point = e.GetCurrentPoint(_Canvas);
        if (point == null)
        {
            return;
        }

        // The canvas takes pointer focus on every press, before any of the checks below.
        _Canvas.Focus(FocusState.Pointer);
        var sceneViewport = GetSceneViewportPixels();

        // Both the middle and the right button start panning, but only inside the scene viewport.
        // The start pointer and origin are stored for later pointer handling.
        if (point.Properties.IsMiddleButtonPressed || point.Properties.IsRightButtonPressed)
        {
            if (!sceneViewport.Contains(point.Position))
            {
                return;
            }

            _interactionMode = InteractionMode.Panning;
            _panStartPointerPixels = point.Position;
            _panStartViewOriginMeters = _viewOriginMeters;
            _Canvas.CapturePointer(e.Pointer);
            UpdateCursorForInteraction();
            e.Handled = true;
            return;
        }

        if (!point.Properties.IsLeftButtonPressed)
        {
            return;
        }

        var isMultiSelection = e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control);
        // A left press outside the scene viewport can only start a guide interaction, and only
        // while editing is allowed.
        if (!sceneViewport.Contains(point.Position))
        {
            if (CanEditObjects() && TryHandleGuidePointerPressed(point.Position, sceneViewport, isMultiSelection, e))
            {
                UpdateCursorForInteraction();
                e.Handled = true;
            }
            return;
        }

        var pointerPixels = ToVector2(point.Position);
        var worldPoint = ScreenToWorld(pointerPixels, sceneViewport);
        // Leftover move state and the magnet guide are cleared before any new interaction begins.
        _movingObjects.Clear();
        ClearMagnetGuide();

        // Ruler mode handles every left press inside the viewport, so selection and manipulation
        // below are skipped while it is on.
        if (IsRulerModeEnabled)
        {
            var shift = e.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift);
            // Magnet snapping applies when MagnetEnabled is set, except while Control is held.
            var hardwareMagnetOverride = MagnetEnabled && !isMultiSelection;
            var measurePoint = ResolveMeasurePoint(
                worldPoint,
                hardwareMagnetOverride,
                out var isSnapped);
            // Shift snaps the second point's angle to RulerAngleSnapStepRadians, and only while a
            // start point exists without an end.
            if (shift && _hasMeasureStart && !_hasMeasureEnd)
            {
                measurePoint = SnapLinePointAngle(_measureStartMeters, measurePoint, RulerAngleSnapStepRadians);
            }
            _measureHoverMeters = measurePoint;
            _hasMeasureHover = true;
            _isMeasureHoverSnapped = isSnapped;

            // The first press sets both ends to the same point. The second press sets the end. A
            // third press starts a new measurement.
            if (!_hasMeasureStart || _hasMeasureEnd)
            {
                _measureStartMeters = measurePoint;
                _measureEndMeters = measurePoint;
                _hasMeasureStart = true;
                _hasMeasureEnd = false;
            }
            else
            {
                _measureEndMeters = measurePoint;
                _hasMeasureEnd = true;
            }

            e.Handled = true;
            RequestRender();
            return;
        }

        // Handle handle manipulation starts before generic hit-testing.
        if (!isMultiSelection && CanEditObjects() && _selectedObjects.Count == 1 && SelectedObject != null && SelectedObject.Layer == ActiveLayer)
        {
            var handle = HitTestManipulationHandle(SelectedObject, point.Position, sceneViewport);

            // Line endpoints are checked first, so a line's start or end handle is never treated
            // as a resize handle.
            if (SelectedObject is SceneCanvasLineObject && (handle == ResizeHandle.LineStart || handle == ResizeHandle.LineEnd))
            {
                BeginInteractionHistory();
                _interactionMode = InteractionMode.MovingLinePoint;
                _activeObject = SelectedObject;
                _activeResizeHandle = handle;
                _Canvas.CapturePointer(e.Pointer);
                UpdateCursorForInteraction();
                SceneObjectClicked?.Invoke(this, new SceneCanvasObjectClickedEventArgs(SelectedObject, worldPoint, pointerPixels));
                e.Handled = true;
                RequestRender();
                return;
            }

            if (handle == ResizeHandle.Rotate && SelectedObject.CanRotate)
            {
                BeginInteractionHistory();
                _interactionMode = InteractionMode.RotatingObject;
                _activeObject = SelectedObject;
                _activeResizeHandle = ResizeHandle.Rotate;
                _manipulationStartPointerPixels = point.Position;
                _manipulationStartRotation = SelectedObject.RotationRadians;
                // Rotation keeps the pointer start in pixels, the starting angle and the object's
                // centre as the pivot, for later pointer handling.
                _manipulationPivotWorld = GetObjectCenterWorld(SelectedObject);
                _Canvas.CapturePointer(e.Pointer);
                UpdateCursorForInteraction();
                SceneObjectClicked?.Invoke(this, new SceneCanvasObjectClickedEventArgs(SelectedObject, worldPoint, pointerPixels));
                e.Handled = true;
                RequestRender();
                return;
            }

            if (handle != ResizeHandle.None && SelectedObject.CanResize)
            {
                BeginInteractionHistory();
                _interactionMode = InteractionMode.ResizingObject;
                _activeObject = SelectedObject;
                _activeResizeHandle = handle;
                _manipulationStartPointerWorld = worldPoint;
                _manipulationStartBounds = SelectedObject.BoundsMeters;
                _manipulationStartRotation = SelectedObject.RotationRadians;
                // Resizing stores the starting pointer in world space, the bounds, the rotation
                // and the pivot.
                _manipulationPivotWorld = GetObjectCenterWorld(SelectedObject);
                _Canvas.CapturePointer(e.Pointer);
                UpdateCursorForInteraction();
                SceneObjectClicked?.Invoke(this, new SceneCanvasObjectClickedEventArgs(SelectedObject, worldPoint, pointerPixels));
                e.Handled = true;
                RequestRender();
                return;
            }
        }

        // SceneObjectClicked is raised for every left press that reaches this point inside the
        // viewport, with a null object when empty space was clicked.
        var hitObject = HitTestSceneObject(worldPoint, true);
        SceneObjectClicked?.Invoke(this, new SceneCanvasObjectClickedEventArgs(hitObject, worldPoint, pointerPixels));

        // On empty space, guides take priority over starting an area selection.
        if (hitObject == null && CanEditObjects() && TryHandleGuidePointerPressed(point.Position, sceneViewport, isMultiSelection, e))
        {
            UpdateCursorForInteraction();
            e.Handled = true;
            return;
        }

        if (hitObject == null)
        {
            // Without Control, clicking empty space drops the current selection. With Control, the
            // area selection adds to it.
            if (!isMultiSelection)
            {
                ClearSelection();
            }

            _interactionMode = InteractionMode.AreaSelection;
            _activeObject = null;
            _activeResizeHandle = ResizeHandle.None;
            _areaSelectionStartPixels = point.Position;
            _areaSelectionCurrentPixels = point.Position;
            _areaSelectionAdditive = isMultiSelection;
            _Canvas.CapturePointer(e.Pointer);
            UpdateCursorForInteraction();
            e.Handled = true;
            RequestRender();
            return;
        }

        // A Control-click toggles the hit object's selection and starts no drag.
        if (isMultiSelection)
        {
            ToggleSelection(hitObject);
            _interactionMode = InteractionMode.None;
            _activeObject = null;
            _activeResizeHandle = ResizeHandle.None;
            RequestRender();
            e.Handled = true;
            return;
        }

        var objectWasSelected = IsObjectSelected(hitObject);
        if (!objectWasSelected)
        {
            SetSingleSelection(hitObject);
        }

        // With RequireSelectionBeforeMove set, the first click on an unselected object only
        // selects it; dragging takes a second press.
        if (RequireSelectionBeforeMove && !objectWasSelected)
        {
            _interactionMode = InteractionMode.None;
            _activeObject = null;
            _activeResizeHandle = ResizeHandle.None;
            RequestRender();
            e.Handled = true;
            return;
        }

        // When editing is disabled, clicking still selects, but nothing can be dragged.
        if (!CanEditObjects())
        {
            _interactionMode = InteractionMode.None;
            _activeObject = null;
            _activeResizeHandle = ResizeHandle.None;
            RequestRender();
            e.Handled = true;
            return;
        }

        // The set of objects to move is built from the hit object before the move starts.
        PrepareMovingObjects(hitObject);
        if (hitObject != null && hitObject.Layer == ActiveLayer && hitObject.CanMove)
        {
            BeginInteractionHistory();
            _interactionMode = InteractionMode.MovingObject;
            _activeObject = hitObject;
            _activeResizeHandle = ResizeHandle.None;
            _manipulationStartPointerWorld = worldPoint;
            _manipulationStartBounds = hitObject.BoundsMeters;
            _Canvas.CapturePointer(e.Pointer);
            UpdateCursorForInteraction();
            e.Handled = true;
            RequestRender();
            return;
        }

        // A hit object that cannot move leaves no interaction active; only the hover cursor is
        // refreshed.
        _interactionMode = InteractionMode.None;
        _activeObject = null;
        _activeResizeHandle = ResizeHandle.None;
        UpdateHoverCursor(point.Position, sceneViewport, e.KeyModifiers);
        RequestRender();
    }
}

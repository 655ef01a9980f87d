/*
 * Turns pointer input on the scene canvas into view and edit actions. A double tap removes a guide
 * line under the pointer, or adds a guide when it lands on a ruler. Pointer moves either drive a
 * ruler measurement hover or feed the active drag: panning, moving, resizing or rotating objects,
 * dragging a guide or line endpoint, or area selection. The move handler reads `_interactionMode`,
 * `_activeObject`, `_movingObjects` and the `_manipulationStart*` fields as the fixed baseline for
 * each drag, and the release handler commits or cancels history and resets them all. The wheel
 * either zooms or scrolls the view.
 */
using System;
using System.Linq;
using System.Numerics;
using Windows.Foundation;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;
using Windows.UI.Core;

namespace Velrero.Client.Controls.SceneCanvas;

public sealed partial class SceneCanvas
{
    #region Events

    /// <summary>
    /// Guide removal takes priority over ruler handling, so a double tap on a guide that overlaps a
    /// ruler removes the guide and adds nothing.
    /// </summary>
    private void Canvas_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (!CanEditObjects())
        {
            return;
        }

        var point = e.GetPosition(_Canvas);
        var rect = GetSceneViewportPixels();
        if (TryHitGuideLine(point, rect, out var guideId, out _))
        {
            // The snapshot is taken before the removal so undo can bring the guide back. It is
            // pushed only when `RemoveGuideById` reports that a guide was actually removed.
            var snapshot = CaptureHistorySnapshot();
            if (RemoveGuideById(guideId))
            {
                PushUndoSnapshot(snapshot);
                ClearMagnetGuide();
                RequestRender();
            }

            // The event is marked handled even when removal fails, so a tap on a guide never falls
            // through to the ruler branch.
            e.Handled = true;
            return;
        }

        if (!AreRulersVisible)
        {
            return;
        }

        // Both ruler bands are 28 pixels thick. The early return above means rulers are visible
        // here, so these conditionals always yield 28.
        var rulerThickness = AreRulersVisible ? 28f : 0;
        var leftRulerWidth = AreRulersVisible ? 28f : 0;
        var x = (float)point.X;
        var y = (float)point.Y;
        // The horizontal ruler is the top strip to the right of the left ruler, and the vertical
        // ruler is the left strip below the top one. The exact corner point (28, 28) satisfies
        // both tests, and the horizontal branch wins. For example, a tap at (100, 10) hits the
        // horizontal ruler.
        var isHorizontalRuler = y >= 0 && y <= rulerThickness && x >= leftRulerWidth;
        var isVerticalRuler = x >= 0 && x <= leftRulerWidth && y >= rulerThickness;
        if (!isHorizontalRuler && !isVerticalRuler)
        {
            return;
        }

        if (isHorizontalRuler)
        {
            // Only the converted X is used. The viewport's vertical centre just supplies a Y for
            // `ScreenToWorld`. A tap at x = 100 therefore creates a vertical guide at the world X
            // under that column.
            var centerYPixels = (float)(rect.Y + rect.Height * 0.5);
            var world = ScreenToWorld(new Vector2(x, centerYPixels), rect);
            AddVerticalGuide(world.X);
            e.Handled = true;
            return;
        }

        // This mirrors the horizontal case: the tap's Y becomes a horizontal guide, and the X is
        // the viewport centre, whose converted value is discarded.
        var centerXPixels = (float)(rect.X + rect.Width * 0.5);
        var guideWorld = ScreenToWorld(new Vector2(centerXPixels, y), rect);
        AddHorizontalGuide(guideWorld.Y);
        e.Handled = true;
    }

    /// <summary>
    /// Ruler measurement runs only while no drag is active. Otherwise the handler dispatches on
    /// `_interactionMode`, and every drag case recomputes from the values captured when the drag
    /// began rather than adding up per-move deltas.
    /// </summary>
    private void Canvas_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        var point = e.GetCurrentPoint(_Canvas);
        if (point is null)
        {
            return;
        }

        var rect = GetSceneViewportPixels();
        if (IsRulerModeEnabled && _interactionMode == InteractionMode.None)
        {
            if (!rect.Contains(point.Position))
            {
                // Any measure hover or magnet guide is cleared when the pointer leaves the
                // viewport. A render is requested only if one of them was showing, so idle moves
                // outside the viewport cause no redraw.
                var wasHovering = _hasMeasureHover || _hasMagnetGuide;
                _hasMeasureHover = false;
                _isMeasureHoverSnapped = false;
                ClearMagnetGuide();
                if (wasHovering)
                {
                    RequestRender();
                }

                UpdateHoverCursor(point.Position, rect, e.KeyModifiers);
                return;
            }

            var rawMeasurePoint = ScreenToWorld(ToVector2(point.Position), rect);
            // Shift constrains the measurement line's angle, and Control turns off the magnet even
            // when `MagnetEnabled` is set.
            var shiftLineSnap = e.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift);
            var enableMagnet = MagnetEnabled && !e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control);
            var measurePoint = ResolveMeasurePoint(rawMeasurePoint, enableMagnet, out var snappedToObject);
            // Angle snapping applies only while the second point is being chosen, that is, when a
            // start exists but no end does, and it snaps relative to that start.
            if (shiftLineSnap && _hasMeasureStart && !_hasMeasureEnd)
            {
                measurePoint = SnapLinePointAngle(_measureStartMeters, measurePoint, RulerAngleSnapStepRadians);
            }

            _measureHoverMeters = measurePoint;
            _hasMeasureHover = true;
            _isMeasureHoverSnapped = snappedToObject;
            // While the second point is pending, the end follows the hover point so the live
            // measurement line is drawn. Once an end is fixed, only the hover marker moves.
            if (_hasMeasureStart && !_hasMeasureEnd)
            {
                _measureEndMeters = measurePoint;
            }

            RequestRender();
            e.Handled = true;
            UpdateHoverCursor(point.Position, rect, e.KeyModifiers);
            return;
        }

        if (_interactionMode == InteractionMode.None)
        {
            UpdateHoverCursor(point.Position, rect, e.KeyModifiers);
            return;
        }

        // The cursor is re-applied on every move, but `SetCursor` returns early when the shape is
        // unchanged.
        UpdateCursorForInteraction();

        switch (_interactionMode)
        {
            case InteractionMode.Panning:
                // The pixel offset from the press position is converted to meters by dividing by
                // the zoom and subtracted from the origin captured at press. For example, dragging
                // 100 px right at 50 px/m puts the origin 2 m left of where it started.
                var deltaX = (float)(point.Position.X - _panStartPointerPixels.X);
                var deltaY = (float)(point.Position.Y - _panStartPointerPixels.Y);
                _viewOriginMeters = _panStartViewOriginMeters
                    - new Vector2(deltaX / _zoomPixelsPerMeter, deltaY / _zoomPixelsPerMeter);
                ClampViewOriginToScene(rect);
                UpdateScrollBars();
                RequestRender();
                e.Handled = true;
                break;
            case InteractionMode.MovingObject:
                {
                    if (_activeObject is null)
                    {
                        break;
                    }

                    // The offset is measured in world space from the pointer's press position and
                    // applied to the start bounds, so each move is an absolute placement from the
                    // press, not a step from the last move.
                    var pointerWorldPoint = ScreenToWorld(ToVector2(point.Position), rect);
                    var delta = pointerWorldPoint - _manipulationStartPointerWorld;
                    var transformedBounds = new Rect(
                        _manipulationStartBounds.X + delta.X,
                        _manipulationStartBounds.Y + delta.Y,
                        _manipulationStartBounds.Width,
                        _manipulationStartBounds.Height);

                    var enableMagnet = !e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control);
                    // The magnet guide state from before this move is kept so that a change in the
                    // guide alone, with no bounds change, still triggers a render.
                    var hadGuide = _hasMagnetGuide;
                    var previousSourceMeters = _magnetGuideSourceMeters;
                    var previousTargetMeters = _magnetGuideTargetMeters;
                    if (enableMagnet)
                    {
                        transformedBounds = ApplyMagnetToMove(_activeObject, transformedBounds);
                    }
                    else
                    {
                        ClearMagnetGuide();
                    }

                    transformedBounds = ApplyPrecision(transformedBounds);
                    // After magnet and precision adjustments, the active bounds' offset becomes
                    // the shared move delta. Each moving object gets it added to its own start
                    // bounds, which keeps a group's relative layout intact.
                    var moveDeltaX = transformedBounds.X - _manipulationStartBounds.X;
                    var moveDeltaY = transformedBounds.Y - _manipulationStartBounds.Y;

                    var changed = false;
                    var guideChanged = hadGuide != _hasMagnetGuide
                        || (_hasMagnetGuide
                            && (!ArePointsClose(previousSourceMeters, _magnetGuideSourceMeters)
                                || !ArePointsClose(previousTargetMeters, _magnetGuideTargetMeters)));

                    foreach (var (movingObject, startBounds) in _movingObjects)
                    {
                        var candidateBounds = new Rect(
                            startBounds.X + moveDeltaX,
                            startBounds.Y + moveDeltaY,
                            startBounds.Width,
                            startBounds.Height);

                        // Each object's position is snapped on its own. Objects whose bounds would
                        // not change are skipped, so they get no index update and no change flag.
                        candidateBounds = ApplyPositionPrecision(candidateBounds);
                        if (AreRectsClose(movingObject.BoundsMeters, candidateBounds))
                        {
                            continue;
                        }

                        movingObject.BoundsMeters = candidateBounds;
                        _spatialIndex.Update(movingObject);
                        changed = true;
                    }

                    if (changed)
                    {
                        // `_interactionChanged` tells the release handler whether to commit
                        // history. `_sceneBoundsDirty` marks the scene extents as needing
                        // recomputation.
                        _interactionChanged = true;
                        _sceneBoundsDirty = true;
                        RaiseSelectionGeometryChanged();
                    }

                    if ((changed || guideChanged))
                    {
                        RequestRender();
                    }

                    e.Handled = true;
                    break;
                }
            case InteractionMode.MovingGuideLine:
                // The guide is looked up by id on every move. If the id no longer resolves, the
                // move is ignored.
                var hasGuide = TryGetGuideById(_activeGuideId, out var guideLine);
                if (!hasGuide)
                {
                    break;
                }

                var pointerMeters = ScreenToWorld(ToVector2(point.Position), rect);
                var enableGuideMagnet = !e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control);
                // A vertical guide follows the pointer's X and a horizontal guide follows its Y.
                double targetPosition = _activeGuideIsVertical ? pointerMeters.X : pointerMeters.Y;
                // The position is snapped to `PrecisionMeters` both before and after the magnet,
                // so a magnet result also lands on the precision grid.
                targetPosition = SnapToStep(targetPosition, PrecisionMeters);
                if (enableGuideMagnet && MagnetEnabled)
                {
                    targetPosition = ApplyMagnetToGuide(guideLine, targetPosition, pointerMeters, rect);
                }
                else
                {
                    ClearMagnetGuide();
                }

                targetPosition = SnapToStep(targetPosition, PrecisionMeters);

                // A non-finite target, or a change below 0.00001 m, is swallowed without a render,
                // but the event is still marked handled.
                if (!double.IsFinite(targetPosition) || Math.Abs(guideLine.PositionMeters - targetPosition) < 0.00001)
                {
                    e.Handled = true;
                    break;
                }

                guideLine.PositionMeters = targetPosition;
                _interactionChanged = true;
                RequestRender();
                e.Handled = true;
                break;
            case InteractionMode.MovingLinePoint:
                // The pattern match both checks that the active object is a line and gives a typed
                // reference to it. Any other object type skips the drag.
                if (_activeObject is not SceneCanvasLineObject draggedLine)
                {
                    break;
                }

                var linePointMeters = ScreenToWorld(ToVector2(point.Position), rect);
                // The point is snapped to the precision grid first. Shift then constrains it to
                // `RotationSnapStepRadians` around the opposite endpoint, and the magnet runs
                // last, so a magnet snap can override the angle.
                var snappedLinePoint = new Vector2(
                    (float)SnapToStep(linePointMeters.X, PrecisionMeters),
                    (float)SnapToStep(linePointMeters.Y, PrecisionMeters));
                var snapLineAngle = e.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift);
                var disableLinePointMagnet = e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control);

                var vectorChanged = false;
                if (_activeResizeHandle == ResizeHandle.LineStart)
                {
                    var sourceStart = draggedLine.StartPointMeters;
                    if (snapLineAngle)
                    {
                        snappedLinePoint = SnapLinePointAngle(
                            draggedLine.EndPointMeters,
                            snappedLinePoint,
                            RotationSnapStepRadians);
                    }

                    if (!disableLinePointMagnet)
                    {
                        snappedLinePoint = ApplyMagnetToPoint(draggedLine, snappedLinePoint);
                    }
                    else
                    {
                        ClearMagnetGuide();
                    }

                    draggedLine.StartPointMeters = snappedLinePoint;
                    vectorChanged = !ArePointsClose(sourceStart, draggedLine.StartPointMeters);
                }
                else if (_activeResizeHandle == ResizeHandle.LineEnd)
                {
                    var sourceEnd = draggedLine.EndPointMeters;
                    if (snapLineAngle)
                    {
                        snappedLinePoint = SnapLinePointAngle(
                            draggedLine.StartPointMeters,
                            snappedLinePoint,
                            RotationSnapStepRadians);
                    }

                    if (!disableLinePointMagnet)
                    {
                        snappedLinePoint = ApplyMagnetToPoint(draggedLine, snappedLinePoint);
                    }
                    else
                    {
                        ClearMagnetGuide();
                    }

                    draggedLine.EndPointMeters = snappedLinePoint;
                    vectorChanged = !ArePointsClose(sourceEnd, draggedLine.EndPointMeters);
                }

                // Only real endpoint movement marks the interaction as changed for history. The
                // index update, render and geometry event below still run on every move.
                if (vectorChanged)
                {
                    _interactionChanged = true;
                }

                _spatialIndex.Update(draggedLine);
                _sceneBoundsDirty = true;
                RequestRender();
                RaiseSelectionGeometryChanged(draggedLine);
                e.Handled = true;
                break;
            case InteractionMode.ResizingObject:
                {
                    if (_activeObject is null)
                    {
                        break;
                    }

                    // For a resize, the magnet acts on the pointer rather than on the bounds.
                    // `ResizeBounds` then rebuilds the bounds from the start bounds, rotation and
                    // pivot captured at press, using the given handle.
                    var pointerMetersForSize = ScreenToWorld(ToVector2(point.Position), rect);

                    var hasResizeGuide = _hasMagnetGuide;
                    var previousSourceMeters = _magnetGuideSourceMeters;
                    var previousTargetMeters = _magnetGuideTargetMeters;
                    if (!e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control))
                    {
                        pointerMetersForSize = ApplyMagnetToPoint(_activeObject, pointerMetersForSize);
                    }
                    else
                    {
                        ClearMagnetGuide();
                    }

                    var candidateBounds = ResizeBounds(
                        _manipulationStartBounds,
                        _manipulationStartRotation,
                        _manipulationPivotWorld,
                        _activeResizeHandle,
                        pointerMetersForSize,
                        snapToStep: true,
                        PrecisionMeters);
                    candidateBounds = ApplyPrecision(candidateBounds);

                    // This uses the same guide-change test as the move case, so a render can
                    // happen for a guide change even when the size stays the same.
                    var resizeGuideChanged = hasResizeGuide != _hasMagnetGuide
                        || (_hasMagnetGuide
                            && (!ArePointsClose(previousSourceMeters, _magnetGuideSourceMeters)
                                || !ArePointsClose(previousTargetMeters, _magnetGuideTargetMeters)));

                    // When the bounds are unchanged, the object, index and history flag are left
                    // alone, and a render is requested only if the magnet guide changed.
                    if (AreRectsClose(_activeObject.BoundsMeters, candidateBounds))
                    {
                        if (resizeGuideChanged)
                        {
                            RequestRender();
                        }

                        e.Handled = true;
                        break;
                    }

                    _activeObject.BoundsMeters = candidateBounds;
                    _spatialIndex.Update(_activeObject);
                    _interactionChanged = true;
                    _sceneBoundsDirty = true;
                    RequestRender();
                    RaiseSelectionGeometryChanged(_activeObject);
                    e.Handled = true;
                    break;
                }
            case InteractionMode.RotatingObject:
                {
                    if (_activeObject is null)
                    {
                        break;
                    }

                    // The rotation is the angle between two vectors from the pivot, measured in
                    // screen pixels: one to the press position and one to the current pointer.
                    // Screen Y grows downward, so a positive delta turns clockwise on screen. For
                    // example, a start vector (10, 0) and a current vector (0, 10) give +π/2 added
                    // to the start rotation.
                    var pivotScreen = WorldToScreen(_manipulationPivotWorld, rect);
                    var startVector = new Vector2(
                        (float)(_manipulationStartPointerPixels.X - pivotScreen.X),
                        (float)(_manipulationStartPointerPixels.Y - pivotScreen.Y));
                    var currentVector = new Vector2(
                        (float)(point.Position.X - pivotScreen.X),
                        (float)(point.Position.Y - pivotScreen.Y));
                    // When the pointer is within 0.01 px of the pivot, the angle is undefined or
                    // unstable, so the move is ignored.
                    if (startVector.LengthSquared() < 0.0001f || currentVector.LengthSquared() < 0.0001f)
                    {
                        break;
                    }

                    var startAngle = Math.Atan2(startVector.Y, startVector.X);
                    var currentAngle = Math.Atan2(currentVector.Y, currentVector.X);
                    var delta = currentAngle - startAngle;
                    var targetRotation = _manipulationStartRotation + delta;

                    // Rotation snaps to `RotationSnapStepRadians` unless Control is held.
                    var rotateSnap = !e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control);
                    if (rotateSnap)
                    {
                        targetRotation = SnapToStep(targetRotation, RotationSnapStepRadians);
                    }

                    // Changes below 0.00001 rad leave the object untouched, which avoids index
                    // updates and geometry events for jitter.
                    if (Math.Abs(_activeObject.RotationRadians - targetRotation) < 0.00001)
                    {
                        e.Handled = true;
                        break;
                    }

                    _activeObject.RotationRadians = targetRotation;
                    _spatialIndex.Update(_activeObject);
                    _interactionChanged = true;
                    _sceneBoundsDirty = true;
                    RequestRender();
                    RaiseSelectionGeometryChanged(_activeObject);
                    e.Handled = true;
                    break;
                }
            // Only the current corner is recorded here. The selection itself is resolved on
            // release.
            case InteractionMode.AreaSelection:
                _areaSelectionCurrentPixels = point.Position;
                RequestRender();
                e.Handled = true;
                break;
        }
    }

    private void Canvas_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // A release with no active interaction leaves everything, including the cursor and
        // history, unchanged.
        if (_interactionMode == InteractionMode.None)
        {
            return;
        }

        if (_interactionMode == InteractionMode.AreaSelection)
        {
            var selectionRectPixels = GetAreaSelectionRectPixels();
            // A rectangle narrower or shorter than 3 px is treated as a click, and `SelectByArea`
            // is not called. Larger rectangles are converted from pixels to meters against the
            // current viewport first.
            if (selectionRectPixels.Width >= 3 && selectionRectPixels.Height >= 3)
            {
                //Convert to meters
                var selectionRect = ScreenRectToWorldRect(selectionRectPixels, GetSceneViewportPixels());
                SelectByArea(selectionRect, _areaSelectionAdditive);
            }
        }
        else if (_interactionMode == InteractionMode.MovingObject)
        {
            // Every moved object's index entry is refreshed once more at the end of the drag.
            foreach (var (movingObject, _) in _movingObjects)
            {
                _spatialIndex.Update(movingObject);
            }
        }
        else if (_activeObject is not null)
        {
            _spatialIndex.Update(_activeObject);
        }

        // Scene bounds are flagged and the scroll bars refreshed for every ended interaction,
        // including panning and area selection.
        _sceneBoundsDirty = true;
        UpdateScrollBars();

        // Edit and pan modes commit the history opened for the drag, passing whether anything
        // changed. Area selection and any other mode cancel it.
        switch (_interactionMode)
        {
            case InteractionMode.Panning:
            case InteractionMode.MovingObject:
            case InteractionMode.MovingGuideLine:
            case InteractionMode.ResizingObject:
            case InteractionMode.RotatingObject:
            case InteractionMode.MovingLinePoint:
                EndInteractionHistory(_interactionChanged);
                break;
            default:
                CancelInteractionHistory();
                break;
        }

        // The state is reset so the next pointer move takes the hover path. The magnet guide is
        // cleared, and the capture of this pointer is released.
        _interactionMode = InteractionMode.None;
        _activeObject = null;
        _activeGuideId = -1;
        _activeResizeHandle = ResizeHandle.None;
        _movingObjects.Clear();
        ClearMagnetGuide();
        _Canvas.ReleasePointerCapture(e.Pointer);
        var releasePoint = e.GetCurrentPoint(_Canvas);
        // If the release position cannot be read, the cursor is updated for a point off the
        // canvas.
        var hoverPoint = releasePoint is null
            ? new Point(-1, -1)
            : releasePoint.Position;
        UpdateHoverCursor(hoverPoint, GetSceneViewportPixels(), e.KeyModifiers);
        RequestRender();
        e.Handled = true;
    }

    private void Canvas_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        // During an active interaction the exit is ignored, leaving the drag state and pointer
        // capture untouched.
        if (_interactionMode != InteractionMode.None)
        {
            return;
        }

        if (IsRulerModeEnabled &&
            (_hasMeasureHover || _hasMagnetGuide))
        {
                _hasMeasureHover = false;
                _isMeasureHoverSnapped = false;
                ClearMagnetGuide();
                RequestRender();
        }

        _Canvas.ReleasePointerCaptures();
        SetCursor(InputSystemCursorShape.Arrow);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// The cursor is chosen by priority: an active interaction, then ruler mode, then a guide's
    /// remove handle, then a manipulation handle of the selection, then an object under the
    /// pointer, then a guide line, and finally the arrow.
    /// </summary>
    private void UpdateHoverCursor(
        Point pointerPixels,
        Rect sceneViewportPixels,
        VirtualKeyModifiers keyModifiers)
    {
        if (_interactionMode != InteractionMode.None)
        {
            UpdateCursorForInteraction();
            return;
        }

        if (IsRulerModeEnabled)
        {
            SetCursor(sceneViewportPixels.Contains(pointerPixels)
                ? InputSystemCursorShape.Cross
                : InputSystemCursorShape.Arrow);
            return;
        }

        if (CanEditObjects() && TryHitGuideRemoveHandle(pointerPixels, sceneViewportPixels, out _))
        {
            SetCursor(InputSystemCursorShape.Hand);
            return;
        }

        if (sceneViewportPixels.Contains(pointerPixels))
        {
            // Handles are only offered when exactly one object is selected, it is on the active
            // layer, and Control is not held.
            if (!keyModifiers.HasFlag(VirtualKeyModifiers.Control)
                && _selectedObjects.Count == 1
                && SelectedObject is not null
                && SelectedObject.Layer == ActiveLayer)
            {
                var handle = HitTestManipulationHandle(SelectedObject, pointerPixels, sceneViewportPixels);
                if (handle != ResizeHandle.None)
                {
                    SetCursor(GetCursorForResizeHandle(handle));
                    return;
                }
            }

            var worldPoint = ScreenToWorld(ToVector2(pointerPixels), sceneViewportPixels);
            var currentHoverObject = HitTestSceneObject(worldPoint, true);
            if (currentHoverObject is not null)
            {
                // An object under the pointer shows a move cursor only when editing is allowed and
                // the object can move; otherwise it shows the arrow.
                SetCursor(CanEditObjects() && currentHoverObject.CanMove
                    ? InputSystemCursorShape.SizeAll
                    : InputSystemCursorShape.Arrow);
                return;
            }
        }

        // Guide lines are tested after objects, so an object over a guide takes the cursor.
        if (CanEditObjects()
            && TryHitGuideLine(pointerPixels, sceneViewportPixels, out _, out var isVertical))
        {
            SetCursor(isVertical ? InputSystemCursorShape.SizeWestEast : InputSystemCursorShape.SizeNorthSouth);
            return;
        }

        SetCursor(InputSystemCursorShape.Arrow);
    }

    private void UpdateCursorForInteraction()
    {
        switch (_interactionMode)
        {
            case InteractionMode.Panning:
            case InteractionMode.MovingObject:
                SetCursor(InputSystemCursorShape.SizeAll);
                break;
            case InteractionMode.MovingGuideLine:
                SetCursor(_activeGuideIsVertical ? InputSystemCursorShape.SizeWestEast : InputSystemCursorShape.SizeNorthSouth);
                break;
            case InteractionMode.AreaSelection:
            case InteractionMode.MovingLinePoint:
                SetCursor(InputSystemCursorShape.Cross);
                break;
            case InteractionMode.ResizingObject:
                SetCursor(GetCursorForResizeHandle(_activeResizeHandle));
                break;
            case InteractionMode.RotatingObject:
                SetCursor(InputSystemCursorShape.Hand);
                break;
            default:
                SetCursor(InputSystemCursorShape.Arrow);
                break;
        }
    }

    /// <summary>
    /// Edge handles get single-axis arrows, corners get diagonal arrows, and line endpoints get a
    /// cross. `None` and any unlisted handle fall back to the arrow.
    /// </summary>
    private static InputSystemCursorShape GetCursorForResizeHandle(ResizeHandle handle)
        => handle switch
        {
            ResizeHandle.Left or ResizeHandle.Right => InputSystemCursorShape.SizeWestEast,
            ResizeHandle.Top or ResizeHandle.Bottom => InputSystemCursorShape.SizeNorthSouth,
            ResizeHandle.TopLeft or ResizeHandle.BottomRight => InputSystemCursorShape.SizeNorthwestSoutheast,
            ResizeHandle.TopRight or ResizeHandle.BottomLeft => InputSystemCursorShape.SizeNortheastSouthwest,
            ResizeHandle.Rotate => InputSystemCursorShape.Hand,
            ResizeHandle.LineStart or ResizeHandle.LineEnd => InputSystemCursorShape.Cross,
            _ => InputSystemCursorShape.Arrow
        };

    /// <summary>
    /// The method does nothing when the shape is already current or the canvas is not yet
    /// available. Cursor objects are cached per shape, so each shape is created at most once.
    /// </summary>
    private void SetCursor(InputSystemCursorShape shape)
    {
        if (_cursorShape == shape || _Canvas is null)
        {
            return;
        }

        if (!_cursorCache.TryGetValue(shape, out var cursor))
        {
            cursor = InputSystemCursor.Create(shape);
            _cursorCache[shape] = cursor;
        }

        ProtectedCursor = cursor;
        _cursorShape = shape;
    }
    #endregion

    #region Wheel
    private void Canvas_PointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        var point = e.GetCurrentPoint(_Canvas);
        if (point is null)
        {
            return;
        }

        var rect = GetSceneViewportPixels();
        // A zero delta or a pointer outside the viewport leaves the event unhandled.
        var delta = point.Properties.MouseWheelDelta;

        if (delta == 0)
        {
            return;
        }

        if (!rect.Contains(point.Position))
        {
            return;
        }

        if (e.KeyModifiers.HasFlag(VirtualKeyModifiers.Control))
        {
            // With Control held, the zoom is multiplied or divided by `WheelZoomFactor` depending
            // on the wheel direction, and the pointer position is passed to `SetZoom`.
            var zoomFactor = delta > 0 ? WheelZoomFactor : 1 / WheelZoomFactor;
            SetZoom(_zoomPixelsPerMeter * zoomFactor, point.Position);
            e.Handled = true;
            return;
        }

        var visibleWorld = GetVisibleWorldBounds(rect);
        // The scroll step is 12% of the visible world height, but never below 0.5 m. For example,
        // 20 m visible gives 2.4 m, while 3 m visible gives 0.36 m, raised to 0.5 m.
        var step = (float)Math.Max(0.5, visibleWorld.Height * 0.12);

        // Shift scrolls horizontally. A positive delta, the wheel turned away from the user,
        // decreases the origin coordinate, and the origin is then clamped to the scene.
        if (e.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift))
        {
            _viewOriginMeters.X += delta > 0 ? -step : step;
        }
        else
        {
            _viewOriginMeters.Y += delta > 0 ? -step : step;
        }

        ClampViewOriginToScene(rect);
        UpdateScrollBars();
        RequestRender();
        e.Handled = true;
    }
    #endregion
}

/*
 * Handles selection and layout editing on the scene canvas: hit testing objects and guide lines,
 * keeping the multi-selection and its primary object in step, and moving, packing, distributing
 * and centering selected objects. Hit tests and area selection read candidates from the spatial
 * index through a shared query token, then filter by active layer and visibility. Every move goes
 * through precision snapping and then updates the spatial index so later queries see the new
 * bounds. Sorts break ties on a lazily assigned draw-order id, so equal coordinates give a
 * repeatable order. Changes that touch history capture a snapshot first and push it only when
 * something actually changed.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using Windows.Foundation;
using Windows.System;
using Windows.UI;

namespace Velrero.Client.Controls.SceneCanvas;

public sealed partial class SceneCanvas : UserControl
{
    private SceneCanvasObject HitTestSceneObject(Vector2 worldPointMeters, bool activeLayerOnly)
    {
        // The padding is about 6 screen pixels expressed in meters, but never below 5 cm. At 40
        // px/m it is 6/40 = 0.15 m; at 200 px/m, 6/200 = 0.03 m is raised to 0.05 m.
        float hitPaddingMeters = Math.Max(0.05f, 6f / _zoomPixelsPerMeter);
        Rect queryRect =
            new Rect(
                worldPointMeters.X - hitPaddingMeters,
                worldPointMeters.Y - hitPaddingMeters,
                hitPaddingMeters * 2f,
                hitPaddingMeters * 2f);

        _hitTestObjects.Clear();
        // Advances the shared query token and wraps to 1 instead of overflowing past int.MaxValue.
        // SelectByArea advances the same token.
        _queryToken = _queryToken == int.MaxValue ? 1 : _queryToken + 1;
        // The index query only gathers candidates near the padded rectangle. The exact test is
        // sceneObject.HitTest in the loop below.
        _spatialIndex.Query(queryRect, _hitTestObjects, _queryToken);
        // The loop returns the first accepted object, so the order from CompareObjectsForHitTest
        // decides which of several overlapping objects wins.
        _hitTestObjects.Sort(CompareObjectsForHitTest);

        foreach (SceneCanvasObject sceneObject in _hitTestObjects)
        {
            if (activeLayerOnly && sceneObject.Layer != ActiveLayer)
            {
                continue;
            }

            if (!IsSceneObjectVisible(sceneObject))
            {
                continue;
            }

            // The same padding is passed on, so the fine test is as forgiving as the query
            // rectangle was.
            if (sceneObject.HitTest(worldPointMeters, hitPaddingMeters))
            {
                return sceneObject;
            }
        }

        return null;
    }

    private bool TryHandleGuidePointerPressed(
        Point pointerPixels,
        Rect sceneViewportPixels,
        bool isCtrlPressed,
        PointerRoutedEventArgs pointerArgs)
    {
        // The remove handle is checked before the guide line itself, because a handle sits on its
        // guide's screen coordinate and would otherwise start a drag.
        if (TryHitGuideRemoveHandle(pointerPixels, sceneViewportPixels, out int removeGuideId))
        {
            // The snapshot is taken before removal so undo restores the guide. It is pushed only
            // when the removal succeeded.
            SceneCanvasHistorySnapshot historySnapshot = CaptureHistorySnapshot();
            if (RemoveGuideById(removeGuideId))
            {
                PushUndoSnapshot(historySnapshot);
                ClearMagnetGuide();
                RequestRender();
            }

            // The press counts as handled even if no guide with that id was found, so it does not
            // fall through to object selection.
            return true;
        }

        if (!TryHitGuideLine(pointerPixels, sceneViewportPixels, out int guideId, out bool isVertical))
        {
            return false;
        }

        // With Ctrl held the guide is not grabbed; returning false lets the caller treat the press
        // like any other.
        if (isCtrlPressed)
        {
            return false;
        }

        // Enters guide-drag mode. It clears the active object and resize handle so no object
        // interaction runs alongside it, and records which guide and axis are dragged. The pointer
        // is captured so moves keep arriving outside the canvas.
        BeginInteractionHistory();
        _interactionMode = InteractionMode.MovingGuideLine;
        _activeObject = null;
        _activeResizeHandle = ResizeHandle.None;
        _activeGuideId = guideId;
        _activeGuideIsVertical = isVertical;
        _Canvas.CapturePointer(pointerArgs.Pointer);
        RequestRender();
        return true;
    }

    private bool TryHitGuideRemoveHandle(Point pointerPixels, Rect sceneViewportPixels, out int guideId)
    {
        guideId = -1;
        // Remove handles exist only while rulers are shown, editing is allowed and there is at
        // least one guide.
        if (!CanEditObjects() || !AreRulersVisible || _guideLines.Count == 0)
        {
            return false;
        }

        Vector2 cursor = ToVector2(pointerPixels);
        // Rulers are known to be visible at this point, so both pads are 28 and both button-center
        // offsets are 28 * 0.5 + 8 = 22 pixels.
        float leftPad = AreRulersVisible ? 28f : 0f;
        float topPad = AreRulersVisible ? 28f : 0f;
        float verticalButtonCenterY = leftPad * 0.5f + 8f;
        float horizontalButtonCenterX = topPad * 0.5f + 8f;
        float hitRadius = 10f;
        float bestDistance = float.MaxValue;

        foreach (SceneGuideLine guide in _guideLines)
        {
            Vector2 buttonCenter;
            if (guide.IsVertical)
            {
                // A vertical guide's button sits on the top ruler at the guide's screen X. A
                // horizontal guide's button sits on the left ruler at its screen Y.
                float x = WorldToScreenX((float)guide.PositionMeters, sceneViewportPixels);
                buttonCenter = new Vector2(x, verticalButtonCenterY);
            }
            else
            {
                float y = WorldToScreenY((float)guide.PositionMeters, sceneViewportPixels);
                buttonCenter = new Vector2(horizontalButtonCenterX, y);
            }

            float distance = Vector2.Distance(cursor, buttonCenter);
            // Only buttons within 10 pixels count, and the nearest wins. With >=, the earlier
            // guide in _guideLines keeps an exact tie.
            if (distance > hitRadius || distance >= bestDistance)
            {
                continue;
            }

            bestDistance = distance;
            guideId = guide.Id;
        }

        // guideId stays -1 when nothing was hit, which is why the result is guideId >= 0.
        return guideId >= 0;
    }

    private bool TryHitGuideLine(Point pointerPixels, Rect sceneViewportPixels, out int guideId, out bool isVertical)
    {
        guideId = -1;
        isVertical = true;
        if (!CanEditObjects() || _guideLines.Count == 0)
        {
            return false;
        }

        // The effective hit tolerance is 8 pixels measured perpendicular to the guide.
        float hitRadius = Math.Max(4f, 8f);
        float pointerX = (float)pointerPixels.X;
        float pointerY = (float)pointerPixels.Y;
        // The ruler strips are 28 pixels wide and exist only when rulers are visible. Otherwise
        // both pointerIn-ruler flags are false and only the scene viewport counts.
        float topPad = AreRulersVisible ? 28f : 0f;
        float leftPad = AreRulersVisible ? 28f : 0f;
        // Top ruler strip, right of the corner square.
        bool pointerInHorizontal = AreRulersVisible && pointerY >= 0f && pointerY <= topPad && pointerX >= leftPad;
        // Left ruler strip, below the corner square.
        bool pointerInVertical = AreRulersVisible && pointerX >= 0f && pointerX <= leftPad && pointerY >= topPad;
        bool pointerInScene = sceneViewportPixels.Contains(pointerPixels);
        if (!pointerInHorizontal && !pointerInVertical && !pointerInScene)
        {
            return false;
        }

        float bestDistance = float.MaxValue;
        foreach (SceneGuideLine guide in _guideLines)
        {
            float screenCoordinate;
            if (guide.IsVertical)
            {
                // A vertical guide can be grabbed from the top ruler or the scene, but not from
                // the left ruler.
                if (!pointerInHorizontal && !pointerInScene)
                {
                    continue;
                }

                float guideX = WorldToScreenX((float)guide.PositionMeters, sceneViewportPixels);
                // Only the horizontal distance matters, so a vertical guide is hit anywhere along
                // its height.
                screenCoordinate = Math.Abs(pointerX - guideX);
            }
            else
            {
                // A horizontal guide can be grabbed from the left ruler or the scene, but not from
                // the top ruler.
                if (!pointerInVertical && !pointerInScene)
                {
                    continue;
                }

                float guideY = WorldToScreenY((float)guide.PositionMeters, sceneViewportPixels);
                screenCoordinate = Math.Abs(pointerY - guideY);
            }

            // Nearest guide within tolerance wins; isVertical is reported together with the id for
            // that winner.
            if (screenCoordinate > hitRadius || screenCoordinate >= bestDistance)
            {
                continue;
            }

            bestDistance = screenCoordinate;
            guideId = guide.Id;
            isVertical = guide.IsVertical;
        }

        return guideId >= 0;
    }

    /// <summary>
    /// Linear search by id. It returns the first match and sets guideLine to null when none is
    /// found.
    /// </summary>
    private bool TryGetGuideById(int guideId, out SceneGuideLine guideLine)
    {
        foreach (SceneGuideLine candidate in _guideLines)
        {
            if (candidate.Id != guideId)
            {
                continue;
            }

            guideLine = candidate;
            return true;
        }

        guideLine = null;
        return false;
    }

    /// <summary>
    /// Removes only the first guide with the id and reports whether one was removed.
    /// </summary>
    private bool RemoveGuideById(int guideId)
    {
        for (int i = 0; i < _guideLines.Count; i++)
        {
            if (_guideLines[i].Id != guideId)
            {
                continue;
            }

            _guideLines.RemoveAt(i);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Assigns each object a rising id the first time it is seen. Null and already registered
    /// objects are ignored, so an object's id never changes once given.
    /// </summary>
    private void RegisterObjectDrawOrder(SceneCanvasObject sceneObject)
    {
        if (sceneObject == null || _objectDrawOrder.ContainsKey(sceneObject))
        {
            return;
        }

        _objectDrawOrder[sceneObject] = _nextObjectDrawOrderId++;
    }

    /// <summary>
    /// Returns the object's draw-order id and registers the object on first use. Null returns
    /// long.MinValue so it sorts before every real object in the tie-breakers below.
    /// </summary>
    private long GetObjectDrawOrder(SceneCanvasObject sceneObject)
    {
        if (sceneObject == null)
        {
            return long.MinValue;
        }

        if (_objectDrawOrder.TryGetValue(sceneObject, out long drawOrder))
        {
            return drawOrder;
        }

        RegisterObjectDrawOrder(sceneObject);
        return _objectDrawOrder[sceneObject];
    }

    /// <summary>
    /// Replaces the selection with the object, but only if it is on the active layer. A null or
    /// off-layer object leaves the selection empty. SelectionChanged is raised every time, even
    /// when nothing differs.
    /// </summary>
    private void SetSingleSelection(SceneCanvasObject sceneObject)
    {
        _selectedObjects.Clear();
        if (sceneObject != null && sceneObject.Layer == ActiveLayer)
        {
            _selectedObjects.Add(sceneObject);
        }

        // Passing the object as preferred makes it the primary when it was added.
        SyncSelectedObject(sceneObject);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Objects off the active layer, and null, are ignored, so the selection never gains off-layer
    /// items here.
    /// </summary>
    private void ToggleSelection(SceneCanvasObject sceneObject)
    {
        if (sceneObject == null || sceneObject.Layer != ActiveLayer)
        {
            return;
        }

        if (_selectedObjects.Remove(sceneObject))
        {
            // No preferred object is passed. If the removed object was the primary, the primary
            // moves to the last remaining selected object.
            SyncSelectedObject();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            return;
        }

        _selectedObjects.Add(sceneObject);
        SyncSelectedObject(sceneObject);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void ClearSelection()
    {
        // Skips the event when there is already nothing selected and no primary.
        if (_selectedObjects.Count == 0 && SelectedObject == null)
        {
            return;
        }

        _selectedObjects.Clear();
        SyncSelectedObject();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises SelectionGeometryChanged only when something is selected. If a reference is given, it
    /// must be one of the selected objects, so edits to unselected objects stay silent.
    /// </summary>
    private void RaiseSelectionGeometryChanged(SceneCanvasObject reference = null)
    {
        if (_selectedObjects.Count == 0)
        {
            return;
        }

        if (reference != null && !_selectedObjects.Contains(reference))
        {
            return;
        }

        SelectionGeometryChanged?.Invoke(this, EventArgs.Empty);
    }

    private bool IsObjectSelected(SceneCanvasObject sceneObject)
    {
        return sceneObject != null && _selectedObjects.Contains(sceneObject);
    }

    private void SyncSelectedObject(SceneCanvasObject preferred = null)
    {
        // Prunes entries that are null, no longer in the scene or not on the active layer. This
        // keeps the selection valid after deletions or layer switches.
        _selectedObjects.RemoveAll(sceneObject =>
            sceneObject == null || !_objects.Contains(sceneObject) || sceneObject.Layer != ActiveLayer);

        // Primary choice: the preferred object if it survived pruning, else the current primary if
        // it is still selected, else the last selected object, else null.
        SceneCanvasObject previousPrimary = SelectedObject;
        if (preferred != null && _selectedObjects.Contains(preferred))
        {
            SelectedObject = preferred;
        }
        else if (SelectedObject == null || !_selectedObjects.Contains(SelectedObject))
        {
            SelectedObject = _selectedObjects.Count > 0 ? _selectedObjects[^1] : null;
        }

        // SelectedObjectChanged fires only when the primary reference actually differs, not on
        // every sync.
        if (!ReferenceEquals(previousPrimary, SelectedObject))
        {
            SelectedObjectChanged?.Invoke(this, SelectedObject);
        }
    }

    /// <summary>
    /// Fills _movingObjects with each object to drag paired with its starting bounds, so a drag can
    /// be computed from the starting positions.
    /// </summary>
    private void PrepareMovingObjects(SceneCanvasObject anchorObject)
    {
        _movingObjects.Clear();
        if (anchorObject == null)
        {
            return;
        }

        // Dragging a selected object drags every movable selected object on the active layer.
        // Dragging an unselected one moves only that object and leaves the selection untouched.
        if (IsObjectSelected(anchorObject))
        {
            foreach (SceneCanvasObject selected in _selectedObjects)
            {
                if (selected.Layer != ActiveLayer || !selected.CanMove)
                {
                    continue;
                }

                _movingObjects.Add((selected, selected.BoundsMeters));
            }
        }
        else if (anchorObject.Layer == ActiveLayer && anchorObject.CanMove)
        {
            _movingObjects.Add((anchorObject, anchorObject.BoundsMeters));
        }
    }

    /// <summary>
    /// Moves every movable selected object on the active layer by the delta, in meters. It returns
    /// true only if at least one object's snapped position changed.
    /// </summary>
    private bool MoveSelectedObjects(float deltaXMeters, float deltaYMeters)
    {
        if (_selectedObjects.Count == 0)
        {
            return false;
        }

        bool changed = false;
        foreach (SceneCanvasObject sceneObject in _selectedObjects)
        {
            if (sceneObject.Layer != ActiveLayer || !sceneObject.CanMove)
            {
                continue;
            }

            Rect previous = sceneObject.BoundsMeters;
            Rect candidate =
                new Rect(
                    previous.X + deltaXMeters,
                    previous.Y + deltaYMeters,
                    previous.Width,
                    previous.Height);
            // Only the position is snapped. A small delta can snap back to the same spot, and
            // AreRectsClose then skips the object.
            candidate = ApplyPositionPrecision(candidate);
            if (AreRectsClose(previous, candidate))
            {
                continue;
            }

            sceneObject.BoundsMeters = candidate;
            // The index must follow each bounds change, or hit tests and area selection would
            // query stale rectangles.
            _spatialIndex.Update(sceneObject);
            changed = true;
        }

        if (!changed)
        {
            return false;
        }

        // Scene bounds are marked dirty before UpdateScrollBars, whose EnsureSceneBounds call can
        // then work from the moved objects. All of this runs once per call, not once per object.
        _sceneBoundsDirty = true;
        UpdateScrollBars();
        RequestRender();
        return true;
    }

    private bool MoveSelectedObjectsWithHistory(float deltaXMeters, float deltaYMeters)
    {
        // The snapshot is taken before moving and pushed only if something moved, so a no-op move
        // adds no undo step.
        SceneCanvasHistorySnapshot previous = CaptureHistorySnapshot();
        if (!MoveSelectedObjects(deltaXMeters, deltaYMeters))
        {
            return false;
        }

        PushUndoSnapshot(previous);
        RaiseSelectionGeometryChanged();
        return true;
    }

    /// <summary>
    /// Lines entries up edge to edge from the leftmost X, in X order. The list needs at least one
    /// item because entries[0] is read. Example: X 0 w2, X 5 w3, X 9 w1 become X 0, 2, 5.
    /// </summary>
    private bool PackSelectionLeftToRight(List<(SceneCanvasObject Object, Rect Bounds)> entries)
    {
        entries.Sort((a, b) =>
        {
            int byX = a.Bounds.X.CompareTo(b.Bounds.X);
            if (byX != 0)
            {
                return byX;
            }

            // Equal X falls back to draw order, so the result does not depend on the list's
            // incoming order.
            return GetObjectDrawOrder(a.Object).CompareTo(GetObjectDrawOrder(b.Object));
        });

        double cursor = entries[0].Bounds.X;
        bool changed = false;
        foreach ((SceneCanvasObject sceneObject, Rect bounds) in entries)
        {
            // The delta is taken from the entry's recorded bounds. MoveObjectBy snaps the result
            // to PrecisionMeters, so positions land on the precision grid.
            if (MoveObjectBy(sceneObject, cursor - bounds.X, 0))
            {
                changed = true;
            }

            cursor += bounds.Width;
        }

        return changed;
    }

    /// <summary>
    /// Mirror of left-to-right packing. It sorts by right edge, descending, and stacks leftward
    /// from the rightmost right edge. Example: right edges 10 (w2) and 7 (w3) become X 8 and X 5.
    /// </summary>
    private bool PackSelectionRightToLeft(List<(SceneCanvasObject Object, Rect Bounds)> entries)
    {
        entries.Sort((a, b) =>
        {
            double aRight = a.Bounds.X + a.Bounds.Width;
            double bRight = b.Bounds.X + b.Bounds.Width;
            int byRight = bRight.CompareTo(aRight);
            if (byRight != 0)
            {
                return byRight;
            }

            return GetObjectDrawOrder(a.Object).CompareTo(GetObjectDrawOrder(b.Object));
        });

        // The first entry after sorting has the largest right edge, and it becomes the fixed
        // anchor.
        double right = entries[0].Bounds.X + entries[0].Bounds.Width;
        bool changed = false;
        foreach ((SceneCanvasObject sceneObject, Rect bounds) in entries)
        {
            double x = right - bounds.Width;
            if (MoveObjectBy(sceneObject, x - bounds.X, 0))
            {
                changed = true;
            }

            right = x;
        }

        return changed;
    }

    /// <summary>
    /// Keeps the first entry's left edge and the last entry's right edge, and spaces the rest with
    /// equal gaps. Fewer than three entries gives nothing to spread.
    /// </summary>
    private bool DistributeSelectionHorizontally(List<(SceneCanvasObject Object, Rect Bounds)> entries)
    {
        if (entries.Count < 3)
        {
            return false;
        }

        entries.Sort((a, b) =>
        {
            int byX = a.Bounds.X.CompareTo(b.Bounds.X);
            if (byX != 0)
            {
                return byX;
            }

            return GetObjectDrawOrder(a.Object).CompareTo(GetObjectDrawOrder(b.Object));
        });

        double first = entries[0].Bounds.X;
        // The end edge is the right edge of the entry with the greatest X, which is the last one
        // after sorting.
        double last = entries[^1].Bounds.X + entries[^1].Bounds.Width;
        double occupied = 0;
        foreach ((SceneCanvasObject _, Rect bounds) in entries)
        {
            occupied += bounds.Width;
        }

        // Example: X 0 w2, X 4 w2, X 10 w2 gives first 0, last 12, occupied 6, gap (12 - 0 - 6) /
        // 2 = 3, so new X is 0, 5, 10. The gap is negative when the widths exceed the span, and
        // objects then overlap evenly.
        double gap = (last - first - occupied) / (entries.Count - 1);
        // Infinite or NaN bounds make the gap non-finite. The method then moves nothing.
        if (!double.IsFinite(gap))
        {
            return false;
        }

        double cursor = first;
        bool changed = false;
        foreach ((SceneCanvasObject sceneObject, Rect bounds) in entries)
        {
            if (MoveObjectBy(sceneObject, cursor - bounds.X, 0))
            {
                changed = true;
            }

            cursor += bounds.Width + gap;
        }

        return changed;
    }

    /// <summary>
    /// Vertical counterpart of left-to-right packing. It stacks entries downward from the topmost
    /// Y, in Y order, and breaks ties by draw order. The list must be non-empty.
    /// </summary>
    private bool PackSelectionTopToBottom(List<(SceneCanvasObject Object, Rect Bounds)> entries)
    {
        entries.Sort((a, b) =>
        {
            int byY = a.Bounds.Y.CompareTo(b.Bounds.Y);
            if (byY != 0)
            {
                return byY;
            }

            return GetObjectDrawOrder(a.Object).CompareTo(GetObjectDrawOrder(b.Object));
        });

        double cursor = entries[0].Bounds.Y;
        bool changed = false;
        foreach ((SceneCanvasObject sceneObject, Rect bounds) in entries)
        {
            if (MoveObjectBy(sceneObject, 0, cursor - bounds.Y))
            {
                changed = true;
            }

            cursor += bounds.Height;
        }

        return changed;
    }

    /// <summary>
    /// Vertical counterpart of right-to-left packing. It sorts by bottom edge, descending, and
    /// stacks each entry upward from the lowest bottom edge.
    /// </summary>
    private bool PackSelectionBottomToTop(List<(SceneCanvasObject Object, Rect Bounds)> entries)
    {
        entries.Sort((a, b) =>
        {
            double aBottom = a.Bounds.Y + a.Bounds.Height;
            double bBottom = b.Bounds.Y + b.Bounds.Height;
            int byBottom = bBottom.CompareTo(aBottom);
            if (byBottom != 0)
            {
                return byBottom;
            }

            return GetObjectDrawOrder(a.Object).CompareTo(GetObjectDrawOrder(b.Object));
        });

        double bottom = entries[0].Bounds.Y + entries[0].Bounds.Height;
        bool changed = false;
        foreach ((SceneCanvasObject sceneObject, Rect bounds) in entries)
        {
            double y = bottom - bounds.Height;
            if (MoveObjectBy(sceneObject, 0, y - bounds.Y))
            {
                changed = true;
            }

            bottom = y;
        }

        return changed;
    }

    /// <summary>
    /// Vertical counterpart of horizontal distribution. It keeps the top of the first entry and the
    /// bottom of the last entry in Y order, and needs at least three entries.
    /// </summary>
    private bool DistributeSelectionVertically(List<(SceneCanvasObject Object, Rect Bounds)> entries)
    {
        if (entries.Count < 3)
        {
            return false;
        }

        entries.Sort((a, b) =>
        {
            int byY = a.Bounds.Y.CompareTo(b.Bounds.Y);
            if (byY != 0)
            {
                return byY;
            }

            return GetObjectDrawOrder(a.Object).CompareTo(GetObjectDrawOrder(b.Object));
        });

        double first = entries[0].Bounds.Y;
        double last = entries[^1].Bounds.Y + entries[^1].Bounds.Height;
        double occupied = 0;
        foreach ((SceneCanvasObject _, Rect bounds) in entries)
        {
            occupied += bounds.Height;
        }

        // Example: Y 0 h1, Y 3 h1, Y 8 h1 gives span 9, occupied 3, gap (9 - 3) / 2 = 3, so new Y
        // is 0, 4, 8.
        double gap = (last - first - occupied) / (entries.Count - 1);
        if (!double.IsFinite(gap))
        {
            return false;
        }

        double cursor = first;
        bool changed = false;
        foreach ((SceneCanvasObject sceneObject, Rect bounds) in entries)
        {
            if (MoveObjectBy(sceneObject, 0, cursor - bounds.Y))
            {
                changed = true;
            }

            cursor += bounds.Height + gap;
        }

        return changed;
    }

    /// <summary>
    /// Moves only the primary object so its horizontal center matches the center of the span
    /// covered by the other entries. The others stay put.
    /// </summary>
    private bool CenterActiveSelectionHorizontally(List<(SceneCanvasObject Object, Rect Bounds)> entries)
    {
        if (entries.Count < 2)
        {
            return false;
        }

        // The primary must be among the entries. Otherwise hasActive stays false and nothing
        // moves.
        SceneCanvasObject active = SelectedObject;
        if (active == null)
        {
            return false;
        }

        bool hasActive = false;
        Rect activeBounds = default;
        double minOtherX = double.PositiveInfinity;
        double maxOtherRight = double.NegativeInfinity;
        foreach ((SceneCanvasObject sceneObject, Rect bounds) in entries)
        {
            if (ReferenceEquals(sceneObject, active))
            {
                hasActive = true;
                activeBounds = bounds;
                continue;
            }

            minOtherX = Math.Min(minOtherX, bounds.X);
            maxOtherRight = Math.Max(maxOtherRight, bounds.X + bounds.Width);
        }

        // If the primary is the only entry, the min and max stay infinite and the method returns
        // false.
        if (!hasActive || !double.IsFinite(minOtherX) || !double.IsFinite(maxOtherRight))
        {
            return false;
        }

        // Example: others span X 0 to 10, so the target center is 5. An active object at X 2 w2
        // has center 3 and moves by +2.
        double targetCenterX = minOtherX + (maxOtherRight - minOtherX) * 0.5;
        double currentCenterX = activeBounds.X + activeBounds.Width * 0.5;
        return MoveObjectBy(active, targetCenterX - currentCenterX, 0);
    }

    /// <summary>
    /// Vertical counterpart: moves only the primary so its vertical center matches the middle of
    /// the other entries' Y span.
    /// </summary>
    private bool CenterActiveSelectionVertically(List<(SceneCanvasObject Object, Rect Bounds)> entries)
    {
        if (entries.Count < 2)
        {
            return false;
        }

        SceneCanvasObject active = SelectedObject;
        if (active == null)
        {
            return false;
        }

        bool hasActive = false;
        Rect activeBounds = default;
        double minOtherY = double.PositiveInfinity;
        double maxOtherBottom = double.NegativeInfinity;
        foreach ((SceneCanvasObject sceneObject, Rect bounds) in entries)
        {
            if (ReferenceEquals(sceneObject, active))
            {
                hasActive = true;
                activeBounds = bounds;
                continue;
            }

            minOtherY = Math.Min(minOtherY, bounds.Y);
            maxOtherBottom = Math.Max(maxOtherBottom, bounds.Y + bounds.Height);
        }

        if (!hasActive || !double.IsFinite(minOtherY) || !double.IsFinite(maxOtherBottom))
        {
            return false;
        }

        // Example: others span Y 4 to 12, so the target is 8. An active object at Y 0 h2 has
        // center 1 and moves by +7.
        double targetCenterY = minOtherY + (maxOtherBottom - minOtherY) * 0.5;
        double currentCenterY = activeBounds.Y + activeBounds.Height * 0.5;
        return MoveObjectBy(active, 0, targetCenterY - currentCenterY);
    }

    /// <summary>
    /// Shared mover for packing, distributing and centering. It returns false for null, non-finite
    /// or negligible deltas, and when snapping leaves the object where it was.
    /// </summary>
    private bool MoveObjectBy(SceneCanvasObject sceneObject, double deltaXMeters, double deltaYMeters)
    {
        if (sceneObject == null || !double.IsFinite(deltaXMeters) || !double.IsFinite(deltaYMeters))
        {
            return false;
        }

        // Deltas under 0.00001 m on both axes count as no move, the same tolerance AreRectsClose
        // uses.
        if (Math.Abs(deltaXMeters) < 0.00001 && Math.Abs(deltaYMeters) < 0.00001)
        {
            return false;
        }

        Rect previous = sceneObject.BoundsMeters;
        // Snapping is applied to the final position, not the delta, so the object lands on the
        // PrecisionMeters grid even if it started off it.
        Rect candidate =
            new Rect(
                SnapToStep(previous.X + deltaXMeters, PrecisionMeters),
                SnapToStep(previous.Y + deltaYMeters, PrecisionMeters),
                previous.Width,
                previous.Height);
        if (AreRectsClose(previous, candidate))
        {
            return false;
        }

        sceneObject.BoundsMeters = candidate;
        // Only the spatial index is updated. Unlike MoveSelectedObjects, this leaves scene bounds,
        // scroll bars, rendering and history to the caller.
        _spatialIndex.Update(sceneObject);
        return true;
    }

    /// <summary>
    /// Builds a rectangle with non-negative size from the drag's start and current points, whatever
    /// direction the drag went.
    /// </summary>
    private Rect GetAreaSelectionRectPixels()
    {
        double left = Math.Min(_areaSelectionStartPixels.X, _areaSelectionCurrentPixels.X);
        double top = Math.Min(_areaSelectionStartPixels.Y, _areaSelectionCurrentPixels.Y);
        double right = Math.Max(_areaSelectionStartPixels.X, _areaSelectionCurrentPixels.X);
        double bottom = Math.Max(_areaSelectionStartPixels.Y, _areaSelectionCurrentPixels.Y);
        return new Rect(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Both corners are converted to world space and re-normalized with min/max, so the result has
    /// non-negative size however ScreenToWorld maps the axes.
    /// </summary>
    private Rect ScreenRectToWorldRect(Rect screenRectPixels, Rect sceneViewportPixels)
    {
        Vector2 a = ScreenToWorld(new Vector2((float)screenRectPixels.X, (float)screenRectPixels.Y), sceneViewportPixels);
        Vector2 b =
            ScreenToWorld(
                new Vector2(
                    (float)(screenRectPixels.X + screenRectPixels.Width),
                    (float)(screenRectPixels.Y + screenRectPixels.Height)),
                sceneViewportPixels);
        float minX = Math.Min(a.X, b.X);
        float minY = Math.Min(a.Y, b.Y);
        float maxX = Math.Max(a.X, b.X);
        float maxY = Math.Max(a.Y, b.Y);
        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// Selects visible active-layer objects whose spatial bounds overlap worldRect. With additive
    /// false the old selection is replaced; with additive true the new objects are added.
    /// </summary>
    private void SelectByArea(Rect worldRect, bool additive)
    {
        int before = _selectedObjects.Count;
        SceneCanvasObject previousPrimary = SelectedObject;

        _areaSelectionCandidates.Clear();
        // A fresh token for this query, advanced the same way as in hit testing.
        _queryToken = _queryToken == int.MaxValue ? 1 : _queryToken + 1;
        _spatialIndex.Query(worldRect, _areaSelectionCandidates, _queryToken);

        if (!additive)
        {
            _selectedObjects.Clear();
        }

        SceneCanvasObject firstAdded = null;
        foreach (SceneCanvasObject sceneObject in _areaSelectionCandidates)
        {
            if (sceneObject.Layer != ActiveLayer)
            {
                continue;
            }

            if (!IsSceneObjectVisible(sceneObject))
            {
                continue;
            }

            // The index returns candidates; this exact overlap test on SpatialBoundsMeters decides
            // membership.
            if (!Intersects(worldRect, sceneObject.SpatialBoundsMeters))
            {
                continue;
            }

            // With additive selection an object can already be selected. It is skipped so the list
            // holds no duplicates.
            if (_selectedObjects.Contains(sceneObject))
            {
                continue;
            }

            _selectedObjects.Add(sceneObject);
            // Overwritten on every add, so it ends up as the last object added, which
            // SyncSelectedObject then prefers as primary.
            firstAdded = sceneObject;
        }

        SyncSelectedObject(firstAdded);
        // Raises SelectionChanged only when the count or the primary changed, so a drag that
        // selects nothing new stays silent.
        if (before != _selectedObjects.Count || !ReferenceEquals(previousPrimary, SelectedObject))
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Overlap uses strict comparisons, so rectangles that only share an edge do not intersect.
    /// </summary>
    private static bool Intersects(Rect a, Rect b)
    {
        return a.X < b.X + b.Width
               && a.X + a.Width > b.X
               && a.Y < b.Y + b.Height
               && a.Y + a.Height > b.Y;
    }

    /// <summary>
    /// Snaps position and size to PrecisionMeters. Size is floored at about 0.1 m, and a negative
    /// size is first clamped to 0. Example: width -3 becomes 0, which the floor raises to 0.1.
    /// </summary>
    private Rect ApplyPrecision(Rect rect)
    {
        const double minSizeMeters = 0.1f;
        double x = SnapToStep(rect.X, PrecisionMeters);
        double y = SnapToStep(rect.Y, PrecisionMeters);

        double width = Math.Max(minSizeMeters, SnapToStep(Math.Max(0, rect.Width), PrecisionMeters));
        double height = Math.Max(minSizeMeters, SnapToStep(Math.Max(0, rect.Height), PrecisionMeters));
        return new Rect(x, y, width, height);
    }

    /// <summary>
    /// Snaps only the position and keeps the size as given, so moving never resizes an object.
    /// </summary>
    private Rect ApplyPositionPrecision(Rect rect)
    {
        return new Rect(SnapToStep(rect.X, PrecisionMeters), SnapToStep(rect.Y, PrecisionMeters), rect.Width, rect.Height);
    }

    /// <summary>
    /// Rectangles count as equal when every component differs by less than 0.00001 m.
    /// </summary>
    private static bool AreRectsClose(Rect a, Rect b)
    {
        return Math.Abs(a.X - b.X) < 0.00001
               && Math.Abs(a.Y - b.Y) < 0.00001
               && Math.Abs(a.Width - b.Width) < 0.00001
               && Math.Abs(a.Height - b.Height) < 0.00001;
    }

    /// <summary>
    /// Same 0.00001 tolerance as AreRectsClose, for points.
    /// </summary>
    private static bool ArePointsClose(Vector2 a, Vector2 b)
    {
        return Math.Abs(a.X - b.X) < 0.00001f && Math.Abs(a.Y - b.Y) < 0.00001f;
    }

    /// <summary>
    /// The scene area is the canvas minus the 28-pixel ruler strips on the left and top when rulers
    /// are shown. Sizes are clamped at 0 for a tiny canvas.
    /// </summary>
    private Rect GetSceneViewportPixels()
    {
        float leftPad = AreRulersVisible ? 28f : 0f;
        float topPad = AreRulersVisible ? 28f : 0f;

        double width = Math.Max(0, _Canvas.ActualWidth - leftPad);
        double height = Math.Max(0, _Canvas.ActualHeight - topPad);
        return new Rect(leftPad, topPad, width, height);
    }

    /// <summary>
    /// The visible world rectangle starts at the view origin, the top-left in meters, and measures
    /// pixels divided by zoom. Example: 800 px at 40 px/m is 20 m wide.
    /// </summary>
    private Rect GetVisibleWorldBounds(Rect sceneViewportPixels)
    {
        double width = sceneViewportPixels.Width / _zoomPixelsPerMeter;
        double height = sceneViewportPixels.Height / _zoomPixelsPerMeter;
        return new Rect(_viewOriginMeters.X, _viewOriginMeters.Y, width, height);
    }

    private void UpdateScrollBars()
    {
        Rect viewport = GetSceneViewportPixels();
        // With a viewport under 1 pixel in either direction the bars are left as they are.
        if (viewport.Width < 1 || viewport.Height < 1)
        {
            return;
        }

        // The origin is clamped and the scene bounds are ensured before _sceneBoundsMeters is read
        // below.
        ClampViewOriginToScene(viewport);
        EnsureSceneBounds();

        const double scrollPaddingMeters = 10.0;
        double viewWidth = viewport.Width / _zoomPixelsPerMeter;
        double viewHeight = viewport.Height / _zoomPixelsPerMeter;

        double minX = _sceneBoundsMeters.X - scrollPaddingMeters;
        double minY = _sceneBoundsMeters.Y - scrollPaddingMeters;
        // The scroll value is the view's left or top edge, so the maximum subtracts the view size.
        // Example: scene X 0 w50 with a 20 m view gives a range of -10 to 50 + 10 - 20 = 40.
        double maxX = _sceneBoundsMeters.X + _sceneBoundsMeters.Width + scrollPaddingMeters - viewWidth;
        double maxY = _sceneBoundsMeters.Y + _sceneBoundsMeters.Height + scrollPaddingMeters - viewHeight;

        // When the view is larger than the padded scene, the range collapses to the minimum
        // instead of inverting.
        if (maxX < minX)
        {
            maxX = minX;
        }

        if (maxY < minY)
        {
            maxY = minY;
        }

        // The flag is true only for exactly the span in which both bars' properties are written.
        _isScrollSyncInProgress = true;
        _HorizontalScrollBar.Minimum = minX;
        _HorizontalScrollBar.Maximum = maxX;
        _HorizontalScrollBar.ViewportSize = Math.Max(1, viewWidth);
        // A small step is 5% of the view, at least 0.25 m. A large step is 90% of the view, at
        // least 1 m.
        _HorizontalScrollBar.SmallChange = Math.Max(0.25, viewWidth * 0.05);
        _HorizontalScrollBar.LargeChange = Math.Max(1, viewWidth * 0.9);
        // The value is clamped into the range just set, because the view origin can lie outside
        // it.
        _HorizontalScrollBar.Value = Math.Clamp(_viewOriginMeters.X, (float)minX, (float)maxX);

        _VerticalScrollBar.Minimum = minY;
        _VerticalScrollBar.Maximum = maxY;
        _VerticalScrollBar.ViewportSize = Math.Max(1, viewHeight);
        _VerticalScrollBar.SmallChange = Math.Max(0.25, viewHeight * 0.05);
        _VerticalScrollBar.LargeChange = Math.Max(1, viewHeight * 0.9);
        _VerticalScrollBar.Value = Math.Clamp(_viewOriginMeters.Y, (float)minY, (float)maxY);
        _isScrollSyncInProgress = false;
    }
}

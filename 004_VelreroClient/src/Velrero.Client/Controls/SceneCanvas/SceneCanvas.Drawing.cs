/*
 * Handles keyboard shortcuts for the scene canvas and draws its frame. Canvas_PreviewKeyDown tests
 * modifier combinations from most to fewest modifiers and passes each shortcut to a selection,
 * layout, guide, view or history method, or raises a request event for the host. Canvas_Draw
 * clears the surface, calls DrawScene for everything inside the scene viewport, then calls
 * DrawRulers for the 28-pixel bands along the top and left edges. DrawScene draws world content
 * through a world-to-screen transform. It then resets that transform to identity and draws
 * selection frames, handles, measuring and pin overlays in pixel positions from WorldToScreen.
 */
using System;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using System.Numerics;
using Windows.System;

namespace Velrero.Client.Controls.SceneCanvas;

public sealed partial class SceneCanvas : UserControl
{
    /// <summary>
    /// Maps key presses to canvas commands. Where a command method returns bool, that result
    /// becomes e.Handled, so a refused command leaves the key unhandled and free to route on. Each
    /// matched shortcut returns right away, so at most one command runs per key press.
    /// </summary>
    private void Canvas_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // If the scene viewport is narrower or shorter than one pixel, no shortcut is processed,
        // including toggles and clipboard keys, and e.Handled stays false.
        var sceneViewport = GetSceneViewportPixels();
        if (sceneViewport.Width < 1 || sceneViewport.Height < 1)
            return;

        // Modifier state is read live from the current thread's keyboard rather than from the
        // event arguments. VirtualKey.Menu is the Alt key.
        var isControlDown = InputKeyboardSource
            .GetKeyStateForCurrentThread(VirtualKey.Control)
            .HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down);
        var isShiftDown = InputKeyboardSource
            .GetKeyStateForCurrentThread(VirtualKey.Shift)
            .HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down);
        var isAltDown = InputKeyboardSource
            .GetKeyStateForCurrentThread(VirtualKey.Menu)
            .HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down);

        // The three-modifier block must come first. The two-modifier checks below do not exclude a
        // third modifier, so a key not matched here falls through. For example, Ctrl+Alt+Shift+Q
        // reaches the Ctrl+Alt block and rotates the selection.
        if (isControlDown && isAltDown && isShiftDown)
        {
            if (e.Key == VirtualKey.W)
            {
            }
            else if (e.Key == VirtualKey.Left)
            {
                e.Handled = LayoutSelection(SelectionLayout.PackLeftToRight);
                return;
            }
            else if (e.Key == VirtualKey.Right)
            {
                e.Handled = LayoutSelection(SelectionLayout.PackRightToLeft);
                return;
            }
            else if (e.Key == VirtualKey.H)
            {
                e.Handled = LayoutSelection(SelectionLayout.DistributeHorizontal);
                return;
            }
            else if (e.Key == VirtualKey.Up)
            {
                e.Handled = LayoutSelection(SelectionLayout.PackTopToBottom);
                return;
            }
            else if (e.Key == VirtualKey.Down)
            {
                e.Handled = LayoutSelection(SelectionLayout.PackBottomToTop);
                return;
            }
            else if (e.Key == VirtualKey.V)
            {
                e.Handled = LayoutSelection(SelectionLayout.DistributeVertical);
                return;
            }
            else if (e.Key == VirtualKey.X)
            {
                e.Handled = LayoutSelection(SelectionLayout.CenterActiveHorizontal);
                return;
            }
            else if (e.Key == VirtualKey.Y)
            {
                e.Handled = LayoutSelection(SelectionLayout.CenterActiveVertical);
                return;
            }
        }

        // Ctrl+Alt shortcuts align, rotate and reorder. This block is also reached with Shift held
        // when the block above did not return.
        if (isControlDown && isAltDown)
        {
            if (e.Key == VirtualKey.Left)
            {
                e.Handled = AlignSelection(SelectionAlignment.Left);
                return;
            }
            else if (e.Key == VirtualKey.Right)
            {
                e.Handled = AlignSelection(SelectionAlignment.Right);
                return;
            }
            else if (e.Key == VirtualKey.H)
            {
                e.Handled = AlignSelection(SelectionAlignment.Center);
                return;
            }
            else if (e.Key == VirtualKey.Up)
            {
                e.Handled = AlignSelection(SelectionAlignment.Top);
                return;
            }
            else if (e.Key == VirtualKey.Down)
            {
                e.Handled = AlignSelection(SelectionAlignment.Bottom);
                return;
            }
            else if (e.Key == VirtualKey.V)
            {
                e.Handled = AlignSelection(SelectionAlignment.Middle);
                return;
            }
            else if (e.Key == VirtualKey.Q)
            {
                e.Handled = RotateSelectionLeft();
                return;
            }
            else if (e.Key == VirtualKey.E)
            {
                e.Handled = RotateSelectionRight();
                return;
            }
            else if (e.Key == VirtualKey.PageUp)
            {
                // PageUp and PageDown move the active layer's layout, not the selection, by
                // passing ActiveLayer.
                e.Handled = MoveLayoutUp(ActiveLayer);
                return;
            }
            else if (e.Key == VirtualKey.PageDown)
            {
                e.Handled = MoveLayoutDown(ActiveLayer);
                return;
            }
        }

        // Ctrl+Shift shortcuts add guides, change stacking, match sizes and manage layouts. Keys
        // such as W and H reach here only after the Ctrl+Alt block has not handled them.
        if (isControlDown && isShiftDown)
        {
            if (e.Key == VirtualKey.G)
            {
                e.Handled = AddVerticalGuide();
                return;
            }
            else if (e.Key == VirtualKey.J)
            {
                e.Handled = AddHorizontalGuide();
                return;
            }
            else if (e.Key == VirtualKey.F)
            {
                e.Handled = BringSelectionToFront();
                return;
            }
            else if (e.Key == VirtualKey.B)
            {
                e.Handled = SendSelectionToBack();
                return;
            }
            else if (e.Key == VirtualKey.W)
            {
                e.Handled = MatchSelectionWidth();
                return;
            }
            else if (e.Key == VirtualKey.H)
            {
                e.Handled = MatchSelectionHeight();
                return;
            }
            else if (e.Key == VirtualKey.N)
            {
                // A new layout is created only when object editing is allowed. A negative index
                // from AddLayout is treated as failure. In that case ActiveLayer is unchanged and
                // the key stays unhandled, but the method still returns, so no later binding for N
                // runs.
                if (CanEditObjects())
                {
                    var createdLayer = AddLayout();
                    if (createdLayer >= 0)
                    {
                        ActiveLayer = createdLayer;
                        e.Handled = true;
                    }
                }
                return;
            }
            else if (e.Key == VirtualKey.Delete)
            {
                e.Handled = RemoveLayout(ActiveLayer);
                return;
            }
            else if (e.Key == VirtualKey.M)
            {
                // MoveSelectionToLayout returns a count, and the key counts as handled only when
                // at least one object was moved.
                e.Handled = MoveSelectionToLayout(ActiveLayer) > 0;
                return;
            }
            else if (e.Key == VirtualKey.R)
            {
                // The ruler toggle is not gated by CanEditObjects and is always marked handled.
                AreRulersVisible = !AreRulersVisible;
                e.Handled = true;
                return;
            }
        }

        // F2 is tested without looking at modifiers, so any modifier combination not consumed
        // above also requests a rename. The host receives ActiveLayer as the layer to rename.
        if (e.Key == VirtualKey.F2 && CanEditObjects())
        {
            RenameLayoutRequested?.Invoke(this, ActiveLayer);
            e.Handled = true;
            return;
        }

        // Ctrl shortcuts for clipboard, history, view toggles and zoom. They also fire with extra
        // modifiers when the blocks above did not return.
        if (isControlDown)
        {
            if (e.Key == VirtualKey.C)
            {
                // Copy and clone (Ctrl+D) raise their events even when editing is off, because
                // they do not change the scene. Cut and paste below require CanEditObjects.
                CopyRequested?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
                return;
            }
            else if (e.Key == VirtualKey.X)
            {
                // When editing is refused, the method returns without setting Handled, so Ctrl+X
                // never falls through to the switch below.
                if (CanEditObjects())
                {
                    CutRequested?.Invoke(this, EventArgs.Empty);
                    e.Handled = true;
                }
                return;
            }
            else if (e.Key == VirtualKey.V)
            {
                if (CanEditObjects())
                {
                    PasteRequested?.Invoke(this, EventArgs.Empty);
                    e.Handled = true;
                }
                return;
            }
            else if (e.Key == VirtualKey.Z)
            {
                e.Handled = UndoLastChange();
                return;
            }
            else if (e.Key == VirtualKey.D)
            {
                CloneRequested?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
                return;
            }
            else if (e.Key == VirtualKey.E)
            {
                // Toggling IsEditingEnabled here is what CanEditObjects gates the other commands
                // on, so Ctrl+E works even while editing is off.
                IsEditingEnabled = !IsEditingEnabled;
                e.Handled = true;
                return;
            }
            else if (e.Key == VirtualKey.R)
            {
                IsRulerModeEnabled = !IsRulerModeEnabled;
                e.Handled = true;
                return;
            }
            else if (e.Key == VirtualKey.M)
            {
                MagnetEnabled = !MagnetEnabled;
                e.Handled = true;
                return;
            }
            else if (e.Key == VirtualKey.G)
            {
                IsGridVisible = !IsGridVisible;
                e.Handled = true;
                return;
            }
            else if (e.Key == VirtualKey.Number0)
            {
                FitToAllObjects();
                e.Handled = true;
                return;
            }
            else if (e.Key == VirtualKey.Number9)
            {
                FitToSelection();
                e.Handled = true;
                return;
            }
            else if (e.Key == VirtualKey.Add)
            {
                // Ctrl+Plus and Ctrl+Minus zoom exactly like the plain keys below. Each press
                // multiplies or divides the current pixels-per-meter by WheelZoomFactor.
                SetZoom(_zoomPixelsPerMeter * WheelZoomFactor);
                e.Handled = true;
                return;
            }
            else if (e.Key == VirtualKey.Subtract)
            {
                SetZoom(_zoomPixelsPerMeter / WheelZoomFactor);
                e.Handled = true;
                return;
            }
        }

        // Each arrow press nudges the selection by PrecisionMeters. Up subtracts from Y, so world
        // Y grows downward on screen. For example, with PrecisionMeters 0.05, Up moves selected
        // objects by (0, -0.05) meters.
        var precisionStepMeters = (float)PrecisionMeters;

        // Reached by any key and modifier combination not returned above. For example, Shift+Left
        // and Ctrl+Left nudge just as Left does, because no earlier block binds them.
        switch (e.Key)
        {
            case VirtualKey.Add:
            // The gamepad shoulder buttons share the zoom bindings with the numeric keypad plus
            // and minus keys.
            case VirtualKey.GamepadRightShoulder:
                SetZoom(_zoomPixelsPerMeter * WheelZoomFactor);
                e.Handled = true;
                break;
            case VirtualKey.Subtract:
            case VirtualKey.GamepadLeftShoulder:
                SetZoom(_zoomPixelsPerMeter / WheelZoomFactor);
                e.Handled = true;
                break;
            case VirtualKey.Left:
                // The && short-circuits, so when editing is off nothing moves and the arrow stays
                // unhandled for normal focus navigation.
                e.Handled = CanEditObjects() && MoveSelectedObjectsWithHistory(-precisionStepMeters, 0f);
                break;
            case VirtualKey.Right:
                e.Handled = CanEditObjects() && MoveSelectedObjectsWithHistory(precisionStepMeters, 0f);
                break;
            case VirtualKey.Up:
                e.Handled = CanEditObjects() && MoveSelectedObjectsWithHistory(0f, -precisionStepMeters);
                break;
            case VirtualKey.Down:
                e.Handled = CanEditObjects() && MoveSelectedObjectsWithHistory(0f, precisionStepMeters);
                break;
            case VirtualKey.Delete:
                // A DeleteRequested subscriber takes precedence, and the host then decides what to
                // delete. Only when no handler is attached does the canvas delete the selection
                // itself.
                if (CanEditObjects() && DeleteRequested != null)
                {
                    DeleteRequested(this, EventArgs.Empty);
                    e.Handled = true;
                }
                else if (CanEditObjects())
                {
                    e.Handled = DeleteSelectedObjects();
                }
                break;
        }
    }
    
    /// <summary>
    /// Renders one frame. The rulers are drawn after the scene so their bands and tick marks lie on
    /// top of any scene content beneath them.
    /// </summary>
    private void Canvas_Draw(
        CanvasControl sender,
        CanvasDrawEventArgs args)
    {
        var ds = args.DrawingSession;
        var sceneViewportPixels = GetSceneViewportPixels();

        // The whole control is cleared with the surface color first, so areas outside the scene
        // viewport never show the previous frame.
        ds.Clear(_surfaceBackgroundColor);

        DrawScene(ds, sceneViewportPixels);
        
        if (AreRulersVisible)
            DrawRulers(ds, sceneViewportPixels);
    }

    /// <summary>
    /// Draws grid, guides, objects, drag preview and screen-space overlays, all clipped to the
    /// scene viewport. The order of the steps decides what covers what: later steps paint over
    /// earlier ones.
    /// </summary>
    private void DrawScene(CanvasDrawingSession ds, Rect sceneViewportPixels)
    {
        // A viewport with no area draws nothing. This also keeps GetVisibleWorldBounds and the
        // spatial query from running on an empty rectangle.
        if (sceneViewportPixels.Width <= 0 || sceneViewportPixels.Height <= 0)
            return;

        var visibleBounds = GetVisibleWorldBounds(sceneViewportPixels);

        // The clip layer keeps grid lines, objects and overlays from spilling into the ruler bands
        // or outside the viewport.
        using (ds.CreateLayer(opacity: 1.0f, clipRectangle: sceneViewportPixels))
        {
            ds.FillRectangle(sceneViewportPixels, _sceneBackgroundColor);

            if (IsGridVisible)
                DrawGrid(ds, sceneViewportPixels, visibleBounds);

            // Guides are drawn before the world transform is set, so their pixel coordinates from
            // WorldToScreenX and WorldToScreenY are used directly. Objects drawn afterwards cover
            // the guides.
            DrawGuideLines(ds, sceneViewportPixels);

            var worldToScreen = CreateWorldToScreenMatrix(sceneViewportPixels);
            // If the world-to-screen matrix cannot be inverted, for example with a zero scale, the
            // draw context falls back to identity for screen-to-world conversion instead of
            // failing.
            if (!Matrix3x2.Invert(worldToScreen, out var screenToWorld))
                screenToWorld = Matrix3x2.Identity;

            _visibleObjects.Clear();
            // A fresh token is passed to each spatial query. It wraps from int.MaxValue back to 1,
            // so it never overflows and never becomes zero or negative.
            _queryToken = _queryToken == int.MaxValue ? 1 : _queryToken + 1;
            _spatialIndex.Query(visibleBounds, _visibleObjects, _queryToken);
            // The list is walked backwards so RemoveAt does not shift items that have not been
            // checked yet. Objects that the spatial index returns but that IsSceneObjectVisible
            // rejects are dropped.
            for (int i = _visibleObjects.Count - 1; i >= 0; i--)
            {
                if (!IsSceneObjectVisible(_visibleObjects[i]))
                    _visibleObjects.RemoveAt(i);
            }
            // The sort fixes draw order within each of the two passes below. Objects on inactive
            // layers are still drawn before every object on the active layer, whatever the sort
            // puts first.
            _visibleObjects.Sort(CompareObjectsForDraw);

            // From here, objects draw in meters and the session maps them to pixels. The same
            // matrix and its inverse go into the context for objects that need to convert
            // coordinates themselves.
            ds.Transform = worldToScreen;
            var context = new SceneCanvasDrawContext(
                ds,
                visibleBounds,
                sceneViewportPixels,
                _zoomPixelsPerMeter,
                worldToScreen,
                screenToWorld);

            // Every object on an inactive layer is drawn inside one layer at InactiveLayerOpacity,
            // so the whole group fades together instead of each object fading separately.
            using (ds.CreateLayer(InactiveLayerOpacity))
            {
                foreach (var sceneObject in _visibleObjects)
                {
                    if (sceneObject.Layer == ActiveLayer)
                        continue;

                    sceneObject.OnDraw(context);
                }
            }

            // Active-layer objects are drawn last at full opacity, so they appear above everything
            // on other layers.
            foreach (var sceneObject in _visibleObjects)
            {
                if (sceneObject.Layer != ActiveLayer)
                    continue;

                sceneObject.OnDraw(context);
            }

            if (_externalDragPreviewObject is not null)
            {
                // The drag preview is drawn at 72% opacity on top of all scene objects.
                using (ds.CreateLayer(0.72f))
                {
                    _externalDragPreviewObject.OnDraw(context);
                }
            }
            
            // The transform is reset because selection frames and the overlay helpers below work
            // in pixel coordinates from WorldToScreen. Left at worldToScreen, those pixels would
            // be scaled a second time.
            ds.Transform = Matrix3x2.Identity;
            foreach (var selectedObject in _selectedObjects)
            {
                if (!IsSceneObjectVisible(selectedObject))
                    continue;

                // Every visible selected object gets a frame, but only the object that is also
                // SelectedObject is passed true to show manipulation handles.
                DrawSelection(ds, sceneViewportPixels, selectedObject, ReferenceEquals(selectedObject, SelectedObject));
            }

            // The overlays are drawn in this order so later ones cover earlier ones: magnet
            // target, measuring line and label, hover point, navigation pin, then the
            // area-selection rectangle.
            DrawMagnetGuide(ds, sceneViewportPixels);
            DrawMeasureGuide(ds, sceneViewportPixels);
            DrawMeasureHoverPoint(ds, sceneViewportPixels);
            DrawNavigationPin(ds, sceneViewportPixels);

            if (_interactionMode == InteractionMode.AreaSelection)
                DrawAreaSelection(ds);
        }
    }

    /// <summary>
    /// Outlines a selected object in screen space. Line objects get their own box and end-point
    /// handles. Other objects get a four-sided frame from the corner points of
    /// GetSelectionFramePixels, which allows rotated frames.
    /// </summary>
    private void DrawSelection(
        CanvasDrawingSession ds,
        Rect sceneViewportPixels,
        SceneCanvasObject sceneObject,
        bool showManipulationHandles)
    {
        if (sceneObject is SceneCanvasLineObject lineObject)
        {
            DrawLineSelection(
                ds,
                sceneViewportPixels,
                lineObject,
                showManipulationHandles);
            return;
        }

        GetSelectionFramePixels(
            sceneObject,
            sceneViewportPixels,
            out var p0,
            out var p1,
            out var p2,
            out var p3,
            out var center);

        // The outline uses corners pushed outward by 1.5 around the center, while the resize and
        // rotate handles below keep the unexpanded corners p0..p3.
        ExpandSelectionFrame(
            p0,
            p1,
            p2,
            p3,
            center,
            1.5f,
            out var ep0,
            out var ep1,
            out var ep2,
            out var ep3);

        ds.DrawLine(ep0, ep1, _selectionColor, 3f);
        ds.DrawLine(ep1, ep2, _selectionColor, 3f);
        ds.DrawLine(ep2, ep3, _selectionColor, 3f);
        ds.DrawLine(ep3, ep0, _selectionColor, 3f);

        // Handles are shown only for the primary selection and only when it is on the active
        // layer. Selected objects on other layers get just the outline.
        if (!showManipulationHandles || sceneObject.Layer != ActiveLayer)
            return;

        // CanResize and CanRotate are checked separately, so an object can show resize handles
        // without a rotate handle, or the reverse.
        if (sceneObject.CanResize)
            DrawResizeHandles(ds, p0, p1, p2, p3, center);

        if (sceneObject.CanRotate)
            DrawRotateHandle(ds, p0, p1, p2, p3, center);
    }

    /// <summary>
    /// Boxes a line object's spatial bounds in pixels and, for the primary selection on the active
    /// layer, marks both end points with handles.
    /// </summary>
    private void DrawLineSelection(
        CanvasDrawingSession ds,
        Rect sceneViewportPixels,
        SceneCanvasLineObject lineObject,
        bool showManipulationHandles)
    {
        var spatialBoundsMeters = lineObject.SpatialBoundsMeters;
        var minWorld = new Vector2((float)spatialBoundsMeters.X, (float)spatialBoundsMeters.Y);
        var maxWorld = new Vector2(
            (float)(spatialBoundsMeters.X + spatialBoundsMeters.Width),
            (float)(spatialBoundsMeters.Y + spatialBoundsMeters.Height));
        var min = WorldToScreen(minWorld, sceneViewportPixels);
        var max = WorldToScreen(maxWorld, sceneViewportPixels);

        // Min and Abs make the box correct whichever corner maps higher or further left on screen.
        var left = MathF.Min(min.X, max.X);
        var top = MathF.Min(min.Y, max.Y);
        // Width and height are at least 1 pixel, so a perfectly horizontal or vertical line still
        // gets a box. For example, a line from (0,0) to (2,0) gives a height of 0, which becomes 1
        // pixel and then 4 pixels after 1.5 pixels of padding on each side.
        var width = MathF.Max(1f, MathF.Abs(max.X - min.X));
        var height = MathF.Max(1f, MathF.Abs(max.Y - min.Y));
        const float outlinePadding = 1.5f;

        var visualRectPixels = new Rect(left, top, width, height);
        var selectionRect = new Rect(
            visualRectPixels.X - outlinePadding,
            visualRectPixels.Y - outlinePadding,
            visualRectPixels.Width + (outlinePadding * 2d),
            visualRectPixels.Height + (outlinePadding * 2d));
        ds.DrawRectangle(selectionRect, _selectionColor, 3f);
        
        var startPoint = WorldToScreen(lineObject.StartPointMeters, sceneViewportPixels);
        var endPoint = WorldToScreen(lineObject.EndPointMeters, sceneViewportPixels);

        // The same handle rule as DrawSelection applies: end-point handles appear only for the
        // primary selection on the active layer.
        if (!showManipulationHandles || lineObject.Layer != ActiveLayer)
            return;

        DrawLinePointHandle(ds, startPoint);
        DrawLinePointHandle(ds, endPoint);
    }

    private void DrawLinePointHandle(CanvasDrawingSession ds, Vector2 point)
    {
        // MathF.Max of two constants always gives a radius of 6 pixels.
        var radius = MathF.Max(4f, 6f);
        // The circle is filled with the scene background before the outline is drawn, so the line
        // under the handle is hidden and the handle reads as a hollow ring.
        ds.FillCircle(point, radius, _sceneBackgroundColor);
        ds.DrawCircle(point, radius, _selectionColor, RulerMajorTickStrokePx);
    }

    /// <summary>
    /// Marks the point the magnet snapped to, but only while _hasMagnetGuide is set. The target is
    /// converted from meters to pixels each frame, so it follows panning and zooming.
    /// </summary>
    private void DrawMagnetGuide(CanvasDrawingSession ds, Rect sceneViewportPixels)
    {
        if (!_hasMagnetGuide)
            return;

        var target = WorldToScreen(_magnetGuideTargetMeters, sceneViewportPixels);
        var color = _magnetGuideColor;

        ds.FillCircle(target, 4.2f, _sceneBackgroundColor);
        ds.DrawCircle(target, 4.2f, color, RulerMajorTickStrokePx);
    }

    /// <summary>
    /// Draws the measuring line from start to end in blue, with a length label above its midpoint.
    /// Nothing is drawn unless ruler mode is on and a start point exists.
    /// </summary>
    private void DrawMeasureGuide(CanvasDrawingSession ds, Rect sceneViewportPixels)
    {
        if (!IsRulerModeEnabled || !_hasMeasureStart)
            return;

        var start = WorldToScreen(_measureStartMeters, sceneViewportPixels);
        var end = WorldToScreen(_measureEndMeters, sceneViewportPixels);
        var measureBlue = Windows.UI.Color.FromArgb(255, 23, 94, 180);
        var measureRed = Windows.UI.Color.FromArgb(255, 210, 35, 35);
        // The end marker turns red only while no end point is fixed yet and the hover position is
        // snapped. A finished measurement always shows a blue end.
        var endPointColor = (!_hasMeasureEnd && _isMeasureHoverSnapped) ? measureRed : measureBlue;

        ds.DrawLine(start, end, measureBlue, 1.1f);
        ds.FillCircle(start, 3.8f, _sceneBackgroundColor);
        ds.DrawCircle(start, 3.8f, measureBlue, 1.0f);
        ds.FillCircle(end, 3.8f, _sceneBackgroundColor);
        ds.DrawCircle(end, 3.8f, endPointColor, 1.0f);

        // The label shows the distance in meters between the two world points, so it does not
        // change with zoom.
        var lengthText = FormatMeters(Vector2.Distance(_measureStartMeters, _measureEndMeters));
        var labelCenter = (start + end) * 0.5f;
        // Text width is estimated at 7.2 pixels per character, with a minimum of 32. For example,
        // a 6-character string gets 43.2 pixels and a 3-character string gets 32.
        var textWidth = MathF.Max(32f, (float)(lengthText.Length * 7.2));
        var textLeft = labelCenter.X - (textWidth * 0.5f);
        // With the text top 26 pixels above the midpoint, the 20-pixel badge spans from 28 to 8
        // pixels above the line's midpoint, so the label does not cover the line.
        var textTop = labelCenter.Y - 16f - 10f;
        var badgeRect = new Rect(textLeft - 4f, textTop - 2f, textWidth + 8f, 20f);
        var textRect = new Rect(textLeft, textTop, textWidth, 16f);

        ds.FillRoundedRectangle(badgeRect, 3f, 3f, _sceneBackgroundColor);
        ds.DrawRoundedRectangle(badgeRect, 3f, 3f, measureBlue, 1.0f);
        ds.DrawText(lengthText, textRect, measureBlue, OverlayCenteredTextFormat);
    }

    /// <summary>
    /// Marks the hover point in ruler mode, red when snapped and blue otherwise.
    /// </summary>
    private void DrawMeasureHoverPoint(CanvasDrawingSession ds, Rect sceneViewportPixels)
    {
        if (!IsRulerModeEnabled || !_hasMeasureHover)
            return;

        // The hover point is skipped while a start is set but no end yet. In that state
        // DrawMeasureGuide colors its own end marker with the same snap flag.
        if (_hasMeasureStart && !_hasMeasureEnd)
            return;

        var point = WorldToScreen(_measureHoverMeters, sceneViewportPixels);
        var measureBlue = Windows.UI.Color.FromArgb(255, 23, 94, 180);
        var measureRed = Windows.UI.Color.FromArgb(255, 210, 35, 35);
        var color = _isMeasureHoverSnapped ? measureRed : measureBlue;
        ds.FillCircle(point, 4.2f, _sceneBackgroundColor);
        ds.DrawCircle(point, 4.2f, color, RulerMajorTickStrokePx);
    }

    /// <summary>
    /// Draws the navigation pin as a ring with a crosshair and a stem above it.
    /// </summary>
    private void DrawNavigationPin(CanvasDrawingSession ds, Rect sceneViewportPixels)
    {
        if (!_hasNavigationPin)
            return;

        var point = WorldToScreen(_navigationPinMeters, sceneViewportPixels);
        // Pins up to 20 pixels outside the viewport are still drawn, so a partly visible pin is
        // not cut off suddenly. Pins further out are skipped.
        if (point.X < (float)sceneViewportPixels.X - 20f ||
            point.X > (float)(sceneViewportPixels.X + sceneViewportPixels.Width) + 20f ||
            point.Y < (float)sceneViewportPixels.Y - 20f ||
            point.Y > (float)(sceneViewportPixels.Y + sceneViewportPixels.Height) + 20f)
        {
            return;
        }

        var pinColor = Windows.UI.Color.FromArgb(255, 210, 35, 35);
        // The stem runs from NavigationPinStemLengthPx above the point down to the top of the
        // ring, so it does not enter the circle.
        var stemY = point.Y - NavigationPinStemLengthPx;
        ds.DrawLine(point.X, stemY, point.X, point.Y - NavigationPinRadiusPx, pinColor, 1.5f);
        ds.FillCircle(point, NavigationPinRadiusPx, _sceneBackgroundColor);
        ds.DrawCircle(point, NavigationPinRadiusPx, pinColor, 1.9f);
        ds.DrawLine(point.X - 2.8f, point.Y, point.X + 2.8f, point.Y, pinColor, RulerMajorTickStrokePx);
        ds.DrawLine(point.X, point.Y - 2.8f, point.X, point.Y + 2.8f, pinColor, RulerMajorTickStrokePx);
    }

    /// <summary>
    /// Draws the rubber-band rectangle used for area selection.
    /// </summary>
    private void DrawAreaSelection(CanvasDrawingSession ds)
    {
        var rect = GetAreaSelectionRectPixels();
        // A click without a drag gives a rectangle under one pixel in width or height, and nothing
        // is drawn for it.
        if (rect.Width < 1 || rect.Height < 1)
            return;

        // The fill reuses the selection color's RGB with an alpha of 40 out of 255, so objects
        // under the rectangle stay visible.
        var fill = Windows.UI.Color.FromArgb(40, _selectionColor.R, _selectionColor.G, _selectionColor.B);
        ds.FillRectangle(rect, fill);
        ds.DrawRectangle(rect, _selectionColor, 1f);
    }

    /// <summary>
    /// Draws vertical and horizontal grid lines across the visible world bounds, using thicker
    /// major lines and thinner minor lines.
    /// </summary>
    private void DrawGrid(
        CanvasDrawingSession ds,
        Rect sceneViewportPixels,
        Rect visibleWorldBounds)
    {
        // The span in meters that covers 90 pixels at the current zoom is passed to
        // CalculateNiceStep to pick the major spacing. For example, at 100 pixels per meter, 0.9
        // meters is passed.
        var baseSpacing = 90.0 / _zoomPixelsPerMeter;
        var spacingMeters = CalculateNiceStep(baseSpacing);

        // Minor lines split each major step into five. If they would fall closer than 14 pixels
        // apart, minor spacing is set to the major spacing and only major lines are drawn. For
        // example, a 1-meter step at 60 pixels per meter gives 12-pixel minor lines, so they are
        // dropped.
        var minorSpacingMeters = spacingMeters / 5.0;
        if ((minorSpacingMeters * _zoomPixelsPerMeter) < 14.0)
            minorSpacingMeters = spacingMeters;

        var left = visibleWorldBounds.X;
        var top = visibleWorldBounds.Y;
        var right = visibleWorldBounds.X + visibleWorldBounds.Width;
        var bottom = visibleWorldBounds.Y + visibleWorldBounds.Height;

        // Starting at a multiple of the minor spacing keeps lines fixed to world positions while
        // panning, instead of to the viewport edge.
        var startX = Math.Floor(left / minorSpacingMeters) * minorSpacingMeters;
        // The 0.0001 tolerance keeps a line that lands on the right edge from being lost to
        // floating-point drift as the spacing is added repeatedly.
        for (var worldX = startX; worldX <= right + 0.0001; worldX += minorSpacingMeters)
        {
            var screenX = WorldToScreenX((float)worldX, sceneViewportPixels);
            // IsMajorLine decides from the world position and the major spacing which lines get
            // the major color and the 1.1-pixel stroke.
            var isMajor = IsMajorLine(worldX, spacingMeters);

            ds.DrawLine(
                screenX,
                (float)sceneViewportPixels.Y,
                screenX,
                (float)(sceneViewportPixels.Y + sceneViewportPixels.Height),
                isMajor ? _gridMajorColor : _gridMinorColor,
                isMajor ? 1.1f : 0.6f);
        }

        var startY = Math.Floor(top / minorSpacingMeters) * minorSpacingMeters;
        for (var worldY = startY; worldY <= bottom + 0.0001; worldY += minorSpacingMeters)
        {
            var screenY = WorldToScreenY((float)worldY, sceneViewportPixels);
            var isMajor = IsMajorLine(worldY, spacingMeters);

            ds.DrawLine(
                (float)sceneViewportPixels.X,
                screenY,
                (float)(sceneViewportPixels.X + sceneViewportPixels.Width),
                screenY,
                isMajor ? _gridMajorColor : _gridMinorColor,
                isMajor ? 1.1f : 0.6f);
        }
    }

    /// <summary>
    /// Draws the top and left ruler bands, each 28 pixels deep, with tick marks, labels, guide
    /// handles and inner border lines. Tick positions come from the same world-to-screen mapping as
    /// the grid, so ticks line up with grid lines.
    /// </summary>
    private void DrawRulers(CanvasDrawingSession ds, Rect sceneViewportPixels)
    {
        var topRulerRect = new Rect(
            0,
            0,
            _Canvas.ActualWidth,
            28d);

        var leftRulerRect = new Rect(
            0,
            28d,
            28d,
            Math.Max(0, _Canvas.ActualHeight - 28d));

        var cornerRect = new Rect(
            0,
            0,
            28d,
            28d);

        ds.FillRectangle(topRulerRect, _rulerBackgroundColor);
        ds.FillRectangle(leftRulerRect, _rulerBackgroundColor);
        // The corner square is filled too, so the area where the two bands meet stays plain.
        ds.FillRectangle(cornerRect, _rulerBackgroundColor);

        var visibleBounds = GetVisibleWorldBounds(sceneViewportPixels);

        var baseSpacing = 90.0 / _zoomPixelsPerMeter;
        // Major ruler steps use the same 90-pixel target as the grid's major lines, so labeled
        // ticks fall on major grid lines.
        var majorStepMeters = CalculateNiceStep(baseSpacing);

        // Ruler ticks use one tenth of the major step, unlike the grid's fifths. A step that is
        // not positive returns early, after the backgrounds are painted but before any tick loop
        // runs.
        var minorStepMeters = majorStepMeters / 10d;
        if (minorStepMeters <= 0)
            return;

        var left = visibleBounds.X;
        var top = visibleBounds.Y;
        var right = visibleBounds.X + visibleBounds.Width;
        var bottom = visibleBounds.Y + visibleBounds.Height;

        var startWorldX = Math.Floor(left / minorStepMeters) * minorStepMeters;
        for (var worldX = startWorldX; worldX <= right + 0.0001; worldX += minorStepMeters)
        {
            var screenX = WorldToScreenX((float)worldX, sceneViewportPixels);
            // Ticks left of x = 28 would fall in the corner square and are skipped. Ticks past the
            // control's width plus half a pixel are skipped as well.
            if (screenX < 28f || screenX > (float)_Canvas.ActualWidth + 0.5f)
                continue;

            var tickLength = GetRulerTickLengthPixels(worldX, majorStepMeters);
            var tickStroke = GetRulerTickStrokePixels(tickLength);
            var tickColor = GetRulerTickColor(tickLength);

            // Each tick runs from 28 minus its length up to the band's inner edge at 28, so longer
            // ticks reach further toward the control's outer edge.
            ds.DrawLine(
                screenX,
                28f - tickLength,
                screenX,
                28f,
                tickColor,
                tickStroke);

            // Only ticks with the major length get a value label. Medium and minor ticks stay
            // unlabeled.
            if (tickLength >= RulerMajorTickLengthPx)
                DrawTopRulerLabel(ds, screenX, worldX, majorStepMeters);
        }

        var startWorldY = Math.Floor(top / minorStepMeters) * minorStepMeters;
        for (var worldY = startWorldY; worldY <= bottom + 0.0001; worldY += minorStepMeters)
        {
            var screenY = WorldToScreenY((float)worldY, sceneViewportPixels);
            if (screenY < 28f || screenY > (float)_Canvas.ActualHeight + 0.5f)
                continue;

            var tickLength = GetRulerTickLengthPixels(worldY, majorStepMeters);
            var tickStroke = GetRulerTickStrokePixels(tickLength);
            var tickColor = GetRulerTickColor(tickLength);

            ds.DrawLine(
                28f - tickLength,
                screenY,
                28f,
                screenY,
                tickColor,
                tickStroke);

            if (tickLength >= RulerMajorTickLengthPx)
                DrawLeftRulerLabel(ds, screenY, worldY, majorStepMeters);
        }

        // Guide handles are drawn after the ticks so they lie on top of them in the bands.
        DrawGuideHeaderHandles(ds, sceneViewportPixels);

        // The inner border lines are drawn last, so tick ends and handles that reach the edge are
        // covered by a clean line.
        ds.DrawLine(
            28f,
            28f,
            28f,
            (float)_Canvas.ActualHeight,
            _rulerTickMidColor,
            1f);

        ds.DrawLine(
            28f,
            28f,
            (float)_Canvas.ActualWidth,
            28f,
            _rulerTickMidColor,
            1f);
    }

    /// <summary>
    /// Picks a tick length from its world position. A position on the major step gets the major
    /// length, a position on half the major step gets 8 pixels, and all others get 5. For example,
    /// with a 1-meter major step, 0.5 gets 8 pixels and 0.3 gets 5 pixels.
    /// </summary>
    private static float GetRulerTickLengthPixels(double value, double majorStepMeters)
    {
        if (IsMajorLine(value, majorStepMeters))
            return RulerMajorTickLengthPx;

        var mediumStep = majorStepMeters / 2d;
        if (mediumStep > 0 && IsMajorLine(value, mediumStep))
            return 8f;

        return 5f;
    }

    /// <summary>
    /// The stroke depends only on tick length, using the same thresholds as
    /// GetRulerTickLengthPixels. Those values must stay in step, or medium ticks would get the
    /// wrong weight.
    /// </summary>
    private static float GetRulerTickStrokePixels(float tickLength)
    {
        if (tickLength >= RulerMajorTickLengthPx)
            return RulerMajorTickStrokePx;

        if (tickLength >= 8f)
            return 1.1f;

        return 1f;
    }

    /// <summary>
    /// The color tier comes from tick length in the same way as the stroke width, so major, medium
    /// and minor ticks each use one color consistently.
    /// </summary>
    private Windows.UI.Color GetRulerTickColor(float tickLength)
    {
        if (tickLength >= RulerMajorTickLengthPx)
            return _rulerTickMajorColor;

        if (tickLength >= 8f)
            return _rulerTickMidColor;

        return _rulerTickMinorColor;
    }

    /// <summary>
    /// Centers a value label horizontally over a major tick, 2 pixels below the top of the band.
    /// </summary>
    private void DrawTopRulerLabel(
        CanvasDrawingSession ds,
        float screenX,
        double worldValueMeters,
        double majorStepMeters)
    {
        // The label box is as wide as one major step in pixels, limited to between 56 and 240
        // pixels. For example, a 1-meter step at 300 pixels per meter gets 240, and at 40 pixels
        // per meter gets 56.
        var textWidth = (float)(majorStepMeters * _zoomPixelsPerMeter);
        textWidth = MathF.Max(
            56f,
            MathF.Min(240f, textWidth));

        // The label box height is NavigationPinStemLengthPx, with a minimum of 10 pixels.
        var textHeight = MathF.Max(10f, NavigationPinStemLengthPx);

        var textRect = new Rect(
            screenX - (textWidth * 0.5f),
            2f,
            textWidth,
            textHeight);

        ds.DrawText(
            FormatMeters(worldValueMeters),
            textRect,
            _rulerTextColor,
            RulerTextFormat);
    }

    /// <summary>
    /// Draws a left-band label rotated a quarter turn, so it reads bottom to top along the vertical
    /// ruler.
    /// </summary>
    private void DrawLeftRulerLabel(
        CanvasDrawingSession ds,
        float screenY,
        double worldValueMeters,
        double majorStepMeters)
    {
        var textWidth = (float)(majorStepMeters * _zoomPixelsPerMeter);
        textWidth = MathF.Max(
            56f,
            MathF.Min(240f, textWidth));

        var textHeight = MathF.Max(10f, NavigationPinStemLengthPx);
        // The label is centered 9 pixels from the control's left edge, inside the 28-pixel band,
        // and the rotation pivots around that point at the tick's height.
        var centerX = 9f;

        var textRect = new Rect(
            centerX - (textWidth * 0.5f),
            screenY - (textHeight * 0.5f),
            textWidth,
            textHeight);

        // The rotation is combined with the current transform, so it is applied before whatever
        // transform was already set on the session.
        var oldTransform = ds.Transform;
        ds.Transform =
            Matrix3x2.CreateRotation(-MathF.PI / 2, new Vector2(centerX, screenY)) *
            oldTransform;

        ds.DrawText(
            FormatMeters(worldValueMeters),
            textRect,
            _rulerTextColor,
            RulerTextFormat);

        // The previous transform is restored, so the next label and the rest of DrawRulers are not
        // drawn rotated.
        ds.Transform = oldTransform;
    }

    /// <summary>
    /// Draws each guide line across the full viewport: vertical guides at an x position and
    /// horizontal guides at a y position. Both are converted from meters each frame, so guides
    /// follow panning and zooming.
    /// </summary>
    private void DrawGuideLines(CanvasDrawingSession ds, Rect sceneViewportPixels)
    {
        if (_guideLines.Count == 0)
            return;

        var viewportLeft = (float)sceneViewportPixels.X;
        var viewportTop = (float)sceneViewportPixels.Y;
        var viewportRight = (float)(sceneViewportPixels.X + sceneViewportPixels.Width);
        var viewportBottom = (float)(sceneViewportPixels.Y + sceneViewportPixels.Height);

        foreach (var guide in _guideLines)
        {
            if (guide.IsVertical)
            {
                var x = WorldToScreenX((float)guide.PositionMeters, sceneViewportPixels);
                ds.DrawLine(x, viewportTop, x, viewportBottom, _guideLineColor, 1.1f);
            }
            else
            {
                var y = WorldToScreenY((float)guide.PositionMeters, sceneViewportPixels);
                ds.DrawLine(viewportLeft, y, viewportRight, y, _guideLineColor, 1.1f);
            }
        }
    }

    /// <summary>
    /// Draws a round handle with a minus sign in the ruler band for each guide that lies within one
    /// handle radius of the viewport.
    /// </summary>
    private void DrawGuideHeaderHandles(CanvasDrawingSession ds, Rect sceneViewportPixels)
    {
        if (_guideLines.Count == 0)
            return;

        // At 22 pixels with a 7-pixel radius, each handle spans 15 to 29 pixels, straddling the
        // band's inner edge at 28.
        const float topHandleY = 22f;
        const float leftHandleX = 22f;
        const float radius = 7f;
        var minus = Windows.UI.Color.FromArgb(255, 255, 255, 255);
        var isEditable = CanEditObjects();

        foreach (var guide in _guideLines)
        {
            if (guide.IsVertical)
            {
                var x = WorldToScreenX((float)guide.PositionMeters, sceneViewportPixels);
                if (x < (float)sceneViewportPixels.X - radius || x > (float)(sceneViewportPixels.X + sceneViewportPixels.Width) + radius)
                    continue;

                ds.FillCircle(new Vector2(x, topHandleY), radius, _guideLineColor);
                ds.DrawCircle(new Vector2(x, topHandleY), radius, _borderColor, 1f);
                // The white minus sign is drawn at 1.4 pixels when editing is allowed and 1 pixel
                // otherwise. It spans the radius minus 3 on each side of the center, 8 pixels in
                // all.
                ds.DrawLine(x - (radius - 3f), topHandleY, x + (radius - 3f), topHandleY, minus, isEditable ? 1.4f : 1f);
                continue;
            }

            var y = WorldToScreenY((float)guide.PositionMeters, sceneViewportPixels);
            if (y < (float)sceneViewportPixels.Y - radius || y > (float)(sceneViewportPixels.Y + sceneViewportPixels.Height) + radius)
                continue;

            ds.FillCircle(new Vector2(leftHandleX, y), radius, _guideLineColor);
            ds.DrawCircle(new Vector2(leftHandleX, y), radius, _borderColor, 1f);
            ds.DrawLine(leftHandleX - (radius - 3f), y, leftHandleX + (radius - 3f), y, minus, isEditable ? 1.4f : 1f);
        }
    }
}

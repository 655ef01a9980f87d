/*
 * Partial part of the SceneCanvas control holding shared helpers. It builds the control's visual
 * tree in code: a drawing canvas plus two scrollbars. It snaps dragged guide lines to object
 * corners, line endpoints and parallel guides, and unions object bounds. It also picks ruler
 * steps, formats distances, resolves theme colors, keeps the ordered layout list with an
 * id-to-index cache, records undo snapshots and merges redraw requests through the dispatcher
 * queue. After any change to `_layouts` the cache must be rebuilt. A drag's start snapshot in
 * `_interactionHistoryStart` stops per-step snapshots, and `_isApplyingHistory` stops any push
 * while a snapshot is being restored. Drags should call BeginInteractionHistory first and end with
 * EndInteractionHistory or CancelInteractionHistory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Velrero.Client.Controls.SceneCanvas
{
    public sealed partial class SceneCanvas : UserControl
    {
        /// <summary>
        /// Assigned only in InitializeComponent; the null-forgiving initializers mean these hold
        /// null until that call has run.
        /// </summary>
        private CanvasControl _Canvas = null!;
        private ScrollBar _HorizontalScrollBar = null!;
        private ScrollBar _VerticalScrollBar = null!;
        /// <summary>
        /// Set on the first InitializeComponent call so later calls do not rebuild the tree or
        /// attach the event handlers a second time.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Builds a 2×2 grid. The canvas fills the star-sized top-left cell, the horizontal
        /// scrollbar takes the auto-height bottom row, and the vertical scrollbar takes the
        /// auto-width right column. The bottom-right cell stays empty. The result becomes the
        /// control's Content.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            _Canvas = new CanvasControl();
            _Canvas.Draw += Canvas_Draw;
            _Canvas.SizeChanged += Canvas_SizeChanged;
            rootGrid.Children.Add(_Canvas);

            _HorizontalScrollBar = new ScrollBar { Orientation = Orientation.Horizontal };
            Grid.SetRow(_HorizontalScrollBar, 1);
            _HorizontalScrollBar.ValueChanged += HorizontalScrollBar_ValueChanged;
            rootGrid.Children.Add(_HorizontalScrollBar);

            _VerticalScrollBar = new ScrollBar { Orientation = Orientation.Vertical };
            Grid.SetColumn(_VerticalScrollBar, 1);
            _VerticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
            rootGrid.Children.Add(_VerticalScrollBar);

            Content = rootGrid;
        }

        /// <summary>
        /// Returns the coordinate a dragged guide should snap to. Both magnet points of nearby
        /// objects and other parallel guides are scored, and the smallest combined squared distance
        /// wins. Example: 50 px/m zoom, MagnetDistancePixels 10 gives precision 0.2 m. For a
        /// vertical guide at 3.0 with the pointer at y 5.0, a corner (3.1, 5.05) scores 0.1²+0.05²
        /// = 0.0125, so 3.1 is returned.
        /// </summary>
        private double ApplyMagnetToGuide(
            SceneGuideLine guideLine,
            double candidatePositionMeters,
            Vector2 pointerWorldMeters,
            Rect sceneViewportPixels)
        {
            // With no guide, magnet off or a zero or negative distance, the indicator is cleared
            // and the candidate is returned unchanged.
            if (guideLine is null || !MagnetEnabled || MagnetDistancePixels <= 0)
            {
                ClearMagnetGuide();
                return candidatePositionMeters;
            }

            // The 0.001 m floor keeps the across-guide window positive at any zoom. The
            // along-guide window is never narrower than the across-guide one.
            double precision = Math.Max(0.001, MagnetDistancePixels / _zoomPixelsPerMeter);
            double cursorPrecision = Math.Max(
                precision,
                GuidePointSnapCursorDistancePixels / _zoomPixelsPerMeter);
            double bestDistanceSquared = double.MaxValue;
            bool hasBestSnap = false;
            double bestPosition = candidatePositionMeters;
            Vector2 bestSource = pointerWorldMeters;

            // The query box is thin across the guide (±precision around the candidate) and long
            // along it (±cursorPrecision around the pointer). Only objects near the pointer's
            // stretch of the guide become candidates.
            Rect candidateQueryBounds = guideLine.IsVertical
                ? new Rect(
                    candidatePositionMeters - precision,
                    pointerWorldMeters.Y - cursorPrecision,
                    precision * 2,
                    cursorPrecision * 2)
                : new Rect(
                    pointerWorldMeters.X - cursorPrecision,
                    candidatePositionMeters - precision,
                    cursorPrecision * 2,
                    precision * 2);
            _snapCandidates.Clear();
            // Each query gets a new token; at int.MaxValue it restarts at 1 instead of
            // overflowing.
            _queryToken = _queryToken == int.MaxValue ? 1 : _queryToken + 1;
            _spatialIndex.Query(
                candidateQueryBounds,
                _snapCandidates,
                _queryToken);

            foreach (var sceneObject in _snapCandidates)
            {
                // Hidden objects, objects on hidden layouts and objects on layouts excluded by the
                // magnet filter give no snap points.
                if (!IsSceneObjectVisible(sceneObject) || !IsLayoutEnabledForMagnet(sceneObject.Layer))
                {
                    continue;
                }

                // The shared buffer is cleared per object so it only holds the current object's
                // points.
                _magnetPointBuffer.Clear();
                CollectMagnetPoints(sceneObject, _magnetPointBuffer);
                foreach (Vector2 point in _magnetPointBuffer)
                {
                    float distanceToGuide = guideLine.IsVertical
                        ? Math.Abs(point.X - (float)candidatePositionMeters)
                        : Math.Abs(point.Y - (float)candidatePositionMeters);
                    float cursorDistance = guideLine.IsVertical
                        ? Math.Abs(point.Y - pointerWorldMeters.Y)
                        : Math.Abs(point.X - pointerWorldMeters.X);

                    // A point must fall inside both windows, which form a rectangle rather than a
                    // circle around the pointer.
                    if (distanceToGuide > precision || cursorDistance > cursorPrecision)
                    {
                        continue;
                    }

                    float distanceSquared = (distanceToGuide * distanceToGuide) + (cursorDistance * cursorDistance);
                    // Using >= keeps the first point found when two points score the same.
                    if (distanceSquared >= bestDistanceSquared)
                    {
                        continue;
                    }

                    bestDistanceSquared = distanceSquared;
                    // Only the across-guide component becomes the snapped position; the whole
                    // point is kept as the indicator's end.
                    bestPosition = guideLine.IsVertical ? point.X : point.Y;
                    bestSource = point;
                    hasBestSnap = true;
                }
            }

            // Parallel guides compete with object points; the dragged guide itself and
            // perpendicular guides are skipped. Their score has no along-guide part. At equal
            // across distance a guide therefore beats an object point unless that point lies
            // exactly level with the pointer. In that exact tie the earlier object point stays.
            foreach (var otherGuide in _guideLines)
            {
                if (otherGuide.Id == guideLine.Id || otherGuide.IsVertical != guideLine.IsVertical)
                {
                    continue;
                }

                double distanceToGuide = Math.Abs(otherGuide.PositionMeters - candidatePositionMeters);
                if (distanceToGuide > precision || distanceToGuide * distanceToGuide >= bestDistanceSquared)
                {
                    continue;
                }

                hasBestSnap = true;
                bestDistanceSquared = distanceToGuide * distanceToGuide;
                bestPosition = otherGuide.PositionMeters;
                // The indicator end sits on the other guide, level with the pointer.
                bestSource = guideLine.IsVertical
                    ? new Vector2((float)otherGuide.PositionMeters, pointerWorldMeters.Y)
                    : new Vector2(pointerWorldMeters.X, (float)otherGuide.PositionMeters);
            }

            if (!hasBestSnap)
            {
                ClearMagnetGuide();
                return candidatePositionMeters;
            }

            // The indicator starts on the dragged guide at its unsnapped position, level with the
            // pointer.
            Vector2 target = guideLine.IsVertical
                ? new Vector2((float)candidatePositionMeters, pointerWorldMeters.Y)
                : new Vector2(pointerWorldMeters.X, (float)candidatePositionMeters);
            SetMagnetGuide(target, bestSource);
            return bestPosition;
        }

        /// <summary>
        /// Linear scan by reference identity over the current move set, so cost grows with the
        /// number of moving objects.
        /// </summary>
        private bool IsObjectInCurrentMoveSet(SceneCanvasObject sceneObject)
        {
            foreach (var movingObject in _movingObjects)
            {
                if (ReferenceEquals(movingObject.SceneObject, sceneObject))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Line objects give their two endpoints. Any other object gives the four corners of
        /// BoundsMeters in the order top-left, top-right, bottom-right, bottom-left. The corners
        /// are rotated about the object's center when the object is rotated.
        /// </summary>
        private void CollectMagnetPoints(SceneCanvasObject sceneObject, List<Vector2> destination)
        {
            if (sceneObject is SceneCanvasLineObject lineObject)
            {
                destination.Add(lineObject.StartPointMeters);
                destination.Add(lineObject.EndPointMeters);
                return;
            }

            Rect bounds = sceneObject.BoundsMeters;
            Vector2 topLeft = new Vector2((float)bounds.X, (float)bounds.Y);
            Vector2 topRight = new Vector2((float)(bounds.X + bounds.Width), (float)bounds.Y);
            Vector2 bottomRight = new Vector2((float)(bounds.X + bounds.Width), (float)(bounds.Y + bounds.Height));
            Vector2 bottomLeft = new Vector2((float)bounds.X, (float)(bounds.Y + bounds.Height));

            // Angles up to 0.0001 rad in magnitude count as unrotated, which skips four rotations
            // for shapes that are effectively axis-aligned.
            if (Math.Abs(sceneObject.RotationRadians) > 0.0001)
            {
                Vector2 center = GetObjectCenterWorld(sceneObject);
                topLeft = RotatePointAround(topLeft, center, sceneObject.RotationRadians);
                topRight = RotatePointAround(topRight, center, sceneObject.RotationRadians);
                bottomRight = RotatePointAround(bottomRight, center, sceneObject.RotationRadians);
                bottomLeft = RotatePointAround(bottomLeft, center, sceneObject.RotationRadians);
            }

            destination.Add(topLeft);
            destination.Add(topRight);
            destination.Add(bottomRight);
            destination.Add(bottomLeft);
        }

        /// <summary>
        /// Gives the magnet points the object would have at candidateBounds, without moving it. A
        /// line is shifted by the offset of the bounds' top-left: bounds X 2 moved to 2.5 shifts
        /// both endpoints by 0.5. For other shapes the corners come from candidateBounds and rotate
        /// about that rectangle's own center, not the object's current center.
        /// </summary>
        private static void CollectMovedObjectMagnetPoints(
            SceneCanvasObject movingObject,
            Rect candidateBounds,
            List<Vector2> destination)
        {
            if (movingObject is SceneCanvasLineObject lineObject)
            {
                Vector2 translation = new Vector2(
                    (float)(candidateBounds.X - movingObject.BoundsMeters.X),
                    (float)(candidateBounds.Y - movingObject.BoundsMeters.Y));
                destination.Add(lineObject.StartPointMeters + translation);
                destination.Add(lineObject.EndPointMeters + translation);
                return;
            }

            Vector2 topLeft = new Vector2((float)candidateBounds.X, (float)candidateBounds.Y);
            Vector2 topRight = new Vector2(
                (float)(candidateBounds.X + candidateBounds.Width),
                (float)candidateBounds.Y);
            Vector2 bottomRight = new Vector2(
                (float)(candidateBounds.X + candidateBounds.Width),
                (float)(candidateBounds.Y + candidateBounds.Height));
            Vector2 bottomLeft = new Vector2(
                (float)candidateBounds.X,
                (float)(candidateBounds.Y + candidateBounds.Height));

            if (Math.Abs(movingObject.RotationRadians) > 0.0001)
            {
                Vector2 center = new Vector2(
                    (float)(candidateBounds.X + (candidateBounds.Width * 0.5)),
                    (float)(candidateBounds.Y + (candidateBounds.Height * 0.5)));
                topLeft = RotatePointAround(topLeft, center, movingObject.RotationRadians);
                topRight = RotatePointAround(topRight, center, movingObject.RotationRadians);
                bottomRight = RotatePointAround(bottomRight, center, movingObject.RotationRadians);
                bottomLeft = RotatePointAround(bottomLeft, center, movingObject.RotationRadians);
            }

            destination.Add(topLeft);
            destination.Add(topRight);
            destination.Add(bottomRight);
            destination.Add(bottomLeft);
        }

        /// <summary>
        /// Axis-aligned box around the points; an empty list gives a zero-size rectangle at the
        /// origin. Example: (1,4) and (3,2) give Rect(1, 2, 2, 2).
        /// </summary>
        private static Rect GetBoundsFromPoints(List<Vector2> points)
        {
            if (points.Count == 0)
            {
                return new Rect(0, 0, 0, 0);
            }

            double minX = double.PositiveInfinity;
            double minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double maxY = double.NegativeInfinity;

            foreach (Vector2 point in points)
            {
                minX = Math.Min(minX, point.X);
                minY = Math.Min(minY, point.Y);
                maxX = Math.Max(maxX, point.X);
                maxY = Math.Max(maxY, point.Y);
            }

            return new Rect(minX, minY, Math.Max(0, maxX - minX), Math.Max(0, maxY - minY));
        }

        /// <summary>
        /// Only stores the flag and both endpoints in meters; no render is requested here.
        /// </summary>
        private void SetMagnetGuide(Vector2 sourceMeters, Vector2 targetMeters)
        {
            _hasMagnetGuide = true;
            _magnetGuideSourceMeters = sourceMeters;
            _magnetGuideTargetMeters = targetMeters;
        }

        /// <summary>
        /// Only the flag is reset; the stored endpoints keep their old values.
        /// </summary>
        private void ClearMagnetGuide()
        {
            _hasMagnetGuide = false;
        }

        /// <summary>
        /// Grows the rectangle by margin on every side. A margin of 1 turns Rect(0,0,4,2) into
        /// Rect(-1,-1,6,4).
        /// </summary>
        private static Rect ExpandRect(Rect rect, double margin)
        {
            return new Rect(
                rect.X - margin,
                rect.Y - margin,
                rect.Width + (margin * 2),
                rect.Height + (margin * 2));
        }

        /// <summary>
        /// Unions SpatialBoundsMeters over every visible object. Returns false with a default
        /// rectangle when no visible object has finite bounds.
        /// </summary>
        private bool TryGetVisibleObjectsBounds(out Rect bounds)
        {
            bounds = default;
            bool hasBounds = false;
            double minX = double.PositiveInfinity;
            double minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double maxY = double.NegativeInfinity;

            foreach (var sceneObject in _objects)
            {
                if (!IsSceneObjectVisible(sceneObject))
                {
                    continue;
                }

                var sceneBounds = sceneObject.SpatialBoundsMeters;
                // Any object with a non-finite coordinate or size is skipped, so one NaN or
                // infinity cannot spread into the min/max results.
                if (!double.IsFinite(sceneBounds.X)
                    || !double.IsFinite(sceneBounds.Y)
                    || !double.IsFinite(sceneBounds.Width)
                    || !double.IsFinite(sceneBounds.Height))
                {
                    continue;
                }

                hasBounds = true;
                minX = Math.Min(minX, sceneBounds.X);
                minY = Math.Min(minY, sceneBounds.Y);
                maxX = Math.Max(maxX, sceneBounds.X + sceneBounds.Width);
                maxY = Math.Max(maxY, sceneBounds.Y + sceneBounds.Height);
            }

            if (!hasBounds)
            {
                return false;
            }

            bounds = new Rect(minX, minY, Math.Max(0, maxX - minX), Math.Max(0, maxY - minY));
            return true;
        }

        /// <summary>
        /// Same union as for visible objects, but over the current selection. Selected objects that
        /// are hidden, or whose layout is hidden, are left out.
        /// </summary>
        private bool TryGetSelectedObjectsBounds(out Rect bounds)
        {
            bounds = default;
            bool hasBounds = false;
            double minX = double.PositiveInfinity;
            double minY = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double maxY = double.NegativeInfinity;

            foreach (var sceneObject in _selectedObjects)
            {
                if (!IsSceneObjectVisible(sceneObject))
                {
                    continue;
                }

                var sceneBounds = sceneObject.SpatialBoundsMeters;
                if (!double.IsFinite(sceneBounds.X)
                    || !double.IsFinite(sceneBounds.Y)
                    || !double.IsFinite(sceneBounds.Width)
                    || !double.IsFinite(sceneBounds.Height))
                {
                    continue;
                }

                hasBounds = true;
                minX = Math.Min(minX, sceneBounds.X);
                minY = Math.Min(minY, sceneBounds.Y);
                maxX = Math.Max(maxX, sceneBounds.X + sceneBounds.Width);
                maxY = Math.Max(maxY, sceneBounds.Y + sceneBounds.Height);
            }

            if (!hasBounds)
            {
                return false;
            }

            bounds = new Rect(minX, minY, Math.Max(0, maxX - minX), Math.Max(0, maxY - minY));
            return true;
        }

        /// <summary>
        /// Rounds a step up to 1, 2 or 5 times a power of ten. Example: 0.37 gives exponent -1 and
        /// fraction 3.7, so 0.5 is returned; 7 gives 10. A zero or negative input returns 1.
        /// </summary>
        private static double CalculateNiceStep(double minimumStep)
        {
            if (minimumStep <= 0)
            {
                return 1.0;
            }

            double exponent = Math.Floor(Math.Log10(minimumStep));
            double fraction = minimumStep / Math.Pow(10.0, exponent);

            if (fraction <= 1.0)
            {
                return Math.Pow(10.0, exponent);
            }

            if (fraction <= 2.0)
            {
                return 2.0 * Math.Pow(10.0, exponent);
            }

            if (fraction <= 5.0)
            {
                return 5.0 * Math.Pow(10.0, exponent);
            }

            return 10.0 * Math.Pow(10.0, exponent);
        }

        /// <summary>
        /// Compares the ratio to its nearest integer with a 0.0001 tolerance so floating drift
        /// still counts as a major line. Example: 2.9999999 with step 1 is major. A non-positive
        /// step is never major.
        /// </summary>
        private static bool IsMajorLine(double value, double majorStep)
        {
            if (majorStep <= 0)
            {
                return false;
            }

            double ratio = value / majorStep;
            return Math.Abs(ratio - Math.Round(ratio)) < 0.0001;
        }

        /// <summary>
        /// The threshold uses the absolute value while the output keeps the sign. 1250 gives "1.25
        /// km", 2.5 gives "2.5 m", 0.1234 gives "0.123 m". Interpolation uses the current culture,
        /// so the decimal separator may differ.
        /// </summary>
        private static string FormatMeters(double meters)
        {
            double absolute = Math.Abs(meters);

            if (absolute >= 1000.0)
            {
                return $"{meters / 1000.0:0.##} km";
            }

            if (absolute >= 1.0)
            {
                return $"{meters:0.##} m";
            }

            return $"{meters:0.###} m";
        }

        /// <summary>
        /// Reads each drawing color from application resources, with a hard-coded fallback per key.
        /// The magnet guide color depends only on ActualTheme, and the guide line color is fixed.
        /// </summary>
        private void RefreshThemeResources()
        {
            _surfaceBackgroundColor = ResolveColor(
                "SolidBackgroundFillColorBaseBrush",
                Color.FromArgb(255, 245, 245, 245));

            _sceneBackgroundColor = ResolveColor(
                "SolidBackgroundFillColorQuarternaryBrush",
                Color.FromArgb(255, 250, 250, 250));

            _rulerBackgroundColor = ResolveColor(
                "SolidBackgroundFillColorTertiaryBrush",
                Color.FromArgb(255, 240, 240, 240));

            _rulerTextColor = ResolveColor(
                "TextFillColorSecondaryBrush",
                Color.FromArgb(255, 90, 90, 90));

            var rulerPrimaryText = ResolveColor(
                "TextFillColorPrimaryBrush",
                Color.FromArgb(255, 45, 45, 45));

            // All three tick colors take the primary text color with different alphas, from most
            // opaque (major) to least opaque (minor). Dark theme uses higher alphas.
            _rulerTickMajorColor = WithAlpha(
                rulerPrimaryText,
                ActualTheme == ElementTheme.Dark ? (byte)230 : (byte)190);

            _rulerTickMidColor = WithAlpha(
                rulerPrimaryText,
                ActualTheme == ElementTheme.Dark ? (byte)200 : (byte)155);

            _rulerTickMinorColor = WithAlpha(
                rulerPrimaryText,
                ActualTheme == ElementTheme.Dark ? (byte)165 : (byte)125);

            _gridMajorColor = ResolveColor(
                "ControlStrongStrokeColorDefaultBrush",
                Color.FromArgb(80, 90, 90, 90));

            _gridMinorColor = ResolveColor(
                "SurfaceStrokeColorDefaultBrush",
                Color.FromArgb(45, 90, 90, 90));

            _selectionColor = ResolveColor(
                "AccentFillColorDefaultBrush",
                Color.FromArgb(255, 0, 120, 215));

            _borderColor = ResolveColor(
                "SurfaceStrokeColorFlyoutBrush",
                Color.FromArgb(150, 120, 120, 120));

            _magnetGuideColor = ActualTheme == ElementTheme.Dark
                ? Color.FromArgb(255, 255, 214, 92)
                : Color.FromArgb(255, 204, 64, 0);

            _guideLineColor = Color.FromArgb(255, 210, 35, 35);
        }

        /// <summary>
        /// A resource counts when it is a SolidColorBrush (its Color is used) or a raw Color. A
        /// missing key, another type or no current Application gives the fallback.
        /// </summary>
        private static Color ResolveColor(string resourceKey, Color fallback)
        {
            ResourceDictionary? resources = Application.Current?.Resources;
            if (resources is null)
            {
                return fallback;
            }

            if (resources.TryGetValue(resourceKey, out object? resourceValue))
            {
                if (resourceValue is SolidColorBrush brush)
                {
                    return brush.Color;
                }

                if (resourceValue is Color color)
                {
                    return color;
                }
            }

            return fallback;
        }

        private static Color WithAlpha(Color color, byte alpha)
        {
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }

        /// <summary>
        /// Does nothing when any layout exists. Otherwise it seeds three visible layouts with ids
        /// 0–2, then sets the next id to 3 and the active layer to 0.
        /// </summary>
        private void EnsureDefaultLayouts()
        {
            if (_layouts.Count > 0)
            {
                return;
            }

            _layouts.Add(new SceneCanvasLayoutInfo(0, "Layout 0", string.Empty, true));
            _layouts.Add(new SceneCanvasLayoutInfo(1, "Layout 1", string.Empty, true));
            _layouts.Add(new SceneCanvasLayoutInfo(2, "Layout 2", string.Empty, true));

            RebuildLayoutIndexCache();
            _nextLayoutId = 3;
            _activeLayer = 0;
        }

        /// <summary>
        /// Maps each layout id to its list position. It must run after any add, removal, reorder or
        /// clear of `_layouts`, or FindLayoutIndex returns stale positions. With duplicate ids the
        /// later position wins.
        /// </summary>
        private void RebuildLayoutIndexCache()
        {
            _layoutIndexById.Clear();
            for (int index = 0; index < _layouts.Count; index++)
            {
                _layoutIndexById[_layouts[index].Id] = index;
            }
        }

        /// <summary>
        /// Goes through FindLayout's linear scan, not the index cache.
        /// </summary>
        private bool LayoutExists(int layoutId)
        {
            return FindLayout(layoutId) is not null;
        }

        /// <summary>
        /// Swaps a layout with the one `direction` places away. Example: [A,B,C] with C and -1
        /// gives [A,C,B]. Returns false, changing nothing, when editing is blocked, there are fewer
        /// than two layouts, the id is unknown or the target falls outside the list.
        /// </summary>
        private bool MoveLayoutInternal(int layoutId, int direction)
        {
            if (!CanEditObjects())
            {
                return false;
            }

            if (_layouts.Count < 2)
            {
                return false;
            }

            int currentIndex = FindLayoutIndex(layoutId);
            if (currentIndex < 0)
            {
                return false;
            }

            int targetIndex = currentIndex + direction;
            if (targetIndex < 0 || targetIndex >= _layouts.Count)
            {
                return false;
            }

            // The snapshot is taken before the swap so undo restores the old order. It is null
            // while history is applied or a drag is open, and then no entry is pushed.
            var historySnapshot = CaptureHistorySnapshot();
            var temp = _layouts[currentIndex];
            _layouts[currentIndex] = _layouts[targetIndex];
            _layouts[targetIndex] = temp;
            RebuildLayoutIndexCache();
            PushUndoSnapshot(historySnapshot, changed: true);

            RequestRender();
            LayoutsChanged?.Invoke(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// In active-only mode only the active layer snaps; otherwise a layout must be listed in
        /// `_magnetLayoutIds`.
        /// </summary>
        private bool IsLayoutEnabledForMagnet(int layoutId)
        {
            if (_magnetActiveLayoutOnly)
            {
                return layoutId == ActiveLayer;
            }

            return _magnetLayoutIds.Contains(layoutId);
        }

        private bool IsLayoutVisible(int layoutId)
        {
            // A layout id with no matching layout counts as visible, because a null IsVisible is
            // not equal to false.
            return FindLayout(layoutId)?.IsVisible != false;
        }

        private bool IsSceneObjectVisible(SceneCanvasObject sceneObject)
        {
            return sceneObject is not null
                && sceneObject.IsVisible
                && IsLayoutVisible(sceneObject.Layer);
        }

        /// <summary>
        /// Drops ids of layouts that no longer exist, walking backwards so RemoveAt does not skip
        /// entries. Outside active-only mode an emptied list falls back to the active layer, so at
        /// least one layout stays magnetic.
        /// </summary>
        private void NormalizeMagnetLayoutFilter()
        {
            for (int index = _magnetLayoutIds.Count - 1; index >= 0; index--)
            {
                if (!LayoutExists(_magnetLayoutIds[index]))
                {
                    _magnetLayoutIds.RemoveAt(index);
                }
            }

            if (_magnetActiveLayoutOnly)
            {
                return;
            }

            if (_magnetLayoutIds.Count == 0)
            {
                _magnetLayoutIds.Add(ActiveLayer);
            }
        }

        private SceneCanvasLayoutInfo? FindLayout(int layoutId)
        {
            foreach (var layout in _layouts)
            {
                if (layout.Id == layoutId)
                {
                    return layout;
                }
            }

            return null;
        }

        /// <summary>
        /// Trims the name and compares case-insensitively; the first match in list order wins. A
        /// blank name returns null.
        /// </summary>
        private SceneCanvasLayoutInfo? FindLayoutByName(string layoutName)
        {
            if (string.IsNullOrWhiteSpace(layoutName))
            {
                return null;
            }

            string normalized = layoutName.Trim();

            foreach (var layout in _layouts)
            {
                if (string.Equals(layout.Name, normalized, StringComparison.OrdinalIgnoreCase))
                {
                    return layout;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the cache, so it is only correct after RebuildLayoutIndexCache has run for the
        /// current list; -1 means not found.
        /// </summary>
        private int FindLayoutIndex(int layoutId)
        {
            return _layoutIndexById.TryGetValue(layoutId, out int index) ? index : -1;
        }

        /// <summary>
        /// Keeps the preferred id if that layout exists; otherwise it uses the first layout,
        /// seeding the defaults when the list is empty. It returns 0 only if the list is still
        /// empty.
        /// </summary>
        private int ResolveExistingLayoutId(int preferredLayoutId)
        {
            var match = FindLayout(preferredLayoutId);
            if (match is not null)
            {
                return match.Id;
            }

            if (_layouts.Count == 0)
            {
                EnsureDefaultLayouts();
            }

            return _layouts.Count > 0
                ? _layouts[0].Id
                : 0;
        }

        /// <summary>
        /// Picks the first other layout in list order. With none left it defers to
        /// ResolveExistingLayoutId with the active layer.
        /// </summary>
        private int FindReplacementLayoutId(int removedLayoutId)
        {
            foreach (var layout in _layouts)
            {
                if (layout.Id != removedLayoutId)
                {
                    return layout.Id;
                }
            }

            return ResolveExistingLayoutId(_activeLayer);
        }

        /// <summary>
        /// Builds a name no other layout uses, compared case-insensitively. A blank request becomes
        /// "Layout {fallbackId}". Clashes add " (2)", " (3)" and so on: with "Walls" and "Walls
        /// (2)" taken, "Walls (3)" is returned. ignoreLayoutId lets a renamed layout keep its own
        /// name.
        /// </summary>
        private string CreateUniqueLayoutName(
            string? requestedName,
            int fallbackId,
            int? ignoreLayoutId = null)
        {
            string baseName = string.IsNullOrWhiteSpace(requestedName)
                ? $"Layout {fallbackId}"
                : requestedName.Trim();

            string candidateName = baseName;
            int suffix = 2;

            while (IsLayoutNameUsed(candidateName, ignoreLayoutId))
            {
                candidateName = $"{baseName} ({suffix})";
                suffix++;
            }

            return candidateName;
        }

        private bool IsLayoutNameUsed(
            string layoutName,
            int? ignoreLayoutId = null)
        {
            foreach (var layout in _layouts)
            {
                if (ignoreLayoutId.HasValue && layout.Id == ignoreLayoutId.Value)
                {
                    continue;
                }

                if (string.Equals(layout.Name, layoutName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null or whitespace becomes empty; any other text is trimmed.
        /// </summary>
        private static string NormalizeLayoutDescription(string? description)
        {
            return
                string.IsNullOrWhiteSpace(description)
                ? string.Empty
                : description.Trim();
        }

        /// <summary>
        /// Ruler mode blocks edits even when editing is enabled.
        /// </summary>
        private bool CanEditObjects()
        {
            return IsEditingEnabled && !IsRulerModeEnabled;
        }

        /// <summary>
        /// Acts only in modes that change objects or guides; other modes are left as they are. It
        /// releases pointer capture, resets the drag state and drops the open history start without
        /// pushing it, so the interrupted drag adds no undo entry.
        /// </summary>
        private void CancelEditingInteraction()
        {
            if (_interactionMode is InteractionMode.MovingObject
                or InteractionMode.ResizingObject
                or InteractionMode.RotatingObject
                or InteractionMode.MovingLinePoint
                or InteractionMode.MovingGuideLine)
            {
                _Canvas.ReleasePointerCaptures();
                _interactionMode = InteractionMode.None;
                _activeObject = null;
                _activeGuideId = -1;
                _activeResizeHandle = ResizeHandle.None;
                _movingObjects.Clear();
                ClearMagnetGuide();
                CancelInteractionHistory();
                SetCursor(InputSystemCursorShape.Arrow);
                RequestRender();
            }
        }

        /// <summary>
        /// Resets all measure points and flags, and also hides the magnet indicator the measure
        /// tool may have shown.
        /// </summary>
        private void ClearMeasureState()
        {
            _hasMeasureStart = false;
            _hasMeasureEnd = false;
            _hasMeasureHover = false;
            _isMeasureHoverSnapped = false;
            _measureStartMeters = Vector2.Zero;
            _measureEndMeters = Vector2.Zero;
            _measureHoverMeters = Vector2.Zero;
            ClearMagnetGuide();
        }

        /// <summary>
        /// Returns null while history is applied or a drag's start snapshot exists.
        /// PushUndoSnapshot ignores null, so changes made during a drag fold into the one entry
        /// taken at BeginInteractionHistory.
        /// </summary>
        private SceneCanvasHistorySnapshot? CaptureHistorySnapshot()
        {
            if (_isApplyingHistory || _interactionHistoryStart is not null)
            {
                return null;
            }

            return CreateHistorySnapshot();
        }

        /// <summary>
        /// Skips entries that are unchanged, null or pushed during restore. Past
        /// MaxUndoHistoryEntries the oldest entry is dropped from the front.
        /// </summary>
        private void PushUndoSnapshot(SceneCanvasHistorySnapshot? snapshot, bool changed = true)
        {
            if (!changed || snapshot is null || _isApplyingHistory)
            {
                return;
            }

            _undoHistory.Add(snapshot);

            if (_undoHistory.Count > MaxUndoHistoryEntries)
            {
                _undoHistory.RemoveAt(0);
            }
        }

        /// <summary>
        /// Records the state before a drag so one undo entry covers the whole gesture.
        /// </summary>
        private void BeginInteractionHistory()
        {
            if (_isApplyingHistory)
            {
                return;
            }

            _interactionHistoryStart = CreateHistorySnapshot();
            _interactionChanged = false;
        }

        /// <summary>
        /// Pushes the start snapshot only when the drag changed something. The open snapshot is
        /// cleared either way, so later captures work again.
        /// </summary>
        private void EndInteractionHistory(bool changed)
        {
            PushUndoSnapshot(_interactionHistoryStart, changed);
            _interactionHistoryStart = null;
            _interactionChanged = false;
        }

        private void CancelInteractionHistory()
        {
            _interactionHistoryStart = null;
            _interactionChanged = false;
        }

        /// <summary>
        /// Deep-copies objects (keeping their ids), layouts and guides, and records the selection
        /// and primary selection as ids. Ids let a restore relink the selection to the new clones.
        /// The layout and guide id counters are saved too.
        /// </summary>
        private SceneCanvasHistorySnapshot CreateHistorySnapshot()
        {
            List<SceneCanvasObject> objects = new(_objects.Count);
            foreach (var sceneObject in _objects)
            {
                objects.Add(CloneForHistory(sceneObject));
            }

            List<SceneCanvasLayoutInfo> layouts = new(_layouts.Count);
            foreach (var layout in _layouts)
            {
                layouts.Add(new SceneCanvasLayoutInfo(layout.Id, layout.Name, layout.Description, layout.IsVisible));
            }

            List<string> selectedObjectIds = new(_selectedObjects.Count);
            foreach (var selectedObject in _selectedObjects)
            {
                selectedObjectIds.Add(selectedObject.Id);
            }

            string? primarySelectedObjectId = SelectedObject?.Id;
            List<SceneGuideLine> guides = new(_guideLines.Count);
            foreach (var guideLine in _guideLines)
            {
                guides.Add(guideLine.Clone());
            }

            return new SceneCanvasHistorySnapshot(
                objects,
                selectedObjectIds,
                primarySelectedObjectId,
                ActiveLayer,
                layouts,
                _nextLayoutId,
                guides,
                _nextGuideId);
        }

        /// <summary>
        /// Rebuilds all scene state from the snapshot. `_isApplyingHistory` blocks capture and push
        /// during the rebuild, and the finally block resets it even when a step throws.
        /// </summary>
        private void ApplyHistorySnapshot(SceneCanvasHistorySnapshot snapshot)
        {
            _isApplyingHistory = true;

            try
            {
                _objects.Clear();
                _spatialIndex.Clear();
                _objectDrawOrder.Clear();
                _nextObjectDrawOrderId = 1;
                _selectedObjects.Clear();
                SelectedObject = null;

                _layouts.Clear();
                _guideLines.Clear();

                foreach (var layout in snapshot.Layouts)
                {
                    _layouts.Add(new SceneCanvasLayoutInfo(layout.Id, layout.Name, layout.Description, layout.IsVisible));
                }

                RebuildLayoutIndexCache();

                foreach (var guide in snapshot.Guides)
                {
                    _guideLines.Add(guide.Clone());
                }

                // The next guide id is at least 1 and above every restored guide id.
                _nextGuideId = Math.Max(snapshot.NextGuideId, 1);
                foreach (var guide in _guideLines)
                {
                    _nextGuideId = Math.Max(_nextGuideId, guide.Id + 1);
                }

                int maxLayoutId = 0;
                foreach (var layout in _layouts)
                {
                    if (layout.Id > maxLayoutId)
                    {
                        maxLayoutId = layout.Id;
                    }
                }
                // Example: NextLayoutId 2 in the snapshot but a layout with id 5 gives 6, so new
                // layouts never reuse an id.
                _nextLayoutId = Math.Max(Math.Max(snapshot.NextLayoutId, 1), maxLayoutId + 1);

                if (_layouts.Count == 0)
                {
                    EnsureDefaultLayouts();
                }
                else
                {
                    RebuildLayoutIndexCache();
                }

                foreach (var snapshotObject in snapshot.Objects)
                {
                    // Cloned again so the stored snapshot stays untouched and can be applied more
                    // than once.
                    var objectToAdd = CloneForHistory(snapshotObject);
                    // Layouts are restored first, so an object whose layer no longer exists moves
                    // to the first layout here.
                    objectToAdd.Layer = ResolveExistingLayoutId(objectToAdd.Layer);
                    objectToAdd.BoundsMeters = ApplyPrecision(objectToAdd.BoundsMeters);
                    _objects.Add(objectToAdd);
                    RegisterObjectDrawOrder(objectToAdd);
                    _spatialIndex.Add(objectToAdd);
                }

                int previousVisibleLayer = _activeLayer;
                _activeLayer = ResolveExistingLayoutId(snapshot.ActiveLayer);

                // Case-insensitive id lookup; with duplicate ids the later object wins.
                Dictionary<string, SceneCanvasObject> objectById = new(StringComparer.OrdinalIgnoreCase);
                foreach (var sceneObject in _objects)
                {
                    objectById[sceneObject.Id] = sceneObject;
                }

                foreach (string selectedObjectId in snapshot.SelectedObjectIds)
                {
                    if (objectById.TryGetValue(selectedObjectId, out var selectedObject))
                    {
                        _selectedObjects.Add(selectedObject);
                    }
                }

                // Without a valid primary id the last selected object becomes primary; with no
                // selection it stays null.
                if (!string.IsNullOrWhiteSpace(snapshot.PrimarySelectedObjectId)
                    && objectById.TryGetValue(snapshot.PrimarySelectedObjectId!, out var primaryObject))
                {
                    SelectedObject = primaryObject;
                }
                else if (_selectedObjects.Count > 0)
                {
                    SelectedObject = _selectedObjects[^1];
                }

                _sceneBoundsDirty = true;
                UpdateScrollBars();
                RequestRender();
                SelectedObjectChanged?.Invoke(this, SelectedObject);
                SelectionChanged?.Invoke(this, EventArgs.Empty);
                RaiseSelectionGeometryChanged(null);
                LayoutsChanged?.Invoke(this, EventArgs.Empty);

                // ActiveLayoutChanged fires only when the restore actually changed the active
                // layer.
                if (previousVisibleLayer != _activeLayer)
                {
                    ActiveLayoutChanged?.Invoke(this, _activeLayer);
                }
            }
            finally
            {
                _isApplyingHistory = false;
            }
        }

        /// <summary>
        /// Whatever Id Clone assigns is overwritten with the source id so history snapshots keep
        /// matching ids.
        /// </summary>
        private static SceneCanvasObject CloneForHistory(SceneCanvasObject sceneObject)
        {
            var clone = sceneObject.Clone();
            clone.Id = sceneObject.Id;
            return clone;
        }

        /// <summary>
        /// Merges redraws. Each call marks a render as pending, and only one flush is queued at a
        /// time. With no dispatcher the canvas is invalidated at once. A queued flush runs at
        /// Normal priority during an interaction and at Low priority otherwise. If enqueueing
        /// fails, the flush runs at once.
        /// </summary>
        private void RequestRender()
        {
            if (_isReleased)
            {
                return;
            }

            _hasPendingRenderRequest = true;

            if (_isRenderRequestQueued)
            {
                return;
            }

            var dispatcherQueue = DispatcherQueue;
            if (dispatcherQueue is null)
            {
                FlushRenderRequest();
                return;
            }

            _isRenderRequestQueued = true;
            var priority = _interactionMode == InteractionMode.None
                ? Microsoft.UI.Dispatching.DispatcherQueuePriority.Low
                : Microsoft.UI.Dispatching.DispatcherQueuePriority.Normal;

            if (!dispatcherQueue.TryEnqueue(priority, FlushRenderRequest))
            {
                _isRenderRequestQueued = false;
                FlushRenderRequest();
            }
        }

        /// <summary>
        /// The queued flag is cleared first, so a request arriving after this point queues a new
        /// flush. Released controls and calls with nothing pending do not invalidate.
        /// </summary>
        private void FlushRenderRequest()
        {
            _isRenderRequestQueued = false;

            if (_isReleased || !_hasPendingRenderRequest)
            {
                return;
            }

            _hasPendingRenderRequest = false;
            _Canvas?.Invalidate();
        }
    }
}

using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text.Json;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI;

namespace Velrero.Client.Controls.SceneCanvas;

public sealed partial class SceneCanvas : UserControl
{
    private const float RulerTopHeightPx = 28f;
    private const float RulerLeftWidthPx = 28f;
    private const int RulerMinorDivisionCount = 10;
    private const float RulerMajorTickLengthPx = 11f;
    private const float RulerMidTickLengthPx = 8f;
    private const float RulerMinorTickLengthPx = 5f;
    private const float RulerMajorTickStrokePx = 1.25f;
    private const float RulerMidTickStrokePx = 1.1f;
    private const float RulerMinorTickStrokePx = 1.0f;
    private const float RulerTextPaddingPx = 2f;
    private const float LeftRulerLabelOffsetXPx = -5f;

    /// <summary>
    /// Offsets of the drawn guide header handle relative to the guide's ruler anchor.
    /// </summary>
    private const float VerticalGuideHeaderHandleOffsetYPx = 8f;
    private const float HorizontalGuideHeaderHandleOffsetXPx = 8f;

    private const float ScrollMarginMeters = 10f;
    private const float MinimumExtentMeters = 20f;
    private const float MinZoomPixelsPerMeter = 2f;
    private const float MaxZoomPixelsPerMeter = 4096f;
    private const float DefaultZoomPixelsPerMeter = 40f;
    /// <summary>
    /// As a multiplicative step, six steps give 1.12^6, about 1.97, so roughly double the zoom.
    /// From 40 px/m one step gives 44.8.
    /// </summary>
    private const float WheelZoomFactor = 1.12f;
    private const float ResizeHandleSizePx = 10f;
    private const float RotateHandleDistancePx = 20f;
    private const float RotateHandleRadiusPx = 6f;
    private const float MinObjectSizeMeters = 0.1f;
    private const float DefaultMagnetDistancePixels = 10f;
    private const float MeasureSnapDistancePixels = 14f;
    /// <summary>
    /// Rotation snaps in 15 degree steps, since PI/12 is 15 degrees.
    /// </summary>
    private const double RotationSnapStepRadians = Math.PI / 12.0;
    /// <summary>
    /// Ruler angles snap in 45 degree steps, since PI/4 is 45 degrees.
    /// </summary>
    private const double RulerAngleSnapStepRadians = Math.PI / 4.0;
    private const float InactiveLayerOpacity = 0.18f;
    private const double DefaultPrecisionMeters = 0.01;
    private const int MaxUndoHistoryEntries = 30;
    private const float GuideLineStrokePx = 1.10f;
    private const float GuideHitDistancePixels = 8f;
    private const float GuideHeaderHandleRadiusPx = 7f;
    private const float GuideHeaderHandleHitRadiusPx = 10f;
    private const float GuidePointSnapCursorDistancePixels = 48f;
    private const float SelectionFrameStrokePixels = 3f;
    private const float NavigationPinStemLengthPx = 13f;
    private const float NavigationPinRadiusPx = 5.5f;

    /// <summary>
    /// Gets or sets the magnet snap distance in pixels.
    /// </summary>
    public float MagnetDistancePixels { get; set; } = DefaultMagnetDistancePixels;
    private readonly List<SceneCanvasObject> _objects = [];

    /// <summary>
    /// Reusable collection of objects that are actually visible in the active viewport query.
    /// </summary>
    private readonly List<SceneCanvasObject> _visibleObjects = [];

    /// <summary>
    /// Reusable collection of objects that receive normal pointer hit-testing and magnet snapping.
    /// </summary>
    private readonly List<SceneCanvasObject> _hitTestObjects = [];

    /// <summary>
    /// Reusable collection of objects that may generate magnet geometry during move interactions.
    /// </summary>
    private readonly List<SceneCanvasObject> _snapCandidates = [];

    /// <summary>
    /// Reusable point collection used by magnet snapping.
    /// </summary>
    private readonly List<Vector2> _magnetPointBuffer = [];

    /// <summary>
    /// Reusable point collection for the currently moving selection origin.
    /// </summary>
    private readonly List<Vector2> _movingMagnetPointBuffer = [];

    private readonly List<SceneCanvasObject> _selectedObjects = [];
    private readonly List<SceneCanvasObject> _areaSelectionCandidates = [];
    private readonly List<(SceneCanvasObject SceneObject, Rect StartBounds)> _movingObjects = [];
    private readonly List<SceneGuideLine> _guideLines = [];
    private readonly SceneSpatialIndex _spatialIndex = new(cellSizeMeters: 24f);
    private readonly Dictionary<SceneCanvasObject, long> _objectDrawOrder = [];
    private readonly Dictionary<int, int> _layoutIndexById = [];

    private readonly List<SceneCanvasHistorySnapshot> _undoHistory = [];

    private bool _sceneBoundsDirty = true;
    /// <summary>
    /// The initial scene is 20 by 20 m centred on the origin, matching MinimumExtentMeters.
    /// </summary>
    private Rect _sceneBoundsMeters = new(-10f, -10f, 20f, 20f);

    /// <summary>
    /// The view starts at the top-left corner of the initial scene bounds.
    /// </summary>
    private Vector2 _viewOriginMeters = new(-10f, -10f);
    private float _zoomPixelsPerMeter = DefaultZoomPixelsPerMeter;

    private int _queryToken = 1;

    private double _precisionMeters = DefaultPrecisionMeters;

    private readonly List<SceneCanvasLayoutInfo> _layouts = [];
    private readonly List<int> _magnetLayoutIds = [];
    /// <summary>
    /// -1 means no active guide, since guide ids start at 1.
    /// </summary>
    private int _activeGuideId = -1;
    private int _nextGuideId = 1;

    private bool _isEditingEnabled = true;
    private bool _magnetActiveLayoutOnly = true;
    private bool _magnetEnabled = true;
    private bool _isGridVisible = true;
    private bool _areRulersVisible = true;
    private long _nextObjectDrawOrderId = 1;
    private int _nextLayoutId = 1;

    private SceneCanvas.InteractionMode _interactionMode = SceneCanvas.InteractionMode.None;
    private SceneCanvas.ResizeHandle _activeResizeHandle = SceneCanvas.ResizeHandle.None;
    private SceneCanvasObject? _activeObject;

    private Point _panStartPointerPixels;
    private Vector2 _panStartViewOriginMeters;

    private Vector2 _manipulationStartPointerWorld;
    private Point _manipulationStartPointerPixels;
    private Rect _manipulationStartBounds;
    private double _manipulationStartRotation;
    private Vector2 _manipulationPivotWorld;

    private Point _areaSelectionStartPixels;
    private Point _areaSelectionCurrentPixels;
    private bool _areaSelectionAdditive;

    private int _activeLayer;
    private bool _isRulerModeEnabled;
    private bool _isScrollSyncInProgress;
    private bool _isReleased;
    private bool _isRenderRequestQueued;
    private bool _hasPendingRenderRequest;
    private bool _isApplyingHistory;
    private bool _hasMagnetGuide;
    private Vector2 _magnetGuideSourceMeters;
    private Vector2 _magnetGuideTargetMeters;
    private bool _hasMeasureStart;
    private bool _hasMeasureEnd;
    private bool _hasMeasureHover;
    private bool _isMeasureHoverSnapped;
    private Vector2 _measureStartMeters;
    private Vector2 _measureEndMeters;
    private Vector2 _measureHoverMeters;
    private SceneCanvasHistorySnapshot? _interactionHistoryStart;
    private bool _interactionChanged;
    private bool _activeGuideIsVertical;
    private bool _hasNavigationPin;
    private Vector2 _navigationPinMeters;

    /// <summary>
    /// Temporary model preview shown while an external drag operation is active.
    /// This object is never added to Objects, undo history or SelectedObjects.
    /// It only drives rendering and magnet geometry.
    /// </summary>
    private SceneCanvasObject? _externalDragPreviewObject;

    private Microsoft.UI.Input.InputSystemCursorShape _cursorShape = Microsoft.UI.Input.InputSystemCursorShape.Arrow;
    private readonly Dictionary<Microsoft.UI.Input.InputSystemCursorShape, Microsoft.UI.Input.InputCursor> _cursorCache = [];

    private Windows.UI.Color _surfaceBackgroundColor;
    private Windows.UI.Color _sceneBackgroundColor;
    private Windows.UI.Color _rulerBackgroundColor;
    private Windows.UI.Color _rulerTextColor;
    private Windows.UI.Color _rulerTickMajorColor;
    private Windows.UI.Color _rulerTickMidColor;
    private Windows.UI.Color _rulerTickMinorColor;
    private Windows.UI.Color _gridMajorColor;
    private Windows.UI.Color _gridMinorColor;
    private Windows.UI.Color _selectionColor;
    private Windows.UI.Color _borderColor;
    private Windows.UI.Color _magnetGuideColor;
    private Windows.UI.Color _guideLineColor;

    /// <summary>
    /// Initializes the scene canvas and wires up its canvas input handlers.
    /// </summary>
    public SceneCanvas()
    {
        // Default layouts and theme colours are set up before any handler is attached, so the
        // first events and draw find a layout and filled colours.
        InitializeComponent();
        EnsureDefaultLayouts();
        RefreshThemeResources();
        Loaded += SceneCanvas_Loaded;
        Unloaded += SceneCanvas_Unloaded;
        ActualThemeChanged += SceneCanvas_ActualThemeChanged;
        _Canvas.PointerPressed += Canvas_PointerPressed;
        _Canvas.PointerReleased += Canvas_PointerReleased;
        _Canvas.PointerMoved += Canvas_PointerMoved;
        _Canvas.PointerWheelChanged += Canvas_PointerWheelChanged;
        _Canvas.PointerExited += Canvas_PointerExited;
        _Canvas.DoubleTapped += Canvas_DoubleTapped;
        _Canvas.PreviewKeyDown += Canvas_PreviewKeyDown;
    }

    /// <summary>
    /// Raised whenever a scene object is clicked.
    /// </summary>
    public event EventHandler<SceneCanvasObjectClickedEventArgs>? SceneObjectClicked;

    /// <summary>
    /// Raised whenever the selection changes.
    /// </summary>
    public event EventHandler<SceneCanvasObject?>? SelectedObjectChanged;

    /// <summary>
    /// Raised whenever the multi-selection changes.
    /// </summary>
    public event EventHandler? SelectionChanged;

    /// <summary>
    /// Raised whenever the selection geometry changes.
    /// </summary>
    public event EventHandler? SelectionGeometryChanged;

    /// <summary>
    /// Raised when copy is requested through shortcuts or parent controls.
    /// </summary>
    public event EventHandler? CopyRequested;

    /// <summary>
    /// Raised when cut is requested through shortcuts or parent controls.
    /// </summary>
    public event EventHandler? CutRequested;

    /// <summary>
    /// Raised when paste is requested through shortcuts or parent controls.
    /// </summary>
    public event EventHandler? PasteRequested;

    /// <summary>
    /// Raised when delete is requested through shortcuts or parent controls.
    /// </summary>
    public event EventHandler? DeleteRequested;

    /// <summary>
    /// Raised when clone is requested through shortcuts or parent controls.
    /// </summary>
    public event EventHandler? CloneRequested;

    /// <summary>
    /// Raised when a layout name edit is requested through shortcuts or parent controls.
    /// </summary>
    public event EventHandler<int>? RenameLayoutRequested;

    /// <summary>
    /// Raised whenever the active layout changes.
    /// </summary>
    public event EventHandler<int>? ActiveLayoutChanged;

    /// <summary>
    /// Raised whenever the configured layout list changes.
    /// </summary>
    public event EventHandler? LayoutsChanged;

    /// <summary>
    /// Raised whenever the magnet state changes.
    /// </summary>
    public event EventHandler<bool>? MagnetEnabledChanged;

    /// <summary>
    /// Raised whenever the editing mode changes.
    /// </summary>
    public event EventHandler<bool>? EditModeChanged;

    /// <summary>
    /// Raised whenever the ruler mode changes.
    /// </summary>
    public event EventHandler<bool>? RulerModeChanged;

    /// <summary>
    /// Raised whenever the grid visibility changes.
    /// </summary>
    public event EventHandler<bool>? GridVisibilityChanged;

    /// <summary>
    /// Raised whenever the ruler visibility changes.
    /// </summary>
    public event EventHandler<bool>? RulersVisibilityChanged;

    /// <summary>
    /// Gets the currently selected scene object.
    /// </summary>
    public SceneCanvasObject? SelectedObject { get; private set; }

    /// <summary>
    /// Gets all configured scene objects.
    /// </summary>
    public IReadOnlyList<SceneCanvasObject> Objects => _objects;

    /// <summary>
    /// Gets all currently selected scene objects.
    /// </summary>
    public IReadOnlyList<SceneCanvasObject> SelectedObjects => _selectedObjects;

    /// <summary>
    /// Gets the current zoom factor in pixels per meter.
    /// </summary>
    public float ZoomPixelsPerMeter => _zoomPixelsPerMeter;

    /// <summary>
    /// Gets or sets the interaction precision in meters.
    /// </summary>
    public double PrecisionMeters
    {
        get => _precisionMeters;
        // Values below one millimetre, including zero and negatives, become 0.001, so snapping
        // always gets a positive step.
        set => _precisionMeters = Math.Max(0.001, value);
    }

    /// <summary>
    /// Gets or sets the active scene layer.
    /// </summary>
    public int ActiveLayer
    {
        get => _activeLayer;
        set
        {
            // The value is resolved to an existing layout before comparing, so an id that resolves
            // to the current layout changes nothing and raises no event.
            var normalizedValue = ResolveExistingLayoutId(value);
            if (_activeLayer == normalizedValue)
            {
                return;
            }

            _activeLayer = normalizedValue;
            // Selection only holds objects on the active layer, so switching layers empties it.
            ClearSelection();
            // Runs after _activeLayer is updated, so the magnet filter is normalised against the
            // new layer.
            NormalizeMagnetLayoutFilter();
            RequestRender();
            ActiveLayoutChanged?.Invoke(this, _activeLayer);
        }
    }

    /// <summary>
    /// Gets or sets the active layout id.
    /// This is the clearer layout-based alias of <see cref="ActiveLayer"/>.
    /// </summary>
    public int ActiveLayoutId
    {
        get => ActiveLayer;
        set => ActiveLayer = value;
    }

    /// <summary>
    /// Returns the available layouts.
    /// </summary>
    public IReadOnlyList<SceneCanvasLayoutInfo> GetLayouts()
    {
        var snapshotLayouts = new List<SceneCanvasLayoutInfo>(_layouts.Count);
        foreach (var layout in _layouts)
        {
            // Copies are returned because layout Name, Description and IsVisible can be changed,
            // and callers must not edit the live list.
            snapshotLayouts.Add(new SceneCanvasLayoutInfo(layout.Id, layout.Name, layout.Description, layout.IsVisible));
        }

        return snapshotLayouts;
    }

    /// <summary>
    /// Returns a copy of the requested layout or null if it does not exist.
    /// </summary>
    public SceneCanvasLayoutInfo? GetLayout(int layoutId)
    {
        var layout = FindLayout(layoutId);
        return layout is null
            ? null
            : new SceneCanvasLayoutInfo(layout.Id, layout.Name, layout.Description, layout.IsVisible);
    }

    /// <summary>
    /// Adds a new empty layout at the end of the stack.
    /// </summary>
    public int AddLayout(string? layoutName = null)
    {
        if (!CanEditObjects())
        {
            return -1;
        }

        // The snapshot is taken before any change and pushed after it, so undo restores the state
        // before the edit.
        var historySnapshot = CaptureHistorySnapshot();
        // The id passed in is the one this layout is about to receive.
        var resolvedName = CreateUniqueLayoutName(layoutName, _nextLayoutId);
        var layout = new SceneCanvasLayoutInfo(_nextLayoutId, resolvedName, string.Empty, true);
        // Layout ids only grow, so an id freed by RemoveLayout is never handed out again.
        _nextLayoutId++;
        _layouts.Add(layout);
        RebuildLayoutIndexCache();
        PushUndoSnapshot(historySnapshot);
        LayoutsChanged?.Invoke(this, EventArgs.Empty);
        return layout.Id;
    }

    /// <summary>
    /// Renames an existing layout.
    /// </summary>
    public bool RenameLayout(int layoutId, string layoutName)
    {
        if (!CanEditObjects())
        {
            return false;
        }

        var layout = FindLayout(layoutId);
        if (layout is null)
        {
            return false;
        }

        var resolvedName = CreateUniqueLayoutName(layoutName, layoutId, layoutId);
        // When the resolved name is the current name, nothing changes and no undo entry is made.
        if (string.Equals(layout.Name, resolvedName, StringComparison.Ordinal))
        {
            return false;
        }

        var historySnapshot = CaptureHistorySnapshot();
        layout.Name = resolvedName;
        PushUndoSnapshot(historySnapshot);
        LayoutsChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Updates an existing layout.
    /// </summary>
    public bool UpdateLayout(int layoutId, string layoutName, string layoutDescription)
    {
        if (!CanEditObjects())
        {
            return false;
        }

        var layout = FindLayout(layoutId);
        if (layout is null)
        {
            return false;
        }

        var resolvedName = CreateUniqueLayoutName(layoutName, layoutId, layoutId);
        var normalizedDescription = NormalizeLayoutDescription(layoutDescription);
        // Only a change to name or description counts. Otherwise no undo entry is made and no
        // event is raised.
        if (string.Equals(layout.Name, resolvedName, StringComparison.Ordinal) &&
            string.Equals(layout.Description, normalizedDescription, StringComparison.Ordinal))
        {
            return false;
        }

        var historySnapshot = CaptureHistorySnapshot();
        layout.Name = resolvedName;
        layout.Description = normalizedDescription;
        PushUndoSnapshot(historySnapshot);
        LayoutsChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Shows or hides a specific layout.
    /// </summary>
    public bool SetLayoutVisibility(int layoutId, bool isVisible)
    {
        // Unlike the other layout edits, this does not check CanEditObjects, so visibility can be
        // toggled while editing is disabled.
        var layout = FindLayout(layoutId);
        if (layout is null || layout.IsVisible == isVisible)
        {
            return false;
        }

        var historySnapshot = CaptureHistorySnapshot();
        layout.IsVisible = isVisible;

        // Selected objects on this layout are dropped. The selection events fire only if at least
        // one was removed.
        if (_selectedObjects.RemoveAll(sceneObject => sceneObject.Layer == layoutId) > 0)
        {
            SyncSelectedObject(null);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            RaiseSelectionGeometryChanged();
        }

        RequestRender();
        PushUndoSnapshot(historySnapshot);
        LayoutsChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Removes a layout. Objects of that layout move to a replacement layout.
    /// </summary>
    public bool RemoveLayout(int layoutId)
    {
        if (!CanEditObjects())
        {
            return false;
        }

        var layout = FindLayout(layoutId);
        // A scene's only layout cannot be removed, so removal never leaves the layout list empty.
        if (layout is null || _layouts.Count <= 1)
        {
            return false;
        }

        // The replacement is resolved while the removed layout is still in the list and before the
        // snapshot is taken.
        var replacementId = FindReplacementLayoutId(layoutId);
        var historySnapshot = CaptureHistorySnapshot();
        var movedAnyObject = false;

        foreach (var sceneObject in _objects)
        {
            if (sceneObject.Layer != layoutId)
            {
                continue;
            }

            sceneObject.Layer = replacementId;
            // Every object whose Layer changes is refreshed in the spatial index.
            _spatialIndex.Update(sceneObject);
            movedAnyObject = true;
        }

        _layouts.Remove(layout);
        // The id-to-position cache must be rebuilt after any change to _layouts, or lookups point
        // at the wrong layout.
        RebuildLayoutIndexCache();
        NormalizeMagnetLayoutFilter();

        var activeLayoutChanged = false;
        // The field is set directly instead of through ActiveLayer, so ActiveLayoutChanged fires
        // once, after the layout list and objects are consistent.
        if (_activeLayer == layoutId)
        {
            _activeLayer = replacementId;
            activeLayoutChanged = true;
            ClearSelection();
        }
        else
        {
            SyncSelectedObject(null);
        }

        // Scene bounds and scroll bars are recomputed only when some object actually changed
        // layer.
        if (movedAnyObject)
        {
            _sceneBoundsDirty = true;
            UpdateScrollBars();
        }

        RequestRender();

        if (activeLayoutChanged)
        {
            ActiveLayoutChanged?.Invoke(this, _activeLayer);
        }

        // SelectionChanged fires here even when the selection did not change.
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        RaiseSelectionGeometryChanged();
        // The undo entry is pushed after the events, as in the other layout edits.
        PushUndoSnapshot(historySnapshot);
        LayoutsChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Moves a layout one position towards the top of the stack.
    /// </summary>
    public bool MoveLayoutUp(int layoutId)
    {
        return MoveLayoutInternal(layoutId, -1);
    }

    /// <summary>
    /// Moves a layout one position towards the bottom of the stack.
    /// </summary>
    public bool MoveLayoutDown(int layoutId)
    {
        return MoveLayoutInternal(layoutId, 1);
    }

    /// <summary>
    /// Moves the currently selected objects to the requested target layout.
    /// </summary>
    public int MoveSelectionToLayout(int targetLayoutId)
    {
        return MoveObjectsToLayout(_selectedObjects, targetLayoutId);
    }

    /// <summary>
    /// Moves a specific collection of scene objects to the requested target layout.
    /// Objects already on the target layout are left untouched.
    /// </summary>
    /// <returns>The number of objects whose layout has been changed.</returns>
    public int MoveObjectsToLayout(IEnumerable<SceneCanvasObject> sourceObjects, int targetLayoutId)
    {
        // Returns 0 without touching history when editing is blocked or the target layout does not
        // exist.
        if (!CanEditObjects() || !LayoutExists(targetLayoutId))
        {
            return 0;
        }

        var objectsToMove = new List<SceneCanvasObject>();
        foreach (var sceneObject in sourceObjects)
        {
            // Only objects already in the scene are moved. Contains is a linear scan of _objects
            // for each source item.
            if (sceneObject is not null && _objects.Contains(sceneObject))
            {
                objectsToMove.Add(sceneObject);
            }
        }

        if (objectsToMove.Count == 0)
        {
            return 0;
        }

        // The snapshot is taken before any Layer write. It is dropped if every object was already
        // on the target.
        var historySnapshot = CaptureHistorySnapshot();
        var movedCount = 0;

        foreach (var sceneObject in objectsToMove)
        {
            if (sceneObject.Layer == targetLayoutId)
            {
                continue;
            }

            sceneObject.Layer = targetLayoutId;
            _spatialIndex.Update(sceneObject);
            movedCount++;
        }

        if (movedCount == 0)
        {
            return 0;
        }

        _sceneBoundsDirty = true;
        UpdateScrollBars();
        SyncSelectedObject(null);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        RequestRender();
        RaiseSelectionGeometryChanged();
        PushUndoSnapshot(historySnapshot);

        return movedCount;
    }

    /// <summary>
    /// Gets or sets whether magnetic snapping is enabled.
    /// </summary>
    public bool MagnetEnabled
    {
        get => _magnetEnabled;
        set
        {
            if (_magnetEnabled == value)
            {
                return;
            }

            _magnetEnabled = value;

            if (!value)
            {
                // Turning the magnet off also removes a guide that is currently drawn.
                ClearMagnetGuide();
            }

            RequestRender();

            MagnetEnabledChanged?.Invoke(this, _magnetEnabled);
        }
    }

    /// <summary>
    /// Configures which layouts contribute to the magnet snap candidate set.
    /// </summary>
    public void SetMagnetLayoutFilter(bool activeLayoutOnly, IEnumerable<int>? layoutIds = null)
    {
        _magnetActiveLayoutOnly = activeLayoutOnly;
        _magnetLayoutIds.Clear();

        if (layoutIds is not null)
        {
            foreach (var layoutId in layoutIds)
            {
                // Unknown layout ids and duplicates are ignored.
                if (LayoutExists(layoutId) && !_magnetLayoutIds.Contains(layoutId))
                {
                    _magnetLayoutIds.Add(layoutId);
                }
            }
        }

        NormalizeMagnetLayoutFilter();
        ClearMagnetGuide();
        RequestRender();
    }

    /// <summary>
    /// Gets or sets whether selection is required before moving.
    /// </summary>
    public bool RequireSelectionBeforeMove { get; set; }

    /// <summary>
    /// Gets or sets whether editing interactions are enabled.
    /// When disabled, any running editing interaction is cancelled.
    /// </summary>
    public bool IsEditingEnabled
    {
        get => _isEditingEnabled;
        set
        {
            if (_isEditingEnabled == value)
            {
                return;
            }

            _isEditingEnabled = value;

            if (!value)
            {
                // A drag or resize in progress is cancelled before listeners hear that editing is
                // off.
                CancelEditingInteraction();
            }

            EditModeChanged?.Invoke(this, _isEditingEnabled);
        }
    }

    /// <summary>
    /// Gets or sets whether ruler measurement mode is enabled.
    /// Enabling it cancels any running editing interaction; disabling it clears the measurement.
    /// </summary>
    public bool IsRulerModeEnabled
    {
        get => _isRulerModeEnabled;
        set
        {
            if (_isRulerModeEnabled == value)
            {
                return;
            }

            _isRulerModeEnabled = value;

            if (value)
            {
                // Measuring and editing are exclusive, so any running edit is cancelled when ruler
                // mode starts.
                CancelEditingInteraction();
            }
            else
            {
                // Leaving ruler mode discards the start, end and hover points of the measurement.
                ClearMeasureState();
            }

            RequestRender();
            RulerModeChanged?.Invoke(this, _isRulerModeEnabled);
        }
    }

    /// <summary>
    /// Gets or sets whether the background grid is drawn.
    /// </summary>
    public bool IsGridVisible
    {
        get => _isGridVisible;
        set
        {
            if (_isGridVisible == value)
            {
                return;
            }

            _isGridVisible = value;
            RequestRender();
            GridVisibilityChanged?.Invoke(this, _isGridVisible);
        }
    }

    /// <summary>
    /// Gets or sets whether ruler areas and ruler markings are drawn.
    /// </summary>
    public bool AreRulersVisible
    {
        get => _areRulersVisible;
        set
        {
            if (_areRulersVisible == value)
            {
                return;
            }

            _areRulersVisible = value;
            // Rulers take space from the scene area, so scroll ranges are recomputed when they are
            // shown or hidden.
            UpdateScrollBars();
            RequestRender();
            RulersVisibilityChanged?.Invoke(this, _areRulersVisible);
        }
    }

    /// <summary>
    /// Gets the currently visible world-space bounds in meters.
    /// </summary>
    public Rect VisibleWorldBoundsMeters
    {
        get
        {
            var sceneViewport = GetSceneViewportPixels();
            return GetVisibleWorldBounds(sceneViewport);
        }
    }

    /// <summary>
    /// Converts a canvas pointer position in pixels into world coordinates.
    /// </summary>
    /// <remarks>
    /// The point is clamped to the scene viewport. Returns false when the canvas
    /// contains no drawable scene area or the result is not finite.
    /// </remarks>
    public bool TryGetWorldPointFromCanvas(Point canvasPointPixels, out Vector2 worldPointMeters)
    {
        worldPointMeters = default;
        var sceneViewport = GetSceneViewportPixels();
        // A zero-sized viewport has no world mapping, so the call reports failure with a default
        // point.
        if (sceneViewport.Width <= 0d || sceneViewport.Height <= 0d)
        {
            return false;
        }

        // Points outside the viewport, such as over a ruler, map to its nearest edge. With a
        // viewport X of 28 and width 500, a pointer X of 10 becomes 28.
        var clampedX = Math.Clamp(canvasPointPixels.X, sceneViewport.X, sceneViewport.X + sceneViewport.Width);
        var clampedY = Math.Clamp(canvasPointPixels.Y, sceneViewport.Y, sceneViewport.Y + sceneViewport.Height);
        worldPointMeters = ScreenToWorld(new Vector2((float)clampedX, (float)clampedY), sceneViewport);
        // Fails when the mapping produces NaN or infinity, so callers never receive a non-finite
        // point.
        return float.IsFinite(worldPointMeters.X) && float.IsFinite(worldPointMeters.Y);
    }

    /// <summary>
    /// Starts a transient external-drag preview.
    /// </summary>
    /// <remarks>
    /// A copy of the supplied object is placed on the active layer above all other objects.
    /// It participates in magnet snapping as a moving object but never enters the
    /// object list, spatial index, selection or undo history.
    /// </remarks>
    public void BeginExternalDragPreview(SceneCanvasObject previewObject, Point pointerPixels, bool useMagnet = true, bool suppressMagnet = false)
    {
        // A null preview ends any preview that is running instead of starting one.
        if (previewObject is null)
        {
            EndExternalDragPreview();
            return;
        }

        // The preview is a clone, so the Layer, ZIndex and bounds writes that follow never touch
        // the caller's object.
        _externalDragPreviewObject = previewObject.Clone();
        _externalDragPreviewObject.Layer = ActiveLayer;
        // int.MaxValue keeps the preview above every real object's ZIndex.
        _externalDragPreviewObject.ZIndex = int.MaxValue;
        UpdateExternalDragPreview(pointerPixels, useMagnet, suppressMagnet);
    }

    /// <summary>
    /// Updates the normal snap preview while an outer tool or external drag is over the canvas.
    /// </summary>
    public void UpdateExternalDragPreview(Point pointerPixels, bool useMagnet = true, bool suppressMagnet = false)
    {
        if (_externalDragPreviewObject is null)
        {
            return;
        }

        if (!TryGetWorldPointFromCanvas(pointerPixels, out var pointerWorld))
        {
            return;
        }

        // The pointer is snapped, the box is centred on it, then the corner is snapped again. Half
        // of a 1.005 m width is 0.5025, so centring on 3.00 gives 2.4975, which is off a 0.01 m
        // grid until snapped.
        var snappedPointer = new Vector2(
            (float)SnapToStep(pointerWorld.X, PrecisionMeters),
            (float)SnapToStep(pointerWorld.Y, PrecisionMeters));
        var sourceBounds = _externalDragPreviewObject.BoundsMeters;
        var targetBounds = new Rect(
            snappedPointer.X - sourceBounds.Width * 0.5d,
            snappedPointer.Y - sourceBounds.Height * 0.5d,
            sourceBounds.Width,
            sourceBounds.Height);
        targetBounds = new Rect(
            SnapToStep(targetBounds.X, PrecisionMeters),
            SnapToStep(targetBounds.Y, PrecisionMeters),
            targetBounds.Width,
            targetBounds.Height);

        // A preview moved without magnet clears the guide, so no guide from an earlier update
        // stays on screen.
        if (useMagnet && MagnetEnabled && !suppressMagnet)
        {
            targetBounds = ApplyMagnetToMove(_externalDragPreviewObject, targetBounds);
        }
        else
        {
            ClearMagnetGuide();
        }

        // The delta is taken from the preview's current bounds. Lines move by shifting both
        // endpoints by it; other objects get a new position with their size unchanged.
        var deltaX = targetBounds.X - sourceBounds.X;
        var deltaY = targetBounds.Y - sourceBounds.Y;
        if (_externalDragPreviewObject is SceneCanvasLineObject previewLine)
        {
            previewLine.SetPoints(
                new Vector2(previewLine.StartPointMeters.X + (float)deltaX, previewLine.StartPointMeters.Y + (float)deltaY),
                new Vector2(previewLine.EndPointMeters.X + (float)deltaX, previewLine.EndPointMeters.Y + (float)deltaY));
        }
        else
        {
            // Width and height come from the source bounds, so only the position of the preview
            // changes here.
            _externalDragPreviewObject.BoundsMeters = new Rect(targetBounds.X, targetBounds.Y, sourceBounds.Width, sourceBounds.Height);
        }

        RequestRender();
    }

    /// <summary>
    /// Ends the transient external-drag preview.
    /// </summary>
    public void EndExternalDragPreview()
    {
        // Returns early when there is neither a preview nor a guide, so nothing is re-rendered for
        // nothing.
        if (_externalDragPreviewObject is null && !_hasMagnetGuide)
        {
            return;
        }

        _externalDragPreviewObject = null;
        ClearMagnetGuide();
        RequestRender();
    }

    /// <summary>
    /// Returns a snapshot of the current transient external-drag preview.
    /// </summary>
    public SceneCanvasObject? GetExternalDragPreviewSnapshot()
    {
        // A clone is returned, so callers cannot move or edit the live preview.
        return _externalDragPreviewObject?.Clone();
    }

    /// <summary>
    /// Replaces the scene objects.
    /// </summary>
    public void SetObjects(IEnumerable<SceneCanvasObject> sceneObjects)
    {
        // Unlike AddObjects, SetObjects does not check CanEditObjects. The snapshot is taken
        // before the lists are cleared.
        var historySnapshot = CaptureHistorySnapshot();
        var hadObjects = _objects.Count > 0;
        var hadSelection = _selectedObjects.Count > 0;
        var changedDocument = false;

        _objects.Clear();
        _spatialIndex.Clear();
        _objectDrawOrder.Clear();
        // The draw-order counter restarts, so the new objects are ordered as they are enumerated,
        // starting at 1.
        _nextObjectDrawOrderId = 1;
        _selectedObjects.Clear();
        SelectedObject = null;

        foreach (var sceneObject in sceneObjects)
        {
            if (sceneObject is null)
            {
                continue;
            }

            // Each object's layer is mapped to an existing layout and its bounds are rounded to
            // the precision before it enters the spatial index.
            sceneObject.Layer = ResolveExistingLayoutId(sceneObject.Layer);
            sceneObject.BoundsMeters = ApplyPrecision(sceneObject.BoundsMeters);
            _objects.Add(sceneObject);
            RegisterObjectDrawOrder(sceneObject);
            _spatialIndex.Add(sceneObject);
            changedDocument = true;
        }

        _sceneBoundsDirty = true;

        // Selection events fire only if something was selected before, since the new scene always
        // starts unselected.
        if (hadSelection)
        {
            SelectedObjectChanged?.Invoke(this, null);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        UpdateScrollBars();
        RequestRender();
        // An undo entry is kept only if the scene had objects, gained objects or lost a selection.
        // Replacing an empty scene with an empty one adds none.
        PushUndoSnapshot(historySnapshot, hadObjects || changedDocument || hadSelection);
    }

    /// <summary>
    /// Adds a scene object.
    /// </summary>
    public void AddObject(SceneCanvasObject sceneObject)
    {
        if (sceneObject is null)
        {
            return;
        }

        AddObjects([sceneObject]);
    }

    /// <summary>
    /// Adds multiple scene objects.
    /// </summary>
    public int AddObjects(IEnumerable<SceneCanvasObject> sceneObjects)
    {
        if (!CanEditObjects())
        {
            return 0;
        }

        var historySnapshot = CaptureHistorySnapshot();
        var addedCount = 0;

        foreach (var sceneObject in sceneObjects)
        {
            // An object listed twice is added once, because the first copy is already in _objects
            // when the second is checked.
            if (sceneObject is null || _objects.Contains(sceneObject))
            {
                continue;
            }

            sceneObject.Layer = ResolveExistingLayoutId(sceneObject.Layer);
            sceneObject.BoundsMeters = ApplyPrecision(sceneObject.BoundsMeters);
            _objects.Add(sceneObject);
            RegisterObjectDrawOrder(sceneObject);
            _spatialIndex.Add(sceneObject);
            addedCount++;
        }

        // When nothing was added, no render, scroll update or undo entry happens.
        if (addedCount == 0)
        {
            return 0;
        }

        _sceneBoundsDirty = true;
        UpdateScrollBars();
        RequestRender();
        PushUndoSnapshot(historySnapshot);
        return addedCount;
    }

    /// <summary>
    /// Removes a scene object.
    /// </summary>
    public bool RemoveObject(SceneCanvasObject sceneObject)
    {
        if (sceneObject is null)
        {
            return false;
        }

        return RemoveObjects([sceneObject]) > 0;
    }

    /// <summary>
    /// Removes multiple scene objects.
    /// </summary>
    public int RemoveObjects(IEnumerable<SceneCanvasObject> sceneObjects)
    {
        if (!CanEditObjects())
        {
            return 0;
        }

        // Nulls are filtered out before the snapshot, so a list of nulls leaves history untouched.
        var objectsToRemove = new List<SceneCanvasObject>();
        foreach (var sceneObject in sceneObjects)
        {
            if (sceneObject is not null)
            {
                objectsToRemove.Add(sceneObject);
            }
        }

        if (objectsToRemove.Count == 0)
        {
            return 0;
        }

        var historySnapshot = CaptureHistorySnapshot();
        var removedCount = 0;
        var selectionChanged = false;

        foreach (var sceneObject in objectsToRemove)
        {
            // Objects that are not in the scene, and repeats within the input, are skipped.
            if (!_objects.Remove(sceneObject))
            {
                continue;
            }

            _spatialIndex.Remove(sceneObject);
            _objectDrawOrder.Remove(sceneObject);

            if (_selectedObjects.Remove(sceneObject))
            {
                selectionChanged = true;
            }

            removedCount++;
        }

        if (removedCount == 0)
        {
            return 0;
        }

        if (selectionChanged)
        {
            SyncSelectedObject(null);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        _sceneBoundsDirty = true;
        UpdateScrollBars();
        RequestRender();
        RaiseSelectionGeometryChanged();
        PushUndoSnapshot(historySnapshot);

        return removedCount;
    }

    /// <summary>
    /// Deletes every object that is currently selected.
    /// </summary>
    public bool DeleteSelectedObjects()
    {
        if (!CanEditObjects())
        {
            return false;
        }

        if (_selectedObjects.Count == 0)
        {
            return false;
        }

        // A copy of the selection is passed, so removal never edits the list it was handed.
        return RemoveObjects([.. _selectedObjects]) > 0;
    }

    /// <summary>
    /// Restores the most recent scene snapshot from the undo history.
    /// </summary>
    public bool UndoLastChange()
    {
        if (_undoHistory.Count == 0)
        {
            return false;
        }

        // The newest snapshot is taken from the end and removed before it is applied.
        var lastIndex = _undoHistory.Count - 1;
        var historySnapshot = _undoHistory[lastIndex];
        _undoHistory.RemoveAt(lastIndex);
        ApplyHistorySnapshot(historySnapshot);
        return true;
    }

    /// <summary>
    /// Selects one or multiple scene objects.
    /// </summary>
    public void SetSelection(IEnumerable<SceneCanvasObject> sceneObjects)
    {
        _selectedObjects.Clear();
        SceneCanvasObject? lastValidObject = null;
        foreach (var sceneObject in sceneObjects)
        {
            // Only objects in the scene, on the active layer and not yet listed are selected. Any
            // others are silently dropped.
            if (sceneObject is not null && sceneObject.Layer == ActiveLayer && _objects.Contains(sceneObject) && !_selectedObjects.Contains(sceneObject))
            {
                _selectedObjects.Add(sceneObject);
                lastValidObject = sceneObject;
            }
        }

        // The last accepted object becomes SelectedObject. The events fire even when the selection
        // is unchanged.
        SyncSelectedObject(lastValidObject);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        RequestRender();
    }

}

/*
 * Hosts a scene canvas with a toolbar, a layer panel, an object library and a property panel, and
 * keeps them in sync. Events from the toolbar and the canvas are routed to canvas calls, and
 * canvas changes are pushed back into the toolbar and panels through UpdateSelectionContext and
 * RefreshLayoutContext. Cut, copy, paste and clone work on cloned objects held in a page-level
 * clipboard, and new objects always get a z-index above the current maximum. Library entries
 * become scene objects either by double-tap at the visible center or by drag-and-drop, which shows
 * a canvas preview while dragging. Two flags mark panel updates made in code, so their change
 * handlers do not write values back into the scene.
 */
using System.Collections.ObjectModel;
using System.Numerics;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Velrero.Client.Controls;
using Velrero.Client.Controls.SceneCanvas;
using SceneCanvas = Velrero.Client.Controls.SceneCanvas.SceneCanvas;
using SceneCanvasToolBar = Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.DataTransfer.DragDrop;
using Windows.UI;

namespace Velrero.Client.Pages.Laboratory;

public sealed partial class SceneCanvasLab : Page
{
    /// <summary>
    /// Offset step for each paste or clone; GenerateScene also uses it as the range of random
    /// jitter.
    /// </summary>
    private const double PasteOffsetMeters = 0.25d;

    /// <summary>
    /// Counts pastes and clones since the last copy and scales the offset, so repeated pastes fan
    /// out instead of stacking.
    /// </summary>
    private int _pasteSequence;
    private bool _isLeftPanelSplitInitialized;
    /// <summary>
    /// Set while code changes the layer list so the selection and checkbox handlers ignore those
    /// changes.
    /// </summary>
    private bool _isUpdatingLayerPanel;
    /// <summary>
    /// Set while code fills the property fields so their ValueChanged handlers do not write the
    /// values back.
    /// </summary>
    private bool _isUpdatingPropertyPanel;
    /// <summary>
    /// Library entry being dragged, recorded at drag start and cleared on drop or completion.
    /// </summary>
    private ObjectLibraryItem? _draggingLibraryItem;
    /// <summary>
    /// Tracks whether the canvas preview has been begun, so it is begun once and ended once per
    /// drag.
    /// </summary>
    private bool _isLibraryDragPreviewActive;

    private readonly Random _random = new();
    /// <summary>
    /// Holds clones of the copied objects, so later edits to the originals do not change what is
    /// pasted.
    /// </summary>
    private readonly List<SceneCanvasObject> _clipboard = new();
    private readonly ObservableCollection<LayerListItem> _layerItems = new();
    private readonly ObservableCollection<ObjectLibraryItem> _libraryItems = new();
    /// <summary>
    /// Subset of _libraryItems that matches the selected category; this is the list the library
    /// view shows.
    /// </summary>
    private readonly ObservableCollection<ObjectLibraryItem> _visibleLibraryItems = new();
    private readonly ObservableCollection<string> _libraryCategories = new();

    /// <summary>
    /// The wiring order matters: item sources are bound before the library is filled, and the
    /// canvas state is set before it is mirrored into the toolbar.
    /// </summary>
    public SceneCanvasLab()
    {
        InitializeComponent();

        Loaded += OnLoaded;
        _LeftPanelsHost.SizeChanged += OnLeftPanelsHostSizeChanged;

        _ToolBar.MagnetToggled += ToolBar_MagnetToggled;
        _ToolBar.MagnetLayoutsChanged += ToolBar_MagnetLayoutsChanged;
        _ToolBar.ActiveLayoutChanged += ToolBar_ActiveLayoutChanged;
        _ToolBar.AddLayoutRequested += ToolBar_AddLayoutRequested;
        _ToolBar.RenameLayoutRequested += ToolBar_RenameLayoutRequested;
        _ToolBar.DeleteLayoutRequested += ToolBar_DeleteLayoutRequested;
        _ToolBar.MoveSelectionToLayoutRequested += ToolBar_MoveSelectionToLayoutRequested;
        _ToolBar.MoveLayoutUpRequested += ToolBar_MoveLayoutUpRequested;
        _ToolBar.MoveLayoutDownRequested += ToolBar_MoveLayoutDownRequested;

        _ToolBar.ZoomInRequested += ToolBar_ZoomInRequested;
        _ToolBar.ZoomOutRequested += ToolBar_ZoomOutRequested;
        _ToolBar.FitToObjectsRequested += ToolBar_FitToObjectsRequested;
        _ToolBar.ZoomToSelectionRequested += ToolBar_ZoomToSelectionRequested;
        _ToolBar.GridVisibilityChanged += ToolBar_GridVisibilityChanged;
        _ToolBar.RulersVisibilityChanged += ToolBar_RulersVisibilityChanged;
        _ToolBar.MatchSelectionWidthRequested += ToolBar_MatchSelectionWidthRequested;
        _ToolBar.MatchSelectionHeightRequested += ToolBar_MatchSelectionHeightRequested;
        _ToolBar.RotateSelectionLeftRequested += ToolBar_RotateSelectionLeftRequested;
        _ToolBar.RotateSelectionRightRequested += ToolBar_RotateSelectionRightRequested;
        _ToolBar.AlignmentRequested += ToolBar_AlignmentRequested;
        _ToolBar.LayoutRequested += ToolBar_LayoutRequested;

        _ToolBar.CutRequested += ToolBar_CutRequested;
        _ToolBar.CopyRequested += ToolBar_CopyRequested;
        _ToolBar.PasteRequested += ToolBar_PasteRequested;
        _ToolBar.DeleteRequested += ToolBar_DeleteRequested;
        _ToolBar.CloneRequested += ToolBar_CloneRequested;
        _ToolBar.UndoRequested += ToolBar_UndoRequested;
        _ToolBar.BringToFrontRequested += ToolBar_BringToFrontRequested;
        _ToolBar.SendToBackRequested += ToolBar_SendToBackRequested;
        _ToolBar.MoveSelectionRequested += ToolBar_MoveSelectionRequested;

        _ToolBar.AddVerticalGuideRequested += ToolBar_AddVerticalGuideRequested;
        _ToolBar.AddHorizontalGuideRequested += ToolBar_AddHorizontalGuideRequested;
        _ToolBar.EditModeChanged += ToolBar_EditModeChanged;
        _ToolBar.RulerModeChanged += ToolBar_RulerModeChanged;
        _ToolBar.ShapePropertiesChanged += ToolBar_ShapePropertiesChanged;
        _ToolBar.LinePropertiesChanged += ToolBar_LinePropertiesChanged;

        _SceneCanvas.SelectionChanged += SceneCanvas_SelectionChanged;
        _SceneCanvas.SelectionGeometryChanged += SceneCanvas_SelectionGeometryChanged;
        _SceneCanvas.CopyRequested += SceneCanvas_CopyRequested;
        _SceneCanvas.CutRequested += SceneCanvas_CutRequested;
        _SceneCanvas.PasteRequested += SceneCanvas_PasteRequested;
        _SceneCanvas.DeleteRequested += SceneCanvas_DeleteRequested;
        _SceneCanvas.CloneRequested += SceneCanvas_CloneRequested;
        _SceneCanvas.RenameLayoutRequested += SceneCanvas_RenameLayoutRequested;
        _SceneCanvas.ActiveLayoutChanged += SceneCanvas_ActiveLayoutChanged;
        _SceneCanvas.LayoutsChanged += SceneCanvas_LayoutsChanged;
        _SceneCanvas.MagnetEnabledChanged += SceneCanvas_MagnetEnabledChanged;
        _SceneCanvas.EditModeChanged += SceneCanvas_EditModeChanged;
        _SceneCanvas.RulerModeChanged += SceneCanvas_RulerModeChanged;
        _SceneCanvas.GridVisibilityChanged += SceneCanvas_GridVisibilityChanged;
        _SceneCanvas.RulersVisibilityChanged += SceneCanvas_RulersVisibilityChanged;

        _LayersListView.ItemsSource = _layerItems;
        _LibraryObjectsListView.ItemsSource = _visibleLibraryItems;
        _LibraryCategoryComboBox.ItemsSource = _libraryCategories;

        // Fills the library, builds the category list with "All" selected, then fills the visible
        // list from it.
        InitializeObjectLibrary();
        RebuildLibraryCategories();
        ApplyObjectLibraryFilter();

        // The toolbar sets the magnet state first and the canvas copies it, while the other modes
        // are set on the canvas and mirrored into the toolbar.
        _ToolBar.IsMagnetEnabled = true;
        _SceneCanvas.MagnetEnabled = _ToolBar.IsMagnetEnabled;
        _SceneCanvas.PrecisionMeters = 0.01d;
        _SceneCanvas.IsEditingEnabled = true;
        _SceneCanvas.IsRulerModeEnabled = false;
        _SceneCanvas.IsGridVisible = true;
        _SceneCanvas.AreRulersVisible = true;
        _ToolBar.IsEditModeEnabled = _SceneCanvas.IsEditingEnabled;
        _ToolBar.IsRulerModeEnabled = _SceneCanvas.IsRulerModeEnabled;
        _ToolBar.IsGridVisible = _SceneCanvas.IsGridVisible;
        _ToolBar.AreRulersVisible = _SceneCanvas.AreRulersVisible;
        // Layouts are sent before the active id so the toolbar can resolve the id against its
        // list.
        _ToolBar.SetLayouts(_SceneCanvas.GetLayouts(), _SceneCanvas.ActiveLayoutId);
        _ToolBar.ActiveLayoutId = _SceneCanvas.ActiveLayoutId;
        // Both sides start with snapping limited to the active layout only.
        _ToolBar.SetMagnetLayoutSelection(true, [_SceneCanvas.ActiveLayoutId]);
        _SceneCanvas.SetMagnetLayoutFilter(activeLayoutOnly: true, [_SceneCanvas.ActiveLayoutId]);

        RefreshLayerPanel();
        UpdateObjectLibraryControlsState();

        UpdateSelectionContext();
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Generates the demo scene only when the canvas is empty, so a later Loaded does not
        // replace existing objects.
        if (_SceneCanvas.Objects.Count == 0)
        {
            GenerateScene(10000);
        }

        InitializeLeftPanelSplit();
        RefreshLayoutContext();
        UpdateSelectionContext();
    }

    private void OnLeftPanelsHostSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Layout may not have given the host a height by the time Loaded fires, so each resize
        // retries until the split succeeds once.
        if (!_isLeftPanelSplitInitialized)
        {
            InitializeLeftPanelSplit();
        }
    }

    /// <summary>
    /// Gives the top panel half of the height left over after the splitter, but never less than its
    /// MinHeight: with a total of 800 and a splitter of 8 it gets 396. It runs only once and waits
    /// until the host has a finite, positive height.
    /// </summary>
    private void InitializeLeftPanelSplit()
    {
        if (_isLeftPanelSplitInitialized)
        {
            return;
        }

        var totalHeight = _LeftPanelsHost.ActualHeight;
        if (!double.IsFinite(totalHeight) || totalHeight <= 0d)
        {
            return;
        }

        // Before layout the splitter's ActualHeight is 0, so its declared Height is used instead.
        var splitterHeight = _LeftPanelContentSizer.ActualHeight > 0d
            ? _LeftPanelContentSizer.ActualHeight
            : _LeftPanelContentSizer.Height;
        var topHeight = Math.Max(_LeftTopPanel.MinHeight, (totalHeight - splitterHeight) * 0.5d);
        _LeftTopPanel.Height = topHeight;

        _isLeftPanelSplitInitialized = true;
    }

    private void ToolBar_MagnetToggled(object? sender, bool isEnabled)
    {
        _SceneCanvas.MagnetEnabled = isEnabled;
    }

    private void ToolBar_ActiveLayoutChanged(object? sender, int layoutId)
    {
        _SceneCanvas.ActiveLayoutId = layoutId;
    }

    private void ToolBar_MagnetLayoutsChanged(object? sender, SceneCanvasMagnetLayoutsChangedEventArgs e)
    {
        _SceneCanvas.SetMagnetLayoutFilter(e.ActiveLayoutOnly, e.LayoutIds);
    }

    private async void ToolBar_AddLayoutRequested(object? sender, EventArgs e)
    {
        // The default name counts the existing layouts: with 2 layouts it proposes "Layout 3".
        var defaultName = $"Layout {_SceneCanvas.GetLayouts().Count + 1}";
        var requestedName = await PromptLayoutNameAsync("Add layout", defaultName);
        if (requestedName is null)
        {
            return;
        }

        // A negative id means the canvas did not add the layout, and nothing else changes.
        var newLayoutId = _SceneCanvas.AddLayout(requestedName);
        if (newLayoutId < 0)
        {
            return;
        }

        _SceneCanvas.ActiveLayoutId = newLayoutId;
        RefreshLayoutContext();
    }

    private async void ToolBar_RenameLayoutRequested(object? sender, int layoutId)
    {
        var layout = _SceneCanvas.GetLayout(layoutId);
        if (layout is null)
        {
            return;
        }

        // A null result means the dialog was cancelled or the name was left blank.
        var requestedName = await PromptLayoutNameAsync("Rename layout", layout.Name);
        if (requestedName is null)
        {
            return;
        }

        if (_SceneCanvas.RenameLayout(layoutId, requestedName))
        {
            RefreshLayoutContext();
        }
    }

    private void ToolBar_DeleteLayoutRequested(object? sender, int layoutId)
    {
        if (_SceneCanvas.RemoveLayout(layoutId))
        {
            RefreshLayoutContext();
        }
    }

    private void ToolBar_MoveSelectionToLayoutRequested(object? sender, int layoutId)
    {
        _SceneCanvas.MoveSelectionToLayout(layoutId);
        UpdateSelectionContext();
    }

    private void ToolBar_MoveLayoutUpRequested(object? sender, int layoutId)
    {
        if (_SceneCanvas.MoveLayoutUp(layoutId))
        {
            RefreshLayoutContext();
        }
    }

    private void ToolBar_MoveLayoutDownRequested(object? sender, int layoutId)
    {
        if (_SceneCanvas.MoveLayoutDown(layoutId))
        {
            RefreshLayoutContext();
        }
    }

    private void ToolBar_ZoomInRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.ZoomInToSelection();
    }

    private void ToolBar_ZoomOutRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.ZoomOut();
    }

    private void ToolBar_FitToObjectsRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.FitToAllObjects();
    }

    private void ToolBar_ZoomToSelectionRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.FitToSelection();
    }

    private void ToolBar_GridVisibilityChanged(object? sender, bool isVisible)
    {
        _SceneCanvas.IsGridVisible = isVisible;
    }

    private void ToolBar_RulersVisibilityChanged(object? sender, bool isVisible)
    {
        _SceneCanvas.AreRulersVisible = isVisible;
    }

    private void ToolBar_MatchSelectionWidthRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.MatchSelectionWidth();
    }

    private void ToolBar_MatchSelectionHeightRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.MatchSelectionHeight();
    }

    private void ToolBar_RotateSelectionLeftRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.RotateSelectionLeft();
    }

    private void ToolBar_RotateSelectionRightRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.RotateSelectionRight();
    }

    private void ToolBar_AlignmentRequested(
        object? sender,
        SceneCanvas.SelectionAlignment alignment)
    {
        _SceneCanvas.AlignSelection(alignment);
    }

    private void ToolBar_LayoutRequested(
        object? sender,
        SceneCanvas.SelectionLayout layout)
    {
        _SceneCanvas.LayoutSelection(layout);
    }

    private void ToolBar_CutRequested(object? sender, EventArgs e)
    {
        // Deletes only if something was copied; an empty selection still clears the clipboard
        // through CopySelectionToClipboard.
        if (!CopySelectionToClipboard())
        {
            return;
        }

        DeleteSelection();
    }

    private void ToolBar_CopyRequested(object? sender, EventArgs e)
    {
        CopySelectionToClipboard();
    }

    private void ToolBar_PasteRequested(object? sender, EventArgs e)
    {
        PasteClipboard();
    }

    private void ToolBar_DeleteRequested(object? sender, EventArgs e)
    {
        DeleteSelection();
    }

    private void ToolBar_CloneRequested(object? sender, EventArgs e)
    {
        CloneSelection();
    }

    private void ToolBar_UndoRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.UndoLastChange();
    }

    private void ToolBar_BringToFrontRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.BringSelectionToFront();
    }

    private void ToolBar_SendToBackRequested(object? sender, EventArgs e)
    {
        _SceneCanvas.SendSelectionToBack();
    }

    private void ToolBar_MoveSelectionRequested(object? sender, SceneCanvasMoveSelectionRequestedEventArgs e)
    {
        _SceneCanvas.MoveSelectionBy(e.DeltaX, e.DeltaY);
    }

    private void ToolBar_AddVerticalGuideRequested(object? sender, EventArgs e)
    {
        // The guide goes through the selected object's origin when there is one; otherwise the
        // canvas picks the position.
        if (TryGetSelectedGuideOrigin(out var xMeters, out _))
        {
            _SceneCanvas.AddVerticalGuide(xMeters);
            return;
        }

        _SceneCanvas.AddVerticalGuide();
    }

    private void ToolBar_AddHorizontalGuideRequested(object? sender, EventArgs e)
    {
        if (TryGetSelectedGuideOrigin(out _, out var yMeters))
        {
            _SceneCanvas.AddHorizontalGuide(yMeters);
            return;
        }

        _SceneCanvas.AddHorizontalGuide();
    }

    private void ToolBar_EditModeChanged(object? sender, bool isEnabled)
    {
        _SceneCanvas.IsEditingEnabled = isEnabled;
    }

    private void ToolBar_RulerModeChanged(object? sender, bool isEnabled)
    {
        _SceneCanvas.IsRulerModeEnabled = isEnabled;
    }

    /// <summary>
    /// Applies shape values from the toolbar to the selected non-line object, and only while
    /// editing is on and ruler mode is off.
    /// </summary>
    private void ToolBar_ShapePropertiesChanged(object? sender, SceneCanvasShapePropertiesChangedEventArgs e)
    {
        if (!_SceneCanvas.IsEditingEnabled || _SceneCanvas.IsRulerModeEnabled)
        {
            return;
        }

        if (_SceneCanvas.SelectedObject is not SceneCanvasObject selectedSceneObject ||
            selectedSceneObject is SceneCanvasLineObject)
        {
            return;
        }

        // Each value is snapped to the canvas precision; width and height are clamped to at least
        // one precision step, so a width of -3 becomes 0 and then 0.01 at the default precision.
        var x = SnapToPrecision(e.X);
        var y = SnapToPrecision(e.Y);
        var z = SnapToPrecision(e.Z);
        var width = Math.Max(_SceneCanvas.PrecisionMeters, SnapToPrecision(Math.Max(0d, e.Width)));
        var height = Math.Max(_SceneCanvas.PrecisionMeters, SnapToPrecision(Math.Max(0d, e.Height)));
        // The toolbar sends degrees, while objects store radians.
        var rotationRadians = DegreesToRadians(e.RotationDegrees);

        selectedSceneObject.BoundsMeters = new Windows.Foundation.Rect(x, y, width, height);
        selectedSceneObject.PositionZMeters = z;
        selectedSceneObject.RotationRadians = rotationRadians;

        // Changes to bounds, Z and rotation take effect on screen only after the object is
        // invalidated; the panels are then refreshed from the new values.
        _SceneCanvas.InvalidateObject(selectedSceneObject);
        UpdateSelectionContext();
    }

    private void ToolBar_LinePropertiesChanged(object? sender, SceneCanvasLinePropertiesChangedEventArgs e)
    {
        if (!_SceneCanvas.IsEditingEnabled || _SceneCanvas.IsRulerModeEnabled)
        {
            return;
        }

        // Only line objects take line properties, and shapes go through
        // ToolBar_ShapePropertiesChanged.
        if (_SceneCanvas.SelectedObject is not SceneCanvasLineObject lineObject)
        {
            return;
        }

        var startPoint = new Vector2(
            (float)SnapToPrecision(e.StartX),
            (float)SnapToPrecision(e.StartY));
        var endPoint = new Vector2(
            (float)SnapToPrecision(e.EndX),
            (float)SnapToPrecision(e.EndY));
        var startZ = SnapToPrecision(e.StartZ);
        var endZ = SnapToPrecision(e.EndZ);
        // Thickness is kept at least 0.0001 m both before and after snapping.
        var thickness = Math.Max(0.0001d, SnapToPrecision(Math.Max(0.0001d, e.Thickness)));

        lineObject.SetPoints(startPoint, endPoint);
        lineObject.StartPointZMeters = startZ;
        lineObject.EndPointZMeters = endZ;
        lineObject.ThicknessMeters = thickness;

        _SceneCanvas.InvalidateObject(lineObject);
        UpdateSelectionContext();
    }

    private void SceneCanvas_SelectionChanged(object? sender, EventArgs e)
    {
        UpdateSelectionContext();
    }

    private void SceneCanvas_SelectionGeometryChanged(object? sender, EventArgs e)
    {
        UpdateSelectionContext();
    }

    private void SceneCanvas_ActiveLayoutChanged(object? sender, int layoutId)
    {
        _ToolBar.ActiveLayoutId = layoutId;
        // Only the panel selection changes, because the set of layouts is the same.
        RefreshLayerPanel(rebuildItems: false);
        UpdateSelectionContext();
    }

    private void SceneCanvas_LayoutsChanged(object? sender, EventArgs e)
    {
        RefreshLayoutContext();
    }

    private void SceneCanvas_CopyRequested(object? sender, EventArgs e)
    {
        CopySelectionToClipboard();
    }

    private void SceneCanvas_CutRequested(object? sender, EventArgs e)
    {
        if (!CopySelectionToClipboard())
        {
            return;
        }

        DeleteSelection();
    }

    private void SceneCanvas_PasteRequested(object? sender, EventArgs e)
    {
        PasteClipboard();
    }

    private void SceneCanvas_DeleteRequested(object? sender, EventArgs e)
    {
        DeleteSelection();
    }

    private void SceneCanvas_CloneRequested(object? sender, EventArgs e)
    {
        CloneSelection();
    }

    private async void SceneCanvas_RenameLayoutRequested(object? sender, int layoutId)
    {
        var layout = _SceneCanvas.GetLayout(layoutId);
        if (layout is null)
        {
            return;
        }

        var requestedName = await PromptLayoutNameAsync("Rename layout", layout.Name);
        if (requestedName is null)
        {
            return;
        }

        if (_SceneCanvas.RenameLayout(layoutId, requestedName))
        {
            RefreshLayoutContext();
        }
    }

    private void SceneCanvas_MagnetEnabledChanged(object? sender, bool isEnabled)
    {
        _ToolBar.IsMagnetEnabled = isEnabled;
    }

    private void SceneCanvas_EditModeChanged(object? sender, bool isEnabled)
    {
        // Leaving edit mode or entering ruler mode during a drag cancels the preview.
        if (!CanPlaceLibraryObject())
        {
            EndLibraryDragPreview();
        }

        _ToolBar.IsEditModeEnabled = isEnabled;
        // Button and panel states depend on both modes, so each mode change recomputes them.
        UpdateLayerPanelControlsState();
        UpdateObjectLibraryControlsState();
        RefreshPropertyPanel();
    }

    private void SceneCanvas_RulerModeChanged(object? sender, bool isEnabled)
    {
        if (!CanPlaceLibraryObject())
        {
            EndLibraryDragPreview();
        }

        _ToolBar.IsRulerModeEnabled = isEnabled;
        UpdateLayerPanelControlsState();
        UpdateObjectLibraryControlsState();
        RefreshPropertyPanel();
    }

    private void SceneCanvas_GridVisibilityChanged(object? sender, bool isVisible)
    {
        _ToolBar.IsGridVisible = isVisible;
    }

    private void SceneCanvas_RulersVisibilityChanged(object? sender, bool isVisible)
    {
        _ToolBar.AreRulersVisible = isVisible;
    }

    /// <summary>
    /// With rebuildItems the rows are recreated from the canvas layouts; in every case the active
    /// layout is reselected and the button states are updated.
    /// </summary>
    private void RefreshLayerPanel(bool rebuildItems = true)
    {
        if (rebuildItems)
        {
            var layouts = _SceneCanvas.GetLayouts();
            // Clearing and refilling the list raises selection and checkbox events that must not
            // reach the canvas.
            _isUpdatingLayerPanel = true;

            try
            {
                _layerItems.Clear();
                foreach (var layout in layouts)
                {
                    _layerItems.Add(new LayerListItem(layout.Id, layout.Name, layout.Description, layout.IsVisible));
                }
            }
            finally
            {
                _isUpdatingLayerPanel = false;
            }
        }

        SelectActiveLayerInPanel();
        UpdateLayerPanelControlsState();
    }

    /// <summary>
    /// Finds the row whose Id matches the active layout, or null if none does, and sets it without
    /// raising the user-selection path; it returns early when that row is already selected.
    /// </summary>
    private void SelectActiveLayerInPanel()
    {
        var selectedItem = _layerItems.FirstOrDefault(item => item.Id == _SceneCanvas.ActiveLayoutId);
        if (ReferenceEquals(_LayersListView.SelectedItem, selectedItem))
        {
            return;
        }

        _isUpdatingLayerPanel = true;
        try
        {
            _LayersListView.SelectedItem = selectedItem;
        }
        finally
        {
            _isUpdatingLayerPanel = false;
        }
    }

    /// <summary>
    /// Buttons are enabled only when editable; Delete also needs more than one layer. With 3
    /// layers, index 0 disables Up and index 2 disables Down.
    /// </summary>
    private void UpdateLayerPanelControlsState()
    {
        var isEditable = _SceneCanvas.IsEditingEnabled && !_SceneCanvas.IsRulerModeEnabled;
        var selectedLayer = _LayersListView.SelectedItem as LayerListItem;
        var selectedIndex = selectedLayer is null ? -1 : _layerItems.IndexOf(selectedLayer);

        _AddLayerPanelButton.IsEnabled = isEditable;
        _DeleteLayerPanelButton.IsEnabled = isEditable && selectedLayer is not null && _layerItems.Count > 1;
        _EditLayerPanelButton.IsEnabled = isEditable && selectedLayer is not null;
        _CloneLayerPanelButton.IsEnabled = isEditable && selectedLayer is not null;
        _MoveLayerUpPanelButton.IsEnabled = isEditable && selectedIndex > 0;
        _MoveLayerDownPanelButton.IsEnabled = isEditable && selectedIndex >= 0 && selectedIndex < _layerItems.Count - 1;
    }

    /// <summary>
    /// Creates a layer from a name and description: the canvas adds it, the description is set
    /// through UpdateLayout, and the new layer is made visible and active.
    /// </summary>
    private async void AddLayerPanelButton_Click(object sender, RoutedEventArgs e)
    {
        if (!_SceneCanvas.IsEditingEnabled || _SceneCanvas.IsRulerModeEnabled)
        {
            return;
        }

        var defaultName = $"Layer {_SceneCanvas.GetLayouts().Count + 1}";
        var details = await PromptLayerDetailsAsync("New layer", defaultName, string.Empty);

        if (details is null)
        {
            return;
        }

        var newLayoutId = _SceneCanvas.AddLayout(details.Value.Name);
        if (newLayoutId < 0)
        {
            return;
        }

        // AddLayout takes only a name, so the description is applied in a second call.
        _SceneCanvas.UpdateLayout(newLayoutId, details.Value.Name, details.Value.Description);
        _SceneCanvas.SetLayoutVisibility(newLayoutId, true);
        _SceneCanvas.ActiveLayoutId = newLayoutId;
        RefreshLayoutContext();
    }

    /// <summary>
    /// Removes the selected layer; the canvas reports whether it did, and only then are the toolbar
    /// and panel rebuilt.
    /// </summary>
    private void DeleteLayerPanelButton_Click(object sender, RoutedEventArgs e)
    {
        var selectedLayer = _LayersListView.SelectedItem as LayerListItem;
        if (selectedLayer is null)
        {
            return;
        }

        if (_SceneCanvas.RemoveLayout(selectedLayer.Id))
        {
            RefreshLayoutContext();
        }
    }

    private async void EditLayerPanelButton_Click(object sender, RoutedEventArgs e)
    {
        if (_LayersListView.SelectedItem is not LayerListItem selected)
        {
            return;
        }

        var layout = _SceneCanvas.GetLayout(selected.Id);
        if (layout is null)
        {
            return;
        }

        var details = await PromptLayerDetailsAsync("Edit layer", layout.Name, layout.Description);
        if (details is null)
        {
            return;
        }

        if (_SceneCanvas.UpdateLayout(selected.Id, details.Value.Name, details.Value.Description))
        {
            RefreshLayoutContext();
        }
    }

    /// <summary>
    /// Duplicates the selected layer under the name "&lt;name&gt; Copy", then clones every object
    /// that sits on the source layer into the new one and makes it active.
    /// </summary>
    private void CloneLayerPanelButton_Click(object sender, RoutedEventArgs e)
    {
        if (_LayersListView.SelectedItem is not LayerListItem selectedLayer)
        {
            return;
        }

        var sourceLayout = _SceneCanvas.GetLayout(selectedLayer.Id);
        if (sourceLayout is null)
        {
            return;
        }

        var clonedName = $"{sourceLayout.Name} Copy";
        var clonedLayoutId = _SceneCanvas.AddLayout(clonedName);
        if (clonedLayoutId < 0)
        {
            return;
        }

        _SceneCanvas.UpdateLayout(clonedLayoutId, clonedName, sourceLayout.Description);
        _SceneCanvas.SetLayoutVisibility(clonedLayoutId, true);

        // Source objects are gathered first so the canvas collection is not modified while it is
        // being read.
        var sourceObjects = new List<SceneCanvasObject>();
        foreach (var sceneObject in _SceneCanvas.Objects)
        {
            if (sceneObject.Layer == sourceLayout.Id)
            {
                sourceObjects.Add(sceneObject);
            }
        }

        if (sourceObjects.Count > 0)
        {
            // Clones are stacked above every existing object in scene order: if the highest
            // z-index is 120 and there are 3 objects, they get 121, 122 and 123.
            var nextZIndex = GetNextZIndex();
            var clonedObjects = new List<SceneCanvasObject>(sourceObjects.Count);

            foreach (var sourceObject in sourceObjects)
            {
                var clone = sourceObject.Clone();
                clone.Layer = clonedLayoutId;
                clone.ZIndex = nextZIndex++;
                clonedObjects.Add(clone);
            }

            _SceneCanvas.AddObjects(clonedObjects);
        }

        _SceneCanvas.ActiveLayoutId = clonedLayoutId;
        RefreshLayoutContext();
    }

    private void MoveLayerUpPanelButton_Click(object sender, RoutedEventArgs e)
    {
        if (!_SceneCanvas.IsEditingEnabled || _SceneCanvas.IsRulerModeEnabled)
        {
            return;
        }

        var selectedLayer = _LayersListView.SelectedItem as LayerListItem;
        if (selectedLayer is null)
        {
            return;
        }

        if (_SceneCanvas.MoveLayoutUp(selectedLayer.Id))
        {
            RefreshLayoutContext();
        }
    }

    private void MoveLayerDownPanelButton_Click(object sender, RoutedEventArgs e)
    {
        if (!_SceneCanvas.IsEditingEnabled || _SceneCanvas.IsRulerModeEnabled)
        {
            return;
        }

        var selectedLayer = _LayersListView.SelectedItem as LayerListItem;
        if (selectedLayer is null)
        {
            return;
        }

        if (_SceneCanvas.MoveLayoutDown(selectedLayer.Id))
        {
            RefreshLayoutContext();
        }
    }

    /// <summary>
    /// A row picked by the user becomes the active layout; picks made by code are ignored through
    /// _isUpdatingLayerPanel.
    /// </summary>
    private void LayersListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isUpdatingLayerPanel)
        {
            return;
        }

        if (_LayersListView.SelectedItem is not LayerListItem selected)
        {
            UpdateLayerPanelControlsState();
            return;
        }

        // A hidden layer is shown before it becomes active.
        if (!selected.IsVisible)
        {
            _SceneCanvas.SetLayoutVisibility(selected.Id, true);
        }

        _SceneCanvas.ActiveLayoutId = selected.Id;
        UpdateLayerPanelControlsState();
    }

    private void LayerVisibilityCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingLayerPanel)
        {
            return;
        }

        // The checkbox's DataContext is the row, which identifies the layer; a null IsChecked
        // counts as hidden.
        if (sender is not CheckBox checkBox || checkBox.DataContext is not LayerListItem item)
        {
            return;
        }

        _SceneCanvas.SetLayoutVisibility(item.Id, checkBox.IsChecked == true);
    }

    /// <summary>
    /// Returns the trimmed name and description, or null on Cancel or a blank name.
    /// </summary>
    private async Task<(string Name, string Description)?> PromptLayerDetailsAsync(
        string title,
        string initialName,
        string initialDescription)
    {
        var nameTextBox = new TextBox
        {
            Text = initialName ?? string.Empty,
            MinWidth = 280
        };

        var descriptionTextBox = new TextBox
        {
            Text = initialDescription ?? string.Empty,
            MinWidth = 280,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 88
        };

        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(new TextBlock { Text = "Name" });
        content.Children.Add(nameTextBox);
        content.Children.Add(new TextBlock { Text = "Description" });
        content.Children.Add(descriptionTextBox);

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = content,
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };

        var dialogResult = await dialog.ShowAsync();
        if (dialogResult != ContentDialogResult.Primary)
        {
            return null;
        }

        var name = nameTextBox.Text?.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        return (name, descriptionTextBox.Text?.Trim() ?? string.Empty);
    }

    /// <summary>
    /// Fills the library with six entries in three categories; the vertical line differs from the
    /// horizontal one only by its 90 degree angle.
    /// </summary>
    private void InitializeObjectLibrary()
    {
        _libraryItems.Clear();

        _libraryItems.Add(new ObjectLibraryItem(
            "Basic",
            "Rectangle",
            "Basic rectangular object",
            ObjectLibraryKind.Rectangle)
        {
            DefaultWidthMeters = 1.5d,
            DefaultHeightMeters = 1.0d
        });

        _libraryItems.Add(new ObjectLibraryItem(
            "Basic",
            "Wide Rectangle",
            "Wider rectangle",
            ObjectLibraryKind.Rectangle)
        {
            DefaultWidthMeters = 2.2d,
            DefaultHeightMeters = 1.0d
        });

        _libraryItems.Add(new ObjectLibraryItem(
            "Basic",
            "Square",
            "Square object",
            ObjectLibraryKind.Rectangle)
        {
            DefaultWidthMeters = 1.2d,
            DefaultHeightMeters = 1.2d
        });

        _libraryItems.Add(new ObjectLibraryItem(
            "Lines",
            "Horizontal Line",
            "Line object",
            ObjectLibraryKind.Line)
        {
            DefaultLengthMeters = 1.8d
        });

        _libraryItems.Add(new ObjectLibraryItem(
            "Lines",
            "Vertical Line",
            "Line object",
            ObjectLibraryKind.Line)
        {
            DefaultLengthMeters = 1.8d,
            DefaultLineAngleDegrees = 90d
        });

        _libraryItems.Add(new ObjectLibraryItem(
            "SVG",
            "SVG Symbol",
            "Vector object rendered from SVG code",
            ObjectLibraryKind.Svg)
        {
            DefaultWidthMeters = 1.5d,
            DefaultHeightMeters = 1.5d,
            SvgCode = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 100 100\" preserveAspectRatio=\"xMidYMid meet\">\n"
                + "  <rect x=\"8\" y=\"8\" width=\"84\" height=\"84\" rx=\"12\" fill=\"#7ab6ff\" stroke=\"#2b5d9b\" stroke-width=\"6\"/>\n"
                + "  <circle cx=\"50\" cy=\"50\" r=\"18\" fill=\"#ffffff\"/>\n"
                + "</svg>"
        });
    }

    /// <summary>
    /// Rebuilds the category list as "All" followed by the distinct categories in case-insensitive
    /// order, and keeps the previous choice if it still exists.
    /// </summary>
    private void RebuildLibraryCategories()
    {
        var previousCategory = _LibraryCategoryComboBox.SelectedItem as string;

        _libraryCategories.Clear();
        _libraryCategories.Add("All");

        // Categories that differ only in case merge into one, and the first spelling met is kept.
        var distinctCategories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in _libraryItems)
        {
            if (!string.IsNullOrWhiteSpace(item.Category))
            {
                distinctCategories.Add(item.Category.Trim());
            }
        }

        foreach (var category in distinctCategories.OrderBy(value => value, StringComparer.OrdinalIgnoreCase))
        {
            _libraryCategories.Add(category);
        }

        if (!string.IsNullOrWhiteSpace(previousCategory) && _libraryCategories.Contains(previousCategory))
        {
            _LibraryCategoryComboBox.SelectedItem = previousCategory;
        }
        else
        {
            // Falls back to "All" when the previous category is gone, for example after its last
            // entry was deleted.
            _LibraryCategoryComboBox.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Shows the entries of the selected category, or all entries for "All" or no choice, comparing
    /// without regard to case.
    /// </summary>
    private void ApplyObjectLibraryFilter()
    {
        var selectedCategory = _LibraryCategoryComboBox.SelectedItem as string;
        if (string.IsNullOrWhiteSpace(selectedCategory))
        {
            selectedCategory = "All";
        }

        var previousSelection = _LibraryObjectsListView.SelectedItem as ObjectLibraryItem;

        _visibleLibraryItems.Clear();
        foreach (var item in _libraryItems)
        {
            if (string.Equals(selectedCategory, "All", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Category, selectedCategory, StringComparison.OrdinalIgnoreCase))
            {
                _visibleLibraryItems.Add(item);
            }
        }

        // Keeps the previous entry selected if it is still visible, otherwise selects the first
        // one, or nothing when the list is empty.
        if (previousSelection is not null && _visibleLibraryItems.Contains(previousSelection))
        {
            _LibraryObjectsListView.SelectedItem = previousSelection;
        }
        else if (_visibleLibraryItems.Count > 0)
        {
            _LibraryObjectsListView.SelectedIndex = 0;
        }
        else
        {
            _LibraryObjectsListView.SelectedItem = null;
        }

        UpdateObjectLibraryControlsState();
    }

    private void LibraryCategoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ApplyObjectLibraryFilter();
    }

    private void LibraryObjectsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateObjectLibraryControlsState();
    }

    /// <summary>
    /// The dragged entry comes from the drag items or else the current selection; the drag is
    /// cancelled when there is none or when objects cannot be placed.
    /// </summary>
    private void LibraryObjectsListView_DragItemsStarting(object sender, DragItemsStartingEventArgs e)
    {
        _draggingLibraryItem = e.Items.OfType<ObjectLibraryItem>().FirstOrDefault()
            ?? _LibraryObjectsListView.SelectedItem as ObjectLibraryItem;

        if (_draggingLibraryItem is null || !CanPlaceLibraryObject())
        {
            e.Cancel = true;
            _draggingLibraryItem = null;
            EndLibraryDragPreview();
            return;
        }

        // The name is put in the data package as text, while the drop itself reads
        // _draggingLibraryItem.
        e.Data.RequestedOperation = DataPackageOperation.Copy;
        e.Data.SetText(_draggingLibraryItem.Name);
    }

    private void LibraryObjectsListView_DragItemsCompleted(object sender, DragItemsCompletedEventArgs e)
    {
        _draggingLibraryItem = null;
        EndLibraryDragPreview();
    }

    private void SceneCanvas_DragEnter(object sender, DragEventArgs e)
    {
        // Refuses drags that did not start in the library or that happen while placing is off, and
        // removes any preview.
        if (_draggingLibraryItem is null || !CanPlaceLibraryObject())
        {
            e.AcceptedOperation = DataPackageOperation.None;
            EndLibraryDragPreview();
            return;
        }

        e.AcceptedOperation = DataPackageOperation.Copy;
        // The system caption, content and glyph are hidden, so the canvas preview is the only
        // visual feedback.
        e.DragUIOverride.IsCaptionVisible = false;
        e.DragUIOverride.IsContentVisible = false;
        e.DragUIOverride.IsGlyphVisible = false;

        TryBeginOrUpdateLibraryDragPreview(e);
    }

    private void SceneCanvas_DragOver(object sender, DragEventArgs e)
    {
        // Repeats the checks on each move because the editing mode can change during a drag.
        if (_draggingLibraryItem is null || !CanPlaceLibraryObject())
        {
            e.AcceptedOperation = DataPackageOperation.None;
            EndLibraryDragPreview();
            return;
        }

        e.AcceptedOperation = DataPackageOperation.Copy;
        e.DragUIOverride.IsCaptionVisible = false;
        e.DragUIOverride.IsContentVisible = false;
        e.DragUIOverride.IsGlyphVisible = false;

        TryBeginOrUpdateLibraryDragPreview(e);
    }

    private void SceneCanvas_DragLeave(object sender, DragEventArgs e)
    {
        EndLibraryDragPreview();
    }

    /// <summary>
    /// Adds the dragged entry as a new object on the active layer and selects it.
    /// </summary>
    private void SceneCanvas_Drop(object sender, DragEventArgs e)
    {
        if (_draggingLibraryItem is null || !CanPlaceLibraryObject())
        {
            e.AcceptedOperation = DataPackageOperation.None;
            EndLibraryDragPreview();
            _draggingLibraryItem = null;
            return;
        }

        e.AcceptedOperation = DataPackageOperation.Copy;
        // Updating the preview at the drop point first lets its snapshot reflect the final,
        // possibly snapped, position.
        TryBeginOrUpdateLibraryDragPreview(e);

        var sceneObject = _SceneCanvas.GetExternalDragPreviewSnapshot();
        // Without a snapshot, the object is built at the world point under the cursor; if that
        // point cannot be resolved, nothing is added.
        if (sceneObject is null
            && _SceneCanvas.TryGetWorldPointFromCanvas(e.GetPosition(_SceneCanvas), out var objectCenter))
        {
            sceneObject = CreateSceneObjectFromLibraryItem(
                _draggingLibraryItem,
                objectCenter,
                _SceneCanvas.ActiveLayoutId,
                GetNextZIndex());
        }

        // The preview and drag state are cleared before adding, so the preview object does not
        // linger.
        EndLibraryDragPreview();
        _draggingLibraryItem = null;

        if (sceneObject is null)
        {
            return;
        }

        // Layer and z-index are reassigned so the dropped object sits on the active layer above
        // everything else.
        sceneObject.Layer = _SceneCanvas.ActiveLayoutId;
        sceneObject.ZIndex = GetNextZIndex();

        _SceneCanvas.AddObject(sceneObject);
        _SceneCanvas.SetSelection([sceneObject]);
    }

    /// <summary>
    /// Begins the canvas preview on first call and only moves it on later calls; holding Control
    /// passes suppressMagnet to the canvas. Returns false if there is no drag or no object could be
    /// built.
    /// </summary>
    private bool TryBeginOrUpdateLibraryDragPreview(DragEventArgs e)
    {
        if (_draggingLibraryItem is null)
        {
            return false;
        }

        var dropPosition = e.GetPosition(_SceneCanvas);
        var modifierPressed = e.Modifiers.HasFlag(DragDropModifiers.Control);

        if (_isLibraryDragPreviewActive)
        {
            _SceneCanvas.UpdateExternalDragPreview(dropPosition, useMagnet: true, suppressMagnet: modifierPressed);
            return true;
        }

        // The preview object is built at the origin with the largest z-index, and the canvas is
        // given the cursor position separately.
        var initialSceneObject = CreateSceneObjectFromLibraryItem(
            _draggingLibraryItem,
            Vector2.Zero,
            _SceneCanvas.ActiveLayoutId,
            int.MaxValue);

        if (initialSceneObject is null)
        {
            return false;
        }

        _SceneCanvas.BeginExternalDragPreview(
            initialSceneObject,
            dropPosition,
            useMagnet: true,
            suppressMagnet: modifierPressed);

        _isLibraryDragPreviewActive = true;
        return true;
    }

    /// <summary>
    /// Safe to call repeatedly, since the canvas is told to end the preview only while one is
    /// active.
    /// </summary>
    private void EndLibraryDragPreview()
    {
        if (!_isLibraryDragPreviewActive)
        {
            return;
        }

        _isLibraryDragPreviewActive = false;
        _SceneCanvas.EndExternalDragPreview();
    }

    private void UpdateObjectLibraryControlsState()
    {
        // Edit and Delete need a selected entry, while Add stays enabled.
        var hasSelection = _LibraryObjectsListView.SelectedItem is ObjectLibraryItem;
        _EditLibraryObjectButton.IsEnabled = hasSelection;
        _DeleteLibraryObjectButton.IsEnabled = hasSelection;
    }

    /// <summary>
    /// Proposes the selected category, or "Basic" when "All" is selected, then adds the entry and
    /// switches the filter to its category so it is visible.
    /// </summary>
    private async void AddLibraryObjectButton_Click(object sender, RoutedEventArgs e)
    {
        var selectedCategory = _LibraryCategoryComboBox.SelectedItem as string;
        var defaultCategory = string.Equals(selectedCategory, "All", StringComparison.OrdinalIgnoreCase)
            ? "Basic"
            : selectedCategory;

        var requestedValues = await PromptObjectLibraryItemAsync(
            "Add object definition",
            defaultCategory ?? "Basic",
            "New object",
            string.Empty,
            ObjectLibraryKind.Rectangle,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 100 100\" preserveAspectRatio=\"xMidYMid meet\">\n"
                + "  <rect x=\"8\" y=\"8\" width=\"84\" height=\"84\" rx=\"12\" fill=\"#7ab6ff\" stroke=\"#2b5d9b\" stroke-width=\"6\"/>\n"
                + "  <circle cx=\"50\" cy=\"50\" r=\"18\" fill=\"#ffffff\"/>\n"
                + "</svg>");

        if (requestedValues is null)
        {
            return;
        }

        // Only the dialog fields are set, so the size and angle defaults of ObjectLibraryItem
        // apply.
        _libraryItems.Add(new ObjectLibraryItem(
            requestedValues.Value.Category,
            requestedValues.Value.Name,
            requestedValues.Value.Description,
            requestedValues.Value.Kind)
        {
            SvgCode = requestedValues.Value.SvgCode
        });

        RebuildLibraryCategories();
        _LibraryCategoryComboBox.SelectedItem = requestedValues.Value.Category;
        ApplyObjectLibraryFilter();
    }

    /// <summary>
    /// Changes the selected entry in place and keeps its size defaults, then rebuilds the
    /// categories and filter, since the category may have changed.
    /// </summary>
    private async void EditLibraryObjectButton_Click(object sender, RoutedEventArgs e)
    {
        if (_LibraryObjectsListView.SelectedItem is not ObjectLibraryItem selected)
        {
            return;
        }

        var requestedValues = await PromptObjectLibraryItemAsync(
            "Edit object definition",
            selected.Category,
            selected.Name,
            selected.Description,
            selected.Kind,
            selected.SvgCode);

        if (requestedValues is null)
        {
            return;
        }

        selected.Category = requestedValues.Value.Category;
        selected.Name = requestedValues.Value.Name;
        selected.Description = requestedValues.Value.Description;
        selected.Kind = requestedValues.Value.Kind;
        selected.SvgCode = requestedValues.Value.SvgCode;

        RebuildLibraryCategories();
        _LibraryCategoryComboBox.SelectedItem = selected.Category;
        ApplyObjectLibraryFilter();
    }

    private void DeleteLibraryObjectButton_Click(object sender, RoutedEventArgs e)
    {
        if (_LibraryObjectsListView.SelectedItem is not ObjectLibraryItem selected)
        {
            return;
        }

        // Deleting may remove the last entry of a category, which drops that category and resets
        // the filter to "All".
        _libraryItems.Remove(selected);
        RebuildLibraryCategories();
        ApplyObjectLibraryFilter();
    }

    private void LibraryObjectsListView_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        if (_LibraryObjectsListView.SelectedItem is not ObjectLibraryItem selected)
        {
            return;
        }

        // Inserts at the center of the visible area; InsertLibraryObjectIntoScene applies the
        // editing checks.
        InsertLibraryObjectIntoScene(selected);
    }

    /// <summary>
    /// Shows a dialog with fields for category, name, description, type and SVG text; returns null
    /// on Cancel or when category or name is blank.
    /// </summary>
    private async Task<(string Category, string Name, string Description, ObjectLibraryKind Kind, string SvgCode)?> PromptObjectLibraryItemAsync(
        string title,
        string initialCategory,
        string initialName,
        string initialDescription,
        ObjectLibraryKind initialKind,
        string initialSvgCode)
    {
        var categoryTextBox = new TextBox
        {
            Text = initialCategory ?? string.Empty,
            MinWidth = 260
        };

        var nameTextBox = new TextBox
        {
            Text = initialName ?? string.Empty,
            MinWidth = 260
        };

        var descriptionTextBox = new TextBox
        {
            Text = initialDescription ?? string.Empty,
            MinWidth = 260
        };

        var typeComboBox = new ComboBox
        {
            MinWidth = 260,
            ItemsSource = new[]
            {
                ObjectLibraryKind.Rectangle,
                ObjectLibraryKind.Line,
                ObjectLibraryKind.Svg
            },
            SelectedItem = initialKind
        };

        var svgTextBox = new TextBox
        {
            Text = string.IsNullOrWhiteSpace(initialSvgCode)
                ? "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 100 100\" preserveAspectRatio=\"xMidYMid meet\">\n"
                    + "  <rect x=\"8\" y=\"8\" width=\"84\" height=\"84\" rx=\"12\" fill=\"#7ab6ff\" stroke=\"#2b5d9b\" stroke-width=\"6\"/>\n"
                    + "  <circle cx=\"50\" cy=\"50\" r=\"18\" fill=\"#ffffff\"/>\n"
                    + "</svg>"
                : initialSvgCode,
            MinWidth = 260,
            MinHeight = 120,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap
        };

        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(new TextBlock { Text = "Category" });
        content.Children.Add(categoryTextBox);
        content.Children.Add(new TextBlock { Text = "Name" });
        content.Children.Add(nameTextBox);
        content.Children.Add(new TextBlock { Text = "Description" });
        content.Children.Add(descriptionTextBox);
        content.Children.Add(new TextBlock { Text = "Type" });
        content.Children.Add(typeComboBox);
        content.Children.Add(new TextBlock { Text = "SVG code (used only for SVG type)" });
        content.Children.Add(svgTextBox);

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = content,
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };

        var result = await dialog.ShowAsync();
        if (result != ContentDialogResult.Primary)
        {
            return null;
        }

        var resolvedCategory = categoryTextBox.Text?.Trim();
        var resolvedName = nameTextBox.Text?.Trim();

        if (string.IsNullOrWhiteSpace(resolvedCategory) || string.IsNullOrWhiteSpace(resolvedName))
        {
            return null;
        }

        // An unmatched type selection falls back to Rectangle.
        var selectedKind = typeComboBox.SelectedItem is ObjectLibraryKind kind
            ? kind
            : ObjectLibraryKind.Rectangle;

        var resolvedSvg = svgTextBox.Text?.Trim();
        // Blank SVG text is replaced with the default markup, so SVG entries never carry empty
        // code.
        if (string.IsNullOrWhiteSpace(resolvedSvg))
        {
            resolvedSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 100 100\" preserveAspectRatio=\"xMidYMid meet\">\n"
                + "  <rect x=\"8\" y=\"8\" width=\"84\" height=\"84\" rx=\"12\" fill=\"#7ab6ff\" stroke=\"#2b5d9b\" stroke-width=\"6\"/>\n"
                + "  <circle cx=\"50\" cy=\"50\" r=\"18\" fill=\"#ffffff\"/>\n"
                + "</svg>";
        }

        return (resolvedCategory, resolvedName, descriptionTextBox.Text?.Trim() ?? string.Empty, selectedKind, resolvedSvg);
    }

    private void InsertLibraryObjectIntoScene(ObjectLibraryItem libraryItem)
    {
        // Builds the object at the center of the visible area and places it through the overload
        // below.
        var objectCenter = GetVisibleSceneCenter();
        InsertLibraryObjectIntoScene(libraryItem, objectCenter);
    }

    private void InsertLibraryObjectIntoScene(ObjectLibraryItem libraryItem, Vector2 objectCenter)
    {
        // Does nothing outside edit mode or in ruler mode.
        if (!CanPlaceLibraryObject() || libraryItem is null)
        {
            return;
        }

        var sceneObject = CreateSceneObjectFromLibraryItem(
            libraryItem,
            objectCenter,
            _SceneCanvas.ActiveLayoutId,
            GetNextZIndex());
        if (sceneObject is null)
        {
            return;
        }

        _SceneCanvas.AddObject(sceneObject);
        _SceneCanvas.SetSelection([sceneObject]);
    }

    /// <summary>
    /// Builds a scene object centered on the given point, with the center rounded to centimeters.
    /// Line kind gives a line, Svg gives an SVG object, and any other kind gives a
    /// DemoRectangleObject.
    /// </summary>
    private SceneCanvasObject? CreateSceneObjectFromLibraryItem(
        ObjectLibraryItem libraryItem,
        Vector2 objectCenter,
        int layoutId,
        int zIndex)
    {
        if (libraryItem is null)
        {
            return null;
        }

        var centerX = RoundTo2(objectCenter.X);
        var centerY = RoundTo2(objectCenter.Y);

        // The line runs through the center at the entry's angle. For length 1.8 at 90 degrees,
        // halfLength is 0.9, so deltaX rounds to 0 and deltaY to 0.9; a center of (5, 5) gives a
        // start of (5, 4.1) and an end of (5, 5.9).
        if (libraryItem.Kind == ObjectLibraryKind.Line)
        {
            var angleRadians = libraryItem.DefaultLineAngleDegrees * Math.PI / 180d;
            var halfLength = Math.Max(0.01d, libraryItem.DefaultLengthMeters) * 0.5d;
            var deltaX = RoundTo2(Math.Cos(angleRadians) * halfLength);
            var deltaY = RoundTo2(Math.Sin(angleRadians) * halfLength);

            var startPoint = new Vector2((float)RoundTo2(centerX - deltaX), (float)RoundTo2(centerY - deltaY));
            var endPoint = new Vector2((float)RoundTo2(centerX + deltaX), (float)RoundTo2(centerY + deltaY));

            // Thickness is kept at least 0.01 m, and every library line gets the same color.
            return new SceneCanvasLineObject(
                startPoint,
                endPoint,
                Math.Max(0.01d, libraryItem.DefaultThicknessMeters),
                Color.FromArgb(255, 54, 105, 201))
            {
                Layer = layoutId,
                ZIndex = zIndex
            };
        }

        if (libraryItem.Kind == ObjectLibraryKind.Svg)
        {
            // Width and height are kept at least 0.1 m, and the rectangle is laid out so its
            // center is the given point.
            var width = Math.Max(0.1d, libraryItem.DefaultWidthMeters);
            var height = Math.Max(0.1d, libraryItem.DefaultHeightMeters);
            var svgObject = new SceneCanvasSvgObject(
                new Windows.Foundation.Rect(
                    RoundTo2(centerX - (width * 0.5d)),
                    RoundTo2(centerY - (height * 0.5d)),
                    RoundTo2(width),
                    RoundTo2(height)),
                libraryItem.SvgCode)
            {
                Layer = layoutId,
                ZIndex = zIndex
            };

            return svgObject;
        }

        // Rectangle kind, and any kind not matched above, become a rectangle with fixed fill and
        // border colors.
        var rectWidth = Math.Max(0.1d, libraryItem.DefaultWidthMeters);
        var rectHeight = Math.Max(0.1d, libraryItem.DefaultHeightMeters);

        return new DemoRectangleObject(
            new Windows.Foundation.Rect(
                RoundTo2(centerX - (rectWidth * 0.5d)),
                RoundTo2(centerY - (rectHeight * 0.5d)),
                RoundTo2(rectWidth),
                RoundTo2(rectHeight)),
            Color.FromArgb(220, 118, 178, 255),
            Color.FromArgb(255, 78, 132, 220))
        {
            Layer = layoutId,
            ZIndex = zIndex
        };
    }

    private Vector2 GetVisibleSceneCenter()
    {
        // Center of the canvas's VisibleWorldBoundsMeters, in meters.
        return new Vector2(
            (float)(_SceneCanvas.VisibleWorldBoundsMeters.X + (_SceneCanvas.VisibleWorldBoundsMeters.Width * 0.5d)),
            (float)(_SceneCanvas.VisibleWorldBoundsMeters.Y + (_SceneCanvas.VisibleWorldBoundsMeters.Height * 0.5d)));
    }

    private bool CanPlaceLibraryObject()
    {
        // Placing needs edit mode on and ruler mode off; the drag handlers and insert paths all
        // check this.
        return _SceneCanvas.IsEditingEnabled && !_SceneCanvas.IsRulerModeEnabled;
    }

    /// <summary>
    /// Shows the shape panel for a non-line selection, the line panel for a line, and the
    /// placeholder for none, dimming both panels when not editable, then fills the visible panel
    /// with values rounded to centimeters.
    /// </summary>
    private void RefreshPropertyPanel()
    {
        var selectedSceneObject = _SceneCanvas.SelectedObject;
        var isEditable = _SceneCanvas.IsEditingEnabled && !_SceneCanvas.IsRulerModeEnabled;
        var isLine = selectedSceneObject is SceneCanvasLineObject;
        var isShape = selectedSceneObject is not null && !isLine;

        _ShapePropertiesPanel.Visibility = isShape ? Visibility.Visible : Visibility.Collapsed;
        _LinePropertiesPanel.Visibility = isLine ? Visibility.Visible : Visibility.Collapsed;
        _PropertiesPlaceholderTextBlock.Visibility = selectedSceneObject is null ? Visibility.Visible : Visibility.Collapsed;

        SetPanelEditableState(_ShapePropertiesPanel, isEditable);
        SetPanelEditableState(_LinePropertiesPanel, isEditable);

        if (selectedSceneObject is null)
        {
            return;
        }

        // Filling the fields in code would otherwise raise ValueChanged and write rounded values
        // back into the object.
        _isUpdatingPropertyPanel = true;
        try
        {
            if (isLine && selectedSceneObject is SceneCanvasLineObject lineObject)
            {
                SetFieldValueIfChanged(_LinePanelStartXNumberBox, RoundTo2(lineObject.StartPointMeters.X));
                SetFieldValueIfChanged(_LinePanelStartYNumberBox, RoundTo2(lineObject.StartPointMeters.Y));
                SetFieldValueIfChanged(_LinePanelStartZNumberBox, RoundTo2(lineObject.StartPointZMeters));
                SetFieldValueIfChanged(_LinePanelEndXNumberBox, RoundTo2(lineObject.EndPointMeters.X));
                SetFieldValueIfChanged(_LinePanelEndYNumberBox, RoundTo2(lineObject.EndPointMeters.Y));
                SetFieldValueIfChanged(_LinePanelEndZNumberBox, RoundTo2(lineObject.EndPointZMeters));
                SetFieldValueIfChanged(_LinePanelThicknessNumberBox, RoundTo2(lineObject.ThicknessMeters));
            }
            else
            {
                var bounds = selectedSceneObject.BoundsMeters;
                SetFieldValueIfChanged(_ShapePanelXNumberBox, RoundTo2(bounds.X));
                SetFieldValueIfChanged(_ShapePanelYNumberBox, RoundTo2(bounds.Y));
                SetFieldValueIfChanged(_ShapePanelZNumberBox, RoundTo2(selectedSceneObject.PositionZMeters));
                SetFieldValueIfChanged(_ShapePanelWidthNumberBox, RoundTo2(bounds.Width));
                SetFieldValueIfChanged(_ShapePanelHeightNumberBox, RoundTo2(bounds.Height));
                // Stored radians are shown as degrees: 0.5 rad shows as 28.65.
                SetFieldValueIfChanged(_ShapePanelRotationNumberBox, RoundTo2(selectedSceneObject.RotationRadians * (180d / Math.PI)));
            }
        }
        finally
        {
            _isUpdatingPropertyPanel = false;
        }
    }

    /// <summary>
    /// Reads all six shape fields, not only the one that changed, and writes the object's bounds, Z
    /// and rotation from them; non-finite values such as NaN become 0 through SnapToPrecision.
    /// </summary>
    private void ShapePanelNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        if (_isUpdatingPropertyPanel || !_SceneCanvas.IsEditingEnabled || _SceneCanvas.IsRulerModeEnabled)
        {
            return;
        }

        if (_SceneCanvas.SelectedObject is not SceneCanvasObject selectedSceneObject ||
            selectedSceneObject is SceneCanvasLineObject)
        {
            return;
        }

        var x = SnapToPrecision(_ShapePanelXNumberBox.Value);
        var y = SnapToPrecision(_ShapePanelYNumberBox.Value);
        var z = SnapToPrecision(_ShapePanelZNumberBox.Value);
        var width = Math.Max(_SceneCanvas.PrecisionMeters, SnapToPrecision(Math.Max(0d, _ShapePanelWidthNumberBox.Value)));
        var height = Math.Max(_SceneCanvas.PrecisionMeters, SnapToPrecision(Math.Max(0d, _ShapePanelHeightNumberBox.Value)));
        var rotationRadians = DegreesToRadians(_ShapePanelRotationNumberBox.Value);

        selectedSceneObject.BoundsMeters = new Windows.Foundation.Rect(x, y, width, height);
        selectedSceneObject.PositionZMeters = z;
        selectedSceneObject.RotationRadians = rotationRadians;

        _SceneCanvas.InvalidateObject(selectedSceneObject);
        UpdateSelectionContext();
    }

    /// <summary>
    /// Rebuilds both endpoints, both Z values and the thickness from the line fields and applies
    /// them to the selected line.
    /// </summary>
    private void LinePanelNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        if (_isUpdatingPropertyPanel || !_SceneCanvas.IsEditingEnabled || _SceneCanvas.IsRulerModeEnabled)
        {
            return;
        }

        if (_SceneCanvas.SelectedObject is not SceneCanvasLineObject lineObject)
        {
            return;
        }

        var startPoint = new Vector2(
            (float)SnapToPrecision(_LinePanelStartXNumberBox.Value),
            (float)SnapToPrecision(_LinePanelStartYNumberBox.Value));
        var endPoint = new Vector2(
            (float)SnapToPrecision(_LinePanelEndXNumberBox.Value),
            (float)SnapToPrecision(_LinePanelEndYNumberBox.Value));
        var startZ = SnapToPrecision(_LinePanelStartZNumberBox.Value);
        var endZ = SnapToPrecision(_LinePanelEndZNumberBox.Value);
        var thickness = Math.Max(0.0001d, SnapToPrecision(Math.Max(0.0001d, _LinePanelThicknessNumberBox.Value)));

        lineObject.SetPoints(startPoint, endPoint);
        lineObject.StartPointZMeters = startZ;
        lineObject.EndPointZMeters = endZ;
        lineObject.ThicknessMeters = thickness;

        _SceneCanvas.InvalidateObject(lineObject);
        UpdateSelectionContext();
    }

    private static void SetFieldValueIfChanged(ToolBarNumberField field, double value)
    {
        // Skipping differences under 0.00001 avoids needless ValueChanged events and resetting a
        // field that already shows the value.
        if (Math.Abs(field.Value - value) < 0.00001d)
        {
            return;
        }

        field.Value = value;
    }

    /// <summary>
    /// Disabled panels ignore input through hit testing and are drawn at 0.62 opacity.
    /// </summary>
    private static void SetPanelEditableState(Border panel, bool isEnabled)
    {
        if (panel == null)
        {
            return;
        }

        panel.IsHitTestVisible = isEnabled;
        panel.Opacity = isEnabled ? 1d : 0.62d;
    }

    /// <summary>
    /// Sends the selection to the toolbar, then refreshes the property panel and the library
    /// buttons; called after any selection or geometry change.
    /// </summary>
    private void UpdateSelectionContext()
    {
        _ToolBar.SetSelectionContext(_SceneCanvas.SelectedObject, _SceneCanvas.SelectedObjects.Count);
        RefreshPropertyPanel();
        UpdateObjectLibraryControlsState();
    }

    /// <summary>
    /// Sends the canvas layouts and the active id to the toolbar, then rebuilds the layer rows.
    /// </summary>
    private void RefreshLayoutContext()
    {
        _ToolBar.SetLayouts(_SceneCanvas.GetLayouts(), _SceneCanvas.ActiveLayoutId);
        _ToolBar.ActiveLayoutId = _SceneCanvas.ActiveLayoutId;
        RefreshLayerPanel(rebuildItems: true);
    }

    /// <summary>
    /// Replaces the clipboard with clones of the selection and restarts the paste offset; it
    /// returns false when nothing was selected, which leaves the clipboard empty.
    /// </summary>
    private bool CopySelectionToClipboard()
    {
        _clipboard.Clear();
        _pasteSequence = 0;
        foreach (var sceneObject in _SceneCanvas.SelectedObjects)
        {
            _clipboard.Add(sceneObject.Clone());
        }

        return _clipboard.Count > 0;
    }

    /// <summary>
    /// Each paste clones the clipboard again and moves it by a growing offset: the first paste
    /// moves by 0.25 m, the second by 0.5 m. Pasted objects go on the active layer above all others
    /// and become the selection.
    /// </summary>
    private void PasteClipboard()
    {
        if (_clipboard.Count == 0)
        {
            return;
        }

        _pasteSequence++;
        var offset = PasteOffsetMeters * _pasteSequence;

        var pastedObjects = new List<SceneCanvasObject>(_clipboard.Count);
        var nextZIndex = GetNextZIndex();
        foreach (var source in _clipboard)
        {
            var clone = source.Clone();
            OffsetObject(clone, offset, offset);
            clone.Layer = _SceneCanvas.ActiveLayoutId;
            clone.ZIndex = nextZIndex++;
            pastedObjects.Add(clone);
        }

        _SceneCanvas.AddObjects(pastedObjects);
        _SceneCanvas.SetSelection(pastedObjects);
    }

    /// <summary>
    /// Shares the paste counter, so cloning after a paste continues the same offset series.
    /// </summary>
    private void CloneSelection()
    {
        if (_SceneCanvas.SelectedObjects.Count == 0)
        {
            return;
        }

        _pasteSequence++;
        var offset = PasteOffsetMeters * _pasteSequence;

        var clonedObjects = new List<SceneCanvasObject>(_SceneCanvas.SelectedObjects.Count);
        var nextZIndex = GetNextZIndex();
        foreach (var selected in _SceneCanvas.SelectedObjects)
        {
            var clone = selected.Clone();
            OffsetObject(clone, offset, offset);
            clone.Layer = _SceneCanvas.ActiveLayoutId;
            clone.ZIndex = nextZIndex++;
            clonedObjects.Add(clone);
        }

        _SceneCanvas.AddObjects(clonedObjects);
        _SceneCanvas.SetSelection(clonedObjects);
    }

    private void DeleteSelection()
    {
        if (_SceneCanvas.SelectedObjects.Count == 0)
        {
            return;
        }

        // A new list is passed so the canvas gets a collection separate from its own selection
        // list.
        _SceneCanvas.RemoveObjects(new List<SceneCanvasObject>(_SceneCanvas.SelectedObjects));
    }

    /// <summary>
    /// Returns one more than the highest z-index, counting from 0, so an empty scene gives 1 and a
    /// maximum of 9999 gives 10000. The scan covers every object on each call.
    /// </summary>
    private int GetNextZIndex()
    {
        var maxZ = 0;
        foreach (var sceneObject in _SceneCanvas.Objects)
        {
            maxZ = Math.Max(maxZ, sceneObject.ZIndex);
        }

        return maxZ + 1;
    }

    private void OffsetObject(SceneCanvasObject sceneObject, double offsetX, double offsetY)
    {
        // Lines are moved through their endpoints with SetPoints, and other objects through their
        // bounds, which keep their size.
        if (sceneObject is SceneCanvasLineObject lineObject)
        {
            var startPoint = new Vector2(
                lineObject.StartPointMeters.X + (float)offsetX,
                lineObject.StartPointMeters.Y + (float)offsetY);
            var endPoint = new Vector2(
                lineObject.EndPointMeters.X + (float)offsetX,
                lineObject.EndPointMeters.Y + (float)offsetY);
            lineObject.SetPoints(startPoint, endPoint);
            return;
        }

        var bounds = sceneObject.BoundsMeters;
        sceneObject.BoundsMeters = new Windows.Foundation.Rect(
            bounds.X + offsetX,
            bounds.Y + offsetY,
            bounds.Width,
            bounds.Height);
    }

    /// <summary>
    /// Rounds to the nearest multiple of the canvas precision, using no less than 0.001: at 0.01,
    /// 1.234 gives 1.23. NaN and infinities become 0.
    /// </summary>
    private double SnapToPrecision(double value)
    {
        if (!double.IsFinite(value))
        {
            return 0d;
        }

        var precision = Math.Max(0.001d, _SceneCanvas.PrecisionMeters);
        return Math.Round(value / precision) * precision;
    }

    private static double DegreesToRadians(double degrees)
    {
        return degrees * Math.PI / 180d;
    }

    /// <summary>
    /// Returns the trimmed name, or null on Cancel or a blank name.
    /// </summary>
    private async Task<string?> PromptLayoutNameAsync(string title, string initialName)
    {
        var textBox = new TextBox
        {
            Text = initialName ?? string.Empty,
            MinWidth = 280
        };

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = title,
            Content = textBox,
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary
        };

        var result = await dialog.ShowAsync();
        if (result != ContentDialogResult.Primary)
        {
            return null;
        }

        var requestedName = textBox.Text?.Trim();
        return string.IsNullOrWhiteSpace(requestedName) ? null : requestedName;
    }

    /// <summary>
    /// Fills the canvas with objectCount demo objects on a grid with 2.2 m cells, replacing
    /// everything present, then centers the view, clears the clipboard and refreshes the panels.
    /// Fewer than 1 is raised to 1.
    /// </summary>
    private void GenerateScene(int objectCount)
    {
        if (objectCount < 1)
        {
            objectCount = 1;
        }

        // The grid is close to square: 10000 objects give 100 columns and 100 rows, a 220 by 220 m
        // area, and 7 objects give 3 by 3.
        var probeColumns = (int)Math.Ceiling(Math.Sqrt(objectCount));
        var probeRows = (int)Math.Ceiling((double)objectCount / probeColumns);
        var probeSceneWidthMeters = probeColumns * 2.2f;
        var probeSceneHeightMeters = probeRows * 2.2f;

        var objects = new List<SceneCanvasObject>(objectCount);
        var layoutIds = new List<int>();
        foreach (var layout in _SceneCanvas.GetLayouts())
        {
            layoutIds.Add(layout.Id);
        }

        // With no layouts listed, every object goes on the active layout id.
        if (layoutIds.Count == 0)
        {
            layoutIds.Add(_SceneCanvas.ActiveLayoutId);
        }

        for (var i = 0; i < objectCount; i++)
        {
            var column = i % probeColumns;
            var row = i / probeColumns;

            // Each position is jittered by up to PasteOffsetMeters, and sizes fall between 0.7 and
            // 1.8 m, all rounded to centimeters.
            var x = RoundTo2(column * 2.2f + (_random.NextDouble() * PasteOffsetMeters));
            var y = RoundTo2(row * 2.2f + (_random.NextDouble() * PasteOffsetMeters));
            var width = RoundTo2(0.7d + (_random.NextDouble() * 1.1d));
            var height = RoundTo2(0.7d + (_random.NextDouble() * 1.1d));
            // Every fifth index makes a line from the cell position at a random angle, with a
            // length from 0.8 to 2.6 m; 10000 objects give 2000 lines.
            if (i % 5 == 0)
            {
                var start = new Vector2((float)x, (float)y);
                var length = RoundTo2(0.8d + (_random.NextDouble() * 1.8d));
                var angle = (float)(_random.NextDouble() * Math.PI * 2d);
                var end = new Vector2(
                    (float)RoundTo2(start.X + MathF.Cos(angle) * (float)length),
                    (float)RoundTo2(start.Y + MathF.Sin(angle) * (float)length));

                var lineColor = Color.FromArgb(
                    255,
                    (byte)_random.Next(60, 240),
                    (byte)_random.Next(60, 240),
                    (byte)_random.Next(60, 240));
                var lineThickness = RoundTo2(0.03d + (_random.NextDouble() * 0.09d));

                var lineObject = new SceneCanvasLineObject(start, end, lineThickness, lineColor)
                {
                    Layer = layoutIds[_random.Next(layoutIds.Count)],
                    ZIndex = i
                };

                objects.Add(lineObject);
                continue;
            }

            var fillColor = Color.FromArgb(
                220,
                (byte)_random.Next(30, 220),
                (byte)_random.Next(70, 240),
                (byte)_random.Next(70, 240));
            // The border is the fill darkened by 40 per channel, floored at 0.
            var borderColor = Color.FromArgb(
                255,
                (byte)Math.Max(0, fillColor.R - 40),
                (byte)Math.Max(0, fillColor.G - 40),
                (byte)Math.Max(0, fillColor.B - 40));

            var demoObject = new DemoRectangleObject(
                new Windows.Foundation.Rect(x, y, width, height),
                fillColor,
                borderColor)
            {
                Layer = layoutIds[_random.Next(layoutIds.Count)],
                ZIndex = i,
                RotationRadians = RoundTo2((_random.NextDouble() - 0.5d) * 0.45d)
            };

            objects.Add(demoObject);
        }

        _SceneCanvas.SetObjects(objects);
        _SceneCanvas.CenterOn(new Windows.Foundation.Rect(0f, 0f, probeSceneWidthMeters, probeSceneHeightMeters));

        // Clipboard objects from an earlier scene are dropped along with the paste offset.
        _clipboard.Clear();
        _pasteSequence = 0;

        RefreshLayoutContext();
        UpdateSelectionContext();
    }

    /// <summary>
    /// Rounds to two decimals with halves away from zero: 0.125 gives 0.13 and -0.125 gives -0.13.
    /// </summary>
    private static double RoundTo2(double value)
    {
        return Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Gives the selected object's anchor, the start point for a line and the top-left of the
    /// bounds otherwise; returns false with zeros when nothing is selected or a coordinate is not
    /// finite.
    /// </summary>
    private bool TryGetSelectedGuideOrigin(out double xMeters, out double yMeters)
    {
        xMeters = 0d;
        yMeters = 0d;

        if (_SceneCanvas.SelectedObject is not SceneCanvasObject selectedSceneObject)
        {
            return false;
        }

        if (selectedSceneObject is SceneCanvasLineObject lineObject)
        {
            xMeters = lineObject.StartPointMeters.X;
            yMeters = lineObject.StartPointMeters.Y;
            return double.IsFinite(xMeters) && double.IsFinite(yMeters);
        }

        var bounds = selectedSceneObject.BoundsMeters;
        xMeters = bounds.X;
        yMeters = bounds.Y;
        return double.IsFinite(xMeters) && double.IsFinite(yMeters);
    }
}

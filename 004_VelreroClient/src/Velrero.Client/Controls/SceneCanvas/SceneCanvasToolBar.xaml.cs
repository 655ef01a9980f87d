/*
 * Implements a WinUI toolbar for a scene canvas. It turns button clicks, toggles and number-box
 * edits into events for the host to handle. The host pushes state in through `SetLayouts`,
 * `SetMagnetLayoutSelection`, `SetSelectionContext` and the mode properties. The toolbar keeps its
 * own copy of the layout list, the active layout id, the selected-object count and the set of
 * layout ids the snap (magnet) applies to. From that state it rebuilds the layout combo boxes and
 * the magnet check boxes, and it enables or greys out every command. While it writes to its own
 * controls, it sets guard flags so their change handlers do not echo the update back as user
 * events.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Velrero.Client.Controls.SceneCanvas;

public sealed partial class SceneCanvasToolBar : UserControl
{
    /// <summary>
    /// Always one of the ids in `_layouts` once `SetLayouts` has run, because every write goes
    /// through `ResolveLayoutId`.
    /// </summary>
    private int _activeLayoutId;
    /// <summary>
    /// Number of selected canvas objects as last reported by the host, clamped to zero or more. It
    /// decides which selection commands are enabled.
    /// </summary>
    private int _selectedCount;
    /// <summary>
    /// Guard flag checked by the number-box and move-delta handlers. While it is true, value
    /// changes raise no property or move events.
    /// </summary>
    private bool _isUpdatingSelectionEditors;
    /// <summary>
    /// Set while `RefreshLayoutControls` swaps the combo boxes' items and selection, so
    /// `ActiveLayoutComboBox_SelectionChanged` ignores those programmatic changes.
    /// </summary>
    private bool _isUpdatingLayoutControls;
    /// <summary>
    /// Set while `RebuildMagnetLayoutOptions` writes check-box states, so the magnet check-box
    /// handlers do not treat them as user input.
    /// </summary>
    private bool _isUpdatingMagnetLayoutControls;
    /// <summary>
    /// Cached toggle states, returned by the properties when the matching toggle button is not
    /// there. They are refreshed from the button whenever it is.
    /// </summary>
    private bool _isEditModeEnabled = true;
    private bool _isRulerModeEnabled;
    private bool _isGridVisible = true;
    private bool _areRulersVisible = true;
    /// <summary>
    /// The toolbar's own copy of the layouts, in display order. `SetLayouts` keeps it non-empty,
    /// and it is the `ItemsSource` of both layout combo boxes.
    /// </summary>
    private readonly List<SceneCanvasLayoutInfo> _layouts = [];
    /// <summary>
    /// Distinct layout ids that snapping targets when `_magnetActiveLayoutOnly` is false. Sync
    /// keeps only ids found in `_layouts`, and never leaves the list empty while layouts exist.
    /// </summary>
    private readonly List<int> _magnetLayoutIds = [];
    /// <summary>
    /// When true, snapping uses only the active layout, and the per-layout check boxes are shown
    /// greyed and cannot be clicked.
    /// </summary>
    private bool _magnetActiveLayoutOnly = true;

    public SceneCanvasToolBar()
    {
        // `InitializeComponent` must run first so the named controls exist before the state
        // methods touch them.
        InitializeComponent();
        // Seeds the placeholder layout "Layout 0" with id 0, makes it active and puts it in the
        // magnet selection, so the controls start in a consistent state.
        SetLayouts([], 0);
        UpdateEditingControlsState();
    }

    public event EventHandler<bool>? MagnetToggled;
    public event EventHandler<SceneCanvasMagnetLayoutsChangedEventArgs>? MagnetLayoutsChanged;
    public event EventHandler<int>? ActiveLayoutChanged;
    public event EventHandler? AddLayoutRequested;
    public event EventHandler<int>? RenameLayoutRequested;
    public event EventHandler<int>? DeleteLayoutRequested;
    public event EventHandler<int>? MoveSelectionToLayoutRequested;
    public event EventHandler<int>? MoveLayoutUpRequested;
    public event EventHandler<int>? MoveLayoutDownRequested;
    public event EventHandler? ZoomInRequested;
    public event EventHandler? ZoomOutRequested;
    public event EventHandler? FitToObjectsRequested;
    public event EventHandler? ZoomToSelectionRequested;
    public event EventHandler? MatchSelectionWidthRequested;
    public event EventHandler? MatchSelectionHeightRequested;
    public event EventHandler? RotateSelectionLeftRequested;
    public event EventHandler? RotateSelectionRightRequested;
    public event EventHandler<SceneCanvas.SelectionAlignment>? AlignmentRequested;
    public event EventHandler<SceneCanvas.SelectionLayout>? LayoutRequested;
    public event EventHandler? CutRequested;
    public event EventHandler? CopyRequested;
    public event EventHandler? PasteRequested;
    public event EventHandler? DeleteRequested;
    public event EventHandler? CloneRequested;
    public event EventHandler<SceneCanvasShapePropertiesChangedEventArgs>? ShapePropertiesChanged;
    public event EventHandler<SceneCanvasLinePropertiesChangedEventArgs>? LinePropertiesChanged;
    public event EventHandler? UndoRequested;
    public event EventHandler? BringToFrontRequested;
    public event EventHandler? SendToBackRequested;
    public event EventHandler<SceneCanvasMoveSelectionRequestedEventArgs>? MoveSelectionRequested;
    public event EventHandler<bool>? EditModeChanged;
    public event EventHandler<bool>? RulerModeChanged;
    public event EventHandler<bool>? GridVisibilityChanged;
    public event EventHandler<bool>? RulersVisibilityChanged;
    public event EventHandler? AddVerticalGuideRequested;
    public event EventHandler? AddHorizontalGuideRequested;

    public bool IsMagnetEnabled
    {
        // Reads the live check state of the split button, with false when the button does not
        // exist.
        get => _MagnetSplitButton?.IsChecked ?? false;
        set
        {
            if (_MagnetSplitButton is not null)
            {
                _MagnetSplitButton.IsChecked = value;
            }
        }
    }

    public int ActiveLayoutId
    {
        get => _activeLayoutId;
        // Programmatic set: an unknown id falls back to the first layout, and
        // `ActiveLayoutChanged` is not raised.
        set => SetActiveLayout(value, false);
    }

    public int ActiveLayer
    {
        get => ActiveLayoutId;
        // Second name for `ActiveLayoutId`; it reads and writes the same state.
        set => ActiveLayoutId = value;
    }

    public bool IsEditModeEnabled
    {
        get
        {
            if (_EditModeToggleButton is not null)
            {
                // The toggle button is the source of truth when present, so the cache is re-synced
                // on every read.
                _isEditModeEnabled = _EditModeToggleButton.IsChecked == true;
            }

            return _isEditModeEnabled;
        }
        set
        {
            _isEditModeEnabled = value;
            if (_EditModeToggleButton is not null)
            {
                _EditModeToggleButton.IsChecked = value;
            }
            // Edit mode feeds the enabled state of most commands, so changing it re-evaluates all
            // of them.
            UpdateEditingControlsState();
        }
    }

    public bool IsRulerModeEnabled
    {
        get
        {
            if (_RulerModeToggleButton is not null)
            {
                _isRulerModeEnabled = _RulerModeToggleButton.IsChecked == true;
            }

            return _isRulerModeEnabled;
        }
        set
        {
            _isRulerModeEnabled = value;
            if (_RulerModeToggleButton is not null)
            {
                _RulerModeToggleButton.IsChecked = value;
            }
            // Ruler mode counts as "not editing" in the enabling rules, so it also re-evaluates
            // the commands.
            UpdateEditingControlsState();
        }
    }

    public bool IsGridVisible
    {
        get
        {
            if (_GridVisibilityToggleButton is not null)
            {
                _isGridVisible = _GridVisibilityToggleButton.IsChecked == true;
            }

            return _isGridVisible;
        }
        set
        {
            // Grid and ruler visibility do not affect which commands are enabled, so these setters
            // only update the cache and the button.
            _isGridVisible = value;
            if (_GridVisibilityToggleButton is not null)
            {
                _GridVisibilityToggleButton.IsChecked = value;
            }
        }
    }

    public bool AreRulersVisible
    {
        get
        {
            if (_RulersVisibilityToggleButton is not null)
            {
                _areRulersVisible = _RulersVisibilityToggleButton.IsChecked == true;
            }

            return _areRulersVisible;
        }
        set
        {
            _areRulersVisible = value;
            if (_RulersVisibilityToggleButton is not null)
            {
                _RulersVisibilityToggleButton.IsChecked = value;
            }
        }
    }

    /// <summary>
    /// Replaces the layout list and the active layout, then re-syncs the magnet selection and
    /// rebuilds the layout controls.
    /// </summary>
    public void SetLayouts(IEnumerable<SceneCanvasLayoutInfo> layouts, int activeLayoutId)
    {
        _layouts.Clear();
        foreach (SceneCanvasLayoutInfo layoutInfo in layouts)
        {
            // Null entries are skipped. Duplicate ids are kept, and id lookups then match the
            // first of them.
            if (layoutInfo is null)
            {
                continue;
            }

            // Stores new instances built from each entry's id and name rather than the caller's
            // objects.
            _layouts.Add(new SceneCanvasLayoutInfo(layoutInfo.Id, layoutInfo.Name));
        }

        if (_layouts.Count == 0)
        {
            // An empty or all-null input still yields one placeholder layout, so the combo boxes
            // always have an item and the active id is valid.
            _layouts.Add(new SceneCanvasLayoutInfo(0, "Layout 0"));
        }

        // Example: layouts with ids 3 and 5 and a requested active id of 9 give an active id of 3,
        // the first layout.
        _activeLayoutId = ResolveLayoutId(activeLayoutId);
        // Must run after the active id is set, because an emptied magnet selection falls back to
        // that id.
        SyncMagnetLayoutSelectionAfterLayoutsChanged();
        RefreshLayoutControls();
    }

    /// <summary>
    /// Host-side replacement of the snap scope. It does not raise `MagnetLayoutsChanged`; only the
    /// user's check-box changes do.
    /// </summary>
    public void SetMagnetLayoutSelection(bool activeLayoutOnly, IEnumerable<int> layoutIds)
    {
        _magnetActiveLayoutOnly = activeLayoutOnly;
        _magnetLayoutIds.Clear();

        if (layoutIds is not null)
        {
            foreach (int layoutId in layoutIds)
            {
                // Duplicates are dropped. Example: ids 2, 2, 7 with layouts 2 and 5 become 2, 7,
                // and the sync below then removes 7, leaving 2.
                if (!_magnetLayoutIds.Contains(layoutId))
                {
                    _magnetLayoutIds.Add(layoutId);
                }
            }
        }

        SyncMagnetLayoutSelectionAfterLayoutsChanged();
        RebuildMagnetLayoutOptions();
    }

    public void SetSelectionContext(SceneCanvasObject? selectedObject, int selectedCount)
    {
        int previousSelectedCount = _selectedCount;
        // A negative count is treated as zero.
        _selectedCount = Math.Max(0, selectedCount);
        // Both property groups are collapsed on every call, whatever object is passed.
        _ShapePropertiesGroup.Visibility = Visibility.Collapsed;
        _LinePropertiesGroup.Visibility = Visibility.Collapsed;

        // Re-enabling controls is only done when the count changes, which also rebuilds the layout
        // controls; repeating a call with the same count skips that work.
        if (previousSelectedCount != _selectedCount)
        {
            UpdateEditingControlsState();
        }
    }

    private void MagnetSplitButton_IsCheckedChanged(ToggleSplitButton sender, ToggleSplitButtonIsCheckedChangedEventArgs args) 
        => MagnetToggled?.Invoke(this, IsMagnetEnabled);

    private void ActiveLayoutComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Programmatic changes to `ItemsSource` and `SelectedItem` in `RefreshLayoutControls` can
        // fire this handler; without the guard they would raise `ActiveLayoutChanged` as if the
        // user had picked a layout.
        if (_isUpdatingLayoutControls)
        {
            return;
        }

        if (_ActiveLayoutComboBox.SelectedItem is not SceneCanvasLayoutInfo selectedLayout)
        {
            return;
        }

        // A user pick always raises `ActiveLayoutChanged`, even if the id matches the current one.
        SetActiveLayout(selectedLayout.Id, true);
    }

    private void ConfirmMoveSelectionButton_Click(object sender, RoutedEventArgs e)
    {
        // The target comes from the move-selection combo box, not from the active layout. With no
        // item chosen, nothing is raised and the flyout stays open.
        if (_MoveSelectionLayoutComboBox.SelectedItem is not SceneCanvasLayoutInfo targetLayout)
        {
            return;
        }

        MoveSelectionToLayoutRequested?.Invoke(this, targetLayout.Id);
        // The flyout is closed only after handlers have run.
        _MoveSelectionLayoutButton?.Flyout?.Hide();
    }

    private void AddLayoutButton_Click(object sender, RoutedEventArgs e) 
        => AddLayoutRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Rename, delete and reorder all act on the active layout id, not on the move-selection combo
    /// box.
    /// </summary>
    private void RenameLayoutButton_Click(object sender, RoutedEventArgs e) 
        => RenameLayoutRequested?.Invoke(this, _activeLayoutId);

    private void DeleteLayoutButton_Click(object sender, RoutedEventArgs e) 
        => DeleteLayoutRequested?.Invoke(this, _activeLayoutId);

    private void MoveLayoutUpButton_Click(object sender, RoutedEventArgs e) 
        => MoveLayoutUpRequested?.Invoke(this, _activeLayoutId);

    private void MoveLayoutDownButton_Click(object sender, RoutedEventArgs e) 
        => MoveLayoutDownRequested?.Invoke(this, _activeLayoutId);

    private void ZoomInButton_Click(object sender, RoutedEventArgs e) 
        => ZoomInRequested?.Invoke(this, EventArgs.Empty);

    private void ZoomOutButton_Click(object sender, RoutedEventArgs e) 
        => ZoomOutRequested?.Invoke(this, EventArgs.Empty);

    private void FitToObjectsButton_Click(object sender, RoutedEventArgs e) 
        => FitToObjectsRequested?.Invoke(this, EventArgs.Empty);

    private void ZoomToSelectionButton_Click(object sender, RoutedEventArgs e) 
        => ZoomToSelectionRequested?.Invoke(this, EventArgs.Empty);

    private void SetSelectionWidthButton_Click(object sender, RoutedEventArgs e) 
        => MatchSelectionWidthRequested?.Invoke(this, EventArgs.Empty);

    private void SetSelectionHeightButton_Click(object sender, RoutedEventArgs e) 
        => MatchSelectionHeightRequested?.Invoke(this, EventArgs.Empty);

    private void RotateSelectionLeftButton_Click(object sender, RoutedEventArgs e) 
        => RotateSelectionLeftRequested?.Invoke(this, EventArgs.Empty);

    private void RotateSelectionRightButton_Click(object sender, RoutedEventArgs e) 
        => RotateSelectionRightRequested?.Invoke(this, EventArgs.Empty);

    private void AlignButton_Click(object sender, RoutedEventArgs e)
    {
        // Align buttons share this handler, and the alignment comes from the button's `Tag`.
        if (sender is not FrameworkElement senderElement)
        {
            return;
        }

        // A `Tag` that does not name a `SelectionAlignment` value, matched case-insensitively,
        // raises nothing.
        if (!TryParseAlignment(senderElement.Tag, out SceneCanvas.SelectionAlignment alignment))
        {
            return;
        }

        AlignmentRequested?.Invoke(this, alignment);
    }

    private void LayoutButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement senderElement)
        {
            return;
        }

        // Works like `AlignButton_Click`, but parses the `Tag` as a `SelectionLayout`.
        if (!TryParseLayout(senderElement.Tag, out SceneCanvas.SelectionLayout layout))
        {
            return;
        }

        LayoutRequested?.Invoke(this, layout);
    }

    private void CutButton_Click(object sender, RoutedEventArgs e) 
        => CutRequested?.Invoke(this, EventArgs.Empty);

    private void CopyButton_Click(object sender, RoutedEventArgs e) 
        => CopyRequested?.Invoke(this, EventArgs.Empty);

    private void PasteButton_Click(object sender, RoutedEventArgs e) 
        => PasteRequested?.Invoke(this, EventArgs.Empty);

    private void DeleteButton_Click(object sender, RoutedEventArgs e) 
        => DeleteRequested?.Invoke(this, EventArgs.Empty);

    private void CloneButton_Click(object sender, RoutedEventArgs e) 
        => CloneRequested?.Invoke(this, EventArgs.Empty);

    private void UndoButton_Click(object sender, RoutedEventArgs e) 
        => UndoRequested?.Invoke(this, EventArgs.Empty);

    private void BringToFrontButton_Click(object sender, RoutedEventArgs e) 
        => BringToFrontRequested?.Invoke(this, EventArgs.Empty);

    private void AddVerticalGuideButton_Click(object sender, RoutedEventArgs e)
        => AddVerticalGuideRequested?.Invoke(this, EventArgs.Empty);

    private void AddHorizontalGuideButton_Click(object sender, RoutedEventArgs e)
        => AddHorizontalGuideRequested?.Invoke(this, EventArgs.Empty);

    private void SendToBackButton_Click(object sender, RoutedEventArgs e) 
        => SendToBackRequested?.Invoke(this, EventArgs.Empty);

    private void ApplyMoveDeltaButton_Click(object sender, RoutedEventArgs e)
    {
        // Nothing is raised while editors are being updated, or when either delta box holds a
        // non-finite value such as the NaN of an empty `NumberBox`.
        if (_isUpdatingSelectionEditors || !TryGetMoveDeltaValues(out (double X, double Y) values))
        {
            return;
        }

        // Both offsets have been rounded to two decimals by `TryGetMoveDeltaValues`.
        MoveSelectionRequested?.Invoke(this, new SceneCanvasMoveSelectionRequestedEventArgs(values.X, values.Y));
    }

    private void EditModeToggleButton_Changed(object sender, RoutedEventArgs e)
    {
        _isEditModeEnabled = _EditModeToggleButton?.IsChecked == true;
        // Controls are re-enabled or greyed before the event is raised, so handlers see the
        // toolbar in its new mode.
        UpdateEditingControlsState();
        EditModeChanged?.Invoke(this, _isEditModeEnabled);
    }

    private void RulerModeToggleButton_Changed(object sender, RoutedEventArgs e)
    {
        _isRulerModeEnabled = _RulerModeToggleButton?.IsChecked == true;
        // Ruler mode disables editing commands, so their state is refreshed before listeners are
        // notified.
        UpdateEditingControlsState();
        RulerModeChanged?.Invoke(this, _isRulerModeEnabled);
    }

    private void GridVisibilityToggleButton_Changed(object sender, RoutedEventArgs e)
    {
        _isGridVisible = _GridVisibilityToggleButton?.IsChecked == true;
        // Visibility toggles only report their new state; they change no enabled flags.
        GridVisibilityChanged?.Invoke(this, _isGridVisible);
    }

    private void RulersVisibilityToggleButton_Changed(object sender, RoutedEventArgs e)
    {
        _areRulersVisible = _RulersVisibilityToggleButton?.IsChecked == true;
        RulersVisibilityChanged?.Invoke(this, _areRulersVisible);
    }

    private void ShapeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        // Any one of the six shape boxes changing reports all six values together. If any box is
        // non-finite, nothing is reported.
        if (_isUpdatingSelectionEditors || !TryGetShapeValues(out (double X, double Y, double Z, double Width, double Height, double Rotation) values))
        {
            return;
        }

        ShapePropertiesChanged?.Invoke(this, new SceneCanvasShapePropertiesChangedEventArgs(values.X, values.Y, values.Z, values.Width, values.Height, values.Rotation));
    }

    private void LineNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        // Same all-or-nothing rule as the shape boxes, over the seven line values.
        if (_isUpdatingSelectionEditors || !TryGetLineValues(out (double StartX, double StartY, double StartZ, double EndX, double EndY, double EndZ, double Thickness) values))
        {
            return;
        }

        LinePropertiesChanged?.Invoke(this, new SceneCanvasLinePropertiesChangedEventArgs(values.StartX, values.StartY, values.StartZ, values.EndX, values.EndY, values.EndZ, values.Thickness));
    }

    /// <summary>
    /// Sets the active layout after resolving the id. `raiseEvent` marks a user-driven change.
    /// </summary>
    private void SetActiveLayout(int layoutId, bool raiseEvent)
    {
        int resolvedLayoutId = ResolveLayoutId(layoutId);
        // A programmatic set of the current id only refreshes the controls. A user-driven set goes
        // on and raises the event even when the id is unchanged.
        if (_activeLayoutId == resolvedLayoutId && !raiseEvent)
        {
            RefreshLayoutControls();
            return;
        }

        _activeLayoutId = resolvedLayoutId;
        RefreshLayoutControls();

        if (raiseEvent)
        {
            ActiveLayoutChanged?.Invoke(this, resolvedLayoutId);
        }
    }

    /// <summary>
    /// Returns the id if a layout has it, otherwise the first layout's id, and 0 only when the list
    /// is empty.
    /// </summary>
    private int ResolveLayoutId(int layoutId)
    {
        foreach (SceneCanvasLayoutInfo layout in _layouts)
        {
            if (layout.Id == layoutId)
            {
                return layout.Id;
            }
        }

        return _layouts.Count > 0 ? _layouts[0].Id : 0;
    }

    private void RefreshLayoutControls()
    {
        // Does nothing until every named layout control exists, which is why the constructor can
        // call it safely.
        if (_ActiveLayoutComboBox is null || _MoveSelectionLayoutComboBox is null || _AddLayoutButton is null || _RenameLayoutButton is null || _DeleteLayoutButton is null || _MoveLayoutUpButton is null || _MoveLayoutDownButton is null || _MoveSelectionLayoutButton is null || _ConfirmMoveSelectionButton is null)
        {
            return;
        }

        _isUpdatingLayoutControls = true;
        try
        {
            // `List<T>` raises no change notifications, so clearing `ItemsSource` first makes each
            // combo box re-read the current list.
            _ActiveLayoutComboBox.ItemsSource = null;
            _ActiveLayoutComboBox.ItemsSource = _layouts;

            _MoveSelectionLayoutComboBox.ItemsSource = null;
            _MoveSelectionLayoutComboBox.ItemsSource = _layouts;

            // Both combo boxes are pointed at the same layout instance held in `_layouts`, so
            // selection matches by reference.
            SceneCanvasLayoutInfo? activeLayout = FindLayoutById(_activeLayoutId) ?? (_layouts.Count > 0 ? _layouts[0] : null);
            _ActiveLayoutComboBox.SelectedItem = activeLayout;

            if (activeLayout is not null)
            {
                _MoveSelectionLayoutComboBox.SelectedItem = activeLayout;
            }
            else
            {
                _MoveSelectionLayoutComboBox.SelectedItem = null;
            }
        }
        finally
        {
            // The guard is cleared in `finally` so a failed refresh cannot leave combo-box
            // selection permanently ignored.
            _isUpdatingLayoutControls = false;
        }

        string activeLayoutName = GetActiveLayoutName();
        // Editing counts as active only with edit mode on and ruler mode off. The same rule is
        // repeated in the other enabling methods.
        bool isEditModeActive = _isEditModeEnabled && !_isRulerModeEnabled;
        bool hasLayouts = _layouts.Count > 0;
        bool hasMultipleLayouts = _layouts.Count > 1;
        bool hasSelection = _selectedCount > 0;
        bool canMoveSelection = isEditModeActive && hasSelection && hasLayouts;
        int activeLayoutIndex = GetActiveLayoutIndex();
        bool canMoveLayoutUp = isEditModeActive && activeLayoutIndex > 0;
        // A not-found active layout gives index -1, which disables both reorder buttons. Example:
        // three layouts with the active one at index 2 enable up and disable down.
        bool canMoveLayoutDown = isEditModeActive && activeLayoutIndex >= 0 && activeLayoutIndex < _layouts.Count - 1;

        _ActiveLayoutComboBox.IsEnabled = hasLayouts;
        _AddLayoutButton.IsEnabled = isEditModeActive;
        _RenameLayoutButton.IsEnabled = isEditModeActive && hasLayouts;
        // Delete needs at least two layouts, so the last layout cannot be removed from the
        // toolbar.
        _DeleteLayoutButton.IsEnabled = isEditModeActive && hasMultipleLayouts;
        _MoveLayoutUpButton.IsEnabled = canMoveLayoutUp;
        _MoveLayoutDownButton.IsEnabled = canMoveLayoutDown;
        _MoveSelectionLayoutButton.IsEnabled = canMoveSelection;
        _MoveSelectionLayoutComboBox.IsEnabled = canMoveSelection;
        _ConfirmMoveSelectionButton.IsEnabled = canMoveSelection;

        // An empty name comes from `GetActiveLayoutName` when the active id is not found.
        ToolTipService.SetToolTip(_ActiveLayoutComboBox, string.IsNullOrWhiteSpace(activeLayoutName)
            ? "Layouts"
            : $"Active layout: {activeLayoutName}");

        // Layout names and ids may have changed, so the magnet check boxes and every action button
        // are rebuilt too.
        RebuildMagnetLayoutOptions();
        RefreshActionControls();
    }

    private void MagnetActiveLayoutOnlyCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        // Skips the programmatic `IsChecked` write made inside `RebuildMagnetLayoutOptions`.
        if (_isUpdatingMagnetLayoutControls)
        {
            return;
        }

        // Switching scope keeps the per-layout ids; they just stop applying while active-only is
        // on.
        _magnetActiveLayoutOnly = _MagnetActiveLayoutOnlyCheckBox?.IsChecked == true;
        SyncMagnetLayoutSelectionAfterLayoutsChanged();
        RebuildMagnetLayoutOptions();
        RaiseMagnetLayoutsChanged();
    }

    private void MagnetLayoutCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingMagnetLayoutControls || sender is not CheckBox checkBox)
        {
            return;
        }

        // The `Tag` holds the boxed layout id that `RebuildMagnetLayoutOptions` assigned.
        if (checkBox.Tag is not int layoutId)
        {
            return;
        }

        if (checkBox.IsChecked == true)
        {
            if (!_magnetLayoutIds.Contains(layoutId))
            {
                _magnetLayoutIds.Add(layoutId);
            }
        }
        else
        {
            _magnetLayoutIds.Remove(layoutId);
        }

        // Unchecking the only checked layout empties the list. The sync then re-adds the active
        // layout id and the rebuild shows it checked again, so a scope with no layouts cannot be
        // chosen by hand.
        SyncMagnetLayoutSelectionAfterLayoutsChanged();
        RebuildMagnetLayoutOptions();
        RaiseMagnetLayoutsChanged();
    }

    private void SyncMagnetLayoutSelectionAfterLayoutsChanged()
    {
        // Walks backwards so `RemoveAt` does not shift entries that are still to be checked.
        for (int i = _magnetLayoutIds.Count - 1; i >= 0; i--)
        {
            if (FindLayoutById(_magnetLayoutIds[i]) is null)
            {
                _magnetLayoutIds.RemoveAt(i);
            }
        }

        // Falls back to the active layout whenever no valid id is left, provided layouts exist.
        if (_magnetLayoutIds.Count == 0 && _layouts.Count > 0)
        {
            _magnetLayoutIds.Add(_activeLayoutId);
        }
    }

    private void RebuildMagnetLayoutOptions()
    {
        // Does nothing until the magnet controls exist.
        if (_MagnetActiveLayoutOnlyCheckBox is null || _MagnetLayoutsPanel is null || _MagnetSplitButton is null)
        {
            return;
        }

        _isUpdatingMagnetLayoutControls = true;
        try
        {
            _MagnetActiveLayoutOnlyCheckBox.IsChecked = _magnetActiveLayoutOnly;
            // All layout check boxes are recreated on every rebuild, so their order and names
            // always follow `_layouts`.
            _MagnetLayoutsPanel.Children.Clear();

            foreach (SceneCanvasLayoutInfo layout in _layouts)
            {
                // `IsChecked` is set in the initializer, before the handlers are attached, so
                // creation itself raises no change events.
                CheckBox layoutCheckBox = new()
                {
                    Content = layout.Name,
                    Tag = layout.Id,
                    IsChecked = _magnetLayoutIds.Contains(layout.Id),
                };

                layoutCheckBox.Checked += MagnetLayoutCheckBox_Changed;
                layoutCheckBox.Unchecked += MagnetLayoutCheckBox_Changed;
                _MagnetLayoutsPanel.Children.Add(layoutCheckBox);
            }

            // In active-only mode the list is greyed to 0.55 opacity and made unclickable, but not
            // disabled, and the stored ids stay untouched.
            _MagnetLayoutsPanel.IsHitTestVisible = !_magnetActiveLayoutOnly;
            _MagnetLayoutsPanel.Opacity = _magnetActiveLayoutOnly ? 0.55 : 1d;
            ToolTipService.SetToolTip(_MagnetSplitButton, BuildMagnetLayoutScopeToolTip());
        }
        finally
        {
            _isUpdatingMagnetLayoutControls = false;
        }
    }

    /// <summary>
    /// Builds the split button's tooltip from the current scope.
    /// </summary>
    private string BuildMagnetLayoutScopeToolTip()
    {
        if (_magnetActiveLayoutOnly)
        {
            return "Toggle snap (Ctrl+M)\nScope: active layout";
        }

        if (_magnetLayoutIds.Count == 0)
        {
            return "Toggle snap (Ctrl+M)\nScope: no layouts";
        }

        // Names are listed in the order of `_magnetLayoutIds`, not the layout order. Example: ids
        // [2, 1] for layouts 1 "Base" and 2 "Walls" give "Scope: Walls, Base".
        List<string> selectedLayoutNames = [];
        foreach (int layoutId in _magnetLayoutIds)
        {
            SceneCanvasLayoutInfo? layout = FindLayoutById(layoutId);
            if (layout is not null)
            {
                selectedLayoutNames.Add(layout.Name);
            }
        }

        // The generic wording is used only when none of the ids matches a known layout.
        return selectedLayoutNames.Count > 0
            ? $"Toggle snap (Ctrl+M)\nScope: {string.Join(", ", selectedLayoutNames)}"
            : "Toggle snap (Ctrl+M)\nScope: selected layouts";
    }

    private void RaiseMagnetLayoutsChanged()
    {
        // Listeners receive a separate list, so later edits to `_magnetLayoutIds` do not change
        // ids they already hold.
        List<int> selectedIds = new(_magnetLayoutIds.Count);
        foreach (int layoutId in _magnetLayoutIds)
        {
            selectedIds.Add(layoutId);
        }

        MagnetLayoutsChanged?.Invoke(this, new SceneCanvasMagnetLayoutsChangedEventArgs(_magnetActiveLayoutOnly, selectedIds));
    }

    /// <summary>
    /// Returns the first layout with the id, or null. Callers use null to mean "the layout no
    /// longer exists".
    /// </summary>
    private SceneCanvasLayoutInfo? FindLayoutById(int layoutId)
    {
        foreach (SceneCanvasLayoutInfo layout in _layouts)
        {
            if (layout.Id == layoutId)
            {
                return layout;
            }
        }

        return null;
    }

    private string GetActiveLayoutName()
    {
        foreach (SceneCanvasLayoutInfo layout in _layouts)
        {
            if (layout.Id == _activeLayoutId)
            {
                return layout.Name;
            }
        }

        // An empty result makes the active-layout tooltip show "Layouts".
        return string.Empty;
    }

    private int GetActiveLayoutIndex()
    {
        for (int i = 0; i < _layouts.Count; i++)
        {
            if (_layouts[i].Id == _activeLayoutId)
            {
                return i;
            }
        }

        // -1 signals that no layout is active, and the reorder rules read it as "cannot move".
        return -1;
    }

    private bool TryGetShapeValues(out (double X, double Y, double Z, double Width, double Height, double Rotation) values)
    {
        values = default;
        // Every box must hold a finite value before any is returned; an empty `NumberBox` yields
        // NaN and blocks the whole set.
        if (!IsFinite(_ShapeXNumberBox.Value) || !IsFinite(_ShapeYNumberBox.Value) || !IsFinite(_ShapeZNumberBox.Value) ||
            !IsFinite(_ShapeWidthNumberBox.Value) || !IsFinite(_ShapeHeightNumberBox.Value) || !IsFinite(_ShapeRotationNumberBox.Value))
        {
            return false;
        }

        // Each value is rounded to two decimals, so listeners never see more precision than the
        // editors show.
        values = (
            RoundTo2(_ShapeXNumberBox.Value),
            RoundTo2(_ShapeYNumberBox.Value),
            RoundTo2(_ShapeZNumberBox.Value),
            RoundTo2(_ShapeWidthNumberBox.Value),
            RoundTo2(_ShapeHeightNumberBox.Value),
            RoundTo2(_ShapeRotationNumberBox.Value));

        return true;
    }

    private bool TryGetLineValues(out (double StartX, double StartY, double StartZ, double EndX, double EndY, double EndZ, double Thickness) values)
    {
        values = default;
        if (!IsFinite(_LineStartXNumberBox.Value) || !IsFinite(_LineStartYNumberBox.Value) || !IsFinite(_LineStartZNumberBox.Value) ||
            !IsFinite(_LineEndXNumberBox.Value) || !IsFinite(_LineEndYNumberBox.Value) || !IsFinite(_LineEndZNumberBox.Value) ||
            !IsFinite(_LineThicknessNumberBox.Value))
        {
            return false;
        }

        values = (
            RoundTo2(_LineStartXNumberBox.Value),
            RoundTo2(_LineStartYNumberBox.Value),
            RoundTo2(_LineStartZNumberBox.Value),
            RoundTo2(_LineEndXNumberBox.Value),
            RoundTo2(_LineEndYNumberBox.Value),
            RoundTo2(_LineEndZNumberBox.Value),
            RoundTo2(_LineThicknessNumberBox.Value));

        return true;
    }

    private static bool TryParseAlignment(object? value, out SceneCanvas.SelectionAlignment alignment)
    {
        // On failure the out value is `Left`, but callers ignore it because the method returns
        // false.
        alignment = SceneCanvas.SelectionAlignment.Left;
        // `Enum.TryParse` also accepts numeric strings, so a `Tag` such as "1" maps to the enum
        // member with that value.
        return value is not null && Enum.TryParse(value.ToString(), true, out alignment);
    }

    private static bool TryParseLayout(object? value, out SceneCanvas.SelectionLayout layout)
    {
        layout = SceneCanvas.SelectionLayout.PackLeftToRight;
        return value is not null && Enum.TryParse(value.ToString(), true, out layout);
    }

    private static bool IsFinite(double value)
        => !double.IsNaN(value) && !double.IsInfinity(value);

    private static void SetFieldValueIfChanged(ToolBarNumberField? field, double value)
    {
        // Ignores a missing field and non-finite values, so NaN or infinity is never written into
        // an editor.
        if (field is null || !double.IsFinite(value))
        {
            return;
        }

        // Differences under 0.00001 count as equal. Example: a field at 2.000001 and a value of
        // 2.000004 leave the field untouched.
        if (Math.Abs(field.Value - value) < 0.00001)
        {
            return;
        }

        field.Value = value;
    }

    private bool TryGetMoveDeltaValues(out (double X, double Y) values)
    {
        values = default;
        // The move boxes are null-checked here, unlike the shape and line boxes, because
        // `ApplyMoveDeltaButton_Click` reaches this path directly.
        if (_MoveDeltaXNumberBox is null || _MoveDeltaYNumberBox is null || !IsFinite(_MoveDeltaXNumberBox.Value) || !IsFinite(_MoveDeltaYNumberBox.Value))
        {
            return false;
        }

        values = (RoundTo2(_MoveDeltaXNumberBox.Value), RoundTo2(_MoveDeltaYNumberBox.Value));
        return true;
    }

    /// <summary>
    /// Midpoints round away from zero: 0.125 becomes 0.13 and -0.125 becomes -0.13, where the
    /// default banker's rounding would give 0.12.
    /// </summary>
    private static double RoundTo2(double value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    private void UpdateEditingControlsState()
    {
        bool isEditModeActive = _isEditModeEnabled && !_isRulerModeEnabled;
        bool hasSelection = _selectedCount > 0;
        bool hasMultipleSelection = _selectedCount > 1;

        // Edit, tools, view and layouts groups stay usable in every mode; their inner controls are
        // gated one by one further down.
        SetGroupEditableState(_EditGroup, true);
        SetGroupEditableState(_ToolsGroup, true);
        SetGroupEditableState(_ViewGroup, true);
        // Align and arrange need at least two selected objects; transform and move need at least
        // one.
        SetGroupEditableState(_AlignGroup, isEditModeActive && hasMultipleSelection);
        SetGroupEditableState(_ArrangeGroup, isEditModeActive && hasMultipleSelection);
        SetGroupEditableState(_TransformGroup, isEditModeActive && hasSelection);
        SetGroupEditableState(_MoveGroup, isEditModeActive && hasSelection);
        SetGroupEditableState(_LayoutsGroup, true);
        // Property groups follow edit mode only. Whether they are shown is decided by
        // `SetSelectionContext`.
        SetGroupEditableState(_ShapePropertiesGroup, isEditModeActive);
        SetGroupEditableState(_LinePropertiesGroup, isEditModeActive);
        // Layout controls depend on edit mode and selection too, so they are refreshed here. That
        // refresh also calls `RefreshActionControls`.
        RefreshLayoutControls();
        RefreshActionControls();
    }

    private void RefreshActionControls()
    {
        bool isEditModeActive = _isEditModeEnabled && !_isRulerModeEnabled;
        bool hasSelection = _selectedCount > 0;
        bool hasMultipleSelection = _selectedCount > 1;

        SetControlEnabled(_EditCutButton, isEditModeActive && hasSelection);
        // Copy and zoom-to-selection need only a selection and stay available outside edit mode.
        SetControlEnabled(_EditCopyButton, hasSelection);
        SetControlEnabled(_EditPasteButton, isEditModeActive);
        SetControlEnabled(_EditDeleteButton, isEditModeActive && hasSelection);
        SetControlEnabled(_EditCloneButton, isEditModeActive && hasSelection);
        SetControlEnabled(_EditUndoButton, isEditModeActive);
        SetControlEnabled(_ZoomInButton, true);
        SetControlEnabled(_ZoomOutButton, true);
        SetControlEnabled(_FitToObjectsButton, true);
        SetControlEnabled(_ZoomToSelectionButton, hasSelection);
        SetControlEnabled(_GridVisibilityToggleButton, true);
        SetControlEnabled(_RulersVisibilityToggleButton, true);
        SetControlEnabled(_BringToFrontButton, isEditModeActive && hasSelection);
        SetControlEnabled(_SendToBackButton, isEditModeActive && hasSelection);
        SetControlEnabled(_AddVerticalGuideButton, isEditModeActive);
        SetControlEnabled(_AddHorizontalGuideButton, isEditModeActive);
        SetControlEnabled(_MagnetSplitButton, true);
        // Matching width or height needs at least two selected objects.
        SetControlEnabled(_MatchSelectionWidthButton, isEditModeActive && hasMultipleSelection);
        SetControlEnabled(_MatchSelectionHeightButton, isEditModeActive && hasMultipleSelection);
        SetControlEnabled(_RotateSelectionLeftButton, isEditModeActive && hasSelection);
        SetControlEnabled(_RotateSelectionRightButton, isEditModeActive && hasSelection);
        SetControlEnabled(_ApplyMoveDeltaButton, isEditModeActive && hasSelection);
        // The delta boxes are gated by hit testing and opacity rather than `IsEnabled`, unlike the
        // apply button.
        SetElementEnabled(_MoveDeltaXNumberBox, isEditModeActive && hasSelection);
        SetElementEnabled(_MoveDeltaYNumberBox, isEditModeActive && hasSelection);
    }

    private static void SetGroupEditableState(FrameworkElement? element, bool isEnabled)
    {
        if (element is null)
        {
            return;
        }

        // Greys the whole group with hit testing and 0.55 opacity instead of `IsEnabled`, so child
        // controls keep their own `IsEnabled` values from `RefreshActionControls`.
        element.IsHitTestVisible = isEnabled;
        element.Opacity = isEnabled ? 1d : 0.55d;
    }

    private static void SetControlEnabled(Control? control, bool isEnabled)
    {
        if (control is null)
        {
            return;
        }

        // Null controls are skipped, so missing template parts do not break refreshes.
        control.IsEnabled = isEnabled;
    }

    private static void SetElementEnabled(FrameworkElement? element, bool isEnabled)
    {
        if (element is null)
        {
            return;
        }

        // Same greying as `SetGroupEditableState`, used here for single elements.
        element.IsHitTestVisible = isEnabled;
        element.Opacity = isEnabled ? 1d : 0.55d;
    }
}

/*
 * Displays the details of one ServiceRecord in named property controls and tracks an
 * unsaved-changes flag for a host through IView. A record loaded by Load(ServiceRecord) is kept so
 * Reload can repaint it. Load(string) shows only the key in the name field and drops any kept
 * record. Every load, clear or save ends in MarkSaved, so the host always sees HasChanges false
 * afterwards and gets StateChanged.
 */
using Microsoft.UI.Xaml.Controls;

using Velrero.Data.Records;

using System;
using System.Globalization;

namespace Velrero.Client.Views;

public sealed partial class ServiceDetailsView : UserControl, IView
{
    private ServiceRecord? _currentService;
    private bool _hasChanges;

    public event EventHandler? StateChanged;

    public ServiceDetailsView()
    {
        // The named property controls exist only after InitializeComponent, so clearing them must
        // come second.
        this.InitializeComponent();
        ClearValues();
    }

    public bool HasChanges => _hasChanges;

    public bool CanSave => CanEdit && HasChanges;

    /// <summary>
    /// Editing is never allowed, so CanSave is always false whatever HasChanges says.
    /// </summary>
    public bool CanEdit => false;

    public void Clear()
    {
        _currentService = null;
        ClearValues();
        MarkSaved();
    }

    public void Reload()
    {
        // After Load(string) no record is kept, so Reload clears the view, including the key shown
        // in the name field.
        if (_currentService is null)
        {
            Clear();
            return;
        }

        Load(_currentService);
    }

    public void Load(string key)
    {
        // Dropping the kept record makes a later Reload clear rather than repaint an earlier
        // service.
        _currentService = null;
        ClearValues();
        NameProperty.Value = key;
        MarkSaved();
    }

    public void Load(ServiceRecord service)
    {
        ArgumentNullException.ThrowIfNull(service);

        _currentService = service;
        LoadValues(service);
        MarkSaved();
    }

    /// <summary>
    /// Nothing is written anywhere; Save only resets the change flag and notifies.
    /// </summary>
    public void Save()
    {
        MarkSaved();
    }

    public void MarkChanged()
    {
        _hasChanges = true;
        // StateChanged is raised on every call, even when the flag already held this value.
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    public void MarkSaved()
    {
        _hasChanges = false;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private void LoadValues(ServiceRecord service)
    {
        DisplayNameProperty.Value = Text(service.DisplayName);
        NameProperty.Value = service.Name;
        CaptionProperty.Value = Text(service.Caption);
        DescriptionProperty.Value = Text(service.Description);
        StatusProperty.Value = Text(service.Status);
        StateProperty.Value = Text(service.State);
        StartedProperty.Value = service.Started;
        ProcessIdProperty.Value = Text(service.ProcessId);
        ExitCodeProperty.Value = Text(service.ExitCode);
        ServiceExitCodeProperty.Value = Text(service.ServiceSpecificExitCode);
        StartModeProperty.Value = Text(service.StartMode);
        StartNameProperty.Value = Text(service.StartName);
        ErrorControlProperty.Value = Text(service.ErrorControl);
        DelayedAutoStartProperty.Value = service.DelayedAutoStart;
        AcceptPauseProperty.Value = service.AcceptPause;
        AcceptStopProperty.Value = service.AcceptStop;
        PathNameProperty.Value = Text(service.PathName);
    }

    private void ClearValues()
    {
        DisplayNameProperty.Value = string.Empty;
        NameProperty.Value = string.Empty;
        CaptionProperty.Value = string.Empty;
        DescriptionProperty.Value = string.Empty;
        StatusProperty.Value = string.Empty;
        StateProperty.Value = string.Empty;
        // These controls carry a nullable Value and a separate Text, and both are reset so no text
        // from the previous record stays visible.
        StartedProperty.Value = null;
        StartedProperty.Text = string.Empty;
        ProcessIdProperty.Value = string.Empty;
        ExitCodeProperty.Value = string.Empty;
        ServiceExitCodeProperty.Value = string.Empty;
        StartModeProperty.Value = string.Empty;
        StartNameProperty.Value = string.Empty;
        ErrorControlProperty.Value = string.Empty;
        DelayedAutoStartProperty.Value = null;
        DelayedAutoStartProperty.Text = string.Empty;
        AcceptPauseProperty.Value = null;
        AcceptPauseProperty.Text = string.Empty;
        AcceptStopProperty.Value = null;
        AcceptStopProperty.Text = string.Empty;
        PathNameProperty.Value = string.Empty;
    }

    private static string ToYesNo(bool? value) => value switch
    {
        null => string.Empty,
        true => "Yes",
        false => "No",
    };

    private static string Text(object? value)
    {
        // The ?? fallback keeps the result non-null, so fields never receive null; values are
        // formatted by the user's current culture.
        return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
    }
}

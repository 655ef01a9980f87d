/*
 * A labelled NumberBox for tool bars. It creates one compact NumberBox, makes it the control's
 * content and forwards its ValueChanged event. Label, SmallChange and Value pass straight through
 * to that box, so the box holds all the state.
 */
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace Velrero.Client.Controls;

/// <summary>
/// A compact labelled NumberBox for tool bars and property panels.
/// </summary>
public sealed partial class ToolBarNumberField : UserControl
{
    private readonly NumberBox _numberBox = new()
    {
        SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
        MinWidth = 96
    };

    public ToolBarNumberField()
    {
        Content = _numberBox;
        // The NumberBox, not this control, is passed on as the sender.
        _numberBox.ValueChanged += (sender, args) => ValueChanged?.Invoke(sender, args);
    }

    public event TypedEventHandler<NumberBox, NumberBoxValueChangedEventArgs>? ValueChanged;

    public string Label
    {
        // Returns an empty string when the header is null or is not a string.
        get => _numberBox.Header as string ?? string.Empty;
        set => _numberBox.Header = value;
    }

    public double SmallChange
    {
        get => _numberBox.SmallChange;
        set => _numberBox.SmallChange = value;
    }

    public double Value
    {
        get => _numberBox.Value;
        set => _numberBox.Value = value;
    }
}

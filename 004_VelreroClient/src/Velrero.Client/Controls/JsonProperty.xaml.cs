/*
 * A labelled JSON value, backed by four dependency properties. Value keeps the text exactly as it
 * was set. Its change callback writes a formatted copy into EditorTextBox. Format re-indents text
 * that parses as JSON and passes any other text through unchanged.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;

namespace Velrero.Client.Controls;

/// <summary>
/// A labelled JSON value, shown indented; text that is not JSON is shown as it is.
/// </summary>
public sealed partial class JsonProperty : UserControl
{
    private static readonly JsonSerializerOptions IndentedOptions = new() { WriteIndented = true };

    public JsonProperty()
    {
        InitializeComponent();
    }

    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public double EditorHeight
    {
        get => (double)GetValue(EditorHeightProperty);
        set => SetValue(EditorHeightProperty, value);
    }

    /// <summary>
    /// Registration defaults: an empty header, read-only, and an editor 160 units high.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(string), typeof(JsonProperty), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(string), typeof(JsonProperty), new PropertyMetadata(string.Empty, OnValueChanged));

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(JsonProperty), new PropertyMetadata(true));

    public static readonly DependencyProperty EditorHeightProperty =
        DependencyProperty.Register(nameof(EditorHeight), typeof(double), typeof(JsonProperty), new PropertyMetadata(160d));

    /// <summary>
    /// Runs only when Value actually changes, so the editor is filled only once Value is set to
    /// something other than its empty default.
    /// </summary>
    private static void OnValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        if (dependencyObject is JsonProperty control)
        {
            control.EditorTextBox.Text = Format(args.NewValue as string);
        }
    }

    /// <summary>
    /// The input {"a":1} parses and comes back as three lines, with "a": 1 indented between the
    /// braces. Blank or whitespace-only input gives an empty string.
    /// </summary>
    private static string Format(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return string.Empty;
        }

        try
        {
            using var document = JsonDocument.Parse(json);
            return JsonSerializer.Serialize(document.RootElement, IndentedOptions);
        }
        catch (JsonException)
        {
            // Text that is not JSON, such as a plain message, is shown unchanged rather than
            // raising an error.
            return json;
        }
    }
}

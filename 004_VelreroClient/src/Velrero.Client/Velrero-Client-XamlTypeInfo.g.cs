#pragma warning disable 1591

namespace Velrero.Client.Velrero_Client_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void set_169_DataGridViewPanel_LoadingRing(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.DataGridView.DataGridViewPanel)instance).LoadingRing = (bool)Value;
        }

        private object get_170_DataGridViewPanel_RefreshOnLoaded(object instance)
        {
            return ((global::Velrero.Client.Controls.DataGridView.DataGridViewPanel)instance).RefreshOnLoaded;
        }
        private void set_170_DataGridViewPanel_RefreshOnLoaded(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.DataGridView.DataGridViewPanel)instance).RefreshOnLoaded = (bool)Value;
        }

        private object get_171_DataGridViewPanel_RefreshButtonEnabled(object instance)
        {
            return ((global::Velrero.Client.Controls.DataGridView.DataGridViewPanel)instance).RefreshButtonEnabled;
        }
        private void set_171_DataGridViewPanel_RefreshButtonEnabled(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.DataGridView.DataGridViewPanel)instance).RefreshButtonEnabled = (bool)Value;
        }

        private object get_172_Thickness_Left(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Left;
        }
        private void set_172_Thickness_Left(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness instanceAsNullable = (global::Microsoft.UI.Xaml.Thickness)instance;
            instanceAsNullable.Left = (double)Value;

        }

        private object get_173_Thickness_Top(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Top;
        }
        private void set_173_Thickness_Top(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness instanceAsNullable = (global::Microsoft.UI.Xaml.Thickness)instance;
            instanceAsNullable.Top = (double)Value;

        }

        private object get_174_Thickness_Right(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Right;
        }
        private void set_174_Thickness_Right(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness instanceAsNullable = (global::Microsoft.UI.Xaml.Thickness)instance;
            instanceAsNullable.Right = (double)Value;

        }

        private object get_175_Thickness_Bottom(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Bottom;
        }
        private void set_175_Thickness_Bottom(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness instanceAsNullable = (global::Microsoft.UI.Xaml.Thickness)instance;
            instanceAsNullable.Bottom = (double)Value;

        }

        private object get_176_WrapPanel_HorizontalSpacing(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).HorizontalSpacing;
        }
        private void set_176_WrapPanel_HorizontalSpacing(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).HorizontalSpacing = (double)Value;
        }

        private object get_177_WrapPanel_VerticalSpacing(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).VerticalSpacing;
        }
        private void set_177_WrapPanel_VerticalSpacing(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).VerticalSpacing = (double)Value;
        }

        private object get_178_WrapPanel_Padding(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).Padding;
        }
        private void set_178_WrapPanel_Padding(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).Padding = (global::Microsoft.UI.Xaml.Thickness)Value;
        }

        private object get_179_WrapPanel_Orientation(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).Orientation;
        }
        private void set_179_WrapPanel_Orientation(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }

        private object get_180_WrapPanel_StretchChild(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).StretchChild;
        }
        private void set_180_WrapPanel_StretchChild(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.WrapPanel)instance).StretchChild = (global::CommunityToolkit.WinUI.Controls.StretchChild)Value;
        }

        private object get_181_SqlFilterBuilder_MaxSegmentCount(object instance)
        {
            return ((global::Velrero.Client.Controls.Filters.SqlFilterBuilder)instance).MaxSegmentCount;
        }
        private void set_181_SqlFilterBuilder_MaxSegmentCount(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.Filters.SqlFilterBuilder)instance).MaxSegmentCount = (int)Value;
        }

        private object get_182_SqlFilterBuilder_AutoApplyDefaultFilters(object instance)
        {
            return ((global::Velrero.Client.Controls.Filters.SqlFilterBuilder)instance).AutoApplyDefaultFilters;
        }
        private void set_182_SqlFilterBuilder_AutoApplyDefaultFilters(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.Filters.SqlFilterBuilder)instance).AutoApplyDefaultFilters = (bool)Value;
        }

        private object get_183_HeaderProperty_Text(object instance)
        {
            return ((global::Velrero.Client.Controls.HeaderProperty)instance).Text;
        }
        private void set_183_HeaderProperty_Text(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.HeaderProperty)instance).Text = (string)Value;
        }

        private object get_184_JsonProperty_Header(object instance)
        {
            return ((global::Velrero.Client.Controls.JsonProperty)instance).Header;
        }
        private void set_184_JsonProperty_Header(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.JsonProperty)instance).Header = (string)Value;
        }

        private object get_185_JsonProperty_Value(object instance)
        {
            return ((global::Velrero.Client.Controls.JsonProperty)instance).Value;
        }
        private void set_185_JsonProperty_Value(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.JsonProperty)instance).Value = (string)Value;
        }

        private object get_186_JsonProperty_IsReadOnly(object instance)
        {
            return ((global::Velrero.Client.Controls.JsonProperty)instance).IsReadOnly;
        }
        private void set_186_JsonProperty_IsReadOnly(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.JsonProperty)instance).IsReadOnly = (bool)Value;
        }

        private object get_187_JsonProperty_EditorHeight(object instance)
        {
            return ((global::Velrero.Client.Controls.JsonProperty)instance).EditorHeight;
        }
        private void set_187_JsonProperty_EditorHeight(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.JsonProperty)instance).EditorHeight = (double)Value;
        }

        private object get_188_JsonProperty_TextWrapping(object instance)
        {
            return ((global::Velrero.Client.Controls.JsonProperty)instance).TextWrapping;
        }
        private void set_188_JsonProperty_TextWrapping(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.JsonProperty)instance).TextWrapping = (global::Microsoft.UI.Xaml.TextWrapping)Value;
        }

        private object get_189_JsonProperty_HorizontalScrollBarVisibility(object instance)
        {
            return ((global::Velrero.Client.Controls.JsonProperty)instance).HorizontalScrollBarVisibility;
        }
        private void set_189_JsonProperty_HorizontalScrollBarVisibility(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.JsonProperty)instance).HorizontalScrollBarVisibility = (global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility)Value;
        }

        private object get_190_JsonProperty_VerticalScrollBarVisibility(object instance)
        {
            return ((global::Velrero.Client.Controls.JsonProperty)instance).VerticalScrollBarVisibility;
        }
        private void set_190_JsonProperty_VerticalScrollBarVisibility(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.JsonProperty)instance).VerticalScrollBarVisibility = (global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility)Value;
        }

        private object get_191_JsonProperty_HeaderWidth(object instance)
        {
            return ((global::Velrero.Client.Controls.JsonProperty)instance).HeaderWidth;
        }
        private void set_191_JsonProperty_HeaderWidth(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.JsonProperty)instance).HeaderWidth = (global::Microsoft.UI.Xaml.GridLength)Value;
        }

        private object get_192_LinkProperty_Header(object instance)
        {
            return ((global::Velrero.Client.Controls.LinkProperty)instance).Header;
        }
        private void set_192_LinkProperty_Header(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.LinkProperty)instance).Header = (string)Value;
        }

        private object get_193_LinkProperty_Value(object instance)
        {
            return ((global::Velrero.Client.Controls.LinkProperty)instance).Value;
        }
        private void set_193_LinkProperty_Value(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.LinkProperty)instance).Value = (string)Value;
        }

        private object get_194_LinkProperty_NavigateUri(object instance)
        {
            return ((global::Velrero.Client.Controls.LinkProperty)instance).NavigateUri;
        }
        private void set_194_LinkProperty_NavigateUri(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.LinkProperty)instance).NavigateUri = (global::System.Uri)Value;
        }

        private object get_195_LinkProperty_HeaderWidth(object instance)
        {
            return ((global::Velrero.Client.Controls.LinkProperty)instance).HeaderWidth;
        }
        private void set_195_LinkProperty_HeaderWidth(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.LinkProperty)instance).HeaderWidth = (global::Microsoft.UI.Xaml.GridLength)Value;
        }

        private object get_196_MultiLineSuggestTextBox_IsSuggestionOpen(object instance)
        {
            return ((global::Velrero.Client.Controls.MultiLineSuggestTextBox)instance).IsSuggestionOpen;
        }

        private object get_197_MultiLineSuggestTextBox_Text(object instance)
        {
            return ((global::Velrero.Client.Controls.MultiLineSuggestTextBox)instance).Text;
        }
        private void set_197_MultiLineSuggestTextBox_Text(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.MultiLineSuggestTextBox)instance).Text = (string)Value;
        }

        private object get_198_MultiLineSuggestTextBox_PlaceholderText(object instance)
        {
            return ((global::Velrero.Client.Controls.MultiLineSuggestTextBox)instance).PlaceholderText;
        }
        private void set_198_MultiLineSuggestTextBox_PlaceholderText(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.MultiLineSuggestTextBox)instance).PlaceholderText = (string)Value;
        }

        private object get_199_NumberBox_Value(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value;
        }
        private void set_199_NumberBox_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value = (double)Value;
        }

        private object get_200_NumberBox_PlaceholderText(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText;
        }
        private void set_200_NumberBox_PlaceholderText(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText = (string)Value;
        }

        private object get_201_NumberBox_Minimum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum;
        }
        private void set_201_NumberBox_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum = (double)Value;
        }

        private object get_202_NumberBox_Maximum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum;
        }
        private void set_202_NumberBox_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum = (double)Value;
        }

        private object get_203_NumberBox_SmallChange(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange;
        }
        private void set_203_NumberBox_SmallChange(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange = (double)Value;
        }

        private object get_204_NumberBox_SpinButtonPlacementMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode;
        }
        private void set_204_NumberBox_SpinButtonPlacementMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode)Value;
        }

        private object get_205_NumberBox_AcceptsExpression(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression;
        }
        private void set_205_NumberBox_AcceptsExpression(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression = (bool)Value;
        }

        private object get_206_NumberBox_Description(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description;
        }
        private void set_206_NumberBox_Description(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description = (object)Value;
        }

        private object get_207_NumberBox_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header;
        }
        private void set_207_NumberBox_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header = (object)Value;
        }

        private object get_208_NumberBox_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate;
        }
        private void set_208_NumberBox_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }

        private object get_209_NumberBox_IsWrapEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled;
        }
        private void set_209_NumberBox_IsWrapEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled = (bool)Value;
        }

        private object get_210_NumberBox_LargeChange(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange;
        }
        private void set_210_NumberBox_LargeChange(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange = (double)Value;
        }

        private object get_211_NumberBox_NumberFormatter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter;
        }
        private void set_211_NumberBox_NumberFormatter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter = (global::Windows.Globalization.NumberFormatting.INumberFormatter2)Value;
        }

        private object get_212_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus;
        }
        private void set_212_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus = (bool)Value;
        }

        private object get_213_NumberBox_SelectionFlyout(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout;
        }
        private void set_213_NumberBox_SelectionFlyout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout = (global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)Value;
        }

        private object get_214_NumberBox_SelectionHighlightColor(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor;
        }
        private void set_214_NumberBox_SelectionHighlightColor(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor = (global::Microsoft.UI.Xaml.Media.SolidColorBrush)Value;
        }

        private object get_215_NumberBox_Text(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text;
        }
        private void set_215_NumberBox_Text(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text = (string)Value;
        }

        private object get_216_NumberBox_TextReadingOrder(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder;
        }
        private void set_216_NumberBox_TextReadingOrder(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder = (global::Microsoft.UI.Xaml.TextReadingOrder)Value;
        }

        private object get_217_NumberBox_ValidationMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode;
        }
        private void set_217_NumberBox_ValidationMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode)Value;
        }

        private object get_218_NumberProperty_Header(object instance)
        {
            return ((global::Velrero.Client.Controls.NumberProperty)instance).Header;
        }
        private void set_218_NumberProperty_Header(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.NumberProperty)instance).Header = (string)Value;
        }

        private object get_219_NumberProperty_Value(object instance)
        {
            return ((global::Velrero.Client.Controls.NumberProperty)instance).Value;
        }
        private void set_219_NumberProperty_Value(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.NumberProperty)instance).Value = (double)Value;
        }

        private object get_220_NumberProperty_PlaceholderText(object instance)
        {
            return ((global::Velrero.Client.Controls.NumberProperty)instance).PlaceholderText;
        }
        private void set_220_NumberProperty_PlaceholderText(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.NumberProperty)instance).PlaceholderText = (string)Value;
        }

        private object get_221_NumberProperty_Minimum(object instance)
        {
            return ((global::Velrero.Client.Controls.NumberProperty)instance).Minimum;
        }
        private void set_221_NumberProperty_Minimum(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.NumberProperty)instance).Minimum = (double)Value;
        }

        private object get_222_NumberProperty_Maximum(object instance)
        {
            return ((global::Velrero.Client.Controls.NumberProperty)instance).Maximum;
        }
        private void set_222_NumberProperty_Maximum(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.NumberProperty)instance).Maximum = (double)Value;
        }

        private object get_223_NumberProperty_SmallChange(object instance)
        {
            return ((global::Velrero.Client.Controls.NumberProperty)instance).SmallChange;
        }
        private void set_223_NumberProperty_SmallChange(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.NumberProperty)instance).SmallChange = (double)Value;
        }

        private object get_224_NumberProperty_HeaderWidth(object instance)
        {
            return ((global::Velrero.Client.Controls.NumberProperty)instance).HeaderWidth;
        }
        private void set_224_NumberProperty_HeaderWidth(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.NumberProperty)instance).HeaderWidth = (global::Microsoft.UI.Xaml.GridLength)Value;
        }

        private object get_225_PropertyBox_Title(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBox)instance).Title;
        }
        private void set_225_PropertyBox_Title(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBox)instance).Title = (string)Value;
        }

        private object get_226_PropertyBox_Description(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBox)instance).Description;
        }
        private void set_226_PropertyBox_Description(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBox)instance).Description = (string)Value;
        }

        private object get_227_PropertyBox_Icon(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBox)instance).Icon;
        }
        private void set_227_PropertyBox_Icon(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBox)instance).Icon = (global::Microsoft.UI.Xaml.UIElement)Value;
        }

        private object get_228_PropertyBoxContentExpander_Title(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Title;
        }
        private void set_228_PropertyBoxContentExpander_Title(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Title = (string)Value;
        }

        private object get_229_PropertyBoxContentExpander_Description(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Description;
        }
        private void set_229_PropertyBoxContentExpander_Description(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Description = (string)Value;
        }

        private object get_230_PropertyBoxContentExpander_Icon(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Icon;
        }
        private void set_230_PropertyBoxContentExpander_Icon(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Icon = (global::Microsoft.UI.Xaml.UIElement)Value;
        }

        private object get_231_PropertyBoxContentExpander_Footer(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Footer;
        }
        private void set_231_PropertyBoxContentExpander_Footer(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Footer = (global::Microsoft.UI.Xaml.UIElement)Value;
        }

        private object get_232_PropertyBoxContentExpander_Body(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Body;
        }
        private void set_232_PropertyBoxContentExpander_Body(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).Body = (global::Microsoft.UI.Xaml.UIElement)Value;
        }

        private object get_233_PropertyBoxContentExpander_BodyVerticalAlignment(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).BodyVerticalAlignment;
        }
        private void set_233_PropertyBoxContentExpander_BodyVerticalAlignment(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).BodyVerticalAlignment = (global::Microsoft.UI.Xaml.VerticalAlignment)Value;
        }

        private object get_234_PropertyBoxContentExpander_BodyHorizontalAlignment(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).BodyHorizontalAlignment;
        }
        private void set_234_PropertyBoxContentExpander_BodyHorizontalAlignment(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxContentExpander)instance).BodyHorizontalAlignment = (global::Microsoft.UI.Xaml.HorizontalAlignment)Value;
        }

        private object get_235_Expander_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header;
        }
        private void set_235_Expander_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header = (object)Value;
        }

        private object get_236_Expander_ExpandDirection(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection;
        }
        private void set_236_Expander_ExpandDirection(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection = (global::Microsoft.UI.Xaml.Controls.ExpandDirection)Value;
        }

        private object get_237_Expander_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate;
        }
        private void set_237_Expander_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }

        private object get_238_Expander_HeaderTemplateSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector;
        }
        private void set_238_Expander_HeaderTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }

        private object get_239_Expander_IsExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded;
        }
        private void set_239_Expander_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded = (bool)Value;
        }

        private object get_240_Expander_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).TemplateSettings;
        }

        private object get_241_PropertyBoxItemsExpander_Title(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxItemsExpander)instance).Title;
        }
        private void set_241_PropertyBoxItemsExpander_Title(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxItemsExpander)instance).Title = (string)Value;
        }

        private object get_242_PropertyBoxItemsExpander_Description(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxItemsExpander)instance).Description;
        }
        private void set_242_PropertyBoxItemsExpander_Description(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxItemsExpander)instance).Description = (string)Value;
        }

        private object get_243_PropertyBoxItemsExpander_Icon(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxItemsExpander)instance).Icon;
        }
        private void set_243_PropertyBoxItemsExpander_Icon(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxItemsExpander)instance).Icon = (global::Microsoft.UI.Xaml.UIElement)Value;
        }

        private object get_244_PropertyBoxItemsExpander_Footer(object instance)
        {
            return ((global::Velrero.Client.Controls.PropertyBoxItemsExpander)instance).Footer;
        }
        private void set_244_PropertyBoxItemsExpander_Footer(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.PropertyBoxItemsExpander)instance).Footer = (global::Microsoft.UI.Xaml.UIElement)Value;
        }

        private object get_245_SceneCanvas_SelectedObject(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).SelectedObject;
        }

        private object get_246_SceneCanvas_Objects(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).Objects;
        }

        private object get_247_SceneCanvas_SelectedObjects(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).SelectedObjects;
        }

        private object get_248_SceneCanvas_ZoomPixelsPerMeter(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).ZoomPixelsPerMeter;
        }

        private object get_249_SceneCanvas_PrecisionMeters(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).PrecisionMeters;
        }
        private void set_249_SceneCanvas_PrecisionMeters(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).PrecisionMeters = (double)Value;
        }

        private object get_250_SceneCanvas_ActiveLayer(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).ActiveLayer;
        }
        private void set_250_SceneCanvas_ActiveLayer(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).ActiveLayer = (int)Value;
        }

        private object get_251_SceneCanvas_ActiveLayoutId(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).ActiveLayoutId;
        }
        private void set_251_SceneCanvas_ActiveLayoutId(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).ActiveLayoutId = (int)Value;
        }

        private object get_252_SceneCanvas_MagnetEnabled(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).MagnetEnabled;
        }
        private void set_252_SceneCanvas_MagnetEnabled(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).MagnetEnabled = (bool)Value;
        }

        private object get_253_SceneCanvas_MagnetDistancePixels(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).MagnetDistancePixels;
        }
        private void set_253_SceneCanvas_MagnetDistancePixels(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).MagnetDistancePixels = (float)Value;
        }

        private object get_254_SceneCanvas_RequireSelectionBeforeMove(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).RequireSelectionBeforeMove;
        }
        private void set_254_SceneCanvas_RequireSelectionBeforeMove(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).RequireSelectionBeforeMove = (bool)Value;
        }

        private object get_255_SceneCanvas_IsEditingEnabled(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).IsEditingEnabled;
        }
        private void set_255_SceneCanvas_IsEditingEnabled(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).IsEditingEnabled = (bool)Value;
        }

        private object get_256_SceneCanvas_IsRulerModeEnabled(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).IsRulerModeEnabled;
        }
        private void set_256_SceneCanvas_IsRulerModeEnabled(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).IsRulerModeEnabled = (bool)Value;
        }
    }
}

#pragma warning restore 1591

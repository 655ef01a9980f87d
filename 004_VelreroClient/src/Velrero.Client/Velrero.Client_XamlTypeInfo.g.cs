#pragma warning disable 1591

namespace Velrero.Client.Velrero_Client_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private object get_257_SceneCanvas_IsGridVisible(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).IsGridVisible;
        }
        private void set_257_SceneCanvas_IsGridVisible(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).IsGridVisible = (global::System.Boolean)Value;
        }
        private object get_258_SceneCanvas_AreRulersVisible(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).AreRulersVisible;
        }
        private void set_258_SceneCanvas_AreRulersVisible(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).AreRulersVisible = (global::System.Boolean)Value;
        }
        private object get_259_SceneCanvas_VisibleWorldBoundsMeters(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvas)instance).VisibleWorldBoundsMeters;
        }
        private object get_260_ToolBar_Children(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBar)instance).Children;
        }
        private object get_261_ToolBar_ChromePadding(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBar)instance).ChromePadding;
        }
        private void set_261_ToolBar_ChromePadding(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBar)instance).ChromePadding = (global::Microsoft.UI.Xaml.Thickness)Value;
        }
        private object get_262_ToolBar_ChromeCornerRadius(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBar)instance).ChromeCornerRadius;
        }
        private void set_262_ToolBar_ChromeCornerRadius(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBar)instance).ChromeCornerRadius = (global::Microsoft.UI.Xaml.CornerRadius)Value;
        }
        private object get_263_ToolBar_ChromeBorderThickness(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBar)instance).ChromeBorderThickness;
        }
        private void set_263_ToolBar_ChromeBorderThickness(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBar)instance).ChromeBorderThickness = (global::Microsoft.UI.Xaml.Thickness)Value;
        }
        private object get_264_ToolBarGroup_Child(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarGroup)instance).Child;
        }
        private void set_264_ToolBarGroup_Child(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarGroup)instance).Child = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_265_ToolBarGroup_Title(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarGroup)instance).Title;
        }
        private void set_265_ToolBarGroup_Title(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarGroup)instance).Title = (global::System.String)Value;
        }
        private object get_266_ToolBarGroup_IsCompact(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarGroup)instance).IsCompact;
        }
        private void set_266_ToolBarGroup_IsCompact(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarGroup)instance).IsCompact = (global::System.Boolean)Value;
        }
        private object get_267_ToolBarNumberField_Label(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarNumberField)instance).Label;
        }
        private void set_267_ToolBarNumberField_Label(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarNumberField)instance).Label = (global::System.String)Value;
        }
        private object get_268_ToolBarNumberField_SmallChange(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarNumberField)instance).SmallChange;
        }
        private void set_268_ToolBarNumberField_SmallChange(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarNumberField)instance).SmallChange = (global::System.Double)Value;
        }
        private object get_269_ToolBarNumberField_Value(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarNumberField)instance).Value;
        }
        private void set_269_ToolBarNumberField_Value(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarNumberField)instance).Value = (global::System.Double)Value;
        }
        private object get_270_ToolBarButton_IconSource(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarButton)instance).IconSource;
        }
        private void set_270_ToolBarButton_IconSource(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarButton)instance).IconSource = (global::System.String)Value;
        }
        private object get_271_ToolBarSplitButton_IconSource(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarSplitButton)instance).IconSource;
        }
        private void set_271_ToolBarSplitButton_IconSource(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarSplitButton)instance).IconSource = (global::System.String)Value;
        }
        private object get_272_SplitButton_Flyout(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).Flyout;
        }
        private void set_272_SplitButton_Flyout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).Flyout = (global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)Value;
        }
        private object get_273_SplitButton_Command(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).Command;
        }
        private void set_273_SplitButton_Command(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).Command = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_274_SplitButton_CommandParameter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).CommandParameter;
        }
        private void set_274_SplitButton_CommandParameter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).CommandParameter = (global::System.Object)Value;
        }
        private object get_275_ToolBarToggleButton_IconSource(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarToggleButton)instance).IconSource;
        }
        private void set_275_ToolBarToggleButton_IconSource(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarToggleButton)instance).IconSource = (global::System.String)Value;
        }
        private object get_276_ToolBarToggleSplitButton_IconSource(object instance)
        {
            return ((global::Velrero.Client.Controls.ToolBarToggleSplitButton)instance).IconSource;
        }
        private void set_276_ToolBarToggleSplitButton_IconSource(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.ToolBarToggleSplitButton)instance).IconSource = (global::System.String)Value;
        }
        private object get_277_ToggleSplitButton_IsChecked(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ToggleSplitButton)instance).IsChecked;
        }
        private void set_277_ToggleSplitButton_IsChecked(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ToggleSplitButton)instance).IsChecked = (global::System.Boolean)Value;
        }
        private object get_278_SceneCanvasToolBar_IsMagnetEnabled(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).IsMagnetEnabled;
        }
        private void set_278_SceneCanvasToolBar_IsMagnetEnabled(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).IsMagnetEnabled = (global::System.Boolean)Value;
        }
        private object get_279_SceneCanvasToolBar_ActiveLayoutId(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).ActiveLayoutId;
        }
        private void set_279_SceneCanvasToolBar_ActiveLayoutId(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).ActiveLayoutId = (global::System.Int32)Value;
        }
        private object get_280_SceneCanvasToolBar_ActiveLayer(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).ActiveLayer;
        }
        private void set_280_SceneCanvasToolBar_ActiveLayer(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).ActiveLayer = (global::System.Int32)Value;
        }
        private object get_281_SceneCanvasToolBar_IsEditModeEnabled(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).IsEditModeEnabled;
        }
        private void set_281_SceneCanvasToolBar_IsEditModeEnabled(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).IsEditModeEnabled = (global::System.Boolean)Value;
        }
        private object get_282_SceneCanvasToolBar_IsRulerModeEnabled(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).IsRulerModeEnabled;
        }
        private void set_282_SceneCanvasToolBar_IsRulerModeEnabled(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).IsRulerModeEnabled = (global::System.Boolean)Value;
        }
        private object get_283_SceneCanvasToolBar_IsGridVisible(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).IsGridVisible;
        }
        private void set_283_SceneCanvasToolBar_IsGridVisible(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).IsGridVisible = (global::System.Boolean)Value;
        }
        private object get_284_SceneCanvasToolBar_AreRulersVisible(object instance)
        {
            return ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).AreRulersVisible;
        }
        private void set_284_SceneCanvasToolBar_AreRulersVisible(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.SceneCanvas.SceneCanvasToolBar)instance).AreRulersVisible = (global::System.Boolean)Value;
        }
        private object get_285_TextProperty_Header(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).Header;
        }
        private void set_285_TextProperty_Header(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).Header = (global::System.String)Value;
        }
        private object get_286_TextProperty_Value(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).Value;
        }
        private void set_286_TextProperty_Value(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).Value = (global::System.String)Value;
        }
        private object get_287_TextProperty_PlaceholderText(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).PlaceholderText;
        }
        private void set_287_TextProperty_PlaceholderText(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).PlaceholderText = (global::System.String)Value;
        }
        private object get_288_TextProperty_IsReadOnly(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).IsReadOnly;
        }
        private void set_288_TextProperty_IsReadOnly(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).IsReadOnly = (global::System.Boolean)Value;
        }
        private object get_289_TextProperty_AcceptsReturn(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).AcceptsReturn;
        }
        private void set_289_TextProperty_AcceptsReturn(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).AcceptsReturn = (global::System.Boolean)Value;
        }
        private object get_290_TextProperty_TextWrapping(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).TextWrapping;
        }
        private void set_290_TextProperty_TextWrapping(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).TextWrapping = (global::Microsoft.UI.Xaml.TextWrapping)Value;
        }
        private object get_291_TextProperty_TextBoxHeight(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).TextBoxHeight;
        }
        private void set_291_TextProperty_TextBoxHeight(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).TextBoxHeight = (global::System.Double)Value;
        }
        private object get_292_TextProperty_HorizontalScrollBarVisibility(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).HorizontalScrollBarVisibility;
        }
        private void set_292_TextProperty_HorizontalScrollBarVisibility(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).HorizontalScrollBarVisibility = (global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility)Value;
        }
        private object get_293_TextProperty_VerticalScrollBarVisibility(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).VerticalScrollBarVisibility;
        }
        private void set_293_TextProperty_VerticalScrollBarVisibility(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).VerticalScrollBarVisibility = (global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility)Value;
        }
        private object get_294_TextProperty_HeaderWidth(object instance)
        {
            return ((global::Velrero.Client.Controls.TextProperty)instance).HeaderWidth;
        }
        private void set_294_TextProperty_HeaderWidth(object instance, object Value)
        {
            ((global::Velrero.Client.Controls.TextProperty)instance).HeaderWidth = (global::Microsoft.UI.Xaml.GridLength)Value;
        }
        private object get_295_ChangePasswordDialog_Password(object instance)
        {
            return ((global::Velrero.Client.Dialogs.ChangePasswordDialog)instance).Password;
        }
        private object get_296_CreateNewAccountDialog_AccountId(object instance)
        {
            return ((global::Velrero.Client.Dialogs.CreateNewAccountDialog)instance).AccountId;
        }
        private object get_297_CreateNewGroupDialog_GroupId(object instance)
        {
            return ((global::Velrero.Client.Dialogs.CreateNewGroupDialog)instance).GroupId;
        }
        private object get_298_SendSessionsMessageDialog_SelectedSessionCount(object instance)
        {
            return ((global::Velrero.Client.Dialogs.SendSessionsMessageDialog)instance).SelectedSessionCount;
        }
        private object get_299_SendSessionsMessageDialog_TargetInstanceCount(object instance)
        {
            return ((global::Velrero.Client.Dialogs.SendSessionsMessageDialog)instance).TargetInstanceCount;
        }
        private object get_300_SendSessionsMessageDialog_DuplicateSessionCount(object instance)
        {
            return ((global::Velrero.Client.Dialogs.SendSessionsMessageDialog)instance).DuplicateSessionCount;
        }
        private object get_301_SendSessionsMessageDialog_MissingInstanceCount(object instance)
        {
            return ((global::Velrero.Client.Dialogs.SendSessionsMessageDialog)instance).MissingInstanceCount;
        }
        private object get_302_PersonPicture_Initials(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).Initials;
        }
        private void set_302_PersonPicture_Initials(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).Initials = (global::System.String)Value;
        }
        private object get_303_PersonPicture_DisplayName(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).DisplayName;
        }
        private void set_303_PersonPicture_DisplayName(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).DisplayName = (global::System.String)Value;
        }
        private object get_304_PersonPicture_ProfilePicture(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).ProfilePicture;
        }
        private void set_304_PersonPicture_ProfilePicture(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).ProfilePicture = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        private object get_305_PersonPicture_PreferSmallImage(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).PreferSmallImage;
        }
        private void set_305_PersonPicture_PreferSmallImage(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).PreferSmallImage = (global::System.Boolean)Value;
        }
        private object get_306_PersonPicture_BadgeGlyph(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeGlyph;
        }
        private void set_306_PersonPicture_BadgeGlyph(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeGlyph = (global::System.String)Value;
        }
        private object get_307_PersonPicture_BadgeImageSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeImageSource;
        }
        private void set_307_PersonPicture_BadgeImageSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeImageSource = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        private object get_308_PersonPicture_BadgeNumber(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeNumber;
        }
        private void set_308_PersonPicture_BadgeNumber(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeNumber = (global::System.Int32)Value;
        }
        private object get_309_PersonPicture_BadgeText(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeText;
        }
        private void set_309_PersonPicture_BadgeText(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).BadgeText = (global::System.String)Value;
        }
        private object get_310_PersonPicture_Contact(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).Contact;
        }
        private void set_310_PersonPicture_Contact(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).Contact = (global::Windows.ApplicationModel.Contacts.Contact)Value;
        }
        private object get_311_PersonPicture_IsGroup(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).IsGroup;
        }
        private void set_311_PersonPicture_IsGroup(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).IsGroup = (global::System.Boolean)Value;
        }
        private object get_312_PersonPicture_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.PersonPicture)instance).TemplateSettings;
        }
        private object get_313_ItemsAndContentLayout_ItemsSource(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ItemsSource;
        }
        private void set_313_ItemsAndContentLayout_ItemsSource(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ItemsSource = (global::System.Collections.Generic.IEnumerable<Velrero.Client.Layouts.ItemsAndContentListItem>)Value;
        }
        private object get_314_ItemsAndContentLayout_SearchPlaceholder(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SearchPlaceholder;
        }
        private void set_314_ItemsAndContentLayout_SearchPlaceholder(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SearchPlaceholder = (global::System.String)Value;
        }
        private object get_315_ItemsAndContentLayout_ShowPicture(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowPicture;
        }
        private void set_315_ItemsAndContentLayout_ShowPicture(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowPicture = (global::System.Boolean)Value;
        }
        private object get_316_ItemsAndContentLayout_PictureSize(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).PictureSize;
        }
        private void set_316_ItemsAndContentLayout_PictureSize(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).PictureSize = (global::System.Double)Value;
        }
        private object get_317_ItemsAndContentLayout_ShowSubtitle(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSubtitle;
        }
        private void set_317_ItemsAndContentLayout_ShowSubtitle(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSubtitle = (global::System.Boolean)Value;
        }
        private object get_318_ItemsAndContentLayout_ShowDescription(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowDescription;
        }
        private void set_318_ItemsAndContentLayout_ShowDescription(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowDescription = (global::System.Boolean)Value;
        }
        private object get_319_ItemsAndContentLayout_ShowDeleteButton(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowDeleteButton;
        }
        private void set_319_ItemsAndContentLayout_ShowDeleteButton(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowDeleteButton = (global::System.Boolean)Value;
        }
        private object get_320_ItemsAndContentLayout_ShowAddButton(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowAddButton;
        }
        private void set_320_ItemsAndContentLayout_ShowAddButton(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowAddButton = (global::System.Boolean)Value;
        }
        private object get_321_ItemsAndContentLayout_AddToolTip(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).AddToolTip;
        }
        private void set_321_ItemsAndContentLayout_AddToolTip(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).AddToolTip = (global::System.String)Value;
        }
        private object get_322_ItemsAndContentLayout_DeleteToolTip(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).DeleteToolTip;
        }
        private void set_322_ItemsAndContentLayout_DeleteToolTip(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).DeleteToolTip = (global::System.String)Value;
        }
        private object get_323_ItemsAndContentLayout_SortToolTip(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortToolTip;
        }
        private void set_323_ItemsAndContentLayout_SortToolTip(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortToolTip = (global::System.String)Value;
        }
        private object get_324_ItemsAndContentLayout_SortBy(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortBy;
        }
        private void set_324_ItemsAndContentLayout_SortBy(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortBy = (global::Velrero.Client.Layouts.ItemsAndContentSortField)Value;
        }
        private object get_325_ItemsAndContentLayout_SortByTitleMenuText(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortByTitleMenuText;
        }
        private void set_325_ItemsAndContentLayout_SortByTitleMenuText(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortByTitleMenuText = (global::System.String)Value;
        }
        private object get_326_ItemsAndContentLayout_SortBySubtitleMenuText(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortBySubtitleMenuText;
        }
        private void set_326_ItemsAndContentLayout_SortBySubtitleMenuText(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortBySubtitleMenuText = (global::System.String)Value;
        }
        private object get_327_ItemsAndContentLayout_SortByDescriptionMenuText(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortByDescriptionMenuText;
        }
        private void set_327_ItemsAndContentLayout_SortByDescriptionMenuText(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortByDescriptionMenuText = (global::System.String)Value;
        }
        private object get_328_ItemsAndContentLayout_SortByIsEnabledMenuText(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortByIsEnabledMenuText;
        }
        private void set_328_ItemsAndContentLayout_SortByIsEnabledMenuText(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).SortByIsEnabledMenuText = (global::System.String)Value;
        }
        private object get_329_ItemsAndContentLayout_ShowSortByTitleOption(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByTitleOption;
        }
        private void set_329_ItemsAndContentLayout_ShowSortByTitleOption(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByTitleOption = (global::System.Boolean)Value;
        }
        private object get_330_ItemsAndContentLayout_ShowSortByIsEnabledOption(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByIsEnabledOption;
        }
        private void set_330_ItemsAndContentLayout_ShowSortByIsEnabledOption(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByIsEnabledOption = (global::System.Boolean)Value;
        }
        private object get_331_ItemsAndContentLayout_ShowSortByDescriptionOption(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByDescriptionOption;
        }
        private void set_331_ItemsAndContentLayout_ShowSortByDescriptionOption(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByDescriptionOption = (global::System.Boolean)Value;
        }
        private object get_332_ItemsAndContentLayout_ShowSortByIdOption(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByIdOption;
        }
        private void set_332_ItemsAndContentLayout_ShowSortByIdOption(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByIdOption = (global::System.Boolean)Value;
        }
        private object get_333_ItemsAndContentLayout_ShowSortByKeyOption(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByKeyOption;
        }
        private void set_333_ItemsAndContentLayout_ShowSortByKeyOption(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortByKeyOption = (global::System.Boolean)Value;
        }
        private object get_334_ItemsAndContentLayout_ShowSortBySubtitleOption(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortBySubtitleOption;
        }
        private void set_334_ItemsAndContentLayout_ShowSortBySubtitleOption(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).ShowSortBySubtitleOption = (global::System.Boolean)Value;
        }
        private object get_335_ItemsAndContentLayout_FilteredItems(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentLayout)instance).FilteredItems;
        }
        private object get_336_ItemsAndContentListItem_Id(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Id;
        }
        private void set_336_ItemsAndContentListItem_Id(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Id = (global::System.Int64)Value;
        }
        private object get_337_ItemsAndContentListItem_Key(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Key;
        }
        private void set_337_ItemsAndContentListItem_Key(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Key = (global::System.String)Value;
        }
        private object get_338_ItemsAndContentListItem_Title(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Title;
        }
        private void set_338_ItemsAndContentListItem_Title(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Title = (global::System.String)Value;
        }
        private object get_339_ItemsAndContentListItem_Subtitle(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Subtitle;
        }
        private void set_339_ItemsAndContentListItem_Subtitle(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Subtitle = (global::System.String)Value;
        }
        private object get_340_ItemsAndContentListItem_Description(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Description;
        }
        private void set_340_ItemsAndContentListItem_Description(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Description = (global::System.String)Value;
        }
        private object get_341_ItemsAndContentListItem_SearchText(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).SearchText;
        }
        private void set_341_ItemsAndContentListItem_SearchText(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).SearchText = (global::System.String)Value;
        }
        private object get_342_ItemsAndContentListItem_Initials(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Initials;
        }
        private void set_342_ItemsAndContentListItem_Initials(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).Initials = (global::System.String)Value;
        }
        private object get_343_ItemsAndContentListItem_DeleteToolTip(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).DeleteToolTip;
        }
        private void set_343_ItemsAndContentListItem_DeleteToolTip(object instance, object Value)
        {
            ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).DeleteToolTip = (global::System.String)Value;
        }
        private object get_344_ItemsAndContentListItem_PictureSize(object instance)
        {
            return ((global::Velrero.Client.Layouts.ItemsAndContentListItem)instance).PictureSize;
        }
    }
}
#pragma warning restore 1591

/*
 * Hosts a DataGridView inside a panel that adds header content on the left and a command bar with
 * refresh, export, columns and filter buttons. Values set on the panel's dependency properties are
 * copied onto the inner grid, or onto the refresh button, by static change callbacks. The grid's
 * active cell, active row and selection events are raised again with the panel as sender.
 * RefreshRequested is raised by the refresh button and, when RefreshOnLoaded is true, on Loaded,
 * so the host loads data in response to that event.
 */
using Velrero.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Data.Common;
using WinUI.TableView;
using Application = Microsoft.UI.Xaml.Application;

namespace Velrero.Client.Controls.DataGridView
{
    [ContentProperty(Name = nameof(HeaderLeftContent))]
    public sealed partial class DataGridViewPanel : UserControl
    {
        /// <summary>
        /// Each registration's callback only runs when the value changes from the registered
        /// default. The inner grid therefore keeps its own HeaderHeight, RowsHeight and LoadingRing
        /// until the panel's value differs from 22, 24 or false.
        /// </summary>
        public static readonly DependencyProperty HeaderLeftContentProperty =
            DependencyProperty.Register("HeaderLeftContent", typeof(object), typeof(DataGridViewPanel), 
                new PropertyMetadata(null, new PropertyChangedCallback(OnHeaderLeftContentChanged)));

        public static readonly DependencyProperty ExtraCommandsHeaderProperty =
            DependencyProperty.Register("ExtraCommandsHeader", typeof(object), typeof(DataGridViewPanel),
                new PropertyMetadata(null, new PropertyChangedCallback(OnExtraCommandsHeaderChanged)));

        public static readonly DependencyProperty ItemsTypeProperty =
            DependencyProperty.Register("ItemsType", typeof(Type), typeof(DataGridViewPanel),
                new PropertyMetadata(null, new PropertyChangedCallback(OnItemsTypeChanged)));

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IList), typeof(DataGridViewPanel),
                new PropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceChanged)));

        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(double), typeof(DataGridViewPanel),
                new PropertyMetadata(22d, new PropertyChangedCallback(OnHeaderHeightChanged)));

        public static readonly DependencyProperty RowsHeightProperty =
            DependencyProperty.Register("RowsHeight", typeof(double), typeof(DataGridViewPanel),
                new PropertyMetadata(24d, new PropertyChangedCallback(OnRowsHeightChanged)));

        public static readonly DependencyProperty LoadingRingProperty =
            DependencyProperty.Register("LoadingRing", typeof(bool), typeof(DataGridViewPanel),
                new PropertyMetadata(false, new PropertyChangedCallback(OnLoadingRingChanged)));

        /// <summary>
        /// This property has no change callback, so it is read only when Loaded fires; setting it
        /// after that does not trigger a refresh by itself.
        /// </summary>
        public static readonly DependencyProperty RefreshOnLoadedProperty =
            DependencyProperty.Register("RefreshOnLoaded", typeof(bool), typeof(DataGridViewPanel),
                new PropertyMetadata(false));

        public static readonly DependencyProperty RefreshButtonEnabledProperty =
            DependencyProperty.Register("RefreshButtonEnabled", typeof(bool), typeof(DataGridViewPanel),
                new PropertyMetadata(true, new PropertyChangedCallback(OnRefreshButtonEnabledChanged)));

        /// <summary>
        /// Raised with empty arguments and the panel as sender; the panel never loads data itself,
        /// so handlers must do the reload.
        /// </summary>
        public event EventHandler RefreshRequested;
        /// <summary>
        /// These three events let hosts subscribe on the panel instead of reaching into DataGrid,
        /// and receive the same argument object the inner grid raised.
        /// </summary>
        public event EventHandler<DataGridView.DataGridStateChangedEventArgs> OnChangeActiveCell;
        public event EventHandler<DataGridView.DataGridStateChangedEventArgs> OnChangeActiveRow;
        public event EventHandler<DataGridView.DataGridStateChangedEventArgs> OnChangeSelection;

        public DataGridViewPanel()
        {
            // Named elements such as HeaderLeftContentPresenter and RefreshButton are null until
            // InitializeComponent runs, so the two copies below must follow it.
            this.InitializeComponent();

            this.HeaderLeftContentPresenter.Content = this.HeaderLeftContent;
            // The registered default of true never raises OnRefreshButtonEnabledChanged, so the
            // initial value is pushed to the button here.
            this.RefreshButton.IsEnabled = this.RefreshButtonEnabled;
            // Loaded can fire again each time the control re-enters the visual tree, so
            // RefreshOnLoaded may request more than one refresh.
            this.Loaded += DataGridViewPanel_Loaded;
        }

        /// <summary>
        /// Gives callers direct access to the wrapped grid for features the panel does not forward.
        /// </summary>
        public DataGridView DataGrid { get { return this.InnerDataGrid; } }

        public object HeaderLeftContent
        {
            get { return (object)GetValue(HeaderLeftContentProperty); }
            set { SetValue(HeaderLeftContentProperty, value); }
        }

        /// <summary>
        /// An extra command (an AppBarButton) shown first in the panel's command bar.
        /// </summary>
        public object ExtraCommandsHeader
        {
            get { return (object)GetValue(ExtraCommandsHeaderProperty); }
            set { SetValue(ExtraCommandsHeaderProperty, value); }
        }

        public Type ItemsType
        {
            get { return (Type)GetValue(ItemsTypeProperty); }
            set { SetValue(ItemsTypeProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        public double RowsHeight
        {
            get { return (double)GetValue(RowsHeightProperty); }
            set { SetValue(RowsHeightProperty, value); }
        }

        public bool LoadingRing
        {
            get { return (bool)GetValue(LoadingRingProperty); }
            set { SetValue(LoadingRingProperty, value); }
        }

        public bool RefreshOnLoaded
        {
            get { return (bool)GetValue(RefreshOnLoadedProperty); }
            set { SetValue(RefreshOnLoadedProperty, value); }
        }

        public bool RefreshButtonEnabled
        {
            get { return (bool)GetValue(RefreshButtonEnabledProperty); }
            set { SetValue(RefreshButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Both overloads return whatever list the inner grid builds; the panel keeps no selection
        /// state of its own.
        /// </summary>
        public List<object> GetSelectedItems()
        {
            return this.InnerDataGrid.GetSelectedItems();
        }

        public List<T> GetSelectedItems<T>()
        {
            return this.InnerDataGrid.GetSelectedItems<T>();
        }

        private static void OnHeaderLeftContentChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            DataGridViewPanel dataGridViewPanel = dependencyObject as DataGridViewPanel;

            // The callback is registered only for this owner type, so the cast normally succeeds;
            // the check only guards against a failed cast.
            if (dataGridViewPanel != null)
            {

                dataGridViewPanel.HeaderLeftContentPresenter.Content = args.NewValue;
            }
        }

        private static void OnExtraCommandsHeaderChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            DataGridViewPanel dataGridViewPanel = dependencyObject as DataGridViewPanel;

            if (dataGridViewPanel != null)
            {
                // The old command is removed before the new one is added, so replacing the value
                // keeps one extra command at the front. For example, setting A then B removes A
                // and inserts B at index 0, ahead of the buttons defined in markup. Values that
                // are not ICommandBarElement are ignored on both sides.
                if (args.OldValue is ICommandBarElement oldCommand)
                    dataGridViewPanel.PanelCommandBar.PrimaryCommands.Remove(oldCommand);

                if (args.NewValue is ICommandBarElement newCommand)
                    dataGridViewPanel.PanelCommandBar.PrimaryCommands.Insert(0, newCommand);
            }
        }

        private static void OnItemsTypeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            DataGridViewPanel dataGridViewPanel = dependencyObject as DataGridViewPanel;

            if (dataGridViewPanel != null)
            {

                // A null value casts without error, so clearing ItemsType on the panel also clears
                // it on the grid.
                dataGridViewPanel.InnerDataGrid.ItemsType = (Type)args.NewValue;
            }
        }

        private static void OnItemsSourceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            DataGridViewPanel dataGridViewPanel = dependencyObject as DataGridViewPanel;

            if (dataGridViewPanel != null)
            {

                // The same list reference is handed to the grid; the panel does not wrap or copy
                // it.
                dataGridViewPanel.InnerDataGrid.ItemsSource = (IList)args.NewValue;
            }
        }

        private static void OnHeaderHeightChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            DataGridViewPanel dataGridViewPanel = dependencyObject as DataGridViewPanel;

            if (dataGridViewPanel != null)
            {
                // Unboxing to double cannot fail here because the property is registered with type
                // double.
                dataGridViewPanel.InnerDataGrid.HeaderHeight = (double)args.NewValue;
            }
        }

        private static void OnRowsHeightChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            DataGridViewPanel dataGridViewPanel = dependencyObject as DataGridViewPanel;

            if (dataGridViewPanel != null)
            {
                dataGridViewPanel.InnerDataGrid.RowsHeight = (double)args.NewValue;
            }
        }

        private static void OnLoadingRingChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            DataGridViewPanel dataGridViewPanel = dependencyObject as DataGridViewPanel;

            if (dataGridViewPanel != null)
            {
                dataGridViewPanel.InnerDataGrid.LoadingRing = (bool)args.NewValue;
            }
        }

        private static void OnRefreshButtonEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            DataGridViewPanel dataGridViewPanel = dependencyObject as DataGridViewPanel;

            if (dataGridViewPanel != null)
            {
                // Only the refresh button is affected; the export, columns and filter buttons stay
                // enabled whatever this value is.
                dataGridViewPanel.RefreshButton.IsEnabled = (bool)args.NewValue;
            }
        }

        private void DataGridViewPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The refresh request goes through the same event as the refresh button, so handlers
            // cannot tell an automatic load from a click.
            if (this.RefreshOnLoaded)
            {
                this.RefreshRequested?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // The export button is passed to the grid, which shows its export menu for that
            // button.
            this.InnerDataGrid.ShowExportMenu(this.ExportButton);
        }

        private void ColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            this.InnerDataGrid.ShowColumnsFlyout(this.ColumnsButton);
        }

        private void FiltersButton_Click(object sender, RoutedEventArgs e)
        {
            // Filtering state lives in the inner grid; the panel only forwards the request to show
            // or clear filters.
            this.InnerDataGrid.ShowFilters();
        }

        private void ClearFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            this.InnerDataGrid.ClearFilters();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional invoke makes a click with no subscribers do nothing.
            this.RefreshRequested?.Invoke(this, EventArgs.Empty);
        }

        private void InnerDataGrid_OnChangeActiveCell(object sender, DataGridView.DataGridStateChangedEventArgs e)
        {
            // The grid's arguments are passed on unchanged while the sender becomes the panel, so
            // handlers that cast sender should expect DataGridViewPanel.
            this.OnChangeActiveCell?.Invoke(this, e);
        }

        private void InnerDataGrid_OnChangeActiveRow(object sender, DataGridView.DataGridStateChangedEventArgs e)
        {
            this.OnChangeActiveRow?.Invoke(this, e);
        }

        private void InnerDataGrid_OnChangeSelection(object sender, DataGridView.DataGridStateChangedEventArgs e)
        {
            this.OnChangeSelection?.Invoke(this, e);
        }
    }
}

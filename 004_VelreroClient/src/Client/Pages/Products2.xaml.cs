/*
 * Displays test records in a custom data grid. The constructor sets the row sizes and defers
 * loading to the grid's Loaded event. The load fetches records behind a loading ring, and text
 * submitted in the search box is passed to the grid as a filter.
 */
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Client.Controls.DataGridView;
using Velrero.Data.Database;
using Velrero.Data.Records;
using WinRT.Interop;

namespace Velrero.Client.Pages;

public sealed partial class Products2 : Page
{
    public Products2()
    {
        InitializeComponent();

        DataGrid.HeaderHeight = 25;
        DataGrid.RowsHeight = 21;

        DataGrid.Loaded += DataGrid_Loaded;
    }

    private async void DataGrid_Loaded(object sender, RoutedEventArgs e)
    {
        DataGrid.LoadingRing = true;

        DataGrid.ItemsType = typeof(DapperTestTypesRecord);
        // The ring stays visible while this await is pending.
        DataGrid.ItemsSource = (await DapperTestTypesRecord.GetAll(100000)).Items;

        DataGrid.LoadingRing = false;
    }
    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        // This only flips the ring's visibility and does not edit any record.
        DataGrid.LoadingRing = !DataGrid.LoadingRing;
    }

    private async void TestBtnAsync_Click(object sender, RoutedEventArgs e)
    {
    }
    private async void OnFilterApply(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs e) =>
        DataGrid.SetFilter(e.QueryText);
}

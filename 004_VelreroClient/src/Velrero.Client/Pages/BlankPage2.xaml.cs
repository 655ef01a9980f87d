/*
 * Shows rows from the dapper_test_types table in a custom data grid. When the grid loads it
 * fetches up to 100001 rows, and the Add button refetches up to 1000000. Each fetch turns the
 * grid's loading ring on before awaiting the query and off after setting ItemsSource. Edit toggles
 * that ring by hand, and submitting the search box applies a text filter.
 */
using CommunityToolkit.WinUI.Controls;
using FluentIcons.Common;
using FluentIcons.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Client.Behaviors;
using Velrero.DBWrapper;
using Velrero.Logging;
using System;
using System.Linq;
using Windows.Foundation;
using WinUIBugFixes;

namespace Velrero.Client.Pages;

public sealed partial class BlankPage2 : Page
{
    public BlankPage2()
    {
        try
        {
            // Add, Edit and DataGrid exist only after InitializeComponent runs, so the handlers
            // are wired after this call.
            InitializeComponent();
            Add.Click += TestBtnAsync_Click;
            Edit.Click += Edit_Click;
            DataGrid.HeaderHeight = 48;
            DataGrid.RowsHeight = 21;
            DataGrid.Loaded += DataGrid_Loaded;
        }
        catch (System.Exception err)
        {
            Velrero.Client.Helpers.Logger.Error(err, nameof(BlankPage2), nameof(BlankPage2));
        }
    }

    private async void DataGrid_Loaded(object sender, RoutedEventArgs e)
    {
        DataGrid.LoadingRing = true;
        DataGrid.ItemsType = typeof(Client.Models.DapperTestTypesRow);
        var y = await DB.QueryListAsync<Client.Models.DapperTestTypesRow>("select * from dapper_test_types LIMIT 100001");
        DataGrid.ItemsSource = y.Rows;
        DataGrid.LoadingRing = false;
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        // Flips only the loading indicator; no rows are fetched or changed.
        DataGrid.LoadingRing = !DataGrid.LoadingRing;
    }
    private async void TestBtnAsync_Click(object sender, RoutedEventArgs e)
    {
        DataGrid.LoadingRing = true;
        var y = await DB.QueryListAsync<Client.Models.DapperTestTypesRow>("select * from dapper_test_types LIMIT 1000000");
        DataGrid.ItemsSource = y.Rows;
        DataGrid.LoadingRing = false;
    }
    private async void OnFilterApply(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs e)
    {
        // The submitted text goes to SetFilter unchanged.
        DataGrid.SetFilter(e.QueryText);
    }


}

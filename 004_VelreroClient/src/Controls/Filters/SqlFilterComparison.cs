/*
 * Lists the comparison kinds a filter condition can use: text matches, equality, ordered
 * comparisons, a range and an emptiness check.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Velrero.Client.Controls.Filters;
using Velrero.Client.Helpers;
using System.Runtime.CompilerServices;
using Windows.UI;
using WinUI.TableView;


namespace Velrero.Client.Controls.Filters
{
    /// <summary>
    /// Members have no explicit values, so reordering them changes any stored or cast integer
    /// values.
    /// </summary>
    public enum SqlFilterComparison
    {
        Contains,
        StartsWith,
        EndsWith,
        Equals,
        NotEquals,
        GreaterThan,
        GreaterOrEqual,
        LessThan,
        LessOrEqual,
        Between,
        IsEmpty
    }
}

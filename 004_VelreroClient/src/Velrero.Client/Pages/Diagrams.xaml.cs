/*
 * Supplies a WinUI page with two fixed series of time-stamped values and a formatter that turns a
 * DateTime into an hour-and-minute label, all exposed as public properties. Both arrays cover the
 * same day from 07:00 to 13:45 in quarter-hour steps, so their points line up by index. The
 * constructor only loads the page's components, and nothing in the class changes the data
 * afterward.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView.SKCharts;
using LiveChartsCore.SkiaSharpView.WinUI;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp;
using System;
using System.Text.Json;
using Windows.Media.Capture;
using Windows.Security.Credentials.UI;

namespace Velrero.Client.Pages;

public sealed partial class Diagrams : Page
{
    /// <summary>
    /// Twenty-eight points, one every 15 minutes from 07:00 to 13:45 on the same day. The values
    /// run from 23 up to 174, and the sharpest change is from 11:00 to 11:15, where 174 drops to
    /// 23. The setter replaces the whole array, so anything still holding the old reference keeps
    /// the old points. As an auto-property it raises no change notification when reassigned.
    /// </summary>
    public DateTimePoint[] Values { get; set; } =
    {
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 7, 00, 0), Value = 123},
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 7, 15, 0), Value = 100},
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 7, 30, 0), Value = 77 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 7, 45, 0), Value = 56 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 8, 00, 0), Value = 91 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 8, 15, 0), Value = 130 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 8, 30, 0), Value = 145 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 8, 45, 0), Value = 160 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 9, 00, 0), Value = 120 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 9, 15, 0), Value = 111 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 9, 30, 0), Value = 127 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 9, 45, 0), Value = 102 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 10, 00, 0), Value = 109 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 10, 15, 0), Value = 115 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 10, 30, 0), Value = 127 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 10, 45, 0), Value = 134 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 11, 00, 0), Value = 174 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 11, 15, 0), Value = 23 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 11, 30, 0), Value = 23 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 11, 45, 0), Value = 32 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 12, 00, 0), Value = 42 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 12, 15, 0), Value = 53 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 12, 30, 0), Value = 57 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 12, 45, 0), Value = 68 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 13, 00, 0), Value = 72 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 13, 15, 0), Value = 87 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 13, 30, 0), Value = 91 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 13, 45, 0), Value = 98 }
    };

    /// <summary>
    /// Uses exactly the same 28 timestamps as Values, so index i in both arrays refers to the same
    /// quarter hour. Keep that alignment if points are added to or removed from only one of the
    /// arrays. The values here stay between 23 and 123, with the peak of 123 at 08:45.
    /// </summary>
    public DateTimePoint[] Values2 { get; set; } =
    {
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 7, 00, 0), Value = 23},
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 7, 15, 0), Value = 32},
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 7, 30, 0), Value = 43 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 7, 45, 0), Value = 43 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 8, 00, 0), Value = 23 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 8, 15, 0), Value = 45 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 8, 30, 0), Value = 65 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 8, 45, 0), Value = 123 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 9, 00, 0), Value = 110 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 9, 15, 0), Value = 98 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 9, 30, 0), Value = 68 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 9, 45, 0), Value = 67 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 10, 00, 0), Value = 56 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 10, 15, 0), Value = 45 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 10, 30, 0), Value = 56 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 10, 45, 0), Value = 76 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 11, 00, 0), Value = 56 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 11, 15, 0), Value = 45 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 11, 30, 0), Value = 76 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 11, 45, 0), Value = 87 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 12, 00, 0), Value = 85 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 12, 15, 0), Value = 76 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 12, 30, 0), Value = 45 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 12, 45, 0), Value = 96 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 13, 00, 0), Value = 85 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 13, 15, 0), Value = 67 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 13, 30, 0), Value = 56 },
        new DateTimePoint { DateTime = new DateTime(2021, 1, 2, 13, 45, 0), Value = 76 }
    };

    /// <summary>
    /// The custom pattern gives a two-digit 24-hour hour, a literal space, then two-digit minutes:
    /// 07:00 becomes "07 00" and 13:45 becomes "13 45". The date and the seconds are dropped, so
    /// times on different days with the same hour and minute get identical labels.
    /// </summary>
    public Func<DateTime, string> Formatter { get; set; } = date => date.ToString("HH mm");

    public Diagrams()
    {
      // Property initializers have already run when this line executes, so both arrays and the
      // formatter are set before the page's markup is loaded and can read them.
      InitializeComponent();
    }
}

using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Numerics;
using Windows.UI;

namespace Velrero.Client.Controls
{
    /// <summary>
    /// Sweep direction of the highlight band.
    /// </summary>
    public enum AnimatedBackgroundDirection
    {
        Up,
        Right,
        Down,
        Left
    }

    /// <summary>
    /// A visual effect applied on top of your existing background without altering it.
    /// </summary>
    public enum AnimatedBackgroundBlendMode
    {
        Off,
        SourceOver,
        Lighter,
        Multiply,
        Screen,
        Overlay
    }
}

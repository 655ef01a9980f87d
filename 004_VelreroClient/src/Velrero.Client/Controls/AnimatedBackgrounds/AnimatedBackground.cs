using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.UI;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;

namespace Velrero.Client.Controls
{
    /// <summary>
    /// Plays an <see cref="AnimatedBackgroundAnimationSettings"/>: the background image, and nodes (circles, icons and
    /// the edges between them) that enter on one side and scroll towards <see cref="AnimatedBackgroundAnimationSettings.Direction"/>.
    /// </summary>
    public sealed partial class AnimatedBackground : UserControl
    {
        private readonly CanvasAnimatedControl _canvas = new() { ClearColor = Colors.Transparent };
        private readonly object _sync = new();
        private readonly List<Node> _nodes = [];
        private readonly List<CanvasBitmap> _icons = [];
        private readonly Random _random = new();
        private AnimatedBackgroundAnimationSettings _animation = new();
        private CanvasBitmap? _backgroundImage;
        private double _spawnDue;
        private int _loadVersion;

        public AnimatedBackground()
        {
            Content = _canvas;
            _canvas.CreateResources += (sender, args) => args.TrackAsyncAction(LoadImagesAsync(sender).AsAsyncAction());
            _canvas.Update += Canvas_Update;
            _canvas.Draw += Canvas_Draw;
            Unloaded += (_, _) => _canvas.RemoveFromVisualTree();
        }

        public AnimatedBackgroundAnimationSettings Animation
        {
            get => _animation;
            set
            {
                lock (_sync)
                {
                    _animation = value ?? new();
                    _nodes.Clear();
                    _spawnDue = 0;
                }

                _canvas.ClearColor = ParseColor(_animation.BackgroundColor, Colors.Transparent);
                if (_canvas.ReadyToDraw)
                {
                    _ = LoadImagesAsync(_canvas);
                }
            }
        }

        private async Task LoadImagesAsync(ICanvasResourceCreator device)
        {
            var version = Interlocked.Increment(ref _loadVersion);
            var settings = _animation;
            var background = await LoadBitmapAsync(device, settings.BackgroundImageUrl);
            var icons = new List<CanvasBitmap>();
            foreach (var uri in settings.DrawIcons ? settings.IconUris : [])
            {
                if (await LoadBitmapAsync(device, uri) is { } icon)
                {
                    icons.Add(icon);
                }
            }

            lock (_sync)
            {
                if (version != _loadVersion)
                {
                    return;
                }

                _backgroundImage = background;
                _icons.Clear();
                _icons.AddRange(icons);
            }
        }

        private static async Task<CanvasBitmap?> LoadBitmapAsync(ICanvasResourceCreator device, string? relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return null;
            }

            var path = Path.Combine(AppContext.BaseDirectory, relativePath.Replace('/', Path.DirectorySeparatorChar));
            try
            {
                return File.Exists(path) ? await CanvasBitmap.LoadAsync(device, path) : null;
            }
            catch (Exception)
            {
                return null; // art that cannot be read leaves the background plain
            }
        }

        private void Canvas_Update(ICanvasAnimatedControl sender, CanvasAnimatedUpdateEventArgs args)
        {
            var seconds = args.Timing.ElapsedTime.TotalSeconds;
            var size = sender.Size;

            lock (_sync)
            {
                var settings = _animation;
                var scroll = DirectionVector(settings.Direction) * (float)settings.ScrollSpeed;

                _spawnDue += settings.NodeSpawnRate * seconds;
                while (_spawnDue >= 1 && _nodes.Count < settings.MaxNodes)
                {
                    _spawnDue--;
                    _nodes.Add(Spawn(settings, size));
                }

                _spawnDue = Math.Min(_spawnDue, 1);

                foreach (var node in _nodes)
                {
                    node.Position += (scroll + node.Velocity) * (float)seconds;
                    node.Age += seconds;
                }

                _nodes.RemoveAll(node => IsOutside(settings, size, node));
            }
        }

        private void Canvas_Draw(ICanvasAnimatedControl sender, CanvasAnimatedDrawEventArgs args)
        {
            lock (_sync)
            {
                var settings = _animation;
                var size = sender.Size;

                using var background = new CanvasCommandList(sender);
                using (var session = background.CreateDrawingSession())
                {
                    if (_backgroundImage is not null)
                    {
                        session.DrawImage(_backgroundImage, FitRect(settings, _backgroundImage.Size, size), _backgroundImage.Bounds);
                    }
                }

                using var nodes = new CanvasCommandList(sender);
                using (var session = nodes.CreateDrawingSession())
                using (session.CreateLayer((float)Math.Clamp(settings.NodesOpacity, 0, 1)))
                {
                    DrawNodes(session, settings);
                }

                using var composed = Compose(settings.BlendMode, background, nodes);
                args.DrawingSession.DrawImage(composed);
            }
        }

        private void DrawNodes(CanvasDrawingSession session, AnimatedBackgroundAnimationSettings settings)
        {
            foreach (var node in _nodes)
            {
                var color = WithAlpha(node.Color, Fade(settings, node));
                if (settings.DrawEdges)
                {
                    foreach (var other in _nodes.Where(x => x != node).OrderBy(x => Vector2.DistanceSquared(x.Position, node.Position)).Take(node.Links))
                    {
                        session.DrawLine(node.Position, other.Position, WithAlpha(color, 0.5), 1);
                    }
                }

                if (settings.FillNodes)
                {
                    session.FillCircle(node.Position, node.Radius, color);
                }
                else if (!settings.DrawIcons || _icons.Count == 0)
                {
                    session.DrawCircle(node.Position, node.Radius, color, 1.5f);
                }

                if (settings.DrawIcons && _icons.Count > 0)
                {
                    var icon = _icons[node.Icon % _icons.Count];
                    var diameter = Math.Max(settings.IconMinDiameter, node.Radius * 2 * settings.IconScale);
                    if (settings.PulseIconWidth)
                    {
                        diameter *= 1 + settings.PulseIconWidthAmplitude * Math.Sin(node.Age * settings.PulseIconWidthFrequency);
                    }

                    var rect = new Rect(node.Position.X - diameter / 2, node.Position.Y - diameter / 2, diameter, diameter);
                    session.DrawImage(icon, rect, icon.Bounds, (float)Fade(settings, node));
                }
            }
        }

        private static ICanvasImage Compose(AnimatedBackgroundBlendMode mode, ICanvasImage background, ICanvasImage nodes) => mode switch
        {
            AnimatedBackgroundBlendMode.Multiply => new BlendEffect { Background = background, Foreground = nodes, Mode = BlendEffectMode.Multiply },
            AnimatedBackgroundBlendMode.Screen => new BlendEffect { Background = background, Foreground = nodes, Mode = BlendEffectMode.Screen },
            AnimatedBackgroundBlendMode.Overlay => new BlendEffect { Background = background, Foreground = nodes, Mode = BlendEffectMode.Overlay },
            AnimatedBackgroundBlendMode.Lighter => new CompositeEffect { Mode = CanvasComposite.Add, Sources = { background, nodes } },
            _ => new CompositeEffect { Mode = CanvasComposite.SourceOver, Sources = { background, nodes } }
        };

        private Node Spawn(AnimatedBackgroundAnimationSettings settings, Size size)
        {
            var radius = (float)(settings.MinNodeRadius + _random.NextDouble() * (settings.MaxNodeRadius - settings.MinNodeRadius));
            var along = (float)_random.NextDouble();
            var width = (float)(size.Width - settings.BoundsLeft - settings.BoundsRight);
            var height = (float)(size.Height - settings.BoundsTop - settings.BoundsBottom);
            var left = (float)settings.BoundsLeft;
            var top = (float)settings.BoundsTop;

            // Enter on the side opposite to the direction of travel.
            var position = settings.Direction switch
            {
                AnimatedBackgroundDirection.Left => new Vector2(left + width + radius, top + along * height),
                AnimatedBackgroundDirection.Right => new Vector2(left - radius, top + along * height),
                AnimatedBackgroundDirection.Up => new Vector2(left + along * width, top + height + radius),
                _ => new Vector2(left + along * width, top - radius)
            };

            var angle = _random.NextDouble() * Math.PI * 2;
            var speed = _random.NextDouble() * settings.MaxNodeSpeed * 0.25;
            var colors = settings.NodeColors;

            return new Node
            {
                Position = position,
                Velocity = new Vector2((float)(Math.Cos(angle) * speed), (float)(Math.Sin(angle) * speed)),
                Radius = radius,
                Color = colors.Length == 0 ? Colors.White : ParseColor(colors[_random.Next(colors.Length)], Colors.White),
                Icon = _random.Next(int.MaxValue),
                Links = _random.Next(settings.MinLinksPerNode, Math.Max(settings.MinLinksPerNode, settings.MaxLinksPerNode) + 1)
                    + (settings.EnableExtraLink && _random.NextDouble() < settings.ExtraLinkChance ? 1 : 0)
            };
        }

        private static bool IsOutside(AnimatedBackgroundAnimationSettings settings, Size size, Node node)
        {
            var margin = node.Radius * 2;
            return node.Position.X < settings.BoundsLeft - margin
                || node.Position.Y < settings.BoundsTop - margin
                || node.Position.X > size.Width - settings.BoundsRight + margin
                || node.Position.Y > size.Height - settings.BoundsBottom + margin;
        }

        // FadeIn: the milliseconds a new node takes to appear.
        private static double Fade(AnimatedBackgroundAnimationSettings settings, Node node)
            => settings.FadeIn <= 0 ? 1 : Math.Clamp(node.Age * 1000 / settings.FadeIn, 0, 1);

        private static Rect FitRect(AnimatedBackgroundAnimationSettings settings, Size image, Size target)
        {
            var scaleX = target.Width / image.Width;
            var scaleY = target.Height / image.Height;
            var scale = settings.BackgroundSize == "contain" ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
            var width = image.Width * scale;
            var height = image.Height * scale;
            return new Rect((target.Width - width) / 2, (target.Height - height) / 2, width, height);
        }

        private static Vector2 DirectionVector(AnimatedBackgroundDirection direction) => direction switch
        {
            AnimatedBackgroundDirection.Up => new Vector2(0, -1),
            AnimatedBackgroundDirection.Right => new Vector2(1, 0),
            AnimatedBackgroundDirection.Down => new Vector2(0, 1),
            _ => new Vector2(-1, 0)
        };

        private static Color WithAlpha(Color color, double alpha) => Color.FromArgb((byte)(color.A * Math.Clamp(alpha, 0, 1)), color.R, color.G, color.B);

        private static Color ParseColor(string? value, Color fallback)
        {
            var hex = value?.Trim().TrimStart('#') ?? string.Empty;
            if (hex.Length is not (6 or 8) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out var rgb))
            {
                return fallback;
            }

            var argb = hex.Length == 6 ? 0xFF000000 | rgb : rgb;
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        private sealed class Node
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Radius;
            public Color Color;
            public int Icon;
            public int Links;
            public double Age;
        }
    }
}

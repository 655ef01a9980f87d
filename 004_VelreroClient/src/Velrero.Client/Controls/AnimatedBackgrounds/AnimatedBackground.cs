/*
 * Draws an animated backdrop on a Win2D CanvasAnimatedControl: a background image, a field of
 * drifting nodes drawn as circles, icons and edges, and optional fireworks. Canvas_Update moves
 * the simulation forward: it spawns nodes at the entry side, moves them by the scroll and their
 * own velocity, pushes overlapping nodes apart, fades out those that leave the bounds, and steps
 * the rockets and particles. Canvas_Draw renders the background and the nodes to separate command
 * lists, combines them by BlendMode, and lays the fireworks trail layer on top. Images load
 * asynchronously and are swapped in only if no newer load has begun. The setter, the image loads
 * and the canvas's Update and Draw share this state under _sync.
 */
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
    /// the edges between them) that enter on one side and scroll towards <see cref="AnimatedBackgroundAnimationSettings.Direction"/>,
    /// kept apart by their collision settings, and the fireworks of <see cref="AnimatedBackgroundAnimationSettings.FireworksEnabled"/>.
    /// </summary>
    public sealed partial class AnimatedBackground : UserControl
    {
        private const double ExplosionSpeed = 10; // a particle's greatest speed as its rocket bursts, per frame
        private const float MinParticleSize = 0.5f; // a particle shrunk below this is gone

        private readonly CanvasAnimatedControl _canvas = new() { ClearColor = Colors.Transparent };
        /// <summary>
        /// Guards the node, icon and spark lists, the bitmaps, the trail layer and the counters,
        /// because the setter and image loads can run while the canvas loop runs Update and Draw.
        /// </summary>
        private readonly object _sync = new();
        private readonly List<Node> _nodes = [];
        private readonly List<CanvasBitmap> _icons = [];
        private readonly List<Spark> _rockets = [];
        private readonly List<Spark> _particles = [];
        private readonly Random _random = new();
        private AnimatedBackgroundAnimationSettings _animation = new();
        private CanvasBitmap? _backgroundImage;
        /// <summary>
        /// Render target that keeps fireworks trails from frame to frame; it is dropped when the
        /// animation changes.
        /// </summary>
        private CanvasRenderTarget? _fireworksLayer;
        private Size _fireworksLayerSize;
        /// <summary>
        /// Nodes owed by the spawn rate but not yet added, kept as a fraction between frames.
        /// </summary>
        private double _spawnDue;
        /// <summary>
        /// Milliseconds since the last launch attempt.
        /// </summary>
        private double _launchDue;
        /// <summary>
        /// Each image load raises this number; a load whose number is no longer the latest throws
        /// its bitmaps away.
        /// </summary>
        private int _loadVersion;

        public AnimatedBackground()
        {
            Content = _canvas;
            // TrackAsyncAction makes the canvas wait for the images before it first runs Update
            // and Draw; CreateResources fires again for a new device, which loads the images there
            // again.
            _canvas.CreateResources += (sender, args) => args.TrackAsyncAction(LoadImagesAsync(sender).AsAsyncAction());
            _canvas.Update += Canvas_Update;
            _canvas.Draw += Canvas_Draw;
            // Detaching the canvas when the control leaves the tree lets it release its device
            // resources.
            Unloaded += (_, _) => _canvas.RemoveFromVisualTree();
        }

        public AnimatedBackgroundAnimationSettings Animation
        {
            get => _animation;
            set
            {
                lock (_sync)
                {
                    // Null falls back to default settings. Every node, rocket and particle, and
                    // the trail layer, is discarded, so the new animation starts empty instead of
                    // reusing bodies built for the old one.
                    _animation = value ?? new();
                    _nodes.Clear();
                    _spawnDue = 0;
                    _rockets.Clear();
                    _particles.Clear();
                    _launchDue = 0;
                    _fireworksLayer?.Dispose();
                    _fireworksLayer = null;
                }

                _canvas.ClearColor = ParseColor(_animation.BackgroundColor, Colors.Transparent);
                // A canvas that isn't ready yet will load the images in CreateResources, so only a
                // ready canvas reloads them here.
                if (_canvas.ReadyToDraw)
                {
                    _ = LoadImagesAsync(_canvas);
                }
            }
        }

        private async Task LoadImagesAsync(ICanvasResourceCreator device)
        {
            // The number is taken before any await, so the load started last holds the highest
            // one; the settings are read once, so a later change can't mix into this load.
            var version = Interlocked.Increment(ref _loadVersion);
            var settings = _animation;
            var background = await LoadBitmapAsync(device, settings.BackgroundImageUrl);
            var icons = new List<CanvasBitmap>();
            // Icons load only when DrawIcons is set, and any that fail are left out, so the list
            // can be shorter than IconUris.
            foreach (var uri in settings.DrawIcons ? settings.IconUris : [])
            {
                if (await LoadBitmapAsync(device, uri) is { } icon)
                {
                    icons.Add(icon);
                }
            }

            lock (_sync)
            {
                // A newer load has started, and its result wins even if this one finishes later:
                // with loads 1 and 2 started in turn, load 1 finishing last is discarded. Its
                // bitmaps are disposed because nothing else holds them.
                if (version != _loadVersion)
                {
                    background?.Dispose();
                    icons.ForEach(icon => icon.Dispose());
                    return;
                }

                // Old bitmaps are disposed inside the lock, so Draw is never using them at that
                // moment.
                _backgroundImage?.Dispose();
                _icons.ForEach(icon => icon.Dispose());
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

            // Paths are relative to the app's base directory and use '/' as separator on any
            // platform; a missing file gives null without raising an exception.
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
            // Seconds since the last update: node speeds are per second, while fireworks settings
            // are per sixtieth of a second.
            var seconds = args.Timing.ElapsedTime.TotalSeconds;
            var size = sender.Size;

            lock (_sync)
            {
                var settings = _animation;
                var scroll = DirectionVector(settings.Direction) * (float)settings.ScrollSpeed;

                // Example: a rate of 3 a second at 60 frames a second adds 0.05 a frame, so a node
                // spawns every 20 frames.
                _spawnDue += settings.NodeSpawnRate * seconds;
                while (_spawnDue >= 1 && _nodes.Count < settings.MaxNodes)
                {
                    _spawnDue--;
                    _nodes.Add(Spawn(settings, size));
                }

                // While the count sits at MaxNodes the owed amount would keep growing and then
                // come out as a burst once nodes are removed; the cap of 1 prevents that.
                _spawnDue = Math.Min(_spawnDue, 1);

                foreach (var node in _nodes)
                {
                    // Each node drifts with the shared scroll plus its own velocity.
                    node.Position += (scroll + node.Velocity) * (float)seconds;
                    node.Age += seconds;
                }

                // More passes settle crowded clusters better, at a cost that grows with the square
                // of the node count.
                for (var pass = 0; pass < settings.CollisionIterations; pass++)
                {
                    for (var i = 0; i < _nodes.Count; i++)
                    {
                        for (var j = i + 1; j < _nodes.Count; j++)
                        {
                            Separate(settings, _nodes[i], _nodes[j], pass == 0 ? seconds : 0);
                        }
                    }
                }

                // LeftAt is set once, in the first frame a node is beyond the bounds plus its
                // margin, and it stays set if the node drifts back in.
                foreach (var node in _nodes.Where(node => node.LeftAt is null && IsOutside(settings, size, node)))
                {
                    node.LeftAt = node.Age;
                }

                // For a node still inside, LeftAt is null, so the difference is null, the
                // comparison is false and the node stays; with a FadeOut of 0, a node goes in the
                // frame it leaves.
                _nodes.RemoveAll(node => node.Age - node.LeftAt >= settings.FadeOut / 1000);

                if (settings.FireworksEnabled)
                {
                    UpdateFireworks(settings, size, seconds);
                }
            }
        }

        // Keeps two nodes CollisionPadding apart, edge to edge. Each pass moves them apart by a share of the overlap
        // beyond the slop; once a frame (seconds > 0) a spring pushes them apart and damping and friction take from
        // their relative motion.
        private static void Separate(AnimatedBackgroundAnimationSettings settings, Node a, Node b, double seconds)
        {
            var delta = b.Position - a.Position;
            var distance = delta.Length();
            var overlap = a.Radius + b.Radius + settings.CollisionPadding - distance;
            if (overlap <= settings.CollisionSlopPx)
            {
                return;
            }

            // Nodes at the same point have no direction between them, so they are pushed apart
            // along X instead of dividing by zero.
            var normal = distance > 0 ? delta / distance : Vector2.UnitX;
            // Each node takes half the correction. Example: radii 10 and 10, padding 5 and
            // distance 20 give an overlap of 5; slop 1 and a correction factor of 0.5 give 2, so
            // each node moves 1 pixel if CollisionMaxCorrectionPx is at least 2.
            var correction = normal * (float)(Math.Min((overlap - settings.CollisionSlopPx) * settings.CollisionPositionCorrection, settings.CollisionMaxCorrectionPx) / 2);
            a.Position -= correction;
            b.Position += correction;

            if (seconds > 0)
            {
                // closing is negative while the nodes approach, so subtracting it times the
                // damping adds speed outward, and friction takes from the sideways part of their
                // relative motion; the change is split evenly, so the sum of their velocities
                // stays the same.
                var relative = b.Velocity - a.Velocity;
                var closing = Vector2.Dot(relative, normal);
                var change = normal * (float)(overlap * settings.CollisionSeparationSpring * seconds - closing * settings.CollisionImpulseDamping)
                    - (relative - normal * closing) * (float)settings.CollisionTangentFriction;
                a.Velocity -= change / 2;
                b.Velocity += change / 2;
            }
        }

        // Fireworks: rocket and particle speeds, gravity, resistance and shrink are per frame at 60 frames a second.
        private void UpdateFireworks(AnimatedBackgroundAnimationSettings settings, Size size, double seconds)
        {
            // At 60 frames a second this is 1, so the per-frame settings apply as written; at 30
            // frames a second it is 2.
            var frames = (float)(seconds * 60);

            _launchDue += seconds * 1000;
            // The timer resets to 0 instead of being reduced, so at most one rocket launches per
            // update; once FireworksMaxRockets is reached, the interval passes with no launch.
            if (_launchDue >= settings.FireworksLaunchIntervalMs)
            {
                _launchDue = 0;
                if (_rockets.Count < settings.FireworksMaxRockets)
                {
                    _rockets.Add(Launch(settings, size));
                }
            }

            foreach (var rocket in _rockets)
            {
                // Screen Y grows downward, so gravity slows a rocket that was launched with a
                // negative Y velocity.
                rocket.Velocity.Y += (float)settings.FireworksRocketGravity * frames;
                rocket.Position += rocket.Velocity * frames;
            }

            // A rocket explodes at the top of its climb.
            foreach (var rocket in _rockets.Where(rocket => rocket.Velocity.Y >= 0))
            {
                Explode(settings, rocket);
            }

            // Uses the same test as the loop above, so the rockets just exploded are the ones
            // removed.
            _rockets.RemoveAll(rocket => rocket.Velocity.Y >= 0);

            foreach (var particle in _particles)
            {
                // Raising the per-frame factors to the frame count keeps the decay independent of
                // frame rate: a resistance of 0.95 at 30 frames a second, where frames is 2, gives
                // 0.9025 per update.
                particle.Velocity *= (float)Math.Pow(settings.FireworksParticleResistance, frames);
                particle.Velocity.Y += (float)settings.FireworksParticleGravity * frames;
                particle.Position += particle.Velocity * frames;
                particle.Size *= (float)Math.Pow(particle.Shrink, frames);
            }

            _particles.RemoveAll(particle => particle.Size < MinParticleSize);
            if (_particles.Count > settings.FireworksMaxParticles)
            {
                // Above the cap, the oldest particles at the front go first: with a cap of 1000
                // and 1200 particles, the first 200 are removed, and a negative cap removes all of
                // them.
                _particles.RemoveRange(0, _particles.Count - Math.Max(0, settings.FireworksMaxParticles));
            }
        }

        private Spark Launch(AnimatedBackgroundAnimationSettings settings, Size size)
        {
            var colors = settings.FireworksColors;
            // Starts at a random x, FireworksLaunchBottomOffset above the bottom, drifting
            // sideways by up to half of FireworksRocketHorizontalVelocity either way and rising at
            // FireworksRocketVelocityMin plus up to FireworksRocketVelocityRange; a color that
            // won't parse is white, and Shrink stays 0 because only particles shrink.
            return new Spark
            {
                Position = new Vector2((float)(_random.NextDouble() * size.Width), (float)(size.Height - settings.FireworksLaunchBottomOffset)),
                Velocity = new Vector2(
                    (float)((_random.NextDouble() - 0.5) * settings.FireworksRocketHorizontalVelocity),
                    (float)-(settings.FireworksRocketVelocityMin + _random.NextDouble() * settings.FireworksRocketVelocityRange)),
                Size = (float)settings.FireworksRocketSize,
                Color = colors.Length == 0 ? Colors.White : ParseColor(colors[_random.Next(colors.Length)], Colors.White)
            };
        }

        private void Explode(AnimatedBackgroundAnimationSettings settings, Spark rocket)
        {
            // Between FireworksExplosionMinParticles and that plus
            // FireworksExplosionExtraParticles, both ends included; a negative extra counts as 0,
            // because Random.Next rejects a negative bound.
            var count = settings.FireworksExplosionMinParticles + _random.Next(Math.Max(0, settings.FireworksExplosionExtraParticles) + 1);
            for (var i = 0; i < count; i++)
            {
                var angle = _random.NextDouble() * Math.PI * 2;
                // The cosine of a uniform angle from 0 to π/2 lies mostly near 1, so most
                // particles leave at close to ExplosionSpeed.
                var speed = Math.Cos(_random.NextDouble() * Math.PI / 2) * ExplosionSpeed;
                _particles.Add(new Spark
                {
                    Position = rocket.Position,
                    Velocity = new Vector2((float)(Math.Cos(angle) * speed), (float)(Math.Sin(angle) * speed)),
                    Size = (float)settings.FireworksParticleSize,
                    Shrink = (float)(settings.FireworksParticleShrinkMin + _random.NextDouble() * settings.FireworksParticleShrinkRange),
                    Color = rocket.Color
                });
            }
        }

        private void Canvas_Draw(ICanvasAnimatedControl sender, CanvasAnimatedDrawEventArgs args)
        {
            lock (_sync)
            {
                var settings = _animation;
                var size = sender.Size;

                // Background and nodes go to separate command lists so that BlendMode can combine
                // them as two images.
                using var background = new CanvasCommandList(sender);
                using (var session = background.CreateDrawingSession())
                {
                    if (_backgroundImage is not null)
                    {
                        session.DrawImage(_backgroundImage, FitRect(settings, _backgroundImage.Size, size), _backgroundImage.Bounds);
                    }
                }

                // The layer applies NodesOpacity to all the nodes at once, so where circles and
                // edges overlap their opacity doesn't add up.
                using var nodes = new CanvasCommandList(sender);
                using (var session = nodes.CreateDrawingSession())
                using (session.CreateLayer((float)Math.Clamp(settings.NodesOpacity, 0, 1)))
                {
                    DrawNodes(session, settings);
                }

                using var composed = Compose(settings.BlendMode, background, nodes);
                args.DrawingSession.DrawImage(composed);

                // Fireworks are drawn after the blend, so BlendMode never affects them; a canvas
                // with no size skips them, so no trail layer of zero size is made.
                if (settings.FireworksEnabled && size.Width > 0 && size.Height > 0)
                {
                    DrawFireworks(sender, args.DrawingSession, settings, size);
                }
            }
        }

        // The fireworks stay on a layer of their own: each frame the fade fill takes FireworksFadeFillAlpha of what is
        // there, so rockets and particles leave trails, before they are drawn again.
        private void DrawFireworks(ICanvasAnimatedControl sender, CanvasDrawingSession target, AnimatedBackgroundAnimationSettings settings, Size size)
        {
            // Recreated, losing its trails, when the device is new or the canvas size has changed.
            if (_fireworksLayer is null || _fireworksLayer.Device != sender.Device || _fireworksLayerSize != size)
            {
                _fireworksLayer?.Dispose();
                _fireworksLayer = new CanvasRenderTarget(sender, size);
                _fireworksLayerSize = size;
            }

            // DestinationOut with this color erases that share of the layer: 0.2 gives 51 of 255,
            // so a trail keeps about 80% of its opacity each frame.
            var fadeAlpha = (byte)(255 * Math.Clamp(settings.FireworksFadeFillAlpha, 0, 1));
            using (var session = _fireworksLayer.CreateDrawingSession())
            using (var fade = new ColorSourceEffect { Color = Color.FromArgb(fadeAlpha, 0, 0, 0) })
            {
                session.DrawImage(fade, Vector2.Zero, _fireworksLayer.Bounds, 1, CanvasImageInterpolation.Linear, CanvasComposite.DestinationOut);
                foreach (var rocket in _rockets)
                {
                    session.FillCircle(rocket.Position, rocket.Size, rocket.Color);
                }

                foreach (var particle in _particles)
                {
                    // With flicker on, each particle gets a random alpha every frame.
                    session.FillCircle(particle.Position, particle.Size, WithAlpha(particle.Color, settings.FireworksParticleFlicker ? _random.NextDouble() : 1));
                }
            }

            target.DrawImage(_fireworksLayer, Vector2.Zero, _fireworksLayer.Bounds, (float)Math.Clamp(settings.FireworksOpacity, 0, 1));
        }

        private void DrawNodes(CanvasDrawingSession session, AnimatedBackgroundAnimationSettings settings)
        {
            foreach (var node in _nodes)
            {
                // The node color is faded by Fade, and edges use half of that alpha.
                var color = WithAlpha(node.Color, Fade(settings, node));
                if (settings.DrawEdges)
                {
                    // Each node links to its Links nearest other nodes by squared distance, picked
                    // again each frame, so the edges change as the nodes move.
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
                    // node.Icon is a random non-negative number, so the modulo always picks a
                    // valid icon, and a node keeps the same icon while the icon set doesn't
                    // change.
                    var icon = _icons[node.Icon % _icons.Count];
                    // The diameter is never below IconMinDiameter; with pulsing on it swings by
                    // PulseIconWidthAmplitude around that size, so an amplitude of 0.1 gives 90%
                    // to 110%.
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

        /// <summary>
        /// Lighter adds the colors together; any mode not listed draws the nodes over the
        /// background.
        /// </summary>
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
            // The radius is uniform between MinNodeRadius and MaxNodeRadius, and the spawn area is
            // the canvas less the bounds.
            var radius = (float)(settings.MinNodeRadius + _random.NextDouble() * (settings.MaxNodeRadius - settings.MinNodeRadius));
            var along = (float)_random.NextDouble();
            var width = (float)(size.Width - settings.BoundsLeft - settings.BoundsRight);
            var height = (float)(size.Height - settings.BoundsTop - settings.BoundsBottom);
            // Nodes start one radius beyond the entry edge, out of sight, while IsOutside allows
            // two radii, so a new node isn't taken as having left. Example: Direction Left, width
            // 800, no bounds and radius 10 give x 810.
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
            // The node's own speed is up to a quarter of MaxNodeSpeed in a random direction, added
            // to the scroll.
            var speed = _random.NextDouble() * settings.MaxNodeSpeed * 0.25;
            var colors = settings.NodeColors;

            // Links is drawn from MinLinksPerNode to MaxLinksPerNode inclusive, with the upper end
            // raised to the lower if it is smaller, plus one more at ExtraLinkChance when
            // EnableExtraLink is on.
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
            // The margin is two radii past the bounds, and newly spawned nodes start inside it.
            var margin = node.Radius * 2;
            return node.Position.X < settings.BoundsLeft - margin
                || node.Position.Y < settings.BoundsTop - margin
                || node.Position.X > size.Width - settings.BoundsRight + margin
                || node.Position.Y > size.Height - settings.BoundsBottom + margin;
        }

        // FadeIn: the milliseconds a new node takes to appear; FadeOut: those it takes to go once it has left the bounds.
        private static double Fade(AnimatedBackgroundAnimationSettings settings, Node node)
        {
            // Example: a FadeIn of 500 and an age of 0.25 s give 0.5; a fade time of zero or less
            // means no fade.
            var fadeIn = settings.FadeIn <= 0 ? 1 : Math.Clamp(node.Age * 1000 / settings.FadeIn, 0, 1);
            var fadeOut = node.LeftAt is not { } leftAt || settings.FadeOut <= 0 ? 1 : Math.Clamp(1 - (node.Age - leftAt) * 1000 / settings.FadeOut, 0, 1);
            return Math.Min(fadeIn, fadeOut);
        }

        private static Rect FitRect(AnimatedBackgroundAnimationSettings settings, Size image, Size target)
        {
            // contain fits the whole image and leaves bands, while any other value covers the
            // canvas and crops the image. Example: a 1000×500 image on an 800×600 canvas scales by
            // 0.8 to 800×400 at y 100 when contained, or by 1.2 to 1200×600 at x −200 otherwise.
            var scaleX = target.Width / image.Width;
            var scaleY = target.Height / image.Height;
            var scale = settings.BackgroundSize == "contain" ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
            var width = image.Width * scale;
            var height = image.Height * scale;
            return new Rect((target.Width - width) / 2, (target.Height - height) / 2, width, height);
        }

        /// <summary>
        /// Screen coordinates with y pointing down; Left is also the fallback.
        /// </summary>
        private static Vector2 DirectionVector(AnimatedBackgroundDirection direction) => direction switch
        {
            AnimatedBackgroundDirection.Up => new Vector2(0, -1),
            AnimatedBackgroundDirection.Right => new Vector2(1, 0),
            AnimatedBackgroundDirection.Down => new Vector2(0, 1),
            _ => new Vector2(-1, 0)
        };

        /// <summary>
        /// Multiplies the color's own alpha, so a half-transparent color at 0.5 ends at a quarter.
        /// </summary>
        private static Color WithAlpha(Color color, double alpha) => Color.FromArgb((byte)(color.A * Math.Clamp(alpha, 0, 1)), color.R, color.G, color.B);

        private static Color ParseColor(string? value, Color fallback)
        {
            // Six hex digits are read as RRGGBB with full alpha and eight as AARRGGBB, so
            // #80FF0000 is half-transparent red; any other length, or text that isn't hex, gives
            // the fallback.
            var hex = value?.Trim().TrimStart('#') ?? string.Empty;
            if (hex.Length is not (6 or 8) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out var rgb))
            {
                return fallback;
            }

            var argb = hex.Length == 6 ? 0xFF000000 | rgb : rgb;
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>
        /// Position is in pixels and Velocity in pixels per second; Age is seconds since spawn and
        /// LeftAt is the Age at which the node first left the bounds.
        /// </summary>
        private sealed class Node
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Radius;
            public Color Color;
            public int Icon;
            public int Links;
            public double Age;
            public double? LeftAt;
        }

        /// <summary>
        /// Velocity is per frame at 60 frames a second, and Shrink is the size factor per such
        /// frame.
        /// </summary>
        private sealed class Spark
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Size;
            public float Shrink;
            public Color Color;
        }
    }
}

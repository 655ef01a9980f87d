/*
 * Holds the tunable values for an animated background as mutable auto-properties, each with a
 * default, grouped into general appearance, node behaviour, sizing, motion and collision, links
 * and fireworks. The class keeps no other state and runs no logic, so a new instance always starts
 * from these defaults and nothing here checks that paired minimum and maximum values stay ordered.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Microsoft.UI;
using Windows.UI;
using Windows.System;

namespace Velrero.Client.Controls;

public sealed class AnimatedBackgroundAnimationSettings
{
    // General
    public string BackgroundColor { get; set; } = "transparent";
    /// <summary>
    /// These strings hold CSS background keywords such as "cover", "center center" and "no-repeat"
    /// as plain text, so any value is accepted here.
    /// </summary>
    public string BackgroundSize { get; set; } = "cover";
    public string BackgroundPosition { get; set; } = "center center";
    public string BackgroundRepeat { get; set; } = "no-repeat";
    /// <summary>
    /// Declared nullable and defaulted to null, so no background image is set unless a caller
    /// assigns one.
    /// </summary>
    public string? BackgroundImageUrl { get; set; } = null!;
    public AnimatedBackgroundBlendMode BlendMode { get; set; } = AnimatedBackgroundBlendMode.Off;
    public bool DrawEdges { get; set; } = false;
    public bool FillNodes { get; set; } = false;
    public double BoundsTop { get; set; } = 80;
    public double BoundsRight { get; set; } = -100;
    public double BoundsBottom { get; set; } = -100;
    public double BoundsLeft { get; set; } = -100;
    public AnimatedBackgroundDirection Direction { get; set; } = AnimatedBackgroundDirection.Left;
    public double ScrollSpeed { get; set; } = 21;


    // Node properties
    public bool PulseIconWidth { get; set; } = false;
    public double NodeSpawnRate { get; set; } = 10;
    public int MaxNodes { get; set; } = 20;
    public double MinNodeRadius { get; set; } = 12;
    public double MaxNodeRadius { get; set; } = 32;
    public double MaxNodeSpeed { get; set; } = 40;
    public double CollisionPadding { get; set; } = 48;
    public int CollisionIterations { get; set; } = 5;
    public double FadeIn { get; set; } = 110;
    public double FadeOut { get; set; } = 110;
    /// <summary>
    /// Ten entries: seven share one value and three share another. The setter stores the array
    /// reference itself, so later changes to a caller's array show up in these settings.
    /// </summary>
    public string[] NodeColors { get; set; } = ["#C5CFD4", "#C5CFD4", "#C5CFD4", "#C5CFD4", "#C5CFD4", "#C5CFD4", "#C5CFD4", "#F6D988", "#F6D988", "#F6D988"];
    /// <summary>
    /// Empty by default, as FireworksColors also is.
    /// </summary>
    public string[] IconUris { get; set; } = [];
    public bool DrawIcons { get; set; } = true;

    // rendered icon/node sizing 
    public double IconMinDiameter { get; set; } = 1;
    public double IconScale { get; set; } = 1;
    public double NodesOpacity { get; set; } = 1;
    public double PulseIconWidthAmplitude { get; set; } = 0.22;
    public double PulseIconWidthFrequency { get; set; } = 6;

    // motion/bounce/collision
    public double InvisibleBouncePad { get; set; } = 20;
    public double BounceDamping { get; set; } = 0.97;
    public double CollisionPositionCorrection { get; set; } = 1;
    public double CollisionSlopPx { get; set; } = 0.4;
    public double CollisionMaxCorrectionPx { get; set; } = 10;
    public double CollisionSeparationSpring { get; set; } = 6;
    public double CollisionImpulseDamping { get; set; } = 0.03;
    public double CollisionTangentFriction { get; set; } = 0.01;

    // links per node
    public int MinLinksPerNode { get; set; } = 1;
    /// <summary>
    /// With the defaults, links per node span 1 to 3, and EnableExtraLink with ExtraLinkChance 0.25
    /// sits alongside them.
    /// </summary>
    public int MaxLinksPerNode { get; set; } = 3;
    public bool EnableExtraLink { get; set; } = true;
    public double ExtraLinkChance { get; set; } = 0.25;

    // Firework
    public bool FireworksEnabled { get; set; } = false;
    public double FireworksOpacity { get; set; } = 0.8;
    public double FireworksFadeFillAlpha { get; set; } = 0.05;
    public int FireworksMaxParticles { get; set; } = 400;
    public int FireworksMaxRockets { get; set; } = 5;
    public int FireworksLaunchIntervalMs { get; set; } = 800;
    public double FireworksLaunchBottomOffset { get; set; } = 100;
    public double FireworksRocketVelocityMin { get; set; } = 4;
    /// <summary>
    /// With the defaults, rocket vertical velocity spans 4 (the minimum) to 8 (the minimum plus
    /// this range).
    /// </summary>
    public double FireworksRocketVelocityRange { get; set; } = 4; // max - min
    public double FireworksRocketHorizontalVelocity { get; set; } = 4;
    public double FireworksRocketSize { get; set; } = 2;
    public double FireworksRocketGravity { get; set; } = 0.05;
    public double FireworksParticleSize { get; set; } = 2;
    public int FireworksExplosionMinParticles { get; set; } = 50;
    /// <summary>
    /// With the defaults, one explosion spans 50 to 130 particles.
    /// </summary>
    public int FireworksExplosionExtraParticles { get; set; } = 80; // range added to min
    public double FireworksParticleGravity { get; set; } = 0.25;
    public double FireworksParticleResistance { get; set; } = 0.92;
    public double FireworksParticleShrinkMin { get; set; } = 0.96;
    /// <summary>
    /// With the defaults, the particle shrink factor spans 0.96 to 0.99.
    /// </summary>
    public double FireworksParticleShrinkRange { get; set; } = 0.03; // max - min
    public bool FireworksParticleFlicker { get; set; } = true;

    /// <summary>
    /// Like the other arrays, assigning this property replaces the reference rather than copying
    /// the contents.
    /// </summary>
    public string[] FireworksColors { get; set; } = [];
}

/*
 * Arms the FSR3 runner while the upscaler setting selects FSR3, disarms it otherwise, and forwards
 * each tick to the diagnostics.
 */
namespace SBGVisuals;

/// <summary>
///     Turns the FSR3 upscaler on and off with the upscaler setting. Its tick drives the FSR3 diagnostics.
/// </summary>
internal sealed class Fsr3Feature : Feature
{
    public override string Name => "A18 fsr3";
    protected override bool Enabled => Cfg.Upscaler.Value == UpscalerChoice.FSR3;
    protected override void Apply() => Fsr3Run.Apply();
    protected override void Restore() => Fsr3Run.Disarm();

    // Diagnostics only, see Fsr3Debug.
    protected override void Tick() => Fsr3Debug.Tick();
}

/*
 * Two features share DofVolume: each calls its Update every tick, and the per-frame guard there
 * keeps it to one run when both are on. On restore, each destroys the volume only if neither
 * tilt-shift nor photo depth of field is still wanted, so switching one off leaves the other
 * working.
 */
using UnityEngine;

namespace SBGVisuals
{
    internal sealed class TiltShiftFeature : Feature
    {
        public override string Name { get { return "C8 tilt-shift"; } }
        protected override bool Enabled { get { return Cfg.TiltOn.Value; } }

        protected override void Apply() { }
        protected override void Restore() { if (!DofVolume.Used) DofVolume.Off(); }
        protected override void Tick() { DofVolume.Update(); }
    }

    internal sealed class PhotoDofFeature : Feature
    {
        public override string Name { get { return "C9 photo depth of field"; } }
        protected override bool Enabled { get { return Cfg.PhotoDofOn.Value; } }

        protected override void Apply() { }
        protected override void Restore() { if (!DofVolume.Used) DofVolume.Off(); }
        protected override void Tick() { DofVolume.Update(); }
    }
}

/*
 * Holds at most one armed object between Begin and a matching End, so the undo happens only for
 * the object that was altered. Release clears the latch whatever it holds.
 */
namespace SBGVisuals
{
    /// Pairing between the altered perspective projection and its undo. Begin is called
    /// before the original runs and the postfix checks the result against what Begin
    /// handed over.
    public sealed class JitterLatch<T> where T : class
    {
        private T applied;

        public bool IsApplied { get { return applied != null; } }

        public void Begin(T cam)
        {
            // Overwrites any earlier arming.
            applied = cam;
        }

        /// Returns the camera that was altered iff it is the same one being reset at
        /// the end. Any other camera leaves the remembered pair alone.
        public T End(T cam)
        {
            // A null or different camera returns null and keeps the armed one, so a later End with
            // the right camera still finds it.
            if (applied == null || !ReferenceEquals(applied, cam))
                return null;
            var found = applied;
            applied = null;
            return found;
        }

        /// Unconditional release for restore-time cleanup.
        public T Release()
        {
            var found = applied;
            applied = null;
            return found;
        }
    }
}

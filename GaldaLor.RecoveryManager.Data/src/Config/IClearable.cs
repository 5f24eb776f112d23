namespace GaldaLor.RecoveryManager.Data.Config
{
    /// <summary>
    ///   Implementing classes should clear member variables that are structures.
    /// </summary>
    public interface IClearable
    {
        /// <summary>
        /// Resets held values so the object can be filled again.
        /// </summary>
        void Clear();
    }
}

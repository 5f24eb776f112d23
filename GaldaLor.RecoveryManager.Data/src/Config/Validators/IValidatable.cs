namespace GaldaLor.RecoveryManager.Data.Config.Validators
{
    /// <summary>
    ///   Classes that implement override method should implement this interface and
    ///   validate content of the class.
    /// </summary>
    public interface IValidatable
    {
        /// <summary>
        ///   Validate the object
        /// </summary>
        ValidationResult Validate();
    }
}

/*
 * Holds a single validation message. Only this assembly can set it, and ToString returns it
 * unchanged.
 */
namespace GaldaLor.RecoveryManager.Data.Config.Validators
{
    public class ValidationError
    {
        public string ErrorMessage { get; internal set; }

        public override string ToString()
        {
            return ErrorMessage;
        }
    }
}

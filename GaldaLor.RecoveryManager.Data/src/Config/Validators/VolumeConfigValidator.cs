/*
 * Checks a volume configuration. A null object fails at once; otherwise a blank volume name is
 * recorded and the results of validating both connections are merged in.
 */
using System;

namespace GaldaLor.RecoveryManager.Data.Config.Validators
{
    public class VolumeConfigValidator : IValidator<VolumeConfig>
    {
        public ValidationResult Validate(VolumeConfig obj)
        {
            var result = new ValidationResult() { IsValid = true };
            if (obj == null)
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError()
                {
                    ErrorMessage = "ServiceConfiguration object is null",
                });
                return result;
            }

            if (String.IsNullOrWhiteSpace(obj.Volume))
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "Volume must be not null or whitespace"
                });
            }

            // Both members are ControllerConnection objects checked through the same Validate, so
            // NdmpCredential is held to the same rules as Connection.
            var connectionResult = obj.Connection.Validate();
            result.Combine(connectionResult);

            var ndmpResult = obj.NdmpCredential.Validate();
            result.Combine(ndmpResult);

            return result;
        }
    }
}

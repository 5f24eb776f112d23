/*
 * Checks a controller connection. A null object fails at once; otherwise a blank hostname is
 * recorded and the credential checks are merged in, so all problems are reported together.
 */
using System;

namespace GaldaLor.RecoveryManager.Data.Config.Validators
{
    public class ControllerConnectionValidator : IValidator<ControllerConnection>
    {
        public ValidationResult Validate(ControllerConnection obj)
        {
            var result = new ValidationResult() { IsValid = true };
            if (obj == null)
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError()
                {
                    ErrorMessage = "ControllerConnection object is null",
                });
                return result;
            }

            if (String.IsNullOrWhiteSpace(obj.Hostname))
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "Hostname must be not null or whitespace"
                });
            }

            // The cast binds the call to the Validate that Credential exposes, and its errors are
            // merged into this result.
            var credentialResults = ((Credential)obj).Validate();
            result.Combine(credentialResults);

            return result;
        }
    }
}

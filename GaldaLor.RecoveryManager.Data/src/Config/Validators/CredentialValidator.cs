/*
 * Checks a credential. A null object fails at once; otherwise the username must not be blank. The
 * password is not checked, so an empty password passes.
 */
using System;

namespace GaldaLor.RecoveryManager.Data.Config.Validators
{
    public class CredentialValidator : IValidator<Credential>
    {
        public ValidationResult Validate(Credential obj)
        {
            var result = new ValidationResult() { IsValid = true };
            if (obj == null)
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError()
                {
                    ErrorMessage = "Credential object is null",
                });
                return result;
            }

            // A whitespace-only name such as "  " fails, just as null or empty does.
            if (String.IsNullOrWhiteSpace(obj.Username))
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "Username must be not null or whitespace"
                });
            }

            return result;
        }
    }
}

/*
 * Checks a SnapConfig. The destination must not be blank, and the inherited volume checks are run
 * and merged, so errors from both levels come back in one result.
 */
using System;

namespace GaldaLor.RecoveryManager.Data.Config.Validators
{
    public class SnapConfigValidator : IValidator<SnapConfig>
    {
        public ValidationResult Validate(SnapConfig obj)
        {
            var result = new ValidationResult() { IsValid = true };
            if (obj == null)
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError()
                {
                    ErrorMessage = "SnapConfig object is null",
                });
                return result;
            }

            if (String.IsNullOrWhiteSpace(obj.Destination))
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "Destination must be not null or whitespace"
                });
            }

            // The cast is required: SnapConfig.Validate hides VolumeConfig.Validate, and calling
            // it without the cast would come back into this validator endlessly.
            var volumeResult = ((VolumeConfig)obj).Validate();
            result.Combine(volumeResult);

            return result;
        }
    }
}

/*
 * Collects a pass or fail flag and a list of error messages. Combine merges child results into a
 * parent, so nested checks report together.
 */
using System.Collections.Generic;
using System.Text;

namespace GaldaLor.RecoveryManager.Data.Config.Validators
{
    public class ValidationResult
    {
        public ValidationResult()
        {
            this.Errors = new List<ValidationError>();
        }

        /// <summary>
        /// Starts false, as any bool does, so the validators here set it to true before running
        /// their checks.
        /// </summary>
        public bool IsValid { get; internal set; }

        public List<ValidationError> Errors { get; private set; }


        public void Combine(ValidationResult result)
        {
            // Once false, it stays false. Errors are copied only from a failed result, so a valid
            // child adds nothing.
            this.IsValid = this.IsValid && result.IsValid;
            if (!result.IsValid && result.Errors != null && result.Errors.Count > 0)
            {
                this.Errors.AddRange(result.Errors);
            }
        }

        public override string ToString()
        {
            var output = new StringBuilder();

            if (this.IsValid)
            {
                output.AppendLine("Valid");
            }
            else
            {
                // Example: a failed result with two errors prints "Validation Failed:" followed by
                // one message per line.
                output.AppendLine("Validation Failed:");
                foreach(var error in this.Errors)
                {
                    output.AppendLine(error.ToString());
                }
            }

            return output.ToString();
        }
    }
}

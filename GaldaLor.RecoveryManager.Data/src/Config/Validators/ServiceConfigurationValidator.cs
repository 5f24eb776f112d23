/*
 * Checks a whole service configuration. Each range and URL rule adds its own error instead of
 * stopping, and the nested volume and snap configurations are validated and merged in, so one call
 * lists every problem found. Only a null configuration returns early with a single error.
 */
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Infrastructure;
using System;

namespace GaldaLor.RecoveryManager.Data.Config.Validators
{
    public class ServiceConfigurationValidator : IValidator<ServiceConfiguration>
    {
        public ValidationResult Validate(ServiceConfiguration obj)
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

            // The range is inclusive: 1 and 18 pass, while 0 and 19 fail.
            if (obj.WorkerThreadCount < 1 || obj.WorkerThreadCount > 18)
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "WorkerThreadCount must be between 1 and 18"
                });
            }

            if (obj.NdmpRetryCount < 0 || obj.NdmpRetryCount > 100)
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "NdmpRetryCount must be between 0 and 100"
                });
            }

            // TotalMinutes and TotalDays are fractional. 30 seconds fails; exactly 24 hours passes
            // because TotalDays is then 1; 24 hours plus one second fails.
            if (obj.NdmpTimeout.TotalMinutes < 1 || obj.NdmpTimeout.TotalDays > 1)
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "NdmpTimeout must be between 1 minute and 1 day"
                });
            }

            if (obj.QueueRetryTimeSpan.TotalMinutes < 1 || obj.QueueRetryTimeSpan.TotalDays > 1)
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "QueueRetryTimeSpan must be between 1 minute and 1 day"
                });
            }

            if (obj.ServicePollTime.TotalMinutes < 1 || obj.ServicePollTime.TotalDays > 1)
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "ServicePollTime must be between 1 minute and 1 day"
                });
            }

            // A blank URL also fails Uri.TryCreate below, so it reports two errors.
            if (String.IsNullOrWhiteSpace(obj.StorageCenterUrl))
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "StorageCenterUrl must be not null or whitespace"
                });
            }

            Uri uri;
            if (Uri.TryCreate(obj.StorageCenterUrl, UriKind.Absolute, out uri))
            {
                if (!uri.Scheme.Equals("http") && !uri.Scheme.Equals("https"))
                {
                    result.IsValid = false;
                    result.Errors.Add(new ValidationError
                    {
                        ErrorMessage = "StorageCenterUrl must be HTTP or HTTPS"
                    });
                }
                if (!uri.AbsolutePath.Equals("/"))
                {
                    result.IsValid = false;
                    result.Errors.Add(new ValidationError
                    {
                        ErrorMessage = "StorageCenterUrl can not have anything in the path"
                    });
                }
            }
            else
            {
                result.IsValid = false;
                result.Errors.Add(new ValidationError
                {
                    ErrorMessage = "StorageCenterUrl is not a valid URL"
                });
            }

            // VolumeConfig.Validate runs the plain volume checks. Each SnapConfig below gets its
            // own checks, including Destination.
            var vResult = obj.VolumeConfig.Validate();
            result.Combine(vResult);

            // An empty list adds nothing. Each entry's errors are appended in list order.
            foreach (var snapconfig in obj.SnapConfigs)
            {
                var snapResult = snapconfig.Validate();
                result.Combine(snapResult);
            }

            return result;
        }
    }
}

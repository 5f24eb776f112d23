/*
 * Translates a failed toolkit cmdlet call into this program's own exception types. The connect
 * methods in ControllerUtil call it inside their catch blocks and throw whatever it returns. Each
 * translated exception keeps the toolkit message and carries the original cmdlet exception as its
 * inner exception.
 */
using System;
using System.Linq;
using DataONTAP.Proxy;
using GaldaLor.Ontapi;

namespace GaldaLor.RecoveryManager.DataONTAP {
    public class ExceptionUtil {
        /// <summary>
        /// Convert an exception from the toolkit to one of our own exception types.
        /// </summary>
        public static Exception ParseToolkitException(ProxyCmdletException cmdletException) {
            // Only the first error record is examined; any later records stay reachable only
            // through the inner cmdlet exception.
            var toolkitExpection = cmdletException.Error.FirstOrDefault();
            if (toolkitExpection == null) {
                return cmdletException;
            }
            // The type checks run top to bottom and the first match wins. A check placed higher
            // takes precedence when an exception matches more than one type.
            if (toolkitExpection.Exception is NaAuthException) {
                var exception =
                    new Exceptions.AuthException(toolkitExpection.Exception.Message, cmdletException);
                return exception;
            }
            if (toolkitExpection.Exception is NaConnectionException) {
                var exception =
                    new Exceptions.ConnectionException(toolkitExpection.Exception.Message, cmdletException);
                return exception;
            }
            if (toolkitExpection.Exception is NaConnectionTimeoutException) {
                var exception =
                    new Exceptions.ConnectionTimeoutException(toolkitExpection.Exception.Message, cmdletException);
                return exception;
            }
            if (toolkitExpection.Exception is NaUnknownErrnoException) {
                var exception =
                    new Exceptions.UnknownErrnoException(toolkitExpection.Exception.Message, cmdletException);
                return exception;
            }
            if (toolkitExpection.Exception is NaErrnoException) {
                var exception =
                    new Exceptions.ErrnoException(toolkitExpection.Exception.Message, cmdletException);
                return exception;
            }
            if (toolkitExpection.Exception is NaApiFailedException) {
                var exception =
                    new Exceptions.ApiFailedException(toolkitExpection.Exception.Message, cmdletException);
                return exception;
            }
            // This catch-all keeps the toolkit message but gives the caller only a plain Exception
            // type.
            if (toolkitExpection.Exception is NaException) {
                var exception =
                    new Exception(toolkitExpection.Exception.Message, cmdletException);
                return exception;
            }

            // Other errors come back unchanged, so the caller rethrows the original cmdlet
            // exception.
            return cmdletException;
        }
    }    
}

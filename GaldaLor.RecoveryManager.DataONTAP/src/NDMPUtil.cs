/*
 * Checks NDMP credentials by opening and at once closing a connection. Field validation comes
 * first, then host-name resolution, then an MD5-authenticated NDMP session. A failure at any step
 * is reported as false rather than thrown.
 */
using DataONTAP.PowerShell.SDK.Cmdlets.Ndmp;
using DataONTAP.PowerShell.SDK.Cmdlets.Ndmp.Message.Connect;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Config.Validators;
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.DataONTAP {
    public static class NDMPUtil {
        /// <summary>
        /// Builds a connection with the given ip, username and password. Returns true
        /// if the connection has established successful; otherwise, returns false.
        /// </summary>
        public static bool ValidateConnection(ControllerConnection ndmpCredentials) {
            var controllerConnectionValidator = new ControllerConnectionValidator();
            var controllerConnectionValidationResult = controllerConnectionValidator.Validate(ndmpCredentials);
            if (!controllerConnectionValidationResult.IsValid) {
                return false;
            }

            var ipAddress = HostUtil.GetIPAddress(ndmpCredentials.Hostname);
            if (null == ipAddress) {
                return false;
            }
            try {
                // The session exists only to prove the login works; the using block disposes it as
                // soon as it is built.
                using (new NdmpConnection(ipAddress, 10000, 0x04, NdmpMessageAuthType.Md5, ndmpCredentials.Username, ndmpCredentials.Password)) {
                }
            }
            catch (System.Exception) {
                // Network, authentication and protocol errors all become false, so callers cannot
                // tell which step failed.
                return false;
            }

            return true;
        }
    }
}

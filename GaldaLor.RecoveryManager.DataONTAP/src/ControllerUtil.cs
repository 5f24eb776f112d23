using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security;
using DataONTAP.Proxy;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Log;


namespace GaldaLor.RecoveryManager.DataONTAP {
    public static class ControllerUtil {
        /// <summary>
        /// Keyed by the connection's string form, so two connections with the same string share one
        /// cached controller; safe for the service's parallel workers.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IController> _controllers = new ConcurrentDictionary<string, IController>();

        /// <summary>
        /// If we already have a connected controller for this connection string,
        /// then get it from our cache and return the cached connection.
        /// </summary>
        private static IController GetCachedController(ControllerConnection connection) {
            IController controller;
            if (_controllers.TryGetValue(connection.ToString(), out controller)) {
                typeof (ControllerUtil).FullName.Log().Debug("found controller connection in cache");
                return controller;
            }

            return null;
        }
        
        #region Connect to Cmode, 7Mode and Unknown controller
        
        /// <summary>
        /// Attempts to connect to Cmode controller.
        /// </summary>
        public static CmodeController GetCmodeController(ControllerConnection connection) {
            var cachedController = GetCachedController(connection);
            // A cached controller of the other mode counts as a miss here, and a fresh Cmode
            // connection then replaces it in the cache.
            if (cachedController is CmodeController) {
                return cachedController as CmodeController;
            }

            var proxy = ProxySingleton.Instance;
            var credentials = BuildCredentials(connection.Username, connection.Password);
            try {
                var controller =
                    proxy.NcController.Connect(new[] { connection.Hostname }, credential: credentials,
                                               vserver: connection.VfilerOrVserver,
                                               attributes: NcController.ConnectAttributes.Quick).FirstOrDefault();
                if (controller != null) {
                    var cmodeController = new CmodeController(controller);
                    _controllers[connection.ToString()] = cmodeController;
                    return cmodeController;
                }
            }
            catch (ProxyCmdletException e) {
                var exception = ExceptionUtil.ParseToolkitException(e);
                typeof (ControllerUtil).FullName.Log().Error("Could not connect to Cmode controller at {0}", connection.Hostname);
                // The mapped exception is thrown instead of the cmdlet exception, so callers catch
                // the tool's own exception types.
                throw exception;
            }

            // Reached when the connect call returns nothing; nothing is cached in that case.
            return null;
        }

        /// <summary>
        /// Attempts to connect to 7mode controller.
        /// </summary>
        public static _7modeController Get7modeController(ControllerConnection connection) {
            var cachedController = GetCachedController(connection);
            if (cachedController is _7modeController) {
                return cachedController as _7modeController;
            }

            var proxy = ProxySingleton.Instance;
            var credentials = BuildCredentials(connection.Username, connection.Password);
            try {
                var controller = proxy.NaController.Connect(connection.Hostname, credential: credentials,
                                                            vfiler: connection.VfilerOrVserver,
                                                            attributes: NaController.ConnectAttributes.Quick).
                    FirstOrDefault();
                if (controller != null) {
                    
                    var naController = new _7modeController(controller);
                    _controllers[connection.ToString()] = naController;
                    return naController;
                }
            }
            catch (ProxyCmdletException e) {
                var exception = ExceptionUtil.ParseToolkitException(e);
                // Logged as a warning here but as an error in the Cmode path.
                typeof (ControllerUtil).FullName.Log().Warn("Could not connect to 7mode controller at {0}", connection.Hostname);
                throw exception;
            }

            return null;
        }

        /// <summary>
        /// Attempts to connect to the controller. It will first attempt connecting to 7mode
        /// and then attempt connecting to cmode.
        /// </summary>
        public static IController GetController(ControllerConnection connection) {
            //pre-connected controller- return it
            var cachedController = GetCachedController(connection);
            if (cachedController != null) {
                return cachedController;
            }
            _7modeController ontapController;
            try {
                ontapController = Get7modeController(connection);
            }
            catch (System.Exception) {
                // A cluster-mode host can refuse the 7-mode connect with an error; the Cmode
                // connect below then decides, and throws its own error if it fails too.
                ontapController = null;
            }
            if (ontapController != null) {
                return ontapController;
            }

            var cdotController = GetCmodeController(connection);
            if (cdotController != null) {
                return cdotController;
            }

            return null;
        }

        #endregion

        public static PSCredential BuildCredentials(string username, string password) {
            var securePassword = new SecureString();
            // A null password throws here, before any connection is attempted.
            var chars = password.ToCharArray();
            foreach (var c in chars) {
                securePassword.AppendChar(c);
            }
            // Made read-only before being handed to PSCredential so it cannot be appended to
            // afterwards.
            securePassword.MakeReadOnly();
            return new PSCredential(username, securePassword);
        }
    }
}

using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.DataONTAP {
    /// <summary>
    /// Node-scope-mode values are limited to these three instances; the private constructor stops
    /// any others from being made.
    /// </summary>
    public sealed class NodeScopeMode : TypeSafeEnum<string> {
        /// <summary>
        /// Unknown node-scope-mode. We use this to parse node-scope-mode returned from server code.
        /// </summary>
        public static readonly NodeScopeMode Unknown = new NodeScopeMode("Unknown");

        public static readonly NodeScopeMode Enabled = new NodeScopeMode("Enabled");

        public static readonly NodeScopeMode Disabled = new NodeScopeMode("Disabled");

        private NodeScopeMode(string type) : base(type) {}
    }
}

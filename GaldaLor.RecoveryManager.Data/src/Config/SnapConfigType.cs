/*
 * Defines a fixed set of snap engine kinds (None, SnapMirror and SnapVault) as shared instances.
 * The private constructor allows no others, and SnapConfigTypeConverter handles their JSON form.
 */
using GaldaLor.RecoveryManager.Data.Config.Converters;
using GaldaLor.RecoveryManager.Util;
using Newtonsoft.Json;

namespace GaldaLor.RecoveryManager.Data.Config
{
    [JsonConverter(typeof(SnapConfigTypeConverter))]
    public sealed class SnapConfigType : TypeSafeEnum<string>
    {
        public static readonly SnapConfigType None = new SnapConfigType("None");
        public static readonly SnapConfigType SnapMirror = new SnapConfigType("SnapMirror");
        public static readonly SnapConfigType SnapVault = new SnapConfigType("SnapVault");

        private SnapConfigType(string type)
            : base(type)
        {}
    }
}

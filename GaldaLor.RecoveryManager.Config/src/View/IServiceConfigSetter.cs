/*
 * A page that receives the whole service configuration to work on.
 */
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View
{
    public interface IServiceConfigSetter
    {
        ServiceConfiguration Config { set; }
    }
}

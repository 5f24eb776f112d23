/*
 * Lists the four service states the view can show: Detecting while the check runs, then Running,
 * NotRunning, or NotDetected when the service cannot be read. The private constructor allows no
 * other values.
 */
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Config.View.Service
{
    public class ServiceStatusType : TypeSafeEnum<string>
    {
        public static readonly ServiceStatusType Detecting = new ServiceStatusType("Detecting");
        public static readonly ServiceStatusType Running = new ServiceStatusType("Running");
        public static readonly ServiceStatusType NotRunning = new ServiceStatusType("NotRunning");
        public static readonly ServiceStatusType NotDetected = new ServiceStatusType("NotDetected");

        private ServiceStatusType(string type)
            : base(type)
        {
        }
    }
}

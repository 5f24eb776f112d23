/*
 * Names the wizard's three tabs as fixed instances, each wrapping a string name passed to the base
 * type; the private constructor allows no others.
 */
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Config.View.Protection
{
    public class ProtectionWizardTabs : TypeSafeEnum<string>
    {
        public static readonly ProtectionWizardTabs Login = new ProtectionWizardTabs("Login");
        public static readonly ProtectionWizardTabs Protection = new ProtectionWizardTabs("Volume");
        public static readonly ProtectionWizardTabs NDMP = new ProtectionWizardTabs("NDMP");

        private ProtectionWizardTabs(string type)
            : base(type)
        {
        }
    }
}

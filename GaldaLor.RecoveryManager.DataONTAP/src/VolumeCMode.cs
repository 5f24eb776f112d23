/*
 * Holds a volume name and its VfilerOrVserver value as an IVolume, same shape as Volume7Mode.
 */
using DataONTAP.Proxy;
using GaldaLor.Ontapi;
using GaldaLor.Ontapi.Filer.C;
using GaldaLor.RecoveryManager.Log;

namespace GaldaLor.RecoveryManager.DataONTAP {
    public class VolumeCMode: IVolume {
        public string Name { get; set; }
        public string VfilerOrVserver { get; set; }
    }
}

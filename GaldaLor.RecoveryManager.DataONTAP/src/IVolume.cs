namespace GaldaLor.RecoveryManager.DataONTAP
{
    /// <summary>
    /// Specifies a storage volume object.
    /// </summary>
    public interface IVolume
    {
        /// <summary>
        /// Volume name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Volume vFiler/vServer name.
        /// </summary>
        string VfilerOrVserver { get; }
    }
}

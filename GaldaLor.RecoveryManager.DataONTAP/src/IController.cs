using System.Collections.Generic;
using GaldaLor.RecoveryManager.Data.Config;
using System.Net;

namespace GaldaLor.RecoveryManager.DataONTAP
{
    /// <summary>
    /// Defines an interface for indivdual storage controller operations.
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// Information about the storage controller.
        /// </summary>
        ControllerInfo ControllerInfo { get; }

        /// <summary>
        /// Gets the storage volumes.
        /// </summary>
        /// <returns></returns>
        IList<IVolume> GetVolumes();

        /// <summary>
        /// Gets the configured snap mirrors.
        /// </summary>
        /// <returns></returns>
        IList<SnapConfig> GetSnapMirrors();

        /// <summary>
        /// Gets the configured snap vaults.
        /// </summary>
        /// <returns></returns>
        IList<SnapConfig> GetSnapVaults();

        /// <summary>
        /// Gets a value indicating whether this instance is 7 mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is 7 mode; otherwise, <c>false</c>.
        /// </value>
        bool Is7Mode{get;}

        /// <summary>
        /// Gets a value indicating whether this instance is cluster mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is cluster mode; otherwise, <c>false</c>.
        /// </value>
        bool IsClusterMode{get;}

        /// <summary>
        /// Gets the NDMP ip addresses..
        /// </summary>
        /// <param name="volumeName">Name of the volume.</param>
        /// <param name="vserver">The vserver.</param>
        /// <returns></returns>
        IList<IPAddress> GetNDMPAddresses(string volumeName = null, string vserver = null);

        /// <summary>
        /// Gets the NDMP usernames.
        /// </summary>
        /// <param name="volumeName">Name of the volume.</param>
        /// <param name="vserver">The vserver.</param>
        /// <returns></returns>
        IList<string> GetNDMPUsernames(string volumeName = null, string vserver = null);
    }
}

// Stand-in for the record types of the controller toolkit (DataONTAP.Types.* for 7-Mode,
// DataONTAP.C.Types.* for C-mode): only the members that the storage-controller library reads.
using System;
using System.Collections.Generic;

namespace DataONTAP.Types.System
{
    public class SystemInfo
    {
        public string SystemName { get; set; }
        public string BoardType { get; set; }
        public string SystemSerialNumber { get; set; }
        public string SystemId { get; set; }
        public string SystemModel { get; set; }
        public string SystemMachineType { get; set; }
    }
}

namespace DataONTAP.Types.Useradmin
{
    public class CapabilityInfo
    {
        public string Name { get; set; }
    }

    public class RoleInfo
    {
        public string Name { get; set; }
        public List<CapabilityInfo> AllowedCapabilities { get; set; }
    }

    public class GroupInfo
    {
        public string Name { get; set; }
        public List<RoleInfo> UseradminRoles { get; set; }
    }

    public class UserInfo
    {
        public string Name { get; set; }
        public List<GroupInfo> UseradminGroups { get; set; }
    }
}

namespace DataONTAP.Types.Snapshot
{
    public class SnapshotInfo
    {
        public string Name { get; set; }
        public DateTime AccessTimeDT { get; set; }
    }
}

namespace DataONTAP.Types.File
{
    /// <summary>
    /// This 7-Mode file record has no properties in this stub, while the toolkit's FileInfo carries
    /// the file's attributes, such as its name and size.
    /// </summary>
    public class FileInfo
    {
    }
}

namespace DataONTAP.Types.Volume
{
    public class VolumeInfo
    {
        public string Name { get; set; }
        public string State { get; set; }
        public string OwningVfiler { get; set; }
    }
}

namespace DataONTAP.Types.Snapmirror
{
    public class SnapmirrorStatusInfo
    {
        public string DestinationLocation { get; set; }
    }
}

namespace DataONTAP.Types.Snapvault
{
    public class SnapvaultConfigurationInfo
    {
        public string SecondaryPath { get; set; }
    }
}

namespace DataONTAP.Types.License
{
    public class LicenseInfo
    {
        public bool? IsLicensed { get; set; }
    }
}

namespace DataONTAP.C.Types.Volume
{
    public class VolumeAttributes
    {
        public string Name { get; set; }
        public string Vserver { get; set; }
        public VolumeStateAttributes VolumeStateAttributes { get; set; }
        public VolumeIdAttributes VolumeIdAttributes { get; set; }
    }

    public class VolumeStateAttributes
    {
        public string State { get; set; }
        public bool? IsVserverRoot { get; set; }
        public bool? IsNodeRoot { get; set; }
    }

    public class VolumeIdAttributes
    {
        public string Type { get; set; }
        public string ContainingAggregateName { get; set; }
    }
}

namespace DataONTAP.C.Types.Aggr
{
    public class AggrAttributes
    {
        public AggrOwnershipAttributes AggrOwnershipAttributes { get; set; }
    }

    public class AggrOwnershipAttributes
    {
        public string OwnerName { get; set; }
    }
}

namespace DataONTAP.C.Types.Net
{
    public class NetInterfaceInfo
    {
        public string Address { get; set; }
        public string CurrentNode { get; set; }
        public string Role { get; set; }
        public string OperationalStatus { get; set; }
    }
}

namespace DataONTAP.C.Types.Security
{
    public class SecurityLoginAccountInfo
    {
        public string UserName { get; set; }
    }
}

namespace DataONTAP.C.Types.System
{
    public class NodeDetailsInfo
    {
        public string SystemName { get; set; }
        public string BoardType { get; set; }
        public string SystemSerialNumber { get; set; }
        public string SystemId { get; set; }
        public string SystemModel { get; set; }
        public string SystemMachineType { get; set; }
    }
}

namespace DataONTAP.C.Types.Vserver
{
    public class VserverInfo
    {
        public string VserverName { get; set; }
    }
}

namespace DataONTAP.C.Types.Snapshot
{
    public class SnapshotInfo
    {
        public string Name { get; set; }
        public string Vserver { get; set; }
        public DateTime AccessTimeDT { get; set; }
    }
}

namespace DataONTAP.C.Types.File
{
    /// <summary>
    /// This C-mode file record is also empty in this stub, while the toolkit's FileInfo carries the
    /// file's attributes, such as its name and size.
    /// </summary>
    public class FileInfo
    {
    }
}

namespace DataONTAP.C.Types.Snapmirror
{
    public class SnapmirrorInfo
    {
        public string RelationshipType { get; set; }
        public string DestinationLocation { get; set; }
        public string DestinationVserver { get; set; }
        public string DestinationVolume { get; set; }
    }
}

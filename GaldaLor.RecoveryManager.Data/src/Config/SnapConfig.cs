/*
 * Describes one volume configuration for a snap engine. It adds a destination path and an engine
 * type to the volume, VfilerOrVserver and two connection settings inherited from VolumeConfig.
 * Validate, Clone and Clear each handle these two fields and then reuse the VolumeConfig logic.
 * Equals and GetHashCode fold in the base comparison and base hash.
 */
using GaldaLor.RecoveryManager.Data.Config.Validators;
using GaldaLor.RecoveryManager.Infrastructure;
using GaldaLor.RecoveryManager.Util;
using System;

namespace GaldaLor.RecoveryManager.Data.Config
{
    public class SnapConfig : VolumeConfig, IValidatable, IClearable, ICloneable
    {
        #region Fields
        string _destination = string.Empty;
        /// <summary>
        /// New entries start as None. UpgradeFrom0to1 sets SnapMirror or SnapVault.
        /// </summary>
        SnapConfigType _type = SnapConfigType.None;
        #endregion

        #region Ctor
        public SnapConfig()
            : base()
        { }
        #endregion
            
        #region Validatable Implementation
        /// <summary>
        /// Declared with new, not override, so a call through a VolumeConfig reference runs only
        /// the volume checks. ServiceConfigurationValidator calls it on SnapConfig items, so they
        /// also get the Destination check.
        /// </summary>
        public new ValidationResult Validate()
        {
            var validator = new SnapConfigValidator();
            var result = validator.Validate(this);
            return result;
        }
        #endregion

        #region Notifying Properties
        /// <summary>
        /// This is the mirror path for the cDOT SnapMirror destination when using SnapMirror
        /// </summary>
        public string Destination
        {
            get { return _destination; }
            set
            {
                SetField(ref _destination, value, () => Destination);                
            }
        }

        public SnapConfigType Type
        {
            get { return _type; }
            set
            {
                SetField(ref _type, value, () => Type);
            }
        }
        #endregion

        public override string ToString()
        {
            // Example: Destination "vol_dst" and Volume "vol1" give "Destination: vol_dst; Volume:
            // vol1".
            return string.Format("Destination: {0}; Volume: {1}",Destination,Volume);
        }

        #region Equality Members

        public override bool Equals(object obj)
        {
            // some sanity checks
            if (obj == null) { return false; }
            // The exact type match keeps a SnapConfig from equaling a plain VolumeConfig that has
            // the same volume fields.
            if (GetType() != obj.GetType()) { return false; }
            return Equals((SnapConfig)obj);
        }

        public bool Equals(SnapConfig obj)
        {
            if (obj == null) { return false; }
            if (Object.ReferenceEquals(this, obj)) { return true; }
            // Resolves to VolumeConfig.Equals(VolumeConfig), which compares the volume,
            // VfilerOrVserver and both connections.
            if (!base.Equals(obj)) { return false; }
            return Object.Equals(Destination, obj.Destination)
                && Object.Equals(Type, obj.Type);
        }

        public override int GetHashCode()
        {
            // Includes the base hash, so the result changes with all the fields Equals compares.
            return new { Destination, Type, BaseHash = base.GetHashCode() }.GetHashCode();
        }
        #endregion

        #region IClearable Implmementation
        /// <summary>
        /// Clears Destination and Type first, then base.Clear resets the inherited volume fields.
        /// </summary>
        public override void Clear()
        {
            this.Destination = string.Empty;
            this.Type = SnapConfigType.None;
            base.Clear();
        }
        #endregion

        #region ICloneable Implementation
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public new SnapConfig Clone()
        {
            // The base clone supplies the copied volume strings and the connections returned by
            // ControllerConnection.Clone. Those are placed into the new SnapConfig rather than
            // this instance's own connection references.
            var baseclone = base.Clone();
            var clone = new SnapConfig()
            {
                Destination = this.Destination,
                Type = this.Type,
                Volume = baseclone.Volume,
                VfilerOrVserver = baseclone.VfilerOrVserver,
                Connection = baseclone.Connection,
                NdmpCredential = baseclone.NdmpCredential
            };
            return clone;

        }
        #endregion
    }
}

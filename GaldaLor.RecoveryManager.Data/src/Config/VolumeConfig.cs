/*
 * Holds the settings for one storage volume: its name, VfilerOrVserver, a controller connection
 * and a separate NDMP credential, the last two held as ControllerConnection objects. Validate uses
 * VolumeConfigValidator. Clear resets every value, and Clone copies the strings and clones both
 * connections. Equals and GetHashCode cover the same four values, and SnapConfig builds on each of
 * these methods.
 */
using GaldaLor.RecoveryManager.Data.Config.Validators;
using GaldaLor.RecoveryManager.Infrastructure;
using GaldaLor.RecoveryManager.Util;
using System;

namespace GaldaLor.RecoveryManager.Data.Config
{
    public class VolumeConfig : ModelObject, IValidatable, IClearable, ICloneable
    {
        #region Fields
        /// <summary>
        /// The strings start empty and both connections exist from construction, so Validate and
        /// Clear can use them on a new object without null checks.
        /// </summary>
        private string _volume = string.Empty;
        private string _vfilerOrVserver = string.Empty;
        private ControllerConnection _connection = new ControllerConnection();
        private ControllerConnection _ndmpCredential = new ControllerConnection();
        #endregion

        #region Validatable Implementation
        /// <summary>
        /// SnapConfig hides this with new, so any call made through a VolumeConfig reference runs
        /// this method.
        /// </summary>
        public ValidationResult Validate()
        {
            var validator = new VolumeConfigValidator();
            var result = validator.Validate(this);
            return result;
        }
        #endregion

        #region Settings Properties
        /// <summary>
        /// This is the name of the cDOT export volume
        /// </summary>
        public string Volume
        {
            get { return _volume; }
            set
            {
                SetField(ref _volume, value, () => Volume);
            }
        }

        public string VfilerOrVserver
        {
            get { return _vfilerOrVserver; }
            set
            {
                SetField(ref _vfilerOrVserver, value, () => VfilerOrVserver);
            }
        }

        /// <summary>
        /// This controller node connection to interface with
        /// </summary>
        public ControllerConnection Connection
        {
            get { return _connection; }
            // The protected setter lets Clone and derived code such as SnapConfig.Clone replace
            // the object. Other code can only change its contents.
            protected set { _connection = value; }
        }

        /// <summary>
        /// The username and password to use when connecting to this controller
        /// </summary>
        public ControllerConnection NdmpCredential
        {
            get { return _ndmpCredential; }
            protected set { _ndmpCredential = value; }
        }
        #endregion

        #region Equality Members

        public override bool Equals(object obj)
        {
            // some sanity checks
            if (obj == null) { return false; }
            // The exact type match keeps a VolumeConfig from equaling a SnapConfig whose volume
            // fields are the same.
            if (GetType() != obj.GetType()) { return false; }
            return Equals((VolumeConfig)obj);
        }

        public bool Equals(VolumeConfig obj)
        {
            if (obj == null) { return false; }
            if (Object.ReferenceEquals(this, obj)) { return true; }
            // The two connections are compared with Object.Equals, so the result depends on
            // ControllerConnection's Equals.
            return Object.Equals(Volume, obj.Volume)
                && Object.Equals(VfilerOrVserver, obj.VfilerOrVserver)
                && Object.Equals(Connection, obj.Connection)
                && Object.Equals(NdmpCredential, obj.NdmpCredential);
        }

        public override int GetHashCode()
        {
            // Hashes the same four values that Equals compares.
            return new { Volume, VfilerOrVserver, Connection, NdmpCredential }.GetHashCode();
        }
        #endregion

        #region IClearable Implmementation
        /// <summary>
        /// Virtual so that SnapConfig can also clear Destination and Type. The two connections are
        /// emptied in place, not replaced.
        /// </summary>
        public virtual void Clear()
        {
            this.Volume = string.Empty;
            this.VfilerOrVserver = string.Empty;
            this.Connection.Clear();
            this.NdmpCredential.Clear();
        }
        #endregion

        #region ICloneable Implementation
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public VolumeConfig Clone()
        {
            // Each connection is set to what ControllerConnection.Clone returns. SnapConfig.Clone
            // takes these for its own result.
            var clone = new VolumeConfig()
            {
                Volume = this.Volume,
                VfilerOrVserver = this.VfilerOrVserver,
                Connection = this.Connection.Clone(),
                NdmpCredential = this.NdmpCredential.Clone(),
            };
            return clone;
        }
        #endregion
    }
}

/*
 * Extends the username/password credential with a host name and a VfilerOrVserver string, and
 * gives the result its own validator, value equality, reset and copy. Equality and hashing both
 * fold in the base credential's result, so two connections match only when all four strings match,
 * and then their hashes agree too. Clear and Clone handle the two local fields and leave the
 * credential pair to the base class.
 */
using System;

using Newtonsoft.Json;

using GaldaLor.RecoveryManager.Data.Config.Converters;
using GaldaLor.RecoveryManager.Data.Config.Validators;

namespace GaldaLor.RecoveryManager.Data.Config {
    public class ControllerConnection : Credential, IValidatable, IClearable, ICloneable {
        /// <summary>
        /// Hides the base Validate, and the class re-lists IValidatable, so calls through that
        /// interface reach this version; calls through a Credential-typed reference still run the
        /// base validator.
        /// </summary>
        public new ValidationResult Validate() {
            var validator = new ControllerConnectionValidator();
            ValidationResult results = validator.Validate(this);
            return results;
        }

        public String Hostname {
            get { return _hostname; }
            set { SetField(ref _hostname, value, () => Hostname); }
        }
        /// <summary>
        /// Starts as an empty string rather than null, which is the same value Clear restores.
        /// </summary>
        private String _hostname = String.Empty;

        public String VfilerOrVserver {
            get { return _vfilerOrVserver; }
            set { SetField(ref _vfilerOrVserver, value, () => VfilerOrVserver); }
        }
        private String _vfilerOrVserver = String.Empty;

        #region Object overrides

        public override string ToString() {
            return string.Format("Hostname: {0}; VfilerOrVserver: {1}; {2}", Hostname, VfilerOrVserver, base.ToString());
        }

        public override bool Equals(Object obj) {
            if (ReferenceEquals(null, obj)) { return false; }

            if (GetType() != obj.GetType()) { return false; }

            return Equals((ControllerConnection) obj);
        }

        #endregion

        #region Equality and hashing

        public bool Equals(ControllerConnection obj) {
            if (ReferenceEquals(null, obj)) { return false; }

            if (ReferenceEquals(this, obj)) { return true; }

            // Compares Username and Password through the base typed overload.
            if (!base.Equals(obj)) { return false; }

            return Equals(Hostname, obj.Hostname)
                   && Equals(VfilerOrVserver, obj.VfilerOrVserver);
        }

        public override int GetHashCode() {
            return new Tuple<string, string, int>(Hostname, VfilerOrVserver, base.GetHashCode()).GetHashCode();
        }

        public override void Clear() {
            Hostname = String.Empty;
            VfilerOrVserver = String.Empty;

            base.Clear();
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The class re-lists ICloneable, so this explicit member replaces the base mapping and a
        /// caller going through ICloneable gets a ControllerConnection back.
        /// </summary>
        object ICloneable.Clone() {
            return Clone();
        }

        public new ControllerConnection Clone() {
            Credential baseClone = base.Clone();
            ControllerConnection clone = new ControllerConnection {
                Hostname = Hostname,
                VfilerOrVserver = VfilerOrVserver,
                Username = baseClone.Username,
                Password = baseClone.Password
            };

            return clone;
        }

        #endregion
    }
}

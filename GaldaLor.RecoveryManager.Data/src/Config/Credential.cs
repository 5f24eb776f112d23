/*
 * A username/password pair that serializes both fields through EncryptedStringConverter and
 * supports validation, value equality, reset to empty and copying. Subclasses extend it by
 * overriding Clear, and by hiding Validate and Clone while re-listing the interfaces, so interface
 * calls reach the derived versions.
 */
using System;

using Newtonsoft.Json;

using GaldaLor.RecoveryManager.Data.Config.Converters;
using GaldaLor.RecoveryManager.Data.Config.Validators;
using GaldaLor.RecoveryManager.Infrastructure;

namespace GaldaLor.RecoveryManager.Data.Config {
    public class Credential : ModelObject, IValidatable, IClearable, ICloneable {

        public ValidationResult Validate() {
            var validator = new CredentialValidator();
            ValidationResult results = validator.Validate(this);
            return results;
        }

        /// <summary>
        /// Written to JSON as ciphertext, and the converter decrypts it on load.
        /// </summary>
        [JsonConverter(typeof(EncryptedStringConverter))]
        public String Username {
            get { return _username; }
            set { SetField(ref _username, value, () => Username); }
        }

        [JsonConverter(typeof(EncryptedStringConverter))]
        public String Password {
            get { return _password; }
            set { SetField(ref _password, value, () => Password); }
        }
        private String _username = String.Empty;

        private String _password = String.Empty;

        #region Object overrides

        public override string ToString() {
            return string.Format("Username: {0}; Password: {1}", Username, Password);
        }

        public override bool Equals(Object obj) {
            if (ReferenceEquals(null, obj)) { return false; }

            // Requires an exact runtime type match, so a Credential never equals a derived
            // instance even when the username and password are the same.
            if (GetType() != obj.GetType()) { return false; }

            return Equals((Credential) obj);
        }

        #endregion

        #region Equality and hashing

        /// <summary>
        /// Unlike the object overload, this does not check the runtime type, so passing a derived
        /// instance compares only the two credential fields.
        /// </summary>
        public bool Equals(Credential obj) {
            if (ReferenceEquals(null, obj)) { return false; }

            if (ReferenceEquals(this, obj)) { return true; }

            return Equals(Username, obj.Username)
                   && Equals(Password, obj.Password);
        }

        public override int GetHashCode() {
            return new Tuple<string, string>(Username, Password).GetHashCode();
        }

        /// <summary>
        /// Virtual so that subclasses reset their own fields and then call this.
        /// </summary>
        public virtual void Clear() {
            Username = String.Empty;
            Password = String.Empty;
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone() {
            return Clone();
        }

        /// <summary>
        /// Always builds a plain Credential, even when called on a derived instance through a
        /// Credential-typed reference.
        /// </summary>
        public Credential Clone() {
            Credential clone = new Credential {
                Username = Username,
                Password = Password
            };

            return clone;
        }

        #endregion
    }
}

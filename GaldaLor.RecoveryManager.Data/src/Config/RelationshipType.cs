/*
 * A fixed set of relationship kinds, each wrapping the string passed to the TypeSafeEnum base.
 */
using System;

using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Data.Config {
    public sealed class RelationshipType : TypeSafeEnum<String> {
        /// <summary>
        /// The constructor is private, so these five static fields are the only instances that can
        /// exist.
        /// </summary>
        RelationshipType(String type) : base(type) {}

        public static readonly RelationshipType DataProtection = new RelationshipType("data_protection");
        public static readonly RelationshipType LoadSharing = new RelationshipType("load_sharing");
        public static readonly RelationshipType Vault = new RelationshipType("vault");
        public static readonly RelationshipType Restore = new RelationshipType("restore");
        public static readonly RelationshipType TransitionDataProtection = new RelationshipType("transition_dat_protection");
    }
}

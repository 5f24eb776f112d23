/*
 * Holds an ordered list of SnapConfig entries and adds list-wide copying and value equality. Clone
 * copies each entry through SnapConfig.Clone. Equals and GetHashCode both walk the items in index
 * order, so two lists match only when they hold equal entries in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaLor.RecoveryManager.Data.Config
{
    public class SnapConfigList : List<SnapConfig>, ICloneable, IClearable
    {
        #region ICloneable Implementation
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public SnapConfigList Clone()
        {
            var clone = new SnapConfigList();
            foreach (var config in this)
            {
                // Each entry is a new SnapConfig, so editing an item in the clone leaves the
                // original item unchanged.
                clone.Add(config.Clone());
            }
            return clone;
        }
        #endregion

        #region Equality Members

        public override bool Equals(object obj)
        {
            // some sanity checks
            if (obj == null) { return false; }
            if (this.GetType() != obj.GetType()) { return false; }
            return Equals((SnapConfigList)obj);
        }

        public bool Equals(SnapConfigList obj)
        {
            if (obj == null) { return false; }
            if (Object.ReferenceEquals(this, obj)) { return true; }
            // A length mismatch ends the check early. Lists [A, B] and [B, A] have the same count
            // but fail at index 0.
            if (this.Count != obj.Count) { return false; }
            for (int i = 0; i < this.Count; i++)
            {
                // Object.Equals runs SnapConfig's override, so entries are compared by value.
                bool foundMatch = Object.Equals(this[i], obj[i]);
                if (!foundMatch)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Folds in each item's hash in order, as Equals compares them, so equal lists give
            // equal hashes.
            int hash = 17;
            foreach (var config in this)
            {
                // Example: an empty list hashes to 17, and a single entry with hash 5 gives 17 *
                // 31 + 5 = 532.
                hash = hash * 31 + (config == null ? 0 : config.GetHashCode());
            }
            return hash;
        }
        #endregion
    }
}

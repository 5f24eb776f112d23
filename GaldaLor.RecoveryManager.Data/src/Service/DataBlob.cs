using System;
using System.Reflection;

namespace GaldaLor.RecoveryManager.Data.Service
{
    /// <summary>
    /// This class represents the entire data blob, it knows how to serialize itself and deserialize as needed.
    /// </summary>
    public class DataBlob
    {
        /// <summary>
        /// Values for Recovered that mark the result of a restore.
        /// </summary>
        public const string RESTORE_SUCCESS = "1";
        public const string RESTORE_FAILURE = "-1";

        public String Operation { get; set; }
        
        public String FileId { get; set; }
        
        public String Pid  { get; set; }
        
        public String OwnerId  { get; set; }
        
        public String OpId  { get; set; }
        
        public String ZoneId  { get; set; }
        
        public String AccountId  { get; set; }
        
        public String Subdomain  { get; set; }
        
        public String Bp { get; set; }
        
        public String SourceFilepath  { get; set; }
        
        public String TargetFilepath  { get; set; }
        
        public String Filename  { get; set; }
        
        public String Filesize  { get; set; }
        
        public String FileCreation  { get; set; }
        
        public String FileExpiration  { get; set; }
        
        public String OpSize  { get; set; }
        
        public String Chunks  { get; set; }
        
        public String KnownExtensionList  { get; set; }
        
        public String Reason  { get; set; }

        public String Recovered { get; set; }

        public DataBlob()
        {}
        
        /// <summary>
        /// Creates a blob from a pipe delimited string of key- value pairs, for example:
        ///          key1=value1|key2=value2|key3=value3
        /// </summary>
        /// <param name="value"></param>
        public DataBlob(string value)
        {
            // Empty segments are dropped, so "a=1||b=2" reads the same as "a=1|b=2". A null value
            // throws here.
            var vals = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var p in vals)
            {
                // Only the first "=" splits a pair, so a value may contain "=". A pair with no "=",
                // a missing key or an empty value such as "key=" is skipped.
                var entry = p.Split(new char[] { '=' }, 2);
                if (entry.Length == 2 && entry[0].Length > 0 && entry[1].Length > 0)
                {
                    // Keys are matched to property names ignoring case, which is what lets
                    // ToString's lowercase keys read back in. Unknown keys are ignored.
                    var pinfo = GetType().GetProperty(entry[0],BindingFlags.Public|BindingFlags.Instance|BindingFlags.IgnoreCase);
                    if (pinfo != null)
                    {
                        pinfo.SetValue(this, entry[1], null);
                    }
                }
            }
        }

        public override string ToString()
        {
            var list = new System.Collections.Generic.List<string>();
            // iterate through all of our properties and create a pipe delimited key value list
            foreach (var p in GetType().GetProperties())
            {
                // Keys are written in lowercase, whatever the culture, and null values as empty
                // text. Such "key=" pairs are then skipped when read back in, and the property
                // stays null.
                list.Add(string.Format("{0}={1}", p.Name.ToLowerInvariant(), p.GetValue(this,null)));
            }
            var result = string.Join("|", list);
            return result;
        }
    }
}

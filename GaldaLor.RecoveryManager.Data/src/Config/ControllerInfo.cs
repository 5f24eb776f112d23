/*
 * Holds descriptive fields about a controller as plain settable properties, which the JsonConfig
 * base class loads from and saves to JSON.
 */
using System;

namespace GaldaLor.RecoveryManager.Data.Config {
    public class ControllerInfo : JsonConfig<ControllerInfo> {
        /// <summary>
        /// Has no backing field: each read returns the current local time, so a saved file records
        /// when it was serialized.
        /// </summary>
        public DateTime Timestamp
        {
           get
           {
              return DateTime.Now;
           }
        }

        public String IpAddress {
            get; set;
        }

        public Int32 Port {
            get; set;
        }

        public String Protocol {
            get; set;
        }

        public String Type {
            get; set;
        }

        public String SystemName {
            get; set;
        }

        public String SystemModel {
            get; set;
        }

        public String SystemId {
            get; set;
        }

        public String Version {
            get; set;
        }

        public String SerialNumber {
            get; set;
        }

        public String BoardType {
            get; set;
        }

        public String ConnectionType {
            get; set;
        }

    }
}

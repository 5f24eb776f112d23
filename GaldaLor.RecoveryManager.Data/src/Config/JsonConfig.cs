/*
 * Base class that lets a model object save itself to a JSON file and load itself from one. Save
 * serializes the instance's runtime type with indentation and only logs failures, so a caller
 * cannot tell whether it worked. Load opens the file with retries, reads it as UTF-8 and fills the
 * existing instance in place, logging and rethrowing each failure.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using GaldaLor.RecoveryManager.Infrastructure;
using GaldaLor.RecoveryManager.Log;

using Newtonsoft.Json;

namespace GaldaLor.RecoveryManager.Data.Config {

    public abstract class JsonConfig<T> : ModelObject {

        private const int FILE_OPEN_RETRY_COUNT = 5;

        /// <summary>
        /// Saves the configuration to a file
        /// </summary>
        public void Save(string filename) {
            try {
                // serialize with a formatter
                var json = JsonConvert.SerializeObject(this, Formatting.Indented);

                // save to file
                var path = Path.GetDirectoryName(filename);
                // A bare file name has no directory part, so no directory is created and the file
                // is written relative to the current directory.
                if (!String.IsNullOrEmpty(path) && !Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }

                File.WriteAllText(filename, json);
            }
            catch (Exception e) {
                this.Log().Error("Exception saving config {0}", e);
            }
        }

        /// <summary>
        /// Loads the configuration from a file
        /// </summary>
        public void Load(string filename) {
            if (String.IsNullOrEmpty(filename)) {
                throw new ArgumentNullException("filename");
            }

            if (!File.Exists(filename)) {
                throw new FileNotFoundException("Unable to find file", filename);
            }

            // open the file with read access
            FileStream fs = null;
            // Counts from 5 down to 0 inclusive, which allows up to six attempts. Each failure
            // logs and sleeps 250 ms, the last one included, so a file that stays locked costs
            // about 1.5 seconds before the error below.
            for (var retryCount = FILE_OPEN_RETRY_COUNT; retryCount >= 0; retryCount--) {
                try {
                    // FileShare.Read lets other readers open the file but keeps writers out while
                    // it is open.
                    fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (Exception) {
                    this.Log().Info("unable to open configuration file {0}", filename);
                    Thread.Sleep(250);
                    continue;
                }
                // we read the file once let's get out of here
                break;
            }

            if (null == fs) {
                // we have retried and it's still failing, log and throw exception for user code
                this.Log().Error("unable to open configuration file {0}", filename);
                throw new FileLoadException("unable to open configuration file", filename);
            }

            String json;
            try {
                // Disposing the reader also closes the FileStream opened above.
                using (var inputStreamReader = new StreamReader(fs, Encoding.UTF8)) {
                    json = inputStreamReader.ReadToEnd();
                }
            }
            catch (Exception e) {
                this.Log().Error("unable to read configuration file {0}", e);
                throw;
            }

            try {
                // Overwrites only the members present in the JSON; anything absent keeps its
                // current value.
                JsonConvert.PopulateObject(json, this);
            }
            catch (Exception ex) {
                this.Log().Error("Exception deserializing config {0}", ex);
                throw;
            }
        }

        public override string ToString() {
            try {
                return JsonConvert.SerializeObject(this);
            }
            catch (Exception) {
                return base.ToString();
            }
        }
    }

}

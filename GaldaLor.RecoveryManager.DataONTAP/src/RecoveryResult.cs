/*
 * Carries the outcome of recovery steps as a success flag plus a list of RecoveryError messages,
 * each with an optional exception; Combine merges results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaldaLor.RecoveryManager.DataONTAP {
    public class RecoveryError {
        public string Message { get; private set; }
        public Exception Exception { get; private set; }

        public RecoveryError(string message) {
            this.Message = message;
        }

        public RecoveryError(string message, Exception ex):this (message) {
            this.Exception = ex;
        }

        public override string ToString() {
            return Message;
        }

    }

    public class RecoveryResult {
        private readonly List<RecoveryError> _errors = new List<RecoveryError>();

        public bool IsSuccessful { get; private set; }

        /// <summary>
        /// Callers get a read-only wrapper, so errors are added only through the constructor or
        /// Combine.
        /// </summary>
        public ReadOnlyCollection<RecoveryError> Errors {
            get { return _errors.AsReadOnly(); }
        }

        public RecoveryResult(bool isSuccessful) {
            IsSuccessful = isSuccessful;
        }

        public RecoveryResult(bool isSuccessful, RecoveryError error): this(isSuccessful) {
            _errors.Add(error);
        }

        public void Combine(RecoveryResult result) {
            // Success is OR-ed, so true combined with false stays true. Errors from both sides are
            // kept.
            IsSuccessful = IsSuccessful || result.IsSuccessful;
            if (result._errors != null && result._errors.Count > 0) {
                _errors.AddRange(result.Errors);
            }
        }
    }
}

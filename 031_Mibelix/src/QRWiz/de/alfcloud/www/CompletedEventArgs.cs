/*
 * Four event-argument types carry the outcome of asynchronous calls of the pairing service. Each
 * keeps the raw result array and passes the error, the cancellation flag and the caller's state to
 * AsyncCompletedEventArgs. Reading Result first calls RaiseExceptionIfNecessary, so a failed or
 * cancelled call throws there instead of returning a value. getData yields a string; the other
 * three yield bool.
 */
using System;
using System.ComponentModel;

namespace QRWiz.de.alfcloud.www
{
    // Results of the asynchronous calls of the pairing service (CompletedEventHandlers.cs):
    // results[0] is the service's return value.

    public class isSynchronizedCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        /// <summary>
        /// The constructor is internal, so these objects are created only inside this assembly,
        /// from the results of the service calls.
        /// </summary>
        internal isSynchronizedCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The cast unboxes results[0]; a null or non-bool element makes the cast throw instead of
        /// returning false.
        /// </summary>
        public bool Result { get { RaiseExceptionIfNecessary(); return (bool)results[0]; } }
    }

    public class doSynchronizeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        internal doSynchronizeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public bool Result { get { RaiseExceptionIfNecessary(); return (bool)results[0]; } }
    }

    public class getDataCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        internal getDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
    }

    public class setDataCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        internal setDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public bool Result { get { RaiseExceptionIfNecessary(); return (bool)results[0]; } }
    }
}

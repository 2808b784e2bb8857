/*
 * Pairs a saved value with the local time it was created, so IsRecent can tell whether that save
 * lies within a given number of milliseconds.
 */
using System;

namespace Mibelix.Banco.Grids
{ 
    /// <summary>
    /// Informaiton about when something was saved
    /// </summary>
    struct StateTimestamp<T>
    {
        public T SavedStateInfo { get; }
        public DateTime Timestamp { get; }

        public StateTimestamp(T savedStateInfo)
        {
            SavedStateInfo = savedStateInfo;
            Timestamp = DateTime.Now;
        }

        public bool IsRecent(double withinMilliseconds) => (DateTime.Now - Timestamp).TotalMilliseconds <= withinMilliseconds;
    }
}

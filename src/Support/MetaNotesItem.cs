/*
 * Holds one book record's progress and results for a notes read or write pass. Number, Duration
 * and Size return -1 while Metadata is null, which lets callers tell data that was never loaded
 * from a real zero. Elapsed returns TimeSpan.MinValue until both timestamps are set.
 */
using System;

namespace Support {
    internal class MetaNotesItem {
        internal BookRecord File;
        internal ImportResult Metadata;
        internal string Message = string.Empty;
        internal AlteNix.MetaNotesOperationState State;
        internal DateTime StartedAt = DateTime.MinValue;
        internal DateTime FinishedAt = DateTime.MinValue;
        internal bool IsMarked;

        internal int Number() {
            if (Metadata==null) {
                return -1;
            }
            else {
                return Metadata.EntryCount;
            }
        }

        internal long Duration() {
            if (Metadata==null) {
                return -1;
            }
            else {
                return Metadata.TotalSeconds;
            }
        }

        internal long Size() {
            if (Metadata==null) {
                return -1;
            }
            else {
                return Metadata.TotalBytes;
            }
        }

        internal TimeSpan Elapsed() {
            if (StartedAt>DateTime.MinValue && FinishedAt>DateTime.MinValue) {
                return FinishedAt-StartedAt;
            }
            else {
                return TimeSpan.MinValue;
            }
        }

        /// <summary>
        /// Only NoChange, Updated and Error count as completed, so None, InProcess and FromNotes
        /// all return false.
        /// </summary>
        internal bool IsCompleted() {
            return State==AlteNix.MetaNotesOperationState.NoChange || 
                   State==AlteNix.MetaNotesOperationState.Updated || 
                   State==AlteNix.MetaNotesOperationState.Error;
        }

        /// <summary>
        /// Clears the state and timestamps for a new pass but keeps Metadata, Message and IsMarked.
        /// </summary>
        internal void Reset() {
            State = AlteNix.MetaNotesOperationState.None;
            StartedAt = DateTime.MinValue;
            FinishedAt = DateTime.MinValue;
        }
    }
}

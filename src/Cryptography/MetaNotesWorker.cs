/*
 * Runs a batch of book records through one of two passes, either writing imported metadata into
 * each record's notes file or reading those values back from it. Start stores the batch and mode,
 * stamps the start time and calls Run. Execute then walks Items in order, sends each item to
 * WriteNotes or ReadNotes, and reports it through NotifyItemProcessed, which logs errors and
 * raises ItemProcessed. Each item's State and Message carry its outcome, and StartedAt and
 * FinishedAt bracket the whole batch.
 */
using System;
using System.Collections.Generic;
using AlteNix;

namespace Cryptography {
    /// <summary>
    /// Start sets Items and Mode, but Store is not set here, so the caller must assign it before
    /// either pass calls into it.
    /// </summary>
    internal class MetaNotesWorker:Support.JobBase {
        internal List<Support.MetaNotesItem> Items; /// Входящие ссылки на записи для обработки
        internal Support.Library Store;
        internal WorkMode Mode;
        
        internal DateTime StartedAt = DateTime.MinValue;
        internal DateTime FinishedAt = DateTime.MinValue;
        
        /// <summary>
        /// Returns the batch duration only when both stamps are set, and TimeSpan.MinValue
        /// otherwise. For example, after Start but before Execute ends, FinishedAt is MinValue, so
        /// the result is MinValue.
        /// </summary>
        internal TimeSpan Elapsed() {
            if (StartedAt>DateTime.MinValue && FinishedAt>DateTime.MinValue) {
                return FinishedAt-StartedAt;
            }
            else {
                return TimeSpan.MinValue;
            }
        }

        /// <summary>
        ///     Добавляет пакет записей для обработки и запускает асинхронную задачу 
        /// </summary>
        internal void Start(List<Support.MetaNotesItem> items,WorkMode mode) {
            Items = items;
            Mode = mode;
            StartedAt = DateTime.Now;
            // Clearing FinishedAt makes Elapsed report TimeSpan.MinValue until Execute ends.
            FinishedAt = DateTime.MinValue;
            this.Run();
        }

        internal override void Execute() {
            // index is 1-based because it is incremented before the cancel check, so the first
            // item is reported as 1 of Items.Count.
            int index = 0;
            foreach (var item in Items) {
                index++;
                // Cancellation is checked only between items, so an item already under way runs to
                // the end. After a break, control still reaches the line that sets FinishedAt.
                if (IsCancelled()) {
                    break;
                }

                // Each item is re-stamped and its Message cleared so that results from an earlier
                // pass do not linger. In Unspecified mode neither branch runs, and the item is
                // reported while still InProcess.
                item.StartedAt = DateTime.Now;
                item.State = MetaNotesOperationState.InProcess;
                item.Message = string.Empty;

                if (Mode==WorkMode.Write) {
                    this.WriteNotes(item);
                } else if (Mode==WorkMode.Read) {
                    this.ReadNotes(item);
                }
                item.FinishedAt = DateTime.Now;
                this.NotifyItemProcessed(item, index, Items.Count);
            }

            FinishedAt = DateTime.Now;
        }
        
        private void WriteNotes(Support.MetaNotesItem item) {
            string path = item.File.Key;
            bool cancelled;
            // Passing IsCancelled lets the import stop early. The result is stored on the item
            // even when it is null, so Metadata always reflects this pass.
            Support.ImportResult result=item.Metadata=Store.ImportNotes(path, out cancelled, true, IsCancelled);
            if (result==null) {
                item.State = MetaNotesOperationState.Error;
                item.Message = App2.UiStrings.fjb()+item.File.Key+App2.UiStrings.dkr();
            }
            else {
                // A zero EntryCount or TotalSeconds counts as nothing to write, and the notes file is not touched.
                if (result.EntryCount==0 || result.TotalSeconds==0) {
                    item.State = MetaNotesOperationState.NoChange;
                    item.Message = App2.UiStrings.fjc()+item.File.Key+App2.UiStrings.fjd();
                }
                else {
                    // A missing notes file is created once through Store.CreateNotesFile and kept on the record. If
                    // that also fails, the item ends as Error.
                    if (item.File.NotesFilePath==null) {
                        item.File.NotesFilePath = Store.CreateNotesFile(path);
                        if (item.File.NotesFilePath==null) {
                            item.State = MetaNotesOperationState.Error;
                            item.Message = App2.UiStrings.fje()+path+App2.UiStrings.fjf();
                        }
                    }
                    if (item.File.NotesFilePath!=null) {
                        // The stored notes path goes through GetAbsoluteFilePath before any file
                        // access.
                        string notesPath = Store.GetAbsoluteFilePath(item.File.NotesFilePath);
                        try {
                            // Failures in reading, parsing or writing all reach the catch below,
                            // which sets Error and appends the exception text.
                            Support.NotesDocument notes = new Support.NotesDocument(System.IO.File.ReadAllText(notesPath).Trim());
                            // SetMetadataNotes(result) reports whether the notes changed, and the file is
                            // rewritten only then. Encoding.UTF8 writes a byte order mark.
                            if (notes.SetMetadataNotes(result)) {
                                System.IO.File.WriteAllText(notesPath, notes.GetTextToWrite(), System.Text.Encoding.UTF8);
                                item.State = MetaNotesOperationState.Updated;
                            }
                            else {
                                item.State = MetaNotesOperationState.NoChange;
                            }
                        }
                        catch (Exception ex) {
                            item.State = MetaNotesOperationState.Error;
                            item.Message = App2.UiStrings.drc()+notesPath+App2.UiStrings.drd()+ex.Message;
                        }
                    }
                }
            }                        
        }

        private void ReadNotes(Support.MetaNotesItem item) {
            if (item.File.NotesFilePath!=null) {
                string notesPath = Store.GetAbsoluteFilePath(item.File.NotesFilePath);
                try {
                    // State stays None while parsing and becomes FromNotes only after all three
                    // values are handled. A parse failure jumps to the catch and leaves Metadata
                    // partly filled.
                    Support.NotesDocument notes = new Support.NotesDocument(System.IO.File.ReadAllText(notesPath).Trim());
                    item.State = MetaNotesOperationState.None;
                    item.Metadata = new Support.ImportResult();
                    // A blank or missing value is skipped, so the matching field keeps whatever
                    // the new ImportResult starts with.
                    string value = notes.GetNoteValue(App2.UiStrings.dsr());
                    if (!string.IsNullOrWhiteSpace(value)) {
                        item.Metadata.EntryCount = int.Parse(value);
                    }
                    value = notes.GetNoteValue(App2.UiStrings.dss());
                    if (!string.IsNullOrWhiteSpace(value)) {
                        item.Metadata.TotalSeconds = Support.CollectionHelpers.ParseDuration(value);
                    }
                    value = notes.GetNoteValue(App2.UiStrings.dst());
                    if (!string.IsNullOrWhiteSpace(value)) {
                        item.Metadata.TotalBytes = Support.DateFormatter.ParseSize(value);
                    }
                    item.State = MetaNotesOperationState.FromNotes;
                }
                catch (Exception ex) {
                    item.State = MetaNotesOperationState.Error;
                    item.Message = App2.UiStrings.drc()+notesPath+App2.UiStrings.drd()+ex.Message;
                }
            }
            else {
                // With no notes file there is nothing to read. The item is still marked FromNotes, with
                // Metadata unchanged.
                item.State = MetaNotesOperationState.FromNotes;
            }
        }
        /// <summary>
        /// Its method group is passed to Store.ImportNotes as the cancellation callback.
        /// </summary>
        private bool IsCancelled() {
            return base.IsCancelled();
        }

        internal event EventHandler<ItemProcessedEventArgs> ItemProcessed;
        private void OnItemProcessed(ItemProcessedEventArgs e) {
            // The event is raised with a null sender, so handlers reach the item only through the
            // event args.
            ItemProcessed?.Invoke(null, e);
        }

        protected void NotifyItemProcessed(Support.MetaNotesItem item, int index, int total) {
            // Only Error items with a non-blank message are logged. Every item is then reported,
            // whatever its state.
            if (item.State==MetaNotesOperationState.Error && !string.IsNullOrWhiteSpace(item.Message)) {
                Support.AppController.LogMessage(item.Message);
            }
            this.OnItemProcessed(new ItemProcessedEventArgs(item, index, total));
        }
        /// <summary>
        /// Carries the item reference, its 1-based position and the batch size for one
        /// ItemProcessed notification.
        /// </summary>
        internal class ItemProcessedEventArgs {
            private readonly Support.MetaNotesItem item;
            private readonly int index;
            private readonly int total;

            internal ItemProcessedEventArgs(Support.MetaNotesItem item, int index, int total) {
                this.item = item;
                this.index = index;
                this.total = total;
            }

            internal Support.MetaNotesItem Item() {
                return item;
            }

            internal int Index() {
                return index;
            }

            internal int Total() {
                return total;
            }
        }

        /// <summary>
        /// With Unspecified, the default value, Execute stamps and reports items without reading or
        /// writing anything.
        /// </summary>
        internal enum WorkMode {
            Unspecified = 0,
            Write = 1,
            Read = 2
        }
    }
}

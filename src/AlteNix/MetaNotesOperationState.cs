namespace AlteNix
{
    public enum MetaNotesOperationState
    {
        /// <summary>
        /// Listed first, so it is value zero and the default when unset.
        /// </summary>
        None,
        InProcess, 
        NoChange, // Indicates in processing status reports that there was no difference, so an update was not done
        Updated,  // Indicates in processing status reports that the object was updated with new meta data
        FromNotes, // Indicates in processing status reports that the meta data in the notes file was used
    
        // Error occured
        Error
    }
}

namespace AlteNix
{
    /// <summary>
    /// Lets any object supply tooltip text without sharing a base class.
    /// </summary>
    public interface IToolTipDisplayer
    {
        /// <summary>
        /// Return the text to be used for the tool tip. If no tooltip should be shown return a blank string.
        /// </summary>
        string GetToolTipText();
    }
}

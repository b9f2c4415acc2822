namespace Support
{
	/// <summary>
	/// What a search condition is evaluated against (one book of the library).
	/// </summary>
	internal abstract class ConditionTarget
	{
		/// <summary>
		/// The value of a search column for this target, null when it has none.
		/// </summary>
		internal abstract string GetValue(ColumnCatalog.ColumnDefinition column);

		/// <summary>
		/// True when the target's text (key, file names, notes) contains the text, ignoring case.
		/// </summary>
		internal abstract bool ContainsText(string text);
	}
}

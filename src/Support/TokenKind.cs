namespace Support
{
	/// <summary>
	/// Token kinds of the query tokenizer.
	/// </summary>
	internal enum TokenKind
	{
		Condition = 0,
		And = 1,
		Or = 2,
		Not = 3,
		OpenParenthesis = 4,
		CloseParenthesis = 5
	}
}

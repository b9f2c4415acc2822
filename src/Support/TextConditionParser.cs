using Cryptography;

namespace Support
{
	/// <summary>
	/// Parses plain text: a condition matching books whose key, file names or notes contain it.
	/// </summary>
	internal static class TextConditionParser
	{
		/// <summary>
		/// Throws QueryException for blank text.
		/// </summary>
		internal static Condition Parse(string text, ParseContext context)
		{
			string trimmed = text.Trim();
			if (trimmed.Length == 0)
			{
				throw new QueryException(text);
			}
			return new TextCondition(trimmed);
		}

		internal class TextCondition : Condition
		{
			internal string Text;

			internal TextCondition(string text)
			{
				Text = text;
			}

			internal override bool Matches(ConditionTarget target)
			{
				return target.ContainsText(Text);
			}

			internal override TriState Evaluate(ConditionTarget target)
			{
				return new TriState(Matches(target) ? TriState.TriStateValue.True : TriState.TriStateValue.False);
			}

			internal override string ToText(string prefix)
			{
				return prefix + Text;
			}
		}
	}
}

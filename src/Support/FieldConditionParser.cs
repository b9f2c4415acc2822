using System;
using System.Globalization;
using Cryptography;

namespace Support
{
	/// <summary>
	/// Parses a field condition: Variable op "value", op one of = != &lt; &gt; contains.
	/// </summary>
	internal static class FieldConditionParser
	{
		internal const string ContainsOperator = "contains";

		internal static readonly string[] Operators = new string[] { "=", "!=", "<", ">", ContainsOperator };

		/// <summary>
		/// Throws QueryException when the text is not a field condition. In compiled mode the
		/// variable must also be known, so that other text falls back to the plain parsers.
		/// </summary>
		internal static Condition Parse(string text, ParseContext context)
		{
			string rest = text.Trim();
			int position = 0;
			while (position < rest.Length && !char.IsWhiteSpace(rest[position]) && "=!<>\"".IndexOf(rest[position]) < 0)
			{
				position++;
			}
			string variable = rest.Substring(0, position);
			rest = rest.Substring(position).TrimStart();

			string op = null;
			foreach (string candidate in new string[] { "!=", "=", "<", ">" })
			{
				if (rest.StartsWith(candidate))
				{
					op = candidate;
					break;
				}
			}
			if (op == null && rest.StartsWith(ContainsOperator, StringComparison.OrdinalIgnoreCase))
			{
				op = ContainsOperator;
			}
			if (variable.Length == 0 || op == null || !context.Accepts(op) || (context.AllowCompiled() && !context.Matches(variable)))
			{
				throw new QueryException(text);
			}
			rest = rest.Substring(op.Length).TrimStart();

			// The value is the quoted text, and nothing may follow its closing quote.
			int close = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : -1;
			if (close < 0 || rest.Substring(close + 1).Trim().Length > 0)
			{
				throw new QueryException(text);
			}
			return new FieldCondition(variable, op, rest.Substring(1, close - 1));
		}

		/// <summary>
		/// Compares a column's value of the target with the given value; Unknown when the target has
		/// no value or a number/date does not parse.
		/// </summary>
		internal class FieldCondition : Condition
		{
			internal string VariableName;

			internal string Operator;

			internal string Value;

			internal ColumnCatalog.ColumnDefinition Column;

			internal FieldCondition(string variableName, string op, string value)
			{
				VariableName = variableName;
				Operator = op;
				Value = value;
			}

			internal override bool Matches(ConditionTarget target)
			{
				return Evaluate(target).Value == TriState.TriStateValue.True;
			}

			internal override TriState Evaluate(ConditionTarget target)
			{
				ColumnCatalog.ColumnDefinition column = Column ?? ColumnCatalog.GetVariableDefinition(VariableName);
				string actual = column == null ? null : target.GetValue(column);
				if (actual == null)
				{
					return new TriState(TriState.TriStateValue.Unknown);
				}
				actual = actual.Trim();
				bool result;
				if (Operator == ContainsOperator)
				{
					result = actual.IndexOf(Value, StringComparison.OrdinalIgnoreCase) >= 0;
				}
				else
				{
					int? order = Compare(column.Kind, actual, Value.Trim());
					if (order == null)
					{
						return new TriState(TriState.TriStateValue.Unknown);
					}
					result = Operator == "=" ? order == 0 : Operator == "!=" ? order != 0 : Operator == "<" ? order < 0 : order > 0;
				}
				return new TriState(result ? TriState.TriStateValue.True : TriState.TriStateValue.False);
			}

			private static int? Compare(ColumnCatalog.ColumnKind kind, string left, string right)
			{
				if (kind == ColumnCatalog.ColumnKind.Number)
				{
					double a, b;
					if (double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out a) && double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
					{
						return a.CompareTo(b);
					}
					return null;
				}
				if (kind == ColumnCatalog.ColumnKind.Date)
				{
					DateTime a, b;
					if (TryParseDate(left, out a) && TryParseDate(right, out b))
					{
						return a.CompareTo(b);
					}
					return null;
				}
				return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
			}

			/// <summary>
			/// A date, or a bare year (as the *_Year variables hold).
			/// </summary>
			private static bool TryParseDate(string text, out DateTime date)
			{
				int year;
				if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out year) && year >= 1 && year <= 9999)
				{
					date = new DateTime(year, 1, 1);
					return true;
				}
				return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
			}

			internal override string ToText(string prefix)
			{
				return prefix + VariableName + " " + Operator + " \"" + Value + "\"";
			}
		}
	}
}

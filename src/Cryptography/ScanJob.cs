/*
 * Runs a text query against every record of a library and keeps both the records scanned and the
 * ones that matched. Start clears the job's state and calls Run. Execute tokenizes and parses the
 * query into a tree of And, Or, Not and leaf conditions, passes the tree through binding,
 * validation and step-collecting visitors, and then calls Scan to test each record. The parser and
 * the tokenizer share one token list and consume it from the front, so each parsing step removes
 * exactly the tokens it used. Leaf conditions are evaluated either as plain booleans or as
 * three-valued TriState results that can be Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Support;
using Cryptography;
using App.Conditions;

namespace Cryptography
{
    partial class ScanJob : Support.JobBase
    {
        /// <summary>
        /// Library whose records Scan walks; while it is null, Scan returns at once and both lists
        /// stay empty.
        /// </summary>
        internal Support.Library Source = null;
        string query = string.Empty;
        int index = 0;
        /// <summary>
        /// Set by Start and read by GetElapsed, so elapsed time is only meaningful after Start has
        /// run.
        /// </summary>
        DateTime startTime;
        bool compiledMode = false;
        Condition rootCondition = null;
        /// <summary>
        /// Caps the number of records scanned, not the number of matches, so a scan stops after
        /// 1,000,000 records even if only a few of them matched.
        /// </summary>
        internal const int MaxResults = 1000000;
        internal int GetIndex()
        {
            return index;
        }

        void SetIndex(int value)
        {
            index = value;
        }

        /// <summary>
        /// Uses local wall-clock time, so a clock change during a scan shows up in the elapsed
        /// value.
        /// </summary>
        internal TimeSpan GetElapsed()
        {
            return DateTime.Now - startTime;
        }

        internal List<ColumnCatalog> GetMatches()
        {
            return matches;
        }

        void SetMatches(List<ColumnCatalog> value)
        {
            matches = value;
        }

        internal List<ColumnCatalog> GetScanned()
        {
            return scanned;
        }

        void SetScanned(List<ColumnCatalog> value)
        {
            scanned = value;
        }

        internal Condition GetRootCondition()
        {
            return rootCondition;
        }

        void SetRootCondition(Condition value)
        {
            rootCondition = value;
        }

        internal List<ColumnCatalog.ColumnDefinition> GetSteps()
        {
            return steps;
        }

        void SetSteps(List<ColumnCatalog.ColumnDefinition> value)
        {
            steps = value;
        }

        /// <summary>
        /// Clears the previous tree and steps and stores the query text and mode before Run, so
        /// Execute never sees stale results from an earlier call.
        /// </summary>
        internal void Start(string queryText, bool compiled)
        {
            Initialize();
            SetRootCondition(null);
            SetSteps(null);
            query = queryText;
            compiledMode = compiled;
            startTime = DateTime.Now;
            ResetLists();
            Run();
        }

        /// <summary>
        /// Replaces the lists with new ones instead of clearing them, so any list a caller took
        /// from an earlier GetMatches or GetScanned keeps its old contents.
        /// </summary>
        internal void ResetLists()
        {
            SetMatches(new List<ColumnCatalog>());
            SetScanned(new List<ColumnCatalog>());
        }

        internal override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Parses, binds, validates and scans, then reports any failure as a log line and a status
        /// event instead of throwing.
        /// </summary>
        internal override void Execute()
        {
            try
            {
                // An empty or whitespace-only query returns null here and does not throw.
                SetRootCondition(ExpressionParser.Parse(query, new ColumnCatalog.CatalogParseContext(compiledMode, true)));

                if (GetRootCondition() != null)
                {
                    // The visitors run in this order: binding, then validation, then step
                    // collection. Each one walks the whole tree in pre-order through Accept.
                    GetRootCondition().Accept(new ColumnCatalog.ColumnBinder());
                    GetRootCondition().Accept(new ColumnCatalog.ConditionValidator());

                    ColumnCatalog.StepCollector collector = new ColumnCatalog.StepCollector();
                    GetRootCondition().Accept(collector);
                    SetSteps(collector.Steps);
                }
                else
                {
                    // With no condition, the step list is empty and Scan treats every record as a
                    // match.
                    SetSteps(new List<ColumnCatalog.ColumnDefinition>());
                }

                Scan();
            }
            catch (ParseException error)
            {
                AppController.LogMessage(App2.UiStrings.QueryLogPrefix() + query + App2.UiStrings.ParseErrorSeparator() + error.Detail);
                RaiseStatus(App2.UiStrings.QueryErrorPrefix() + error.Detail);
            }
            catch (Exception ex)
            {
                AppController.LogMessage(App2.UiStrings.QueryLogPrefix() + query + App2.UiStrings.ErrorSeparator() + ex.Message);
                RaiseStatus(App2.UiStrings.QueryErrorPrefix() + ex.Message);
            }

            // Runs on both the success path and the error path, after the scan lists have been
            // filled.
            GC.Collect();
        }

        /// <summary>
        /// Sets the match list to null, so GetMatches and GetMatchCount cannot be used until Start
        /// or ResetLists creates new lists.
        /// </summary>
        internal override void Reset()
        {
            base.Reset();
            SetMatches(null);
            GC.Collect();
        }

        /// <summary>
        /// True once the job is cancelled or the scanned count reaches MaxResults. Scan checks it
        /// before each record and again when it writes the closing log line.
        /// </summary>
        bool IsFinished()
        {
            return IsCancelled() || GetScannedCount() >= MaxResults;
        }

        /// <summary>
        /// Wraps each library record in a ColumnCatalog and adds it to the scanned list. It also
        /// adds the record to the match list when the root condition is null or matches it. Records
        /// come out in the order of the Records dictionary's values.
        /// </summary>
        void Scan()
        {
            if (Source == null)
            {
                return;
            }

            AppController.LogMessage(App2.UiStrings.ScanStartPrefix() + query + App2.UiStrings.CompiledLabel() + compiledMode.ToString() + App2.UiStrings.ClosingBracket());

            foreach (Support.BookRecord record in Source.Records.Values)
            {
                if (IsFinished())
                {
                    break;
                }

                if (GetScannedCount() >= MaxResults)
                {
                    break;
                }

                // A new catalog object is built for every record, and each one is kept in the
                // scanned list whether it matched or not.
                ColumnCatalog item = new ColumnCatalog(record, Source, false);

                // A null root condition comes from an empty query, and in that case every record
                // counts as a match.
                if (GetRootCondition() == null || GetRootCondition().Matches(item))
                {
                    item.IsMatch = true;
                    GetMatches().Add(item);
                }

                GetScanned().Add(item);
            }

            // Logs the limit message only when the cap ended the scan, not when a cancel did.
            if (GetScannedCount() >= MaxResults && !IsCancelled())
            {
                AppController.LogMessage(App2.UiStrings.ResultLimitReached());
            }

            // IsFinished is checked again here, so a scan that stopped at the cap is also reported
            // as stopped, not finished.
            AppController.LogMessage(App2.UiStrings.ScanEndPrefix() + (IsFinished() ? App2.UiStrings.Stopped() : App2.UiStrings.Finished()) + App2.UiStrings.ScannedLabel()
                 + CollectionHelpers.FormatCount(App2.UiStrings.CountFormat(), GetScannedCount()) + App2.UiStrings.MatchedLabel() + CollectionHelpers.FormatCount(App2.UiStrings.CountFormat(), GetMatchCount()) +
                 App2.UiStrings.ElapsedLabel() + DateFormatter.FormatDuration(GetElapsed(), false));
        }

        internal int GetMatchCount()
        {
            return GetMatches().Count;
        }

        internal int GetScannedCount()
        {
            return GetScanned().Count;
        }

        /// <summary>
        /// The handler receives a null sender, so subscribers must read everything they need from
        /// the event arguments.
        /// </summary>
        internal event EventHandler<ItemFoundEventArgs> ItemFound;
        void OnItemFound(ItemFoundEventArgs args)
        {
            ItemFound?.Invoke(null, args);
        }

        /// <summary>
        /// Wraps the record with its position and the total count and forwards it to ItemFound
        /// subscribers, if there are any.
        /// </summary>
        protected void RaiseItemFound(Support.BookRecord item, int position, int total)
        {
            OnItemFound(new ItemFoundEventArgs(item, position, total));
        }

        /// <summary>
        /// Raised by Execute with the error text when parsing or scanning fails. As with ItemFound,
        /// the sender is null.
        /// </summary>
        internal event EventHandler<StatusEventArgs> StatusChanged;
        void OnStatusChanged(StatusEventArgs args)
        {
            StatusChanged?.Invoke(null, args);
        }

        protected void RaiseStatus(string text)
        {
            OnStatusChanged(new StatusEventArgs(text));
        }

        /// <summary>
        /// Immutable data carried by ItemFound. GetIndex returns the position that was passed to
        /// the constructor.
        /// </summary>
        internal class ItemFoundEventArgs
        {
            private readonly Support.BookRecord item;
            private readonly int position;
            private readonly int total;
            internal ItemFoundEventArgs(Support.BookRecord item, int position, int total)
            {
                this.item = item;
                this.position = position;
                this.total = total;
            }

            internal Support.BookRecord GetItem()
            {
                return item;
            }

            internal int GetIndex()
            {
                return position;
            }

            internal int GetTotal()
            {
                return total;
            }
        }

        internal class StatusEventArgs
        {
            private readonly string text = string.Empty;
            internal StatusEventArgs(string text)
            {
                this.text = text;
            }

            internal string GetText()
            {
                return text;
            }
        }

        /// <summary>
        /// Creates both lists up front, so the count methods work even before Start is called.
        /// </summary>
        public ScanJob()
        {
            matches = new List<ColumnCatalog>();
            scanned = new List<ColumnCatalog>();
        }
    }
}

namespace Support
{
    /// <summary>
    /// Holds a single public list that starts out empty.
    /// </summary>
    class ItemList<T>
    {
        internal List<T> Items = new List<T>();
        public ItemList()
        {
        }
    }
}

namespace Support
{
    /// <summary>
    /// Thrown by the parser for syntax errors. Detail holds the message text that Execute logs and
    /// shows to the user.
    /// </summary>
    class ParseException : ApplicationException
    {
        internal string Detail = App2.UiStrings.Empty();

        internal ParseException(string detail)
        {
            Detail = detail;
        }
    }
}

namespace Cryptography
{
    /// <summary>
    /// A ParseException whose detail wraps the offending expression between a prefix and a closing
    /// bracket, and which keeps the raw expression in Expression.
    /// </summary>
    class QueryException: Support.ParseException
    {
     internal string Expression;
        internal QueryException(string expression)
            : base(App2.UiStrings.InvalidQueryPrefix() + expression+App2.UiStrings.ClosingBracket())
        {Expression = expression;}
    }
}

namespace Support
{
    /// <summary>
    /// One lexical unit of a query. Value is set only for Condition tokens, which carry the text of
    /// a leaf condition.
    /// </summary>
    class Token
    {
        internal TokenKind Kind;
        internal string Value;
        internal Token(TokenKind kind)
        {
            Kind = kind;
        }

        internal Token(TokenKind kind, string value)
        {
            Kind = kind;
            Value = value;
        }

        /// <summary>
        /// Maps a token kind to its display keyword; any kind not listed here maps to the empty
        /// string.
        /// </summary>
        internal static string KindToText(TokenKind kind)
        {
            string text = App2.UiStrings.Empty();

            if (kind == TokenKind.And)
            {
                text = App2.UiStrings.AndKeyword();
            }
            else if (kind == TokenKind.Or)
            {
                text = App2.UiStrings.OrKeyword();
            }
            else if (kind == TokenKind.Not)
            {
                text = App2.UiStrings.NotKeyword();
            }
            else if (kind == TokenKind.OpenParenthesis)
            {
                text = App2.UiStrings.OpenParenthesis();
            }
            else if (kind == TokenKind.CloseParenthesis)
            {
                text = App2.UiStrings.CloseParenthesis();
            }
            else if (kind == TokenKind.Condition)
            {
                text = App2.UiStrings.ConditionKeyword();
            }

            return text;
        }

        /// <summary>
        /// Shows the kind together with the value when a value is present, for example a Condition
        /// token with its condition text, and shows only the kind otherwise.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Value))
            {
                return string.Format(App2.UiStrings.TokenFormat(), KindToText(Kind), Value);
            }

            return KindToText(Kind);
        }
    }
}

namespace Support
{
    /// <summary>
    /// Settings passed down while parsing leaf conditions. Subclasses decide which variable names
    /// and operators are accepted, and how a nested context is made.
    /// </summary>
    abstract class ParseContext
    {
        bool enabled = true;
        bool allowCompiled = false;
        internal ParseContext(bool isEnabled, bool compiled)
        {
            SetEnabled(isEnabled);
            SetAllowCompiled(compiled);
        }

        internal bool IsEnabled()
        {
            return enabled;
        }

        void SetEnabled(bool value)
        {
            enabled = value;
        }

        internal bool AllowCompiled()
        {
            return allowCompiled;
        }

        /// <summary>
        /// Internal rather than private so that ParseTerm can turn off compiled parsing on a nested
        /// context.
        /// </summary>
        internal void SetAllowCompiled(bool value)
        {
            allowCompiled = value;
        }

        internal abstract ParseContext CreateNested();
        internal abstract bool Matches(string variableName);
        internal abstract bool Accepts(string op);
    }
}

namespace Support
{
    static class ExpressionParser
    {
        /// <summary>
        /// Returns null for null, empty or whitespace text. Otherwise it builds the tree and throws
        /// ParseException if any tokens are left over, for example when a query ends with an extra
        /// closing parenthesis.
        /// </summary>
        internal static Condition Parse(string text, ParseContext context)
        {
            Condition result = null;

            if (!string.IsNullOrWhiteSpace(text))
            {
                List<Token> tokens = new List<Token>();
                Tokenize(text, tokens);
                result = ParseExpression(tokens, context);
                if (tokens.Count > 0)
                {
                    ThrowSyntaxError(App2.UiStrings.UnexpectedTokens(), tokens);
                }
            }

            return result;
        }

        /// <summary>
        /// Right-recursive: a term followed by And or Or takes the whole rest of the expression as
        /// its right side. So "[a] and [b] or [c]" becomes And(a, Or(b, c)); there is no precedence
        /// between And and Or, and parentheses are needed to group otherwise.
        /// </summary>
        static Condition ParseExpression(List<Token> tokens, ParseContext context)
        {
            Condition result = ParseTerm(tokens, context);

            // A null term is returned as is with the tokens still in place; the caller reports the
            // leftovers.
            if (result != null && tokens.Count > 0)
            {
                if (tokens[0].Kind == TokenKind.And)
                {
                    tokens.Remove(tokens[0]);
                    Condition right = ParseExpression(tokens, context);
                    if (right != null)
                    {
                        result = new AndCondition(result, right);
                    }
                    else
                    {
                        ThrowSyntaxError(App2.UiStrings.MissingAndOperand(), tokens);
                    }
                }
                else if (tokens[0].Kind == TokenKind.Or)
                {
                    tokens.Remove(tokens[0]);
                    Condition right = ParseExpression(tokens, context);
                    if (right != null)
                    {
                        result = new OrCondition(result, right);
                    }
                    else
                    {
                        ThrowSyntaxError(App2.UiStrings.MissingOrOperand(), tokens);
                    }
                }
                else
                {
                    // Two terms with no operator between them, such as "[a] [b]", end up here.
                    ThrowSyntaxError(App2.UiStrings.ExpectedOperator(), tokens);
                }
            }

            return result;
        }

        /// <summary>
        /// Parses a Not, a leaf condition or a parenthesised group, consuming its tokens from the
        /// front of the list. It returns null when the list is empty or starts with And, Or or a
        /// closing parenthesis.
        /// </summary>
        static Condition ParseTerm(List<Token> tokens, ParseContext context)
        {
            Condition result = null;
            if (tokens.Count > 0)
            {
                // Not applies only to the single term that follows it, so "not [a] and [b]" means
                // And(Not(a), b).
                if (tokens[0].Kind == TokenKind.Not)
                {
                    tokens.Remove(tokens[0]);
                    Condition operand = ParseTerm(tokens, context);
                    if (operand != null)
                    {
                        result = new NotCondition(operand);
                    }
                    else
                    {
                        ThrowSyntaxError(App2.UiStrings.MissingNotOperand(), tokens);
                    }
                }
                else if (tokens[0].Kind == TokenKind.Condition)
                {
                    string text = tokens[0].Value;

                    // In compiled mode the field parser is tried first with the caller's context.
                    // Any exception it throws is swallowed, and the text then falls through to the
                    // plain parsers below.
                    if (context.AllowCompiled())
                    {
                        try
                        {
                            result = FieldConditionParser.Parse(text, context);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (result == null)
                    {
                        // The fallback uses a nested context with compiled parsing turned off.
                        // Text with a double quote goes to the field parser and all other text
                        // goes to the text parser.
                        ParseContext nested = context.CreateNested();
                        nested.SetAllowCompiled(false);
                        if (text.Contains('"'))
                        {
                            result = FieldConditionParser.Parse(text, nested);
                        }
                        else
                        {
                            result = TextConditionParser.Parse(text, nested);
                        }
                    }

                    // The token is removed only after parsing, so an exception from the fallback
                    // parsers leaves it in the list.
                    tokens.Remove(tokens[0]);
                }
                else if (tokens[0].Kind == TokenKind.OpenParenthesis)
                {
                    // Scans forward, counting nesting depth, until it finds the parenthesis that
                    // closes the first one. For "( ( [a] ) or [b] )" the depth goes 1, 2, 1, 0 and
                    // the match is found at the last token.
                    int position = 1;
                    int depth = 1;
                    while (position < tokens.Count)
                    {
                        if (tokens[position].Kind == TokenKind.OpenParenthesis)
                        {
                            depth++;
                        }
                        else if (tokens[position].Kind == TokenKind.CloseParenthesis)
                        {
                            depth--;
                            if (depth == 0)
                            {
                                // Holds the tokens strictly between the pair of parentheses; it is
                                // parsed as its own expression.
                                List<Token> inner = tokens.GetRange(1, position - 1);
                                if (inner.Count == 0)
                                {
                                    ThrowSyntaxError(App2.UiStrings.EmptyParentheses(), tokens);
                                }

                                result = ParseExpression(inner, context);
                                // Removes the opening parenthesis, the inner tokens and the
                                // closing parenthesis in a single step.
                                tokens.RemoveRange(0, position + 1);

                                break;
                            }
                        }

                        position++;
                    }

                    // Reached with depth above zero only when the loop ran out of tokens without
                    // finding the matching parenthesis.
                    if (depth > 0)
                    {
                        ThrowSyntaxError(App2.UiStrings.UnclosedParenthesis(), tokens);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Always throws. It appends the tokens that were not yet consumed to help locate the
        /// error.
        /// </summary>
        static void ThrowSyntaxError(string message, List<Token> tokens)
        {
            string text = string.Format(App2.UiStrings.SyntaxErrorFormat(), message);
            if (tokens != null && tokens.Count > 0)
            {
                text += string.Format(App2.UiStrings.RemainingTokensFormat(), TokensToText(tokens));
            }

            throw new ParseException(text);
        }

        /// <summary>
        /// Joins the token texts with the separator. A token whose text is empty at the very start
        /// adds no separator.
        /// </summary>
        internal static string TokensToText(List<Token> tokens)
        {
            string text = App2.UiStrings.Empty();

            foreach (Token token in tokens)
            {
                if (text != App2.UiStrings.Empty())
                {
                    text += App2.UiStrings.TokenSeparator();
                }

                text += token.ToString();
            }

            return text;
        }

        /// <summary>
        /// Removes every double quote and all text between quote pairs, so `a "x (y" b` becomes `a
        /// b`. The operator checks in Tokenize use this so they ignore characters inside quotes.
        /// </summary>
        static string StripQuoted(string text)
        {
            string result = string.Empty;

            bool inQuotes = false;
            for (int position = 0; position < text.Length; position++)
            {
                if (text[position] == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes)
                {
                    result += text[position];
                }
            }

            return result;
        }

        /// <summary>
        /// Splits the text recursively: each call reads one token from the front of the trimmed
        /// text and recurses on the rest. Input with no brackets, no parentheses and no operators
        /// outside quotes becomes a single Condition token.
        /// </summary>
        static void Tokenize(string text, List<Token> tokens)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return ;
            }
            

            string trimmed = text.Trim();
            string unquoted = StripQuoted(trimmed);

            // The checks run on the unquoted text, so quoted parentheses or keywords do not
            // trigger splitting, but the token itself keeps the full trimmed text, quotes
            // included.
            if (!unquoted.Contains('[') && !unquoted.Contains(']') && !unquoted.Contains('(') && !unquoted.Contains(')') &&
                !unquoted.Contains(App2.UiStrings.AndOperator()) && !unquoted.Contains(App2.UiStrings.OrOperator()) && !unquoted.Contains(App2.UiStrings.NotOperator()))
            {
                tokens.Add(new Token(TokenKind.Condition, trimmed));
                return;
            }

            int closeIndex;
            bool inQuotes;
            // Finds the first closing bracket outside quotes and turns the text between the
            // brackets into one Condition token.
            if (trimmed[0] == '[')
            {
                #region --[
                closeIndex = -1;
                inQuotes = false;
                for (int position = 0; position < trimmed.Length; position++)
                {
                    if (trimmed[position] == '"')
                    {
                        inQuotes = !inQuotes;
                    }
                    else if (!inQuotes && trimmed[position] == ']')
                    {
                        closeIndex = position;
                        break;
                    }
                }

                if (closeIndex == -1)
                {
                    throw new ParseException(App2.UiStrings.UnclosedBracket());
                }

                // The content must be at least two characters long: "[ab]" has closeIndex 3 and
                // passes, while "[a]" has closeIndex 2 and is rejected.
                if (trimmed.Length < 3 || closeIndex < 3)
                {
                    throw new ParseException(App2.UiStrings.EmptyBracket());
                }

                string inner = trimmed.Substring(1, closeIndex - 1);
                tokens.Add(new Token(TokenKind.Condition, inner));
                // Skips the bracket pair and its content, then tokenizes what remains.
                Tokenize(trimmed.Substring(inner.Length + 2), tokens);
                #endregion
            }
            else if (trimmed[0] == '(')
            {
                #region --(
                tokens.Add(new Token(TokenKind.OpenParenthesis));
                Tokenize(trimmed.Substring(1), tokens);
                #endregion
            }
            else if (trimmed[0] == ')')
            {
                #region --)
                tokens.Add(new Token(TokenKind.CloseParenthesis));
                Tokenize(trimmed.Substring(1), tokens);
                #endregion
            }
            else if (trimmed.ToLower().StartsWith(App2.UiStrings.NotKeyword()))
            {
                tokens.Add(new Token(TokenKind.Not));
                Tokenize(trimmed.Substring(3), tokens);
            }
            else if (trimmed.ToLower().StartsWith(App2.UiStrings.AndKeyword()))
            {
                tokens.Add(new Token(TokenKind.And));
                Tokenize(trimmed.Substring(3), tokens);
            }
            else if (trimmed.ToLower().StartsWith(App2.UiStrings.OrKeyword()))
            {
                tokens.Add(new Token(TokenKind.Or));
                Tokenize(trimmed.Substring(2), tokens);
            }
            else
            {
                // A bare term combined with operators or parentheses lands here, because only
                // bracketed text can become a Condition token in a compound query. The error shows
                // the text up to the first space.
                string word = trimmed;
                int spaceIndex = word.IndexOf(' ');
                if (spaceIndex > -1)
                {
                    word = word.Substring(0, spaceIndex);
                }

                ThrowSyntaxError(string.Format(App2.UiStrings.UnknownTokenFormat(), word), tokens);
            }
        }
    }
}

namespace Support
{
    /// <summary>
    /// Base for tree walkers. Node.Accept calls Visit once for each node it reaches.
    /// </summary>
    abstract class NodeVisitor
    {
        protected NodeVisitor()
        {
        }

        internal abstract void Visit(Node node);
    }
}

namespace Support
{
    abstract class Node
    {
        protected Node()
        {
        }

        /// <summary>
        /// Leaf nodes visit only themselves; composite conditions override this to visit their
        /// children as well.
        /// </summary>
        internal virtual void Accept(NodeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

namespace Cryptography
{
    /// <summary>
    /// A node of the parsed query. Matches gives a plain true or false; Evaluate gives a
    /// three-valued result that can be Unknown.
    /// </summary>
    abstract class Condition : Support.Node
    {
        protected Condition()
        {
        }

        internal abstract bool Matches(Support.ConditionTarget target);
        internal abstract Support.TriState Evaluate(Support.ConditionTarget target);
        internal abstract string ToText(string prefix);
    }
}

namespace App.Conditions
{
    class AndCondition : Cryptography.Condition
    {
        internal Cryptography.Condition Left;
        internal Cryptography.Condition Right;
        internal AndCondition(Cryptography.Condition left, Cryptography.Condition right)
        {
            Left = left;
            Right = right;
        }

        /// <summary>
        /// Uses the short-circuit operator, so Right is not tested when Left fails.
        /// </summary>
        internal override bool Matches(Support.ConditionTarget target)
        {
            return Left.Matches(target) && Right.Matches(target);
        }

        internal override Support.TriState Evaluate(Support.ConditionTarget target)
        {
            // Both sides are always evaluated, because the TriState operators are not
            // short-circuiting.
            return Left.Evaluate(target) & Right.Evaluate(target);
        }

        internal override string ToText(string prefix)
        {
            return prefix + App2.UiStrings.AndTextStart() + Left.ToText(App2.UiStrings.Empty()) + App2.UiStrings.AndTextSeparator() + Right.ToText(App2.UiStrings.Empty()) + App2.UiStrings.AndTextEnd();
        }

        /// <summary>
        /// Visits in pre-order: this node first, then the whole left subtree, then the whole right
        /// subtree.
        /// </summary>
        internal override void Accept(Support.NodeVisitor visitor)
        {
            base.Accept(visitor);
            Left.Accept(visitor);
            Right.Accept(visitor);
        }
    }
}

namespace App.Conditions
{
    class OrCondition : Cryptography.Condition
    {
        internal Cryptography.Condition Left;
        internal Cryptography.Condition Right;
        internal OrCondition(Cryptography.Condition left, Cryptography.Condition right)
        {
            Left = left;
            Right = right;
        }

        internal override bool Matches(Support.ConditionTarget target)
        {
            // Right is tested only when Left does not match.
            return Left.Matches(target) || Right.Matches(target);
        }

        internal override Support.TriState Evaluate(Support.ConditionTarget target)
        {
            return Left.Evaluate(target) | Right.Evaluate(target);
        }

        /// <summary>
        /// Builds the text from the UiStrings start, separator and end markers around the text of
        /// both operands; the prefix goes only in front of the outermost piece.
        /// </summary>
        internal override string ToText(string prefix)
        {
            return prefix + App2.UiStrings.OrTextStart() + Left.ToText(App2.UiStrings.Empty()) + App2.UiStrings.OrTextSeparator() + Right.ToText(App2.UiStrings.Empty()) + App2.UiStrings.OrTextEnd();
        }

        internal override void Accept(Support.NodeVisitor visitor)
        {
            base.Accept(visitor);
            Left.Accept(visitor);
            Right.Accept(visitor);
        }
    }
}

namespace App.Conditions
{
    class NotCondition : Cryptography.Condition
    {
        internal Cryptography.Condition Operand;
        internal NotCondition(Cryptography.Condition operand)
        {
            Operand = operand;
        }

        internal override bool Matches(Support.ConditionTarget target)
        {
            return !Operand.Matches(target);
        }

        internal override Support.TriState Evaluate(Support.ConditionTarget target)
        {
            // Unknown stays Unknown when negated; only True and False swap.
            return !Operand.Evaluate(target);
        }

        internal override string ToText(string prefix)
        {
            return prefix + App2.UiStrings.NotTextStart() + Operand.ToText(App2.UiStrings.Empty()) + App2.UiStrings.NotTextEnd();
        }

        internal override void Accept(Support.NodeVisitor visitor)
        {
            base.Accept(visitor);
            Operand.Accept(visitor);
        }

    }
}

namespace App.Conditions
{
    /// <summary>
    /// A leaf that never matches and always evaluates to Unknown. It keeps its text only so it can
    /// be shown again.
    /// </summary>
    class LiteralCondition : Cryptography.Condition
    {
        string text = App2.UiStrings.Empty();

        internal LiteralCondition(string text)
        {
            this.text = text;
        }

        internal override bool Matches(Support.ConditionTarget target)
        {
            return false;
        }

        internal override Support.TriState Evaluate(Support.ConditionTarget target)
        {
            return new Support.TriState(Support.TriState.TriStateValue.Unknown);
        }

        internal override string ToText(string prefix)
        {
            // Text containing a space is wrapped in the quote string so that it reads as one term.
            return prefix + (text.Contains(' ') ? App2.UiStrings.Quote() + text + App2.UiStrings.Quote() : text);
        }

        internal override void Accept(Support.NodeVisitor visitor)
        {
            base.Accept(visitor);
        }
    }
}

namespace Support
{
    /// <summary>
    /// Three-valued logic: False dominates And, True dominates Or, and any other mix involving
    /// Unknown gives Unknown. Every operator returns a new instance and leaves its operands
    /// unchanged.
    /// </summary>
    class TriState
    {
        internal TriStateValue Value = TriStateValue.True;
        internal TriState(TriStateValue value)
        {
            Value = value;
        }

        public static TriState operator !(TriState operand)
        {
            TriStateValue result = TriStateValue.Unknown;
            if (operand.Value == TriStateValue.True)
            {
                result = TriStateValue.False;
            }
            else if (operand.Value == TriStateValue.False)
            {
                result = TriStateValue.True;
            }

            return new TriState(result);
        }

        /// <summary>
        /// Examples: True &amp; Unknown gives Unknown, False &amp; Unknown gives False, and Unknown
        /// &amp; Unknown gives Unknown, because no branch sets a result for that last case.
        /// </summary>
        public static TriState operator &(TriState left, TriState right)
        {
            TriStateValue result = TriStateValue.Unknown;
            if (left.Value == TriStateValue.False || right.Value == TriStateValue.False)
            {
                result = TriStateValue.False;
            }
            else if (left.Value == TriStateValue.True)
            {
                result = right.Value;
            }
            else if (right.Value == TriStateValue.True)
            {
                result = left.Value;
            }

            return new TriState(result);
        }

        /// <summary>
        /// Examples: True | Unknown gives True, False | False gives False, and False | Unknown
        /// gives Unknown, which comes from the branch that copies the other side.
        /// </summary>
        public static TriState operator |(TriState left, TriState right)
        {
            TriStateValue result = TriStateValue.Unknown;
            if (left.Value == TriStateValue.True || right.Value == TriStateValue.True)
            {
                result = TriStateValue.True;
            }
            else if (left.Value == TriStateValue.False && right.Value == TriStateValue.False)
            {
                result = TriStateValue.False;
            }
            else if (left.Value == TriStateValue.False)
            {
                result = right.Value;
            }
            else if (right.Value == TriStateValue.False)
            {
                result = left.Value;
            }

            return new TriState(result);
        }

        /// <summary>
        /// The numeric values are explicit, so code that casts them to and from int stays stable.
        /// </summary>
        internal enum TriStateValue
        {
            False = 0,
            True = 1,
            Unknown = 2
        }
    }
}

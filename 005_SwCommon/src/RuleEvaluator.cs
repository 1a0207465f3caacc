/*
 * Expands {Object.variable} placeholders in a text using a context dictionary of named objects.
 * EvaluateRule finds each brace group with VARIABLE_PATTERN and asks EvaluateRuleExpression for
 * its value. A context key followed by a dot sends the lookup to that object's IFieldValueGetter,
 * and an exact key returns the context value itself. Placeholders that cannot be resolved either
 * become empty text or are gathered into an IntegrationException. PropertyComparer treats null and
 * blank strings as equal when property maps are compared.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using SW.Common.Exceptions;
using SW.Common.Helpers.Validate;
using SW.Common.Interfaces;
using StringExtension = SW.Common.Helpers.Validate.StringExtension;

namespace SW.Common
{
    /// <summary>
    /// Evaluates Rule expressions.
    /// </summary>
    public class RuleEvaluator
    {
        /// <summary>
        /// Captures the text inside one pair of braces with no nested braces, so {Part.Name}
        /// captures Part.Name.
        /// </summary>
        public static readonly string VARIABLE_PATTERN = @"\{([^{}]+)\}";
        
        private Dictionary<string, object> context;

        public RuleEvaluator(Dictionary<string, object> context)
        {
            this.context = context;
        }

        /// <summary>
        /// Returns the part before the dot only when there is exactly one dot; a.b.c and ab are
        /// returned unchanged.
        /// </summary>
        public static string GetObjectFromRule(string expression)
        {
            string[] ar = ParseRule(expression, '.');
            if (ar.Length == 2)
                return ar[0];
            else
                return expression;
        }

        /// <summary>
        /// Check if the the given expression satisfy the format {Object.variable}
        /// if yes, return the variable
        /// otherwise return the expression
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static string GetVarFromRule(string expression, char splitChar = '\0')
        {
            string[] ar = ParseRule(expression, splitChar);
            if (ar.Length == 2)
                return ar[1];
            else
                return expression;
        }

        /// <summary>
        /// A split character of '\0' means the default, '.'.
        /// </summary>
        public static string[] ParseRule(string expression, char splitChar)
        {
            if (splitChar == '\0')
                return expression.Split('.');
            else
                return expression.Split(splitChar);
        }

        /// <summary>
        /// Example: FormatRule("Name", "Part") gives {Part.Name}.
        /// </summary>
        public static string FormatRule(string variable, string context)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("{").Append(context).Append(".").Append(variable).Append("}");

            return sb.ToString();
        }

        public object EvaluateRuleExpression(Match match, out bool isResloved)
        {
            isResloved = false;

            string s = match.Groups[1].Value;
            foreach (KeyValuePair<string, object> kv in this.context)
            {
                // Context keys are tried in dictionary order, and the first key that is a dotted
                // prefix or an exact match decides the result.
                if (s.StartsWith(kv.Key + "."))
                {
                    // GetVarFromRule also splits on '.', so Part.a.b has three parts and is passed
                    // whole to GetFieldValue.
                    string var = GetVarFromRule(s);
                    if (!(kv.Value is IFieldValueGetter fvg))
                    {
                        // A matching key whose value is not an IFieldValueGetter ends the search
                        // and leaves the placeholder unresolved.
                        break;
                    }
                    object val = fvg.GetFieldValue(var);
                    // Null and whitespace-only strings count as unresolved.
                    if (val == null || (val is string && string.IsNullOrWhiteSpace(val.ToString())))
                    {
                        isResloved = false;
                        return null;
                    }
                    else
                    {
                        isResloved = true;
                        return val;
                    }
                }
                else if (s == kv.Key)
                {
                    isResloved = true;
                    return kv.Value;
                }

            }
            return null;
        }
        /// <summary>
        /// Evaluates the expression, replacing any "{xxx.variable}" occurence with the corresponding
        /// value from the dictionary of key=value.
        /// </summary>
        /// <param name="s"></param>
	/// <param name="allowEmptyFields">If true, then parameters that could not be evaluated are replaced by empty string</param>
        /// <returns></returns>
        public string EvaluateRule(string s, bool allowEmptyFields = true)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return s;
            }

            Regex regex = new Regex(VARIABLE_PATTERN,
                RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled | RegexOptions.Singleline);

            List<string> errors = new List<string>();

            bool isResolved;

            foreach (Match match in regex.Matches(s))
            {
                // A placeholder with no value becomes empty text.
                string value = EvaluateRuleExpression(match, out isResolved)?.ToString() ?? "";
                if (isResolved || allowEmptyFields)
                {
                    // Replace changes every copy of the placeholder at once; a later match with
                    // the same text then has nothing left to replace. Example:
                    // {Part.Name}-{Part.Rev} with Name set to X1 and Rev blank gives X1- when
                    // allowEmptyFields is true, and otherwise throws with {Part.Rev} in
                    // AdditionalData.
                    s = s.Replace(match.Value, value);
                }
                else
                {
                    errors.Add(match.Value);
                }
            }

            if (errors.Count > 0 && !allowEmptyFields)
            {
                throw new IntegrationException("Some parts of the rule produced empty results.")
                {
                    AdditionalData = errors
                };
            }
            return s;
        }
    }


    /// <summary>
    /// Two pairs with the same key count as equal when one value is null and the other is null or
    /// blank. In every other case, the default comparison of key and value is used.
    /// </summary>
    class PropertyComparer : EqualityComparer<KeyValuePair<string, object>>
    {
        public override bool Equals(KeyValuePair<string, object> x, KeyValuePair<string, object> y)
        {
            if( x.Key == y.Key)
            {
                if (x.Value == null)
                {
                    if (y.Value == null)
                        return true;
                    else if (y.Value is string && string.IsNullOrWhiteSpace((string)y.Value))
                        return true;
                }
                else if (y.Value == null)
                {
                    if(x.Value is string && string.IsNullOrWhiteSpace((string)x.Value))
                        return true;
                }
            }

            return EqualityComparer<KeyValuePair<string, object>>.Default.Equals(x, y);
        }

        /// <summary>
        /// Hashes by key only, so entries with the same key always reach Equals, which keeps the
        /// hash consistent with the null-or-blank rule.
        /// </summary>
        public override int GetHashCode(KeyValuePair<string, object> obj)
        {
            return obj.Key.GetHashCode();
        }
    }
}

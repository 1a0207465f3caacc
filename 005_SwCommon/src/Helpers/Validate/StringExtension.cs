/*
 * FormatWith wraps string.Format. EqualsWith compares strings without regard to case under the
 * invariant culture and treats two nulls as equal.
 */
using System;

namespace SW.Common.Helpers.Validate
{

    public static class StringExtension
    {
        public static string FormatWith(this string source, params object[] args)
        {
            return string.Format(source, args);
        }

        public static bool EqualsWith(this string actual, string expected)
        {
            return string.Equals(actual, expected, StringComparison.InvariantCultureIgnoreCase);
        }
    }

}

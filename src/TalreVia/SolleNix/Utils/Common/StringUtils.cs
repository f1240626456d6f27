/*
 * Joins strings with a separator; a null sequence gives an empty string rather than an exception.
 */
using System.Collections.Generic;

namespace SolleNix.Utils.Common
{
    public static class StringUtils
    {
        public static string Join(string separator, IEnumerable<string> values)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }
    }
}

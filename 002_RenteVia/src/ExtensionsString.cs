/*
 * Join helpers that put a separator between the text of each value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RenteVia
{
    public static class ExtensionsString
    {
        public static string Join<T>(string separator, T[] values)
        {
            var result = new StringBuilder();
            if (values.Length > 0)
            {
                // An empty array gives an empty string, and nulls print as nothing; Join(", ", {1,
                // 2, 3}) gives "1, 2, 3".
                result.AppendFormat("{0}", values[0]);
            }
            for (int i = 1; i < values.Length; i++)
            {
                result.AppendFormat("{0}{1}", separator, values[i]);
            }
            return result.ToString();
        }

        public static string Join<T>(string separator, IEnumerable<T> values)
        {
            return ExtensionsString.Join(separator, values.ToArray<T>());
        }
    }
}

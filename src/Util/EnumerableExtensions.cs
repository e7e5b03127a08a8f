using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.Core.Util
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The array itself when the sequence is one, else a copy.
        /// </summary>
        public static T[] AsArray<T>(this IEnumerable<T> enumerable)
        {
            return enumerable as T[] ?? enumerable.ToArray();
        }
    }
}

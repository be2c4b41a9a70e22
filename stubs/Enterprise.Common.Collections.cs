// Replacement of outside code that can't be had: the product's common library.
using System.Collections.Generic;

namespace Enterprise.Common.Collections
{
    public static class CollectionExtensions
    {
        public static string JoinToString<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }
    }
}

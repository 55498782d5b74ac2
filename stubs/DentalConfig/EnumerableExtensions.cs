// Stand-in for the maker's EnumerableExtensions library (not available).
namespace EnumerableExtensions;

using System.Collections.Generic;
using System.Linq;

public static class EnumerableExtensionMethods
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();
}

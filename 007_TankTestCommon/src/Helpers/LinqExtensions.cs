using System;
using System.Collections.Generic;
using System.Linq;

namespace TankTest.Common.Helpers
{
    public static class LinqExtensions
    {
        #region Misc
        /// <summary>
        /// Throws NullReferenceException, not ArgumentNullException, and returns the value for
        /// chaining.
        /// </summary>
        public static T ThrowIfNull<T>(this T value, String variableName) where T : class
        {
            if (value == null) throw new System.NullReferenceException(string.Format("Value is Null: {0}", variableName));
            return value;
        }
        #endregion

        #region RecurseChildren
        /// <summary>
        /// Enumerate a tree (hierarchy) starting with a *root* tree node item, 
        /// providing a function to select the children of each level.
        /// Usage example (enumerate file system):
        ///     var dir = new DirectoryInfo("C:\temp");
        ///     var all = dir.Recurse(d => d.GetDirectories());
        /// </summary>
        public static IEnumerable<T> Recurse<T>(this T root, Func<T, IEnumerable<T>> findChildren) where T : class
        {
             // Lazy depth-first pre-order: the root first, then each subtree in child order. The
             // first null child ends the rest of the whole sequence, not just that branch. If
             // findChildren returns null, SelectMany throws. A cycle never ends.
             yield return root;
             foreach (var node in findChildren(root).SelectMany(node => node.Recurse(findChildren)).TakeWhile(child => child != null))
             {
                 yield return node;
             }
        }
        #endregion

        #region Max By

        /// <summary>
        /// Finds the item with the maximum value by evaluating the specified key selector.
        /// </summary>
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector) {
            // Uses the default comparer. This fails at comparison time if TKey is not comparable.
            return source.MaxBy(selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Finds the item with the maximum value by evaluating the specified key selector.
        /// </summary>
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer) {
            // Runs at call time, not on enumeration, because this method is not an iterator.
            source.ThrowIfNull("source");
            selector.ThrowIfNull("selector");
            comparer.ThrowIfNull("comparer");
            using (var sourceIterator = source.GetEnumerator()) {
                // An empty source returns default(TSource) instead of throwing. That is null for
                // reference types and 0 for numbers, so it cannot be told apart from a real
                // default item.
                if (!sourceIterator.MoveNext()) {
                    return default(TSource);
                }
                var max = sourceIterator.Current;
                var maxKey = selector(max);
                while (sourceIterator.MoveNext()) { 
                    TSource candidate = sourceIterator.Current;
                    var candidateProjected = selector(candidate);
                    // Strict > keeps the first of equal maxima. For keys 3, 5, 5, the first 5 is
                    // returned. The selector runs once per element.
                    if (comparer.Compare(candidateProjected, maxKey) > 0) {
                        max = candidate;
                        maxKey = candidateProjected;
                    }
                }
                return max;
            }
        }
        #endregion

        #region ToString Date methods

        /// <summary>
        /// Returns the string representation of the specified DateTime value, or if the object is
        /// null, a default string value.
        /// </summary>
        public static string ToStringOrDefault(this DateTime? source, string format, IFormatProvider formatProvider, string defaultValue)
        {
            if (source.HasValue)
            {
                return source.Value.ToString(format, formatProvider);
            }

            // Null and empty defaults both give string.Empty.
            if (!string.IsNullOrEmpty(defaultValue))
                return defaultValue;

            return string.Empty;
        }
        public static string ToStringOrDefault(this DateTime? source, string format, IFormatProvider formatProvider) {
            return ToStringOrDefault(source, format, formatProvider, null);
        }
        public static string ToStringOrDefault(this DateTime? source, string format) {
            // A null provider makes DateTime.ToString use the current culture.
            return ToStringOrDefault(source, format, (IFormatProvider) null, null);
        }

        #endregion

        #region Recursive Join

        /// <summary>
        /// Returns a recursive hierarchical join on a self joining table
        /// </summary>
        /// <typeparam name="TSource">Source model underlying the table</typeparam>
        /// <typeparam name="TKey">The type of the join keys</typeparam>
        /// <typeparam name="TResult">The type of the result elements</typeparam>
        /// <param name="source">The sequence to be joined to itself recursively</param>
        /// <param name="parentKeySelector">Function for selecting the prejoined value on the "Parent" relation. The parent element's identifier.</param>
        /// <param name="childKeySelector">Function for selecting the prejoined value on the "Child" relation. The child element's relation to its parent.</param>
        /// <param name="resultSelector">Function for creating a result element from the source element and a recursively formed collection of child elements</param>
        /// <returns>A collection elements that are the results of recursively joining on the specified source</returns>
        public static IEnumerable<TResult> RecursiveJoin<TSource, TKey, TResult>(this IEnumerable<TSource> source, Func<TSource, TKey> parentKeySelector, Func<TSource, TKey> childKeySelector, Func<TSource, IEnumerable<TResult>, TResult> resultSelector)
        {
            // Uses Comparer<TKey>.Default. Keys count as equal when it returns 0.
            return RecursiveJoin(source, parentKeySelector, childKeySelector, resultSelector, Comparer<TKey>.Default);
        }
        /// <summary>
        /// Returns a recursive hierarchical join on a self joining table
        /// </summary>
        /// <typeparam name="TSource">Source model underlying the table</typeparam>
        /// <typeparam name="TKey">The type of the join keys</typeparam>
        /// <typeparam name="TResult">The type of the result elements</typeparam>
        /// <param name="source">The sequence to be joined to itself recursively</param>
        /// <param name="parentKeySelector">Function for selecting the prejoined value on the "Parent" relation. The parent element's identifier.</param>
        /// <param name="childKeySelector">Function for selecting the prejoined value on the "Child" relation. The child element's relation to its parent.</param>
        /// <param name="resultSelector">Function for creating a result element from the source element, its index, and a recursively formed collection of child elements</param>
        /// <returns>A collection elements that are the results of recursively joining on the specified source</returns>
        public static IEnumerable<TResult> RecursiveJoin<TSource, TKey, TResult>(this IEnumerable<TSource> source, Func<TSource, TKey> parentKeySelector, Func<TSource, TKey> childKeySelector, Func<TSource, int, IEnumerable<TResult>, TResult> resultSelector)
        {
            // Adapts to the five-parameter core overload with the default comparer; the index is
            // passed on and the depth dropped.
            return RecursiveJoin<TSource, TKey, TResult>(source, parentKeySelector, childKeySelector, (element, index, depth, children) => resultSelector(element, index, children));
        }
        /// <summary>
        /// Returns a recursive hierarchical join on a self joining one-to-many table
        /// </summary>
        /// <typeparam name="TSource">Source model underlying the table</typeparam>
        /// <typeparam name="TKey">The type of the join keys</typeparam>
        /// <typeparam name="TResult">The type of the result elements</typeparam>
        /// <param name="source">The sequence to be joined to itself recursively</param>
        /// <param name="parentKeySelector">Function for selecting the prejoined value on the "Parent" relation. The parent element's identifier.</param>
        /// <param name="childKeySelector">Function for selecting the prejoined value on the "Child" relation. The child element's relation to its parent.</param>
        /// <param name="resultSelector">Function for creating a result element from the source element and a recursively formed collection of child elements</param>
        /// <param name="comparer">Comparer for hashable items of type T</param>
        /// <returns>A collection elements that are the results of recursively joining on the specified source</returns>
        public static IEnumerable<TResult> RecursiveJoin<TSource, TKey, TResult>(this IEnumerable<TSource> source, Func<TSource, TKey> parentKeySelector, Func<TSource, TKey> childKeySelector, Func<TSource, IEnumerable<TResult>, TResult> resultSelector, IComparer<TKey> comparer)
        {
            // Drops both ints and keeps only the element and its children.
            return RecursiveJoin<TSource, TKey, TResult>(source, parentKeySelector, childKeySelector, (element, depth, index, children) => resultSelector(element, children), comparer);
        }
        /// <summary>
        /// Returns a recursive hierarchical join on a self joining table
        /// </summary>
        /// <typeparam name="TSource">Source model underlying the table</typeparam>
        /// <typeparam name="TKey">The type of the join keys</typeparam>
        /// <typeparam name="TResult">The type of the result elements</typeparam>
        /// <param name="source">The sequence to be joined to itself recursively</param>
        /// <param name="parentKeySelector">Function for selecting the prejoined value on the "Parent" relation. The parent element's identifier.</param>
        /// <param name="childKeySelector">Function for selecting the prejoined value on the "Child" relation. The child element's relation to its parent.</param>
        /// <param name="resultSelector">Function for creating a result element from the source element, its index, and a recursively formed collection of child elements</param>
        /// <param name="comparer">Comparer for hashable items of type T</param>
        /// <returns>A collection elements that are the results of recursively joining on the specified source</returns>
        public static IEnumerable<TResult> RecursiveJoin<TSource, TKey, TResult>(this IEnumerable<TSource> source, Func<TSource, TKey> parentKeySelector, Func<TSource, TKey> childKeySelector, Func<TSource, int, IEnumerable<TResult>, TResult> resultSelector, IComparer<TKey> comparer)
        {
            return RecursiveJoin<TSource, TKey, TResult>(source, parentKeySelector, childKeySelector, (element, index, depth, children) => resultSelector(element, index, children), comparer);
        }
        /// <summary>
        /// Returns a recursive hierarchical join on a self joining table
        /// </summary>
        /// <typeparam name="TSource">Source model underlying the table</typeparam>
        /// <typeparam name="TKey">The type of the join keys</typeparam>
        /// <typeparam name="TResult">The type of the result elements</typeparam>
        /// <param name="source">The sequence to be joined to itself recursively</param>
        /// <param name="parentKeySelector">Function for selecting the prejoined value on the "Parent" relation. The parent element's identifier.</param>
        /// <param name="childKeySelector">Function for selecting the prejoined value on the "Child" relation. The child element's relation to its parent.</param>
        /// <param name="resultSelector">Function for creating a result element from the source element and its index and its zero-based depth in the hierarchy, and a recursively formed collection of child elements</param>
        /// <returns>A collection elements that are the results of recursively joining on the specified source</returns>
        public static IEnumerable<TResult> RecursiveJoin<TSource, TKey, TResult>(this IEnumerable<TSource> source, Func<TSource, TKey> parentKeySelector, Func<TSource, TKey> childKeySelector, Func<TSource, int, int, IEnumerable<TResult>, TResult> resultSelector)
        {
            return RecursiveJoin(source, parentKeySelector, childKeySelector, resultSelector, Comparer<TKey>.Default);
        }
        
        /// <summary>
        /// Returns a recursive hierarchical join on a self joining table
        /// </summary>
        /// <typeparam name="TSource">Source model underlying the table</typeparam>
        /// <typeparam name="TKey">The type of the join keys</typeparam>
        /// <typeparam name="TResult">The type of the result elements</typeparam>
        /// <param name="source">The sequence to be joined to itself recursively</param>
        /// <param name="parentKeySelector">Function for selecting the prejoined value on the "Parent" relation. The parent element's identifier.</param>
        /// <param name="childKeySelector">Function for selecting the prejoined value on the "Child" relation. The child element's relation to its parent.</param>
        /// <param name="resultSelector">Function for creating a result element from the source element and its index and its zero-based depth in the hierarchy, and a recursively formed collection of child elements</param>
        /// <param name="comparer">Comparer for hashable items of type T</param>
        /// <returns>A collection elements that are the results of recursively joining on the specified source</returns>
        public static IEnumerable<TResult> RecursiveJoin<TSource, TKey, TResult>(this IEnumerable<TSource> source, Func<TSource, TKey> parentKeySelector, Func<TSource, TKey> childKeySelector, Func<TSource, int, int, IEnumerable<TResult>, TResult> resultSelector, IComparer<TKey> comparer)
        {
            // Materialize the source for rewindability, so each dictionary operation doesn't force re-evaluation of the source, and wrap it in a list so that T is hashable
            source = new LinkedList<TSource>(source);

            // Dictionary from parent to one of its children (arbitrary, so we can check a parent only appears once)
            SortedDictionary<TKey, TSource> parents = new SortedDictionary<TKey, TSource>(comparer);
            
            // Dictionary from child to its parent
            SortedDictionary<TKey, LinkedList<TSource>> children = new SortedDictionary<TKey, LinkedList<TSource>>(comparer);
            // SortedDictionary to obtain debug views of the dictionary
            foreach (TSource element in source)
            {
                // The key is the element's own identity. On a duplicate key a later element
                // overwrites, which is harmless because this map only answers ContainsKey.
                parents[parentKeySelector(element)] = element;

                LinkedList<TSource> siblings;
                TKey childKey = childKeySelector(element);
                // Groups elements by the key of their parent, keeping source order inside each
                // group.
                if (!children.TryGetValue(childKey, out siblings))
                {
                    children[childKey] = siblings = new LinkedList<TSource>();
                }
                siblings.AddLast(element);
            }

            // Assigned null first so that the lambda can call itself.
            Func<TSource, int, IEnumerable<TResult>> childSelector = null;
            childSelector = (parent, depth) =>
            {
                LinkedList<TSource> siblings = null;
                // Children are built on each enumeration, so enumerating twice reruns every
                // selector. Two elements with the same identity key receive the same children.
                if (children.TryGetValue(parentKeySelector(parent), out siblings))
                    return siblings.Select((child, index) => resultSelector(child, index, depth, childSelector(child, depth + 1)));
                else
                    return Enumerable.Empty<TResult>();
            };

            // A root is an element whose parent key matches no element's own key, for example a
            // parent id of 0 when no id 0 exists. An element pointing to itself is never a root
            // and is omitted. Roots keep source order; depth 0 is roots and 1 is their children.
            // The dictionaries fill at call time, and results are produced lazily.
            return source.Where(element => !parents.ContainsKey(childKeySelector(element))).Select((element, index) => resultSelector(element, index, 0, childSelector(element, 1)));
        }
        #endregion
    }
}

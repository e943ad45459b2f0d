/*
 * Provides LINQ-style helpers for combining, testing, walking and reordering sequences. Most
 * return lazily evaluated results, so their work, and any argument check inside an iterator
 * method, happens only when the result is enumerated. FlattenTree and FirstOrDefaultRecursive both
 * walk a tree depth-first in pre-order, each through a caller-supplied child selector. FlattenTree
 * does this with an explicit stack, and FirstOrDefaultRecursive does it by recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Common
{
    public static class LinqExtensions
    {
        public static IEnumerable<IEnumerable<TSource>> CartesianProduct<TSource>(this IEnumerable<IEnumerable<TSource>> sequences)
        {
            // The seed is a single empty sequence, so an empty outer input yields exactly one
            // empty combination. Each step pairs every prefix with every item of the next
            // sequence. For example, {1,2} and {a} give {1,a} and {2,a}, and any empty inner
            // sequence makes the whole product empty.
            IEnumerable<IEnumerable<TSource>> emptyProduct = new[] { Enumerable.Empty<TSource>() };

            return sequences.Aggregate(emptyProduct, (accumulator, sequence) =>
                                                          from accseq in accumulator
                                                          from item in sequence
                                                          select accseq.Concat(new[] { item }));
        }

        public static bool IsNullOrEmpty<TSource>([ValidatedNotNull]this IEnumerable<TSource> source)
        {
            if (source == null)
            {
                return true;
            }

            // Any stops after the first element, so at most one item is read.
            return !source.Any();
        }

        public static bool HasMoreThanOneItem<TSource>(this IEnumerable<TSource> source)
        {
            if (source == null)
            {
                return false;
            }

            return source.Skip(1).Any();
        }

        public static bool HasOnlyOneItem<TSource>(this IEnumerable<TSource> source)
        {
            if (source == null)
            {
                return false;
            }

            // Take(2) limits reading to two elements, so an infinite sequence still returns an
            // answer; a null source gives false.
            return source.Take(2).Count() == 1;
        }

        public static IEnumerable<T> SingleItemAsEnumerable<T>(this T item)
        {
            // As an iterator, this yields exactly one element even when item is null.
            yield return item;
        }

        public static IEnumerable<T> FlattenTree<T>(this IEnumerable<T> values, Func<T, IEnumerable<T>> getChildren)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // Each stack entry is a parent enumerator paused after yielding the item whose
            // children are now being read. This gives pre-order without recursion: for A with
            // children B and C, followed by D, the output is A, B, C, D.
            var stack = new Stack<IEnumerator<T>>();
            var e = values.GetEnumerator();
            try
            {
                while (true)
                {
                    if (e.MoveNext())
                    {
                        var item = e.Current;
                        // The item is yielded before getChildren runs, so the selector is called
                        // only when the consumer asks for the next element.
                        yield return item;
                        var children = getChildren(item);
                        if (children != null)
                        {
                            stack.Push(e);
                            e = children.GetEnumerator();
                        }
                    }
                    else if (stack.Count > 0)
                    {
                        e.Dispose();
                        e = stack.Pop();
                    }
                    else
                    {
                        yield break;
                    }
                }
            }
            finally
            {
                // This runs on normal end, early break or exception, and disposes the current
                // enumerator and every paused parent.
                e.Dispose();
                while (stack.Count != 0) stack.Pop().Dispose();
            }
        }

        public static TSource FirstOrDefaultRecursive<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, Func<TSource, IEnumerable<TSource>> getChildren) where TSource : class
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            if (getChildren == null)
            {
                throw new ArgumentNullException("getChildren");
            }

            foreach (var item in source)
            {
                // A null item ends the search of this sibling list with null. A parent call treats
                // that as not found and continues with its own next sibling.
                if (item == null)
                {
                    return null;
                }
                else if (predicate(item))
                {
                    return item;
                }
                else
                {
                    var children = getChildren(item);

                    if (children != null && children.Any())
                    {
                        var found = FirstOrDefaultRecursive(children, predicate, getChildren);

                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }

            // We need to have this after the foreach loop since we only want to return null after we have iterated through all children below items.
            return null;
        }

        public static IEnumerable<TSource> CloneItems<TSource>(this IEnumerable<TSource> source) where TSource : ICloneable
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            foreach (var item in source)
            {
                // Each element is cloned as it is enumerated, so enumerating the result twice
                // produces two separate sets of clones.
                yield return (TSource)item.Clone();
            }
        }

        // See http://stackoverflow.com/questions/16426212/in-place-linq-sort-collection-and-O-n-if-it-is-already-sorted
        public static bool IsInAscendingOrder<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keySelector)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException("enumerable");
            }

            if (keySelector == null)
            {
                throw new ArgumentNullException("keySelector");
            }

            var comparer = Comparer<TKey>.Default;

            using (var enumerator = enumerable.GetEnumerator())
            {
                if (!enumerator.MoveNext()) // Empty is sorted
                    return true;

                var prev = keySelector(enumerator.Current);

                while (enumerator.MoveNext())
                {
                    var key = keySelector(enumerator.Current);

                    // Only a strictly greater previous key fails, so equal neighbours count as
                    // ascending; keys 1, 2, 2, 3 return true. The loop stops at the first descent.
                    if (comparer.Compare(prev, key) > 0)
                        return false;

                    prev = key;
                }
            }

            return true;
        }

        public static IEnumerable<TSource> SortBy<TSource, TKey>(this IEnumerable<TSource> source, IEnumerable<TKey> sortSequence, Func<TSource, TKey> matchFunc)
        {
            // The output follows sortSequence order, not source order. Source items whose key is
            // absent from sortSequence are dropped, and a key repeated in sortSequence repeats its
            // items. Items with the same key keep their source order. For example, source {b, a,
            // c} with sortSequence {a, b} gives a, b.
            return from key in sortSequence
                   join item in source on key equals matchFunc(item)
                   select item;
        }

        public static IEnumerable<TSource> SortBy<TSource>(this IEnumerable<TSource> source, IEnumerable<TSource> sortSequence)
        {
            return source.SortBy(sortSequence, c => c);
        }
    }
}

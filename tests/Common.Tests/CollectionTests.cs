/*
 * Tests the shared collection types: a cache that shares one running task per key, a parent-child
 * set, an observable hash set whose notifications can be suspended, a lookup that caches its last
 * read, an ordered list without duplicates, a collection found by either of two keys and one keyed
 * by item type. Each test builds its own instance, so the tests share no state. The cache tests
 * use TaskCompletionSource to decide exactly when the shared task finishes, fails or is cancelled.
 * They count calls to the factory to prove it runs once per key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using Xunit;

namespace Common.Tests
{
    public class CollectionTests
    {
        [Fact]
        public async Task KeyedTaskCache_SharesOneTaskPerKey_AndServesTheResultAfterwards()
        {
            // The cache is disposable, so every cache test wraps it in using; GetOrAdd takes a
            // key, the caller's token and a factory that is handed a token of its own.
            using (var cache = new KeyedTaskCache<string, string>())
            {
                var calls = 0;
                var source = new TaskCompletionSource<string>();
                // The factory counts its calls with Interlocked and returns a task that stays
                // pending until the test sets the source, so both GetOrAdd calls below happen
                // while the task is still running.
                Func<CancellationToken, Task<string>> create = _ => { Interlocked.Increment(ref calls); return source.Task; };

                var first = cache.GetOrAdd("k", CancellationToken.None, create);
                var second = cache.GetOrAdd("k", CancellationToken.None, create);
                // Still pending because the source is not yet set, which shows the second call
                // joined the running entry instead of receiving a finished result.
                Assert.False(first.IsCompleted);

                source.SetResult("value");
                Assert.Equal("value", await first);
                Assert.Equal("value", await second);
                // A third request after completion is served from the stored entry: calls stays at
                // 1 across all three requests, and the indexer returns the stored result.
                Assert.Equal("value", await cache.GetOrAdd("k", CancellationToken.None, create));
                Assert.Equal("value", cache["k"]);
                Assert.Equal(1, calls);

                // Remove drops the entry, so ContainsKey turns false and a later GetOrAdd for this
                // key would call the factory again.
                cache.Remove("k");
                Assert.False(cache.ContainsKey("k"));
            }
        }

        [Fact]
        public async Task KeyedTaskCache_CancelsTheSharedTaskOnlyWhenEveryTokenHolderCancels()
        {
            using (var cache = new KeyedTaskCache<int, string>())
            using (var cts1 = new CancellationTokenSource())
            using (var cts2 = new CancellationTokenSource())
            {
                CancellationToken shared = default(CancellationToken);
                // The factory records the token it is handed, which is the cache's shared token
                // and not either caller's; its task never completes, so only cancellation can end
                // the two waits.
                Func<CancellationToken, Task<string>> create = token => { shared = token; return new TaskCompletionSource<string>().Task; };

                var first = cache.GetOrAdd(1, cts1.Token, create);
                var second = cache.GetOrAdd(1, cts2.Token, create);

                // When one of two token holders cancels, only that caller's wait ends: the shared
                // token is still live and the other waiter is still pending.
                cts1.Cancel();
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => first);
                Assert.False(shared.IsCancellationRequested);
                Assert.False(second.IsCompleted);

                // Once the last token holder cancels, the shared token given to the factory is
                // cancelled too.
                cts2.Cancel();
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => second);
                Assert.True(shared.IsCancellationRequested);

                // The cancelled entry is dropped, so the next caller starts a new task.
                var again = cache.GetOrAdd(1, CancellationToken.None, _ => Task.FromResult("fresh"));
                Assert.Equal("fresh", await again);
            }
        }

        [Fact]
        public async Task KeyedTaskCache_ATokenHolderCancellingLeavesATokenlessWaiterWaiting()
        {
            using (var cache = new KeyedTaskCache<int, string>())
            using (var cts = new CancellationTokenSource())
            {
                var source = new TaskCompletionSource<string>();
                // The factory cancels the source when its token fires. The first caller passes
                // CancellationToken.None, which can never be cancelled, so the shared token must
                // stay live when the second caller cancels. Had it fired, the source would be
                // cancelled and awaiting first would throw instead of returning the value.
                Func<CancellationToken, Task<string>> create = token => { token.Register(() => source.TrySetCanceled()); return source.Task; };
                var first = cache.GetOrAdd(1, CancellationToken.None, create);
                var second = cache.GetOrAdd(1, cts.Token, create);

                cts.Cancel();
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => second);
                // TrySetResult can still complete the source only because the shared token did not
                // fire.
                source.TrySetResult("value");
                Assert.Equal("value", await first);
            }
        }

        [Fact]
        public async Task KeyedTaskCache_AValueTypeResultIsAwaitedWhileTheTaskRuns()
        {
            // An int result type checks that a waiter on a value-type result is kept pending while
            // the task runs instead of completing at once.
            using (var cache = new KeyedTaskCache<string, int>())
            {
                var source = new TaskCompletionSource<int>();
                var first = cache.GetOrAdd("k", CancellationToken.None, _ => source.Task);
                var second = cache.GetOrAdd("k", CancellationToken.None, _ => source.Task);
                Assert.False(second.IsCompleted);

                source.SetResult(5);
                Assert.Equal(5, await first);
                Assert.Equal(5, await second);
            }
        }

        [Fact]
        public async Task KeyedTaskCache_AnAlreadyCancelledTokenCancelsTheWaitWithoutBlocking()
        {
            using (var cache = new KeyedTaskCache<int, string>())
            using (var cancelled = new CancellationTokenSource())
            {
                var source = new TaskCompletionSource<string>();
                var first = cache.GetOrAdd(1, CancellationToken.None, _ => source.Task);
                // The token is already cancelled before the second caller joins the running entry.
                cancelled.Cancel();

                Task<string> second = null;
                // GetOrAdd runs on a thread-pool thread with a 10-second limit. If the call
                // blocked on the pending source instead of returning a cancelled task, the
                // assertion fails rather than the test hanging.
                var call = Task.Run(() => { second = cache.GetOrAdd(1, cancelled.Token, _ => source.Task); });
                Assert.True(call.Wait(TimeSpan.FromSeconds(10)));
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => second);

                // The caller without a token still gets the value after the other caller's early
                // cancellation.
                source.SetResult("value");
                Assert.Equal("value", await first);
            }
        }

        [Fact]
        public async Task KeyedTaskCache_PassesAFailureToEveryWaiter()
        {
            using (var cache = new KeyedTaskCache<int, string>())
            {
                var source = new TaskCompletionSource<string>();
                // This overload takes a ready-made task instead of a factory; both calls share the
                // same source task.
                var first = cache.GetOrAdd(1, source.Task);
                var second = cache.GetOrAdd(1, source.Task);

                // The fault on the shared task reaches each waiter as the original
                // InvalidOperationException, since ThrowsAsync demands that exact type.
                source.SetException(new InvalidOperationException("boom"));

                await Assert.ThrowsAsync<InvalidOperationException>(() => first);
                await Assert.ThrowsAsync<InvalidOperationException>(() => second);
                // The cast selects the task overload; a null task is refused at once with
                // ArgumentNullException.
                Action addNull = () => cache.GetOrAdd(2, (Task<string>)null);
                Assert.Throws<ArgumentNullException>(addNull);
            }
        }

        [Fact]
        public void HierarchicalSet_KeepsTheTree_AndRemovesWholeBranches()
        {
            var set = new HierarchicalSet<string>();
            // Add takes a parent and its children. After the second call the tree is root over a
            // and b, with a1 and a2 under a.
            set.Add("root", new[] { "a", "b" });
            set.Add("a", new[] { "a1", "a2" });

            Assert.Equal("root", set.GetRoot("a2"));
            Assert.Equal("a", set.GetParent("a1"));
            // The descendant count covers every level below the node: a, b, a1 and a2 give 4,
            // while enumerating the set yields all 5 nodes including root.
            Assert.Equal(4, set.GetDescendantsCount("root"));
            Assert.Equal(new[] { "a", "a1", "a2", "b" }, set.GetDescendants("root").OrderBy(s => s));
            Assert.Equal(new[] { "root" }, set.Roots);
            Assert.Equal(5, set.Count());

            // Removing a node takes its whole branch with it: a1 goes together with a, and root is
            // left with only b.
            set.Remove("a");
            Assert.False(set.Contains("a"));
            Assert.False(set.Contains("a1"));
            Assert.Equal(new[] { "b" }, set.GetChildren("root"));

            // Replace swaps a node in place, so the new item c takes over b's parent.
            set.Replace("b", "c");
            Assert.Equal("root", set.GetParent("c"));
            Assert.False(set.Contains("b"));
        }

        [Fact]
        public void HierarchicalSet_RejectsCyclesEmptyChildrenAndSecondParents()
        {
            // The case-insensitive comparer makes ROOT and A1 below match the existing root and
            // a1.
            var set = new HierarchicalSet<string>(StringComparer.OrdinalIgnoreCase);
            set.Add("root", new[] { "a" });
            set.Add("a", new[] { "a1" });

            // Each Add below throws ArgumentException. Making root a child of its own grandchild
            // would form a cycle, and an empty child list is refused. Adding children to root a
            // second time is refused, and a1 already has parent a, so it cannot gain y as a second
            // parent.
            Assert.Throws<ArgumentException>(() => set.Add("a1", new[] { "ROOT" }));
            Assert.Throws<ArgumentException>(() => set.Add("x", new string[0]));
            Assert.Throws<ArgumentException>(() => set.Add("root", new[] { "z" }));
            Assert.Throws<ArgumentException>(() => set.Add("y", new[] { "A1" }));

            // TryGetItem matches through the comparer but hands back the item as stored, so A1
            // yields a1.
            Assert.True(set.TryGetItem("A1", out var actual));
            Assert.Equal("a1", actual);
        }

        [Fact]
        public void ObservableHashSet_NotifiesRealChangesOnly_AndHoldsNotificationsWhileSuspended()
        {
            var set = new ObservableHashSet<int>();
            var resets = 0;
            var counts = 0;
            // resets counts every CollectionChanged event; counts counts only PropertyChanged for
            // Count, which is reached through the interface.
            set.CollectionChanged += (s, e) => resets++;
            ((System.ComponentModel.INotifyPropertyChanged)set).PropertyChanged += (s, e) => { if (e.PropertyName == "Count") counts++; };

            Assert.True(set.Add(1));
            // A duplicate Add returns false. ExceptWith on an absent item and IntersectWith with
            // the only member change nothing, so across these four calls only the first Add raised
            // one event of each kind.
            Assert.False(set.Add(1));
            set.ExceptWith(new[] { 5 });
            set.IntersectWith(new[] { 1 });
            Assert.Equal(1, resets);
            Assert.Equal(1, counts);

            // Suspension nests, so two suspends need two resumes. Changes made while suspended are
            // reported as one event, and only at the outermost resume: resets is still 1 after the
            // first resume and 2 after the second.
            set.SuspendNotifications();
            set.SuspendNotifications();
            set.Add(2);
            set.Remove(1);
            set.ResumeNotifications();
            Assert.Equal(1, resets);
            set.ResumeNotifications();
            Assert.Equal(2, resets);

            // Clearing the non-empty set raises one event; the second Clear on the now empty set
            // raises none, leaving 3.
            set.Clear();
            set.Clear();
            Assert.Equal(3, resets);
        }

        /// <summary>
        /// Counts calls to the protected TryGetItem, the load the lookup performs when it cannot
        /// serve a key from its cached last read.
        /// </summary>
        private sealed class LoadingLookup : LazySimpleLookup<string, string>
        {
            public int Loads;

            protected override bool TryGetItem(string key, out string value)
            {
                Loads++;
                return base.TryGetItem(key, out value);
            }
        }

        [Fact]
        public void LazySimpleLookup_ServesTheLastReadFromCache_UntilItIsForcedOrRemoved()
        {
            var lookup = new LoadingLookup();
            lookup.Add("a", "1");
            lookup.Add("b", "2");

            Assert.Equal("1", lookup["a"]);
            Assert.Equal("1", lookup["a"]);
            // Two reads of the same key load once; the second read is served from the cache.
            Assert.Equal(1, lookup.Loads);

            // Setting through the indexer also updates the cached value, so the next read needs no
            // load.
            lookup["a"] = "10";
            Assert.Equal("10", lookup["a"]);
            Assert.Equal(1, lookup.Loads);

            // Passing true to GetValue forces a load although the value is cached, which raises
            // Loads to 2.
            Assert.Equal("10", lookup.GetValue("a", true));
            Assert.Equal(2, lookup.Loads);

            // After Remove the indexer returns null for the missing key instead of throwing, while
            // a null key is refused with ArgumentNullException.
            Assert.True(lookup.Remove("a"));
            Assert.Null(lookup["a"]);
            Assert.Throws<ArgumentNullException>(() => lookup.GetValue(null));
        }

        [Fact]
        public void DistinctCollection_KeepsOrderAndDropsDuplicates()
        {
            // With the case-insensitive comparer, the initialiser's B is dropped as a duplicate of
            // b. Inserting A at index 0 is later dropped as a duplicate of a, which leaves c, b,
            // a.
            var collection = new DistinctCollection<string>(StringComparer.OrdinalIgnoreCase) { "b", "a", "B" };
            collection.Insert(0, "c");
            collection.Insert(0, "A");

            Assert.Equal(new[] { "c", "b", "a" }, collection);
            // Once RemoveAll has taken b out, b can be added again and goes to the end.
            collection.RemoveAll(s => s == "b");
            Assert.DoesNotContain("b", collection);
            collection.Add("b");
            Assert.Equal(new[] { "c", "a", "b" }, collection);
            // Index 5 lies beyond the three items, so Insert throws although z is new.
            Assert.Throws<ArgumentOutOfRangeException>(() => collection.Insert(5, "z"));
        }

        private sealed class Sheet
        {
            public string Name;
            public Guid Key;
        }

        /// <summary>
        /// The first key is the sheet's name, compared case-insensitively, and the second key is
        /// its Guid.
        /// </summary>
        private sealed class SheetCollection : DualKeyedCollection<string, Guid, Sheet>
        {
            public SheetCollection() : base(StringComparer.OrdinalIgnoreCase, null) { }

            public void Rename(Sheet sheet, string name)
            {
                // ChangeItemKey is called while Name still holds the old key that GetKeyForItem
                // reads. After Rename the item is found under the new name only.
                this.ChangeItemKey(sheet, name);
                sheet.Name = name;
            }

            protected override string GetKeyForItem(Sheet item) => item.Name;

            protected override Guid GetSecondKeyForItem(Sheet item) => item.Key;
        }

        [Fact]
        public void DualKeyedCollection_FindsItemsByEitherKey_AndRejectsADuplicateSecondKey()
        {
            var sheets = new SheetCollection();
            var one = new Sheet { Name = "One", Key = Guid.NewGuid() };
            sheets.Add(one);

            // Lookup by name ignores case, and lookup by Guid finds the same instance.
            Assert.Same(one, sheets["ONE"]);
            Assert.Same(one, sheets[one.Key]);
            Assert.True(sheets.Contains(one.Key));

            // An item with a new name but an existing Guid is refused, and the collection still
            // holds one item.
            Assert.Throws<ArgumentException>(() => sheets.Add(new Sheet { Name = "Two", Key = one.Key }));
            Assert.Single(sheets);

            sheets.Rename(one, "Renamed");
            Assert.True(sheets.Contains("renamed"));
            Assert.False(sheets.Contains("One"));

            // Removing by the Guid also removes the name entry, which leaves the collection empty.
            Assert.True(sheets.Remove(one.Key));
            Assert.False(sheets.Contains(one.Key));
            Assert.Empty(sheets);
        }

        [Fact]
        public void TypeKeyedCollection_HoldsOneItemPerType()
        {
            // Items are keyed by their runtime type: the initialiser adds a string and a boxed
            // int.
            var definitions = new TypeKeyedCollection<object> { "text", 5 };

            Assert.Equal("text", definitions.GetValue(typeof(string)));
            // GetValue returns null for a type without an item. A second string is refused, and
            // Remove takes the type as its key.
            Assert.Null(definitions.GetValue(typeof(Guid)));
            Assert.Throws<ArgumentException>(() => definitions.Add("more text"));
            Assert.True(definitions.Remove(typeof(int)));
            Assert.False(definitions.Contains(typeof(int)));
        }
    }
}

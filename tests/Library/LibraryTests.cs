// The library parts, without the host: no dispatcher, so events are raised at once.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using HandsfreeSms;
using HandsfreeSms.AppResources;
using HandsfreeSms.ViewModel;
using Json;
using Xunit;

public class JsonReaderTests
{
    [Fact]
    public void ReadsObjectsArraysEscapesAndNull()
    {
        // The s value mixes JSON escapes with HTML entities and a br tag; the assertion below
        // expects the entities turned into quotes and br into Environment.NewLine, while the
        // escaped \n and \t stay as plain characters.
        var json = "{\"status\":0,\"list\":[1,\"x\",{\"b\":\"c\"},[]],\"o\":{\"n\":null},\"s\":\"say \\\"hi\\\" &quot;q&quot;<br>end\\n\\tcaf\\u00e9\"}";
        // The skipped input nests arrays and objects and holds a comma inside the string "a,b", so
        // SkipAnyValue must track depth and strings to stop at the true end.
        var skipped = new JsonReader("[1,[2,\"a,b\"],{\"a\":1,\"b\":{\"c\":[]}},\"x\"]");

        var result = new JsonReader(json).ReadObject();
        skipped.SkipAnyValue();

        // Numbers come back as their text, so status is "0" and the first list items are "1" and
        // "x", not an int.
        Assert.Equal("0", result["status"]);
        var list = (object[])result["list"];
        Assert.Equal(new object[] { "1", "x" }, list.Take(2));
        Assert.Equal("c", ((Dictionary<string, object>)list[2])["b"]);
        Assert.Empty((object[])list[3]);
        Assert.Null(((Dictionary<string, object>)result["o"])["n"]);
        Assert.Equal("say \"hi\" \"q\"" + Environment.NewLine + "end\n\tcaf\u00e9", result["s"]);
        // Pos equal to the input length shows that SkipAnyValue consumed the whole outer array and
        // nothing past it.
        Assert.Equal(skipped.Json.Length, skipped.Pos);
    }

    [Fact]
    public void UnixNowIsTheSameInEveryTimeZone()
    {
        // TZ is switched to a non-UTC zone and the TimeZoneInfo cache cleared so the process sees
        // the change; the finally block restores the old value and clears the cache again for
        // later tests.
        var zone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        TimeZoneInfo.ClearCachedData();
        try
        {
            // UnixNow is read before UtcNow, so the difference is 0, or -1 when a second boundary
            // falls between the two reads; a local-time offset would push it far outside that
            // range.
            Assert.InRange(JsonReader.UnixNow - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -1, 0);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void CutOffInputEndsInEndOfJson()
    {
        // Input cut off inside a string value, a number and a key each end in EndOfJsonExeption
        // rather than a partial result.
        Assert.Throws<EndOfJsonExeption>(() => new JsonReader("{\"a\":\"bc").ReadObject());
        Assert.Throws<EndOfJsonExeption>(() => new JsonReader("{\"a\":12").ReadObject());
        Assert.Throws<EndOfJsonExeption>(() => new JsonReader("{\"na").ReadObject());
    }
}

public class BindingListTests
{
    /// <summary>
    /// The subscribe callback lets one helper attach a recording handler to either list type;
    /// events are appended in the order raised.
    /// </summary>
    private static List<NotifyCollectionChangedEventArgs> Record(Action<NotifyCollectionChangedEventHandler> subscribe)
    {
        var events = new List<NotifyCollectionChangedEventArgs>();
        subscribe((sender, e) => events.Add(e));
        return events;
    }

    private static string Describe(IEnumerable<NotifyCollectionChangedEventArgs> events)
    {
        // A Reset carries no index, others show the new index or, for removals, the old one: a
        // removal at 0 has NewStartingIndex -1 and prints "Remove@0".
        return string.Join(" ", events.Select(e => e.Action + (e.Action == NotifyCollectionChangedAction.Reset ? "" : "@" + (e.NewStartingIndex >= 0 ? e.NewStartingIndex : e.OldStartingIndex))));
    }

    [Fact]
    public void GenericSingleEditsRaiseIndexEvents()
    {
        var list = new BindingList<string>();
        var events = Record(h => list.CollectionChanged += h);

        list.Add("a");
        list.Insert(0, "b");
        list[1] = "c";
        list.RemoveAt(0);

        // Trace: Add a gives [a] Add@0; Insert b gives [b,a] Add@0; setting index 1 replaces a,
        // Replace@1; RemoveAt 0 drops b, Remove@0; [c] is left.
        Assert.Equal("Add@0 Add@0 Replace@1 Remove@0", Describe(events));
        Assert.Equal("a", events[2].OldItems[0]);
        Assert.Equal("b", events[3].OldItems[0]);
        Assert.Equal(new[] { "c" }, list);
    }

    [Fact]
    public void UntypedSingleEditsRaiseIndexEvents()
    {
        var list = new BindingList();
        var events = Record(h => list.CollectionChanged += h);

        Assert.Equal(0, list.Add("a"));
        list.Insert(0, "b");
        list[1] = "c";
        list.RemoveAt(0);
        // Removing an item that is not present raises no event, which keeps the recorded string at
        // four entries.
        list.Remove("missing");

        Assert.Equal("Add@0 Add@0 Replace@1 Remove@0", Describe(events));
        Assert.Equal("b", events[3].OldItems[0]);
        Assert.Equal(new object[] { "c" }, list.Cast<object>());
    }

    [Fact]
    public void BulkEditsAndHeldBackEditsRaiseOneReset()
    {
        var typed = new BindingList<int>();
        var untyped = new BindingList();
        var typedEvents = Record(h => typed.CollectionChanged += h);
        var untypedEvents = Record(h => untyped.CollectionChanged += h);

        // AddRange and InsertRange each raise a single Reset rather than one Add per item.
        typed.AddRange(new[] { 1, 2 });
        untyped.InsertRange(0, new object[] { 1, 2 });
        typed.IsNotificationsEnabled = false;
        untyped.IsNotificationsEnabled = false;
        typed.Add(3);
        typed.Add(4);
        untyped.Add(3);
        untyped.Clear();
        // While notifications are off, the two typed Adds raise nothing, so only the first Reset
        // is recorded.
        Assert.Single(typedEvents);
        // Turning notifications back on raises one Reset covering all held-back edits, whether
        // they were two Adds or an Add and a Clear.
        typed.IsNotificationsEnabled = true;
        untyped.IsNotificationsEnabled = true;

        Assert.Equal("Reset Reset", Describe(typedEvents));
        Assert.Equal("Reset Reset", Describe(untypedEvents));
        Assert.Equal(new[] { 1, 2, 3, 4 }, typed);
        Assert.Empty(untyped);
    }

    [Fact]
    public void MergeKeepsSortOrderAndReplacesEqualItems()
    {
        var typed = new BindingList<int>(new[] { 1, 3, 5 });
        var untyped = new BindingList();
        untyped.AddRange(new object[] { 1, 3, 5 });
        var events = Record(h => typed.CollectionChanged += h);

        // Trace: [1,3,5] merged with [2,3,6] gives [1,2,3,5,6]; the equal 3 appears once, and the
        // whole merge raises one Reset.
        typed.Merge(new[] { 2, 3, 6 }, Comparer<int>.Default);
        untyped.Merge(new object[] { 0, 3, 7 }, Comparer<object>.Default);
        var empty = new BindingList<int>();
        // Merging into an empty list just yields the incoming items in order.
        empty.Merge(new[] { 1, 2 }, Comparer<int>.Default);

        Assert.Equal(new[] { 1, 2, 3, 5, 6 }, typed);
        Assert.Equal(new object[] { 0, 1, 3, 5, 7 }, untyped.Cast<object>());
        Assert.Equal(new[] { 1, 2 }, empty);
        Assert.Equal("Reset", Describe(events));
    }
}

public class LoadingTests
{
    /// <summary>
    /// Counts each override call so tests can tell a real load from one skipped because the item is
    /// already loaded; setting Failure makes LoadOverride throw.
    /// </summary>
    private class Loadable : NotifyPropertyChangedBase
    {
        public int Loads;
        public int Updates;
        public Exception Failure;

        protected override void LoadOverride(bool async = true)
        {
            Loads++;
            if (Failure != null)
                throw Failure;
        }

        protected override void UpdateOverride(bool async = true)
        {
            Updates++;
        }
    }

    [Fact]
    public void LoadCommandLoadsAndUpdateCommandUpdatesAfterIt()
    {
        var item = new Loadable();
        var loaded = new AutoResetEvent(false);
        item.Loaded += (sender, e) => loaded.Set();

        item.LoadCommand.Execute(null);
        Assert.True(loaded.WaitOne(5000));
        Assert.Equal(LoadingState.Loaded, item.LoadingState);
        // A synchronous Load on an already loaded item does not call LoadOverride again, so Loads
        // stays 1.
        item.Load(false);
        // UpdateCommand calls UpdateOverride and raises Loaded once more, which the second wait
        // relies on.
        item.UpdateCommand.Execute(null);
        Assert.True(loaded.WaitOne(5000));

        Assert.Equal(1, item.Loads);
        Assert.Equal(1, item.Updates);
        Assert.True(item.IsLoaded);
    }

    [Fact]
    public void ThrowingLoadEndsInLoadingErrorAndUpdateRetriesTheLoad()
    {
        var failure = new InvalidOperationException();
        var item = new Loadable { Failure = failure };
        var seen = "";
        // The handler captures the state at the moment Loaded fires, showing that LoadingError and
        // the exception are set before the event.
        item.Loaded += (sender, e) => seen = item.LoadingState + " " + item.LoadingException;

        item.Load(false);
        Assert.Equal(LoadingState.LoadingError + " " + failure, seen);
        Assert.Equal(LoadingState.LoadingError, item.LoadingState);
        Assert.Same(failure, item.LoadingException);
        // After a failed load, Update calls LoadOverride again instead of UpdateOverride, hence
        // Loads 2 and Updates 0.
        item.Update(false);

        Assert.Equal(2, item.Loads);
        Assert.Equal(0, item.Updates);
    }
}

public class LibraryPartsTests
{
    [Fact]
    public void ContactsLoadSixteenContactsWithPhones()
    {
        var contacts = new Contacts();

        contacts.Load(false);

        Assert.Equal(16, contacts.Count);
        // Every phone must be +79 followed by exactly nine digits.
        Assert.All(contacts, c => Assert.Matches("^\\+79[0-9]{9}$", c.Phone));
    }

    [Fact]
    public void AsyncInvokeRunsQueuedAndThreadedActions()
    {
        var ran = false;
        // With false the action runs at once on the calling thread, so ran is already true on the
        // next line.
        AsyncInvoke.EnqueueInvoke(() => ran = true, false);
        Assert.True(ran);

        var queued = 0;
        // Eight threads each enqueue 2000 actions, 16000 in all; Interlocked keeps the count exact
        // if queued actions run on other threads, and SpinUntil allows up to 20 seconds for the
        // queue to drain.
        var enqueuers = Enumerable.Range(0, 8).Select(_ => new Thread(() =>
        {
            for (int i = 0; i < 2000; i++)
                AsyncInvoke.EnqueueInvoke(() => Interlocked.Increment(ref queued));
        })).ToList();
        enqueuers.ForEach(t => t.Start());
        enqueuers.ForEach(t => t.Join());
        SpinWait.SpinUntil(() => queued == 16000, 20000);
        Assert.Equal(16000, queued);

        var thread = 0;
        var done = new ManualResetEvent(false);
        AsyncInvoke.Invoke(() => { thread = Environment.CurrentManagedThreadId; done.Set(); });
        Assert.True(done.WaitOne(5000));
        // Invoke runs the action on a thread other than the caller's.
        Assert.NotEqual(Environment.CurrentManagedThreadId, thread);
    }

    [Fact]
    public void EveryLocalizedStringIsShipped()
    {
        Assert.NotNull(LocalizedStrings.Resource);
        // The properties are read statically with GetValue(null); the count of 19 guards against
        // strings added or removed without this check, and the property name is the failure
        // message.
        var names = typeof(LocalizedStringsResource).GetProperties().Where(p => p.PropertyType == typeof(string)).ToList();

        Assert.Equal(19, names.Count);
        Assert.All(names, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
    }
}

/*
 * Exercises the three static Manager hubs that the terminal's pushes pass through. QueueManager
 * and DataExchangeManager hand each ResponceSource value to every registered listener.
 * DataSourceManager keys its listeners by a string and hands a late subscriber the last value
 * already pushed to that key. Each test registers recording listeners, pushes, removes one
 * listener and pushes again, then compares what each listener recorded. Removal is repeated in
 * finally, so a failed assertion leaves no listener behind in the shared hubs.
 */
extern alias component;
extern alias player;

using System.Collections.Generic;
using component::RendaDex.Media.PlayerComponent.Core;
using player::RendaDex.Media.Terminal.Player.Manager;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.SecondaryDB;
using Xunit;

namespace RendaDex.Media.Tests
{
    // The hubs are static and LocalServer pushes into them too: this class runs alone, after the parallel ones.
    [CollectionDefinition("Static data hubs", DisableParallelization = true)]
    public class StaticDataHubs { }

    /// <summary>The terminal service's pushes that LocalServer hands to the Manager hubs reach the listeners
    /// PlayerDataProvider adds there, and no more once it removes them.</summary>
    [Collection("Static data hubs")]
    public class DataPushTests
    {
        /// <summary>
        /// Records every value handed to OnFinished, in arrival order; OnError does nothing here.
        /// </summary>
        private class Listener<E> : IonFinishListener<E>
        {
            public readonly List<E> Received = new List<E>();
            public void OnFinished(E e) { Received.Add(e); }
            public void OnError() { }
        }

        [Fact]
        public void A_queue_push_reaches_each_listener_and_a_removed_one_no_more()
        {
            var a = new Listener<List<QueueModel>>();
            var b = new Listener<List<QueueModel>>();
            var first = new List<QueueModel> { new QueueModel { Number = "A001", Window = "1" } };
            var second = new List<QueueModel> { new QueueModel { Number = "A002", Window = "2" } };
            QueueManager.RequestListener(a);
            QueueManager.RequestListener(b);
            try
            {
                QueueManager.ResponceSource(first);
                // Because a is removed between the two pushes, a should hold only the first list
                // while b holds both.
                QueueManager.RemoveListener(a);
                QueueManager.ResponceSource(second);
                Assert.Equal(new[] { first }, a.Received);
                Assert.Equal(new[] { first, second }, b.Received);
            }
            finally
            {
                // This repeats the removal already done in the try block, so removing a listener
                // that is no longer registered must be harmless.
                QueueManager.RemoveListener(a);
                QueueManager.RemoveListener(b);
            }
        }

        [Fact]
        public void A_data_exchange_push_reaches_each_listener_and_a_removed_one_no_more()
        {
            var a = new Listener<DataExchangeModel>();
            var b = new Listener<DataExchangeModel>();
            var first = new DataExchangeModel { Content = "1" };
            var second = new DataExchangeModel { Content = "2" };
            DataExchangeManager.RequestListener(a);
            DataExchangeManager.RequestListener(b);
            try
            {
                DataExchangeManager.ResponceSource(first);
                DataExchangeManager.RemoveListener(a);
                DataExchangeManager.ResponceSource(second);
                Assert.Equal(new[] { first }, a.Received);
                Assert.Equal(new[] { first, second }, b.Received);
            }
            finally
            {
                DataExchangeManager.RemoveListener(a);
                DataExchangeManager.RemoveListener(b);
            }
        }

        [Fact]
        public void A_data_source_push_reaches_the_listeners_of_its_key_and_a_removed_one_no_more()
        {
            var a = new Listener<string>();
            var b = new Listener<string>();
            var other = new Listener<string>();
            // Each test uses its own keys (push.* here, unknown.* below), so a value kept for one
            // key cannot reach another test's listeners.
            DataSourceManager.RequestSourceListener("push.key", a);
            DataSourceManager.RequestSourceListener("push.other", other);
            try
            {
                DataSourceManager.ResponceDataSource("push.key", "first");
                DataSourceManager.RequestSourceListener("push.key", b);
                // RemovePrintListener is the key-based removal paired with RequestSourceListener.
                DataSourceManager.RemovePrintListener("push.key", a);
                DataSourceManager.ResponceDataSource("push.key", "second");
                Assert.Equal(new[] { "first" }, a.Received);
                // b came after the first push: it gets the kept value at once, then the next push
                Assert.Equal(new[] { "first", "second" }, b.Received);
                // other listens on push.other, so nothing pushed to push.key reaches it.
                Assert.Empty(other.Received);
            }
            finally
            {
                DataSourceManager.RemovePrintListener("push.key", a);
                DataSourceManager.RemovePrintListener("push.key", b);
                DataSourceManager.RemovePrintListener("push.other", other);
            }
        }

        [Fact]
        public void A_data_source_push_to_a_key_nobody_listens_to_reaches_nobody_and_is_not_kept()
        {
            var other = new Listener<string>();
            var late = new Listener<string>();
            DataSourceManager.RequestSourceListener("unknown.other", other);
            try
            {
                // Nobody listens on unknown.key, so this push is dropped rather than kept, and
                // late, registered right afterwards, receives nothing.
                DataSourceManager.ResponceDataSource("unknown.key", "lost");
                DataSourceManager.RequestSourceListener("unknown.key", late);
                Assert.Empty(other.Received);
                Assert.Empty(late.Received);
            }
            finally
            {
                DataSourceManager.RemovePrintListener("unknown.other", other);
                DataSourceManager.RemovePrintListener("unknown.key", late);
            }
        }
    }
}

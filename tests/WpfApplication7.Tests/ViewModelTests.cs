/*
 * Tests ViewModel's paging by standing in for the WPF dispatcher: a SynchronizationContext that
 * queues every posted callback until the test drains it. Start installs that queue and builds the
 * ViewModel with a cell count derived from a window size, and Click calls a handler and then
 * drains the queue, so loads the view posts finish between steps. The tests then check the names
 * on the previous, current and next pages, and the Pending count where a step should post nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace WpfApplication7.Tests
{
    /// <summary>
    /// Drives ViewModel as MainWindow's handlers do, running what the view posts between two steps as
    /// the WPF dispatcher does.
    /// </summary>
    public class ViewModelTests
    {
        class Dispatcher : SynchronizationContext
        {
            /// <summary>
            /// Callbacks run only when Run is called, never on Post, so a test can inspect state
            /// between starting a load and finishing it.
            /// </summary>
            readonly Queue<Action> posted = new Queue<Action>();

            public int Pending { get { return posted.Count; } }

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue(() => d(state));
            }

            public void Run()
            {
                // Checking Count on each pass also runs callbacks posted by callbacks already
                // running.
                while (posted.Count > 0)
                    posted.Dequeue()();
            }
        }

        readonly Dispatcher dispatcher = new Dispatcher();

        static int Cells(double width, double height)
        {
            // Each 130-unit cell must fit whole in both directions: 700 by 400 gives 5 columns
            // times 3 rows, 15 items, and 700 by 100 gives no rows, so 0.
            return (int)(height / 130) * (int)(width / 130);
        }

        ViewModel Start(double width, double height)
        {
            // Must come before the ViewModel is built so that loads it starts are posted to this
            // queue and not run elsewhere.
            SynchronizationContext.SetSynchronizationContext(dispatcher);
            return new ViewModel(Cells(width, height));
        }

        void Click(Action button)
        {
            button();
            dispatcher.Run();
        }

        static void AssertPage(int first, int count, IEnumerable<Item> page)
        {
            Assert.Equal(Enumerable.Range(first, count).Select(i => "Item" + i), page.Select(i => i.Name));
        }

        static void AssertPages(ViewModel vm, int previous, int current, int next, int count)
        {
            AssertPage(previous, count, vm.PreviousPage);
            AssertPage(current, count, vm.CurrentPage);
            AssertPage(next, count, vm.NextPage);
        }

        [Fact]
        public void Start_ShowsFirstPageWithNextBehind()
        {
            var vm = Start(700, 400);
            dispatcher.Run();

            AssertPages(vm, 0, 0, 15, 15);
        }

        [Fact]
        public void Start_SmallerThanACell_ShowsEmptyPagesAndLoadsNothing()
        {
            // A zero cell count gives pages that are null or empty, so each null is read as empty.
            var vm = Start(700, 100);

            Assert.Equal(0, dispatcher.Pending);
            Assert.Empty(vm.PreviousPage ?? Enumerable.Empty<Item>());
            Assert.Empty(vm.CurrentPage ?? Enumerable.Empty<Item>());
            Assert.Empty(vm.NextPage ?? Enumerable.Empty<Item>());
        }

        [Fact]
        public void NextAndPrevious_MoveOnePageEach()
        {
            var vm = Start(700, 400);
            dispatcher.Run();

            Click(vm.LoadNext);
            AssertPages(vm, 0, 15, 30, 15);

            Click(vm.LoadNext);
            AssertPages(vm, 15, 30, 45, 15);

            Click(vm.LoadPrevious);
            AssertPages(vm, 0, 15, 30, 15);

            Click(vm.LoadPrevious);
            AssertPages(vm, 0, 0, 15, 15);
        }

        [Fact]
        public void Previous_OnFirstPage_ChangesNothing()
        {
            var vm = Start(700, 400);
            dispatcher.Run();

            vm.LoadPrevious();
            Assert.Equal(0, dispatcher.Pending);
            AssertPages(vm, 0, 0, 15, 15);

            Click(vm.LoadNext);
            Click(vm.LoadPrevious);
            vm.LoadPrevious();
            Assert.Equal(0, dispatcher.Pending);
            AssertPages(vm, 0, 0, 15, 15);

            Click(vm.LoadNext);
            AssertPages(vm, 0, 15, 30, 15);
        }

        [Fact]
        public void Next_OnLastPage_ChangesNothing()
        {
            var vm = Start(700, 400);
            dispatcher.Run();
            // Moves forward until the current page ends with Item9999; a last page starting at
            // 9990 holds only the 10 items left.
            while (vm.CurrentPage.Last().Name != "Item9999")
                Click(vm.LoadNext);

            Click(vm.LoadNext);
            AssertPage(9990, 10, vm.CurrentPage);

            Click(vm.LoadPrevious);
            // Back one full page from 9990 at 15 items gives 9975.
            AssertPage(9975, 15, vm.CurrentPage);
        }

        [Fact]
        public void Previous_ToAPageStartingBeforeOnePageIn_ReadsThePreviousPageClampedAtZero()
        {
            var vm = Start(700, 400);
            dispatcher.Run();
            Click(vm.LoadNext);
            // The current page keeps its first item, 15, at the new size of 20; forward goes to
            // 35, and back from 35 lands on 15 with the previous page clamped from -5 to 0.
            vm.LoadSize = Cells(700, 530);
            dispatcher.Run();
            Click(vm.LoadNext);

            Click(vm.LoadPrevious);

            AssertPages(vm, 0, 15, 35, 20);
        }

        [Fact]
        public void Resize_KeepsCurrentPageFirstItem()
        {
            var vm = Start(700, 400);
            dispatcher.Run();
            Click(vm.LoadNext);
            Click(vm.LoadNext);

            vm.LoadSize = Cells(700, 530);
            dispatcher.Run();
            AssertPages(vm, 10, 30, 50, 20);

            Click(vm.LoadNext);
            AssertPages(vm, 30, 50, 70, 20);

            Click(vm.LoadPrevious);
            // 720 by 540 is still 4 rows of 5, the same 20, so nothing is posted and the pages
            // stay put.
            vm.LoadSize = Cells(720, 540);
            Assert.Equal(0, dispatcher.Pending);
            AssertPages(vm, 10, 30, 50, 20);

            // 700 by 660 gives 25, so around first item 30 the pages start at 5 and 55.
            vm.LoadSize = Cells(700, 660);
            dispatcher.Run();
            AssertPages(vm, 5, 30, 55, 25);
        }

        [Fact]
        public void Resize_BeforeLoadsFinish_FillsPagesAtTheNewSizeOnly()
        {
            var vm = Start(700, 400);

            // Resizing before the first drain leaves the 15-item loads queued; only pages of 20
            // are expected afterwards.
            vm.LoadSize = Cells(700, 530);
            dispatcher.Run();

            AssertPages(vm, 0, 0, 20, 20);
        }
    }
}

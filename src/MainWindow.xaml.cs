using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Data;

namespace WpfApplication7
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        ViewModel vm;
        public MainWindow()
        {
            InitializeComponent();

            Loaded += MainWindow_Loaded;
            SizeChanged += MainWindow_SizeChanged;
        }


        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The page size is how many 130-unit cells fit in each direction, multiplied; for
            // example 400 x 700 gives 3 * 5 = 15 items. A window smaller than 130 on either side
            // gives zero, and every page is then empty.
            vm = new ViewModel((int)(ActualHeight / 130) * (int)(ActualWidth / 130));

            DataContext = vm;
        }

        void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // SizeChanged can fire before Loaded has created the view model.
            if (vm != null)
                vm.LoadSize = (int)(e.NewSize.Height / 130) * (int)(e.NewSize.Width / 130);
        }

        private void LoadNext(object sender, RoutedEventArgs e)
        {
            vm.LoadNext();
        }

        private void LoadPrevious(object sender, RoutedEventArgs e)
        {
            vm.LoadPrevious();
        }
    }

    public class ViewModel : INotifyPropertyChanged
    {
        readonly IEnumerable<Item> items = Enumerable.Range(0, 10000).Select(i => new Item("Item" + i));

        IEnumerable<Item> current, previous, next;

        int loadSize;

        bool
            currentFlag = false,
            nextFlag = false,
            previousFlag = false,
            lastOperationNext = false,
            lastOperationPrevious = false;

        // Where each flagged page starts, so that only the batch loaded from there fills it.
        int currentStart, previousStart, nextStart;

        public ViewModel(int loadSize)
        {
            this.loadSize = loadSize;

            VQCV.ItemsLoaded += VQCV_ItemsLoaded;
            Load();
        }

        public IEnumerable<Item> CurrentPage
        {
            get
            {
                return current;
            }
            set
            {
                current = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        public IEnumerable<Item> PreviousPage
        {
            get
            {
                return previous;
            }
            set
            {
                previous = value;
                OnPropertyChanged("PreviousPage");
            }
        }

        public IEnumerable<Item> NextPage
        {
            get
            {
                return next;
            }
            set
            {
                next = value;
                OnPropertyChanged("NextPage");
            }
        }

        /// <summary>
        /// Window height / ContainerHeight * Window width / ContainerWidth
        /// </summary>
        public int LoadSize
        {
            get
            {
                return loadSize;
            }
            set
            {
                // Reloading only when the size really changes avoids refetching on every resize
                // that leaves the cell count the same.
                if (loadSize != value)
                {
                    // The view must have the new size before Load reads through it.
                    VQCV.LoadSize = value;

                    // Undoes the offset left by the last move, so CurrentIndex is back at the start
                    // of the current page before the three pages are re-read with the new size.
                    if (lastOperationPrevious)
                    {
                        lastOperationPrevious = false;
                        CurrentIndex += loadSize;
                    }

                    if (lastOperationNext)
                    {
                        lastOperationNext = false;
                        CurrentIndex -= loadSize;
                    }

                    loadSize = value;

                    Load();
                }
            }
        }

        private void Load()
        {
            //Load current page
            var list = Enumerable.Range(0, loadSize).Select(i => VQCV[CurrentIndex + i]).OfType<Item>().ToList();

            if (list.Count > 0)
            {
                //current available, update
                CurrentPage = list;
            }
            else
            {
                //current not available, load and update later in the event handler
                currentFlag = true;
                currentStart = CurrentIndex;
            }


            //Load previous page
            list = Enumerable.Range(0, loadSize).Select(i => VQCV[Math.Max(CurrentIndex - loadSize, 0) + i]).OfType<Item>().ToList();

            if (list.Count > 0)
            {
                //previous available, update
                PreviousPage = list;
            }
            else
            {
                //previous not available, load and update later in the event handler
                previousFlag = true;
                previousStart = Math.Max(CurrentIndex - loadSize, 0);
            }


            //Load next page
            list = Enumerable.Range(0, loadSize).Select(i => VQCV[CurrentIndex + loadSize + i]).OfType<Item>().ToList();

            if (list.Count > 0)
            {
                //next available, update
                NextPage = list;
            }
            else
            {
                //next not available, load and update later in the event handler
                nextFlag = true;
                nextStart = CurrentIndex + loadSize;
            }

            // Leaves CurrentIndex where LoadNext leaves it, at the next page's start.
            CurrentIndex += loadSize;
            lastOperationNext = true;
        }

        /// <summary>
        /// A batch fills each page still flagged that starts at its StartIndex. Each flag is cleared
        /// once its page is set.
        /// </summary>
        private void VQCV_ItemsLoaded(object sender, Telerik.Windows.Data.VirtualQueryableCollectionViewItemsLoadedEventArgs e)
        {
            if (nextFlag && nextStart == e.StartIndex)
            {
                NextPage = e.Items.OfType<Item>();
                nextFlag = false;
            }

            if (previousFlag && previousStart == e.StartIndex)
            {
                PreviousPage = e.Items.OfType<Item>();
                previousFlag = false;
            }

            if (currentFlag && currentStart == e.StartIndex)
            {
                CurrentPage = e.Items.OfType<Item>();
                currentFlag = false;
            }
        }

        public int CurrentIndex { get; set; }

        public void LoadPrevious()
        {
            // On the first page there is no page before it, and Previous changes nothing.
            if (CurrentIndex + (lastOperationPrevious ? loadSize : -loadSize) <= 0)
                return;

            NextPage = CurrentPage;
            CurrentPage = PreviousPage;
            // After a LoadNext or Load, CurrentIndex points at the next page's start rather than the
            // current one, so moving back steps three pages to reach the new previous page;
            // otherwise it steps one.
            CurrentIndex -= lastOperationNext ? loadSize * 3 : loadSize;
            lastOperationNext = false;
            lastOperationPrevious = true;

            //Load previous page, clamped at 0 as Load reads it
            var list = Enumerable.Range(0, loadSize).Select(i => VQCV[Math.Max(CurrentIndex, 0) + i]).OfType<Item>().ToList();

            if (list.Count > 0)
            {
                //previous available, update
                PreviousPage = list;
            }
            else
            {
                //previous not available, load and update later in the event handler
                previousFlag = true;
                previousStart = Math.Max(CurrentIndex, 0);
            }
        }

        public void LoadNext()
        {
            // On the last page the next page would start past the last item, and Next changes
            // nothing.
            if (CurrentIndex >= VQCV.VirtualItemCount)
                return;

            PreviousPage = CurrentPage;
            CurrentPage = NextPage;
            // Mirrors LoadPrevious: after a LoadPrevious, CurrentIndex points at the previous
            // page's start, so moving forward steps three pages to reach the new next page.
            CurrentIndex += lastOperationPrevious ? loadSize * 3 : loadSize;
            lastOperationNext = true;
            lastOperationPrevious = false;

            //Load next page
            var list = Enumerable.Range(0, loadSize).Select(i => VQCV[CurrentIndex + i]).OfType<Item>().ToList();

            if (list.Count > 0)
            {
                //next available, update
                NextPage = list;
            }
            else
            {
                //next not available, load and update later in the event handler
                nextFlag = true;
                nextStart = CurrentIndex;
            }
        }

        VirtualQueryableCollectionView vqcv;
        public VirtualQueryableCollectionView VQCV
        {
            get
            {
                // Created lazily on first use, and the constructor's handler hookup is that first
                // use, so LoadSize is already set here. VirtualItemCount matches the 10000 sample
                // items.
                if (vqcv == null)
                {
                    vqcv = new VirtualQueryableCollectionView(items);

                    vqcv.VirtualItemCount = 10000;
                    vqcv.LoadSize = LoadSize;
                }

                return vqcv;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class Item
    {
        public Item(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}

/*
 * Holds chat messages in two lists. TotalList keeps every loaded message, and the range methods
 * merge new items into it with duplicates by sn removed and the result sorted by sn. InternalList
 * is the window, usually capped at MAX_SIZE, that the indexer, Count, enumerator and IList members
 * expose to the view. Range methods such as Init, NewRange, InsertUp and InsertBottom first merge
 * into TotalList through UpdateTotalList, then rebuild the window and post a Reset notification
 * through a Dispatcher. Before notifying they record typeOfScroll and ItemsAddedCount, which the
 * listener reads back through the getters to place the scroll position; some also call
 * CallBackType with a code. Items are read as MessageModel by their sn throughout.
 */
using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.Domain.Models;
using ChatWpfLibrary.ViewModels;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Threading;
using static ChatWpfLibrary.Connectors.DelegateClass;

namespace ChatWpfLibrary.Domain.Util
{
    public class ObservableCollectionRange<T> : IList<T>, INotifyCollectionChanged
    {
        private string LOG_NAME = "ObservableCollectionRange";
        /// <summary>
        /// The window shown to the view; several methods replace this field with a new list, so a
        /// reference taken earlier goes stale.
        /// </summary>
        List<T> InternalList = new List<T>();
        /// <summary>
        /// Public and replaced as a whole by UpdateTotalList, so a caller holding this reference
        /// may be looking at an older snapshot.
        /// </summary>
        public List<T> TotalList = new List<T>();
        /// <summary>
        /// Taken around each write to TotalList.
        /// </summary>
        private object LockGlobalList = new object();

        /// <summary>
        /// One shared Reset instance reused for every range notification; Reset makes WPF re-read
        /// the whole list instead of tracking single changes.
        /// </summary>
        NotifyCollectionChangedEventArgs notifyCollection = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Records which operation last rebuilt the window, set before the notification is posted
        /// so the listener can choose how to reposition; ClearState puts it back to CLEAR.
        /// </summary>
        public enum TypeOfScroll{
            ADD,
            ADD_TOP,
            REPLACE_UP,
            REPLACE_DOWN,
            NEW_RANGE,
            NEW_RANGE_WITH_SELECTION,
            BOTTOM,
            REMOVE,
            CLEAR,
            INIT_SEARCH
        }

        private static int MAX_SIZE = Const.MAX_SIZE_LIST;

        public TypeOfScroll typeOfScroll = TypeOfScroll.CLEAR;



        /// <summary>
        /// Meaning depends on the last operation: new items put in the window minus duplicates
        /// dropped, positionTarget in NewRangeWithSelection, or a 1-based tag position in Init.
        /// </summary>
        private int ItemsAddedCount;

        //At change of insert and release
        private CallbackInt CallBackType;


        /// <summary>
        /// Size of the window only; TotalCount gives the size of the full list.
        /// </summary>
        public int Count { get
            {
                return InternalList.Count;
            }
        }

        public bool IsReadOnly { get
            {
                return false;
            }
        }

        /// <summary>
        /// True when either list is empty or the window ends on the same item as TotalList.
        /// Example: TotalList sn 1..100 with window 71..100 gives true, window 41..70 gives false.
        /// </summary>
        public bool IsToTheBottom()
        {
            if (InternalList.Count == 0 || TotalList.Count == 0)
                return true;
            else
                return InternalList.LastOrDefault().Equals(TotalList.LastOrDefault());
        }


        private IMainViewModel MainViewModel;
        private Dispatcher dispatcher;


        /// <summary>
        /// Set to 1 only by Init when a tag is given; ClearState sets it back to 0.
        /// </summary>
        private int addBonus = 0;

        /// <summary>
        /// The setter replaces a window item without raising CollectionChanged and without touching
        /// TotalList.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return InternalList[index];
            }
            set
            {
                InternalList[index] = value;
            }
        }

        /// <summary>
        /// No dispatcher is stored here, so Clear and Remove post nothing until Init or updateInit
        /// has stored one.
        /// </summary>
        public ObservableCollectionRange(CallbackInt CallBackType,IMainViewModel mainViewModel)
        {
            this.CallBackType = CallBackType;
            MainViewModel = mainViewModel;
        }

        /// <summary>
        /// Posts at Send priority and calls CallBackType with the code before raising
        /// CollectionChanged; exceptions from either are logged, not rethrown. A null dispatcher
        /// skips both the callback and the event.
        /// </summary>
        private void UpdateChanges(Dispatcher dispatcher, NotifyCollectionChangedEventArgs Event,int type,string infoLog)
        {
            if(dispatcher == null)
            {
                return;
            }
            dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
            {
                try
                {
                    Logger.D(infoLog);
                    if (CallBackType != null)
                        CallBackType(type);
                    Logger.D("CallBack inside UpdateChanges", LOG_NAME);
                    CollectionChanged?.Invoke(this, Event);
                    Logger.D("After invoke", LOG_NAME);
                }
                catch (Exception e)
                {
                    Logger.E(e.Message, LOG_NAME);
                }
            }));
        }

        /// <summary>
        /// Posts at Input priority with no callback and no exception handling.
        /// </summary>
        private void UpdateChanges(Dispatcher dispatcher, NotifyCollectionChangedEventArgs Event)
        {
            if (dispatcher == null)
            {
                return;
            }
            dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(delegate
            {
                CollectionChanged?.Invoke(this, Event);
            }));
        }

        // Ends before the caller goes on, which changes items and reads TotalList right after.
        // TotalList is replaced here, not changed in place, so a reader going through the old one is not disturbed.
        private void UpdateTotalList(List<T> items)
        {
            // The merge runs on a pool thread while the caller blocks on Wait.
            Task.Run(() =>
            {
                lock (LockGlobalList)
                {
                    try
                    {
                        // Incoming items go in front, so when the grouping keeps the first item
                        // per sn, the incoming copy wins: old sn 5 plus new sn 5 leaves the new
                        // one.
                        TotalList = items.Concat(TotalList).ToList();
                        // Only items whose exact type is MessageModel get the view model attached.
                        items?.ForEach(msg =>
                        {
                            if (msg.GetType() == typeof(MessageModel))
                                (msg as MessageModel).MainViewModelDependency(MainViewModel);
                        });
                        // Sorting by ascending sn makes the last entry the newest, which
                        // IsToTheBottom and GetMaxTotalSN depend on.
                        TotalList = TotalList.GroupBy(x => (x as MessageModel).sn)
                                                                    .Select(x => x.First())
                                                                    .OrderBy(msg => (msg as MessageModel).sn)
                                                                    .ToList();
                    }
                    catch (Exception e)
                    {
                        // If the grouping throws, TotalList keeps the concatenated, unsorted list
                        // from the first step.
                        Logger.E(e.Message, LOG_NAME);
                        Logger.E(e.StackTrace, LOG_NAME);
                    }
                }
            }
            ).Wait();
        }


        // Method to insert items for the bottom
        public void InsertBottom(Dispatcher dispatcher)
        {
            // Does nothing until the window holds at least half of MAX_SIZE_LIST items.
            if (InternalList.Count < Const.MAX_SIZE_LIST/2)
                return;

            typeOfScroll = TypeOfScroll.REPLACE_DOWN;
            //Take the last internal item added
            var last = InternalList.LastOrDefault();
            // Take the range element from total list
            var rangeSize = Math.Min(Const.MAX_LIMIT_MESSSAGES, TotalList.Count - (TotalList.IndexOf(last) + 1));

            // Zero when the window already ends on TotalList's last item.
            if (rangeSize == 0)
                return;
            List<T> items = TotalList.GetRange(TotalList.IndexOf(last)+1, rangeSize);

            if (items.Count == 0)
                return;

            ItemsAddedCount = items.Count;

            //Remove element from the list
            InternalList.RemoveRange(0, Const.MAX_LIMIT_MESSSAGES);
            //Add bottom element
            InternalList.InsertRange(InternalList.Count, items);
            // The size before deduplication is kept so the dropped count can be subtracted. For
            // example, 10 appended items of which 2 share an sn with items already in the window
            // leave ItemsAddedCount at 8.
            var count = InternalList.Count;
            InternalList = InternalList.GroupBy(x => (x as MessageModel).sn)
                                                        .Select(x => x.First())
                                                        .ToList();
            ItemsAddedCount -= count - InternalList.Count;

            // Code 0 runs synchronously on the caller's thread, before the posted notification is
            // handled.
            if (CallBackType != null)
                CallBackType(0);
            UpdateChanges(dispatcher, notifyCollection);
        }

        /// <summary>
        /// Shows the last 30 entries of TotalList, independent of MAX_SIZE; TotalList is not
        /// changed and no callback is made.
        /// </summary>
        public void GoToTheBottom(Dispatcher dispatcher)
        {
            InternalList.Clear();
            InternalList.AddRange(TotalList.TakeLast(30));
            typeOfScroll = TypeOfScroll.BOTTOM;
            UpdateChanges(dispatcher, notifyCollection);
        }


        /// <summary>
        /// The window becomes the given items deduplicated by sn, in the order given and without
        /// the MAX_SIZE cap; ItemsAddedCount is left as it was.
        /// </summary>
        public void NewRange(List<T> items, Dispatcher dispatcher)
        {
            Logger.D("Call NewRange", LOG_NAME);
            UpdateTotalList(items);
            Logger.D("List Updated", LOG_NAME);
            InternalList.Clear();
            InternalList = items.GroupBy(x => (x as MessageModel).sn)
                                                        .Select(x => x.First())
                                                        .ToList();
            typeOfScroll = TypeOfScroll.NEW_RANGE;
            UpdateChanges(dispatcher, notifyCollection);
        }

        /// <summary>
        /// Builds a window of MAX_SIZE items where possible. Longer input is cut to its first
        /// MAX_SIZE items; shorter input is padded from TotalList with messages whose sn is above
        /// the last given one. For example, with MAX_SIZE 100, 40 items ending at sn 540 get up to
        /// 60 more with sn above 540.
        /// </summary>
        public void NewRangeWithSelection(List<T> items, Dispatcher dispatcher, int positionTarget = 100)
        {

            UpdateTotalList(items);


            Logger.D("New range selection");
            Logger.D("Position : " + positionTarget);

            // Empty input matches neither branch and leaves the window empty.
            if (items.Count > MAX_SIZE)
            {
                items = items.Take(MAX_SIZE).ToList();
            }
            else if (items.Count < MAX_SIZE && items.Count > 0)
            {
                // Extends the caller's list in place.
                items.AddRange(TotalList.Where(msg => (msg as MessageModel).sn > (items.Last() as MessageModel).sn).Take(MAX_SIZE - items.Count).ToList());
            }


            // The listener reads this as the position to select; it defaults to 100.
            ItemsAddedCount = positionTarget;
            //Insert all element
            InternalList = items.Distinct().ToList();
      

            typeOfScroll = TypeOfScroll.NEW_RANGE_WITH_SELECTION;
            UpdateChanges(dispatcher, notifyCollection);

        }

        public void InsertTotalItemsWithoutRenderList(List<T> items)
        {
            UpdateTotalList(items);
        }

        /// <summary>
        /// Prepends older items. If the window plus the new items fits in MAX_SIZE, they are
        /// inserted in front (ADD). Otherwise (REPLACE_UP) the result is the new items followed by
        /// the oldest part of the window. For example, with MAX_SIZE 100, a window of 80 and 30 new
        /// items, the result is the 30 new items plus the first 70 of the window.
        /// </summary>
        public List<T> InsertUp(List<T> items, Dispatcher dispatcher)
        {
            try
            {
                Logger.D("Insert up " + items.Count);
               
                UpdateTotalList(items);

                if (items.Count + InternalList.Count > MAX_SIZE)
                {
                    typeOfScroll = TypeOfScroll.REPLACE_UP;
                    // Reverses the caller's list in place, so the list built below can be reversed
                    // back once at the end into ascending order.
                    items.Reverse();
                    if (items.Count() < MAX_SIZE)
                    {
                        ItemsAddedCount = items.Count;
                        List<T> elements = InternalList.Take(MAX_SIZE - items.Count).ToList();
                        elements.Reverse();
                        items.InsertRange(0, elements);
                    }
                    else
                    {
                        ItemsAddedCount = Const.MAX_LIMIT_MESSSAGES;
                        // With MAX_SIZE or more new items, none of the window is kept; the
                        // reversal round trip leaves the oldest MAX_SIZE of them, in their
                        // original order.
                        items = items.GetRange(items.Count - MAX_SIZE, MAX_SIZE);
                    }
                    InternalList = items;
                    InternalList.Reverse();

                }
                else
                {
                    typeOfScroll = TypeOfScroll.ADD;
                    ItemsAddedCount = items.Count;
                    InternalList.InsertRange(0, items);
                }
                var count = InternalList.Count;
                // Distinct compares by equality, not by sn; the size drop is taken off
                // ItemsAddedCount.
                InternalList = InternalList.Distinct().ToList();
                ItemsAddedCount -= count - InternalList.Count;
                // Code 1 runs synchronously, before the posted notification.
                if (CallBackType != null)
                    CallBackType(1);
                UpdateChanges(dispatcher, notifyCollection);

            }
            catch(Exception e)
            {
                // Errors are logged and the items variable is still returned.
                Logger.E(e.Message);
                Logger.E(e.StackTrace);
            }
            // In the replace path this is the list that became the window before Distinct, not the
            // items as passed.
            return items;

        }

        /// <summary>
        /// Same steps as InsertUp, but typeOfScroll is ADD_TOP in both branches.
        /// </summary>
        public List<T> InsertUpScroll(List<T> items, Dispatcher dispatcher)
        {

            try
            {
                Logger.D("Insert up scroll " + items.Count);

                UpdateTotalList(items);

                typeOfScroll = TypeOfScroll.ADD_TOP;

                if (items.Count + InternalList.Count > MAX_SIZE)
                {
                    items.Reverse();
                    if (items.Count() < MAX_SIZE)
                    {
                        ItemsAddedCount = items.Count;
                        List<T> elements = InternalList.Take(MAX_SIZE - items.Count).ToList();
                        elements.Reverse();
                        items.InsertRange(0, elements);
                    }
                    else
                    {
                        ItemsAddedCount = Const.MAX_LIMIT_MESSSAGES;
                        items = items.GetRange(items.Count - MAX_SIZE, MAX_SIZE);
                    }
                    InternalList = items;
                    InternalList.Reverse();

                }
                else
                {
                    ItemsAddedCount = items.Count;
                    InternalList.InsertRange(0, items);
                }
                var count = InternalList.Count;
                InternalList = InternalList.Distinct().ToList();
                ItemsAddedCount -= count - InternalList.Count;
                if (CallBackType != null)
                    CallBackType(1);
                UpdateChanges(dispatcher, notifyCollection);
            }
            catch(Exception e)
            {
                Logger.E(e.Message);
                Logger.E(e.StackTrace);
            }
            return items;
        }
         /// <summary>
         /// Null or empty input returns before anything is stored, including the callback and
         /// dispatcher. The window is appended to, not replaced, with the lowest-sn MAX_SIZE items.
         /// </summary>
         public void Init(List<T> items, Dispatcher dispatcher, CallbackInt CallBackType,string tag = null)
        {
            try
            {
                if (items == null || items.Count == 0)
                    return;
                UpdateTotalList(items);
                InternalList.AddRange(items.OrderBy(msg => (msg as MessageModel).sn).Take(MAX_SIZE));
                this.CallBackType = CallBackType;
                if (tag != null)
                {
                    // With a tag, ItemsAddedCount ends as the 1-based position of the last
                    // matching item: a match at index 4 gives 5. It stays unchanged when nothing
                    // matches.
                    foreach (var elem in InternalList)
                    {
                        if ((elem as MessageModel).tag.Equals(tag))
                        {
                            ItemsAddedCount = InternalList.IndexOf(elem) + 1;
                        }
                    }
                    addBonus = 1;
                    typeOfScroll = TypeOfScroll.NEW_RANGE_WITH_SELECTION;
                }
                // The dispatcher is kept only when non-null; the notification carries callback
                // code -1.
                if (dispatcher != null)
                {
                    this.dispatcher = dispatcher;
                    UpdateChanges(dispatcher, notifyCollection,-1, "Init");
                }
            }
            catch (Exception e)

            {
                Logger.E(e.Message, LOG_NAME);
            }
        }

        /// <summary>
        /// Replaces the stored callback and dispatcher, then posts a Reset with code -1 so the
        /// current window is shown again.
        /// </summary>
        public void updateInit(Dispatcher dispatcher, CallbackInt CallBackType)
        {
            this.CallBackType = CallBackType;
            this.dispatcher = dispatcher; 
            UpdateChanges(dispatcher, notifyCollection, -1,"Update init");
        }

        /// <summary>
        /// Resets only the values the listener reads back; both lists are kept.
        /// </summary>
        public void ClearState()
        {
            addBonus = 0;
            ItemsAddedCount = 0;
            typeOfScroll = TypeOfScroll.CLEAR;
        }

        public int GetAddedItemsCount()
        {
            return ItemsAddedCount;
        }

        public int GetAddedItemsCountBonus()
        {
            return addBonus;
        }

        public int GetRemovedItemsCount()
        {
            return ItemsAddedCount;
        }

        /// <summary>
        /// The index is 1-based: GetElementAt(1) returns the window's first item.
        /// </summary>
        public T GetElementAt(int index)
        {
   
                return InternalList[index-1];
         
           
        }

        public T GetTotalElementAt(int index)
        {
         
                return TotalList[index];
        
        }

        /// <summary>
        /// Linear scan of TotalList; returns the first exact MessageModel with that sn, or null.
        /// </summary>
        public MessageModel GetElementFromID(int id)
        {
            foreach (var item in TotalList)
            {
                if(item.GetType().Equals(typeof(MessageModel)) &&  
                    (item as MessageModel).sn == id)
                {
                    return item as MessageModel;
                }
            }
     
            return null;
        }


        public int IndexOf(T item)
        {
            return InternalList.IndexOf(item);
        }

        public int IndexOfTotalItems(T item)
        {
            if(TotalList.Contains(item))
                   return TotalList.IndexOf(item);
            return 0;
        }
        /// <summary>
        /// These read the list ends, so they give the highest and lowest sn only while the list is
        /// in sn order; First and Last throw on an empty list.
        /// </summary>
        public int GetMaxInternalSN()
        {
            return (InternalList.Last() as MessageModel).sn;
        }

        public int GetMinInternalSN()
        {
            return (InternalList.First() as MessageModel).sn;
        }

        /// <summary>
        /// TotalList is in sn order after UpdateTotalList; Add and Insert write without re-sorting.
        /// </summary>
        public int GetMaxTotalSN()
        {
            return (TotalList.Last() as MessageModel).sn;
        }

        public int GetMinTotalSN()
        {
            return (TotalList.First() as MessageModel).sn;
        }

        /// <summary>
        /// Position in TotalList of the first item with that sn, or -1.
        /// </summary>
        public int IndexOfFromSN(int sn)
        {
            var count = 0;
            foreach(var item in TotalList)
            {
                if ((item as MessageModel).sn == sn)
                {
                    return count;
                }
                count++;
            }
            return -1;
        }

        /// <summary>
        /// The IList insert changes only the window, with no notification. Items whose tag contains
        /// start_tag_call are registered with MainViewModel.
        /// </summary>
        public void Insert(int index, T item)
        {
            if(item.GetType() == typeof(MessageModel))
            {
                if ((item as MessageModel).tag.Contains(Const.start_tag_call))
                {
                    MainViewModel.AddCallCalendarInstruction((item as MessageModel).tag);
                }
                (item as MessageModel).MainViewModelDependency(MainViewModel);
            }

            InternalList.Insert(index, item);

        }

        /// <summary>
        /// Goes through Remove, so it removes the first equal item from both lists and posts a
        /// Reset.
        /// </summary>
        public void RemoveAt(int index)
        {
            Remove(InternalList[index]);
        }

        /// <summary>
        /// Appends to both lists and raises CollectionChanged synchronously on the caller's thread,
        /// with the window's last index.
        /// </summary>
        public void Add(T item)
        {
            if (item.GetType() == typeof(MessageModel))
            {
                if ((item as MessageModel).tag.Contains(Const.start_tag_call))
                {
                    MainViewModel.AddCallCalendarInstruction((item as MessageModel).tag);
                }
                (item as MessageModel).MainViewModelDependency(MainViewModel);

            }
            lock (LockGlobalList)
            {
                TotalList.Add(item);
            }

            InternalList.Add(item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, InternalList.Count - 1));
        }

        /// <summary>
        /// Null is ignored. With an empty TotalList the item goes through Init instead.
        /// </summary>
        public void AddAsync(T item, Dispatcher dispatcher)
        {
            if (item == null)
                return;
            try
            {
                Logger.D("Add async message sn : " + (item as MessageModel).sn);
                if (item.GetType() == typeof(MessageModel))
                {
                    if ((item as MessageModel).tag.Contains(Const.start_tag_call))
                    {
                        MainViewModel.AddCallCalendarInstruction((item as MessageModel).tag);
                    }
                    (item as MessageModel).MainViewModelDependency(MainViewModel);
                }


                if (TotalList.Count == 0)
                {
                    Init(new List<T>() { item }, dispatcher,CallBackType);
                    return;
                }

                // The bottom check runs before the item joins TotalList; otherwise TotalList's
                // last item would be the new one and the window would no longer match it.
                if (IsToTheBottom())
                {
                    // Added when its sn differs from the window's last item, or when both are -1.
                    // For example, last sn 41 and new sn 42 gives an add, while a new sn 41 only
                    // reaches TotalList.
                    if ((item as MessageModel).sn != (InternalList.LastOrDefault() as MessageModel)?.sn || (((item as MessageModel).sn == -1 && -1 == (InternalList.Last() as MessageModel).sn)))
                    {
                        InternalList.Add(item);
                        // Posted with callback code 2.
                        UpdateChanges(dispatcher, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, InternalList.Count - 1),2, "Add async");
                    }
                }
                lock (LockGlobalList)
                {
                 
                        TotalList.Add(item);
                   
                }
            }
            catch (Exception e)
            {
                Logger.E(e.Message, LOG_NAME);
            }

        }



        /// <summary>
        /// Unlike the IList Insert, this writes the same index into both lists and raises
        /// CollectionChanged synchronously.
        /// </summary>
        public void Insert(T item, int index)
        {
      
                if (item.GetType() == typeof(MessageModel))
                {
                    if ((item as MessageModel).tag.Contains(Const.start_tag_call))
                    {
                        MainViewModel.AddCallCalendarInstruction((item as MessageModel).tag);
                    }
                    (item as MessageModel).MainViewModelDependency(MainViewModel);
                }
                lock (LockGlobalList)
                {
                    TotalList.Insert(index, item);                
                }
                InternalList.Insert(index, item);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
         
         
        }
        /// <summary>
        /// The same as Insert(T, int), except the notification is posted with code 2.
        /// </summary>
        public void InsertAsync(T item, int index, Dispatcher dispatcher)
        {
                if (item.GetType() == typeof(MessageModel))
                {
                    if ((item as MessageModel).tag.Contains(Const.start_tag_call))
                    {
                        MainViewModel.AddCallCalendarInstruction((item as MessageModel).tag);
                    }
                    (item as MessageModel).MainViewModelDependency(MainViewModel);
                }
            
                lock (LockGlobalList)
                {
                        TotalList.Insert(index, item);
  
                }
                InternalList.Insert(index, item);
                UpdateChanges(dispatcher, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index),2,"Insert async");
            
       
        }
        /// <summary>
        /// A Reset is posted only when Init or updateInit has stored a dispatcher.
        /// </summary>
        public void Clear()
        {
            lock (LockGlobalList)
            {
                TotalList.Clear();
            }
            InternalList.Clear();
            if (dispatcher != null)
            {
                UpdateChanges(dispatcher, notifyCollection);
            }
        }

        public bool Contains(T item)
        {
            return InternalList.Contains(item);
        }

        public bool TotalContains(T item)
        {
            return TotalList.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            InternalList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first equal item from each list.
        /// </summary>
        public bool Remove(T item)
        {
            lock (LockGlobalList)
            {
                TotalList.Remove(item);
            }
            InternalList.Remove(item);
            if (dispatcher != null)
            {
                UpdateChanges(dispatcher, notifyCollection);
            }
            return true;
        }

        public int TotalCount()
        {
            return TotalList.Count;
        }

        public int InternalCount()
        {
            return InternalList.Count;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return InternalList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return InternalList.GetEnumerator();
        }

        /*
         * Clear all messages
         */
        public void ClearAll()
        {
            // After this both lists are null, so any member that reads them throws
            // NullReferenceException. The callback, dispatcher, view model and all
            // CollectionChanged subscribers are dropped, and the items are disposed.
            Logger.D("Clear all messages");
            MainViewModel = null;
            dispatcher = null;
            CallBackType = null;
            //We have to clear all the messages
            TotalList.ForEach(item =>
            {
                (item as MessageModel).Dispose();
            });
            TotalList.Clear();
            InternalList.ForEach(item =>
            {
                (item as MessageModel).Dispose();
            });
            InternalList.Clear();
            TotalList = null;
            InternalList = null;
            CollectionChanged = null;
        }
    }
}

/*
 * Last-in-first-out store that moves older entries out to isolated storage. Push appends in
 * memory, and once the count reaches flushTriggerCount (10 by default), FlushToDisc writes the
 * oldest numFlush (5) entries to a new file. That file's name goes on flushStack. When memory is
 * empty, Pop calls ReadFromDisc, which loads the most recently written file back as the in-memory
 * list and deletes the file. The static ReadItemsFromDiscEvent shows each reloaded batch to
 * listeners before it is used.
 */
using System;
using System.Collections;

namespace Jalvono.MAX.Crossfire.Data
{
    public sealed class BriterelStackUnlimited
    {
        static readonly int defaultStackSize = 10;

        object syncObject = new object();
        ArrayList myStack = new ArrayList(defaultStackSize);
        Stack flushStack = new Stack();

        int numFlush = 5;
        int flushTriggerCount = defaultStackSize;

        public delegate void ReadItemsFromDiscDelegate(ArrayList stackItemsRead);

        public static event ReadItemsFromDiscDelegate ReadItemsFromDiscEvent;
        public int Size
        {
            get
            {
                lock (syncObject)
                {
                    // Each flushed file counts as numFlush items. For example, 2 files and 3 items
                    // in memory with numFlush 5 give a Size of 13.
                    return flushStack.Count * numFlush + myStack.Count;
                }
            }
        }

        public int NumFlush
        {
            set
            {
                lock (syncObject)
                {
                    numFlush = value;
                }
            }
        }

        public int FlushTriggerCount
        {
            set
            {
                lock (syncObject)
                {
                    flushTriggerCount = value;
                    // Replaces the in-memory list, so items held in memory are dropped. Files
                    // already written stay on flushStack.
                    myStack = new ArrayList(value);
                }
            }
        }

        public BriterelStackUnlimited() { }

        /// <summary>
        /// The finalizer runs Clear, so the written files are deleted when the instance is
        /// collected.
        /// </summary>
        ~BriterelStackUnlimited()
        {
            Clear();
        }

        public void Push(object obj)
        {
            lock (syncObject)
            {
                myStack.Add(obj);

                // With the defaults, the tenth push writes items 1 to 5 to a file and leaves items
                // 6 to 10 in memory.
                if (myStack.Count >= flushTriggerCount)
                {
                    FlushToDisc();
                }
            }
        }

        public object Pop()
        {
            lock (syncObject)
            {
                // The disc is read only when memory is empty. A successful read leaves the
                // reloaded batch to pop from.
                if (myStack.Count == 0 && ReadFromDisc() == false)
                {
                    return null;
                }

                object obj = myStack[myStack.Count - 1];

                myStack.RemoveAt(myStack.Count - 1);

                return obj;
            }
        }

        public void Clear()
        {
            myStack.Clear();

            int fileCount = flushStack.Count;

            for (int i = 0; i < fileCount; i++)
            {
                IsolatedStorageWrapper.DeleteFile(flushStack.Pop() as string);
            }
        }

        void FlushToDisc()
        {
            ArrayList popingList = new ArrayList(numFlush);

            for (int i = 0; i < numFlush; i++)
            {
                popingList.Add(myStack[0]);
                myStack.RemoveAt(0);
            }
            string fileName = System.Guid.NewGuid().ToString() + ".rur";
            flushStack.Push(fileName);

            IsolatedStorageWrapper.WriteBinaryData(fileName, popingList);
        }

        bool ReadFromDisc()
        {
            if (flushStack.Count <= 0)
            {
                return false;
            }

            try
            {
                string fileName = flushStack.Pop() as string;

                ArrayList arrList = IsolatedStorageWrapper.ReadBinaryData(fileName) as ArrayList;

                ReadItemsFromDiscEvent?.Invoke(arrList);

                myStack = arrList;

                IsolatedStorageWrapper.DeleteFile(fileName);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

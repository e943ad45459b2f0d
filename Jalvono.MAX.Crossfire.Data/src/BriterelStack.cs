/*
 * Bounded last-in-first-out store holding at most 50 entries. When it is full, Push drops the
 * oldest entry at index 0 before appending. Pop takes from the end and returns null when the store
 * is empty.
 */
using System.Collections;

namespace Jalvono.MAX.Crossfire.Data
{
    public sealed class BriterelStack
    {
        static readonly int defaultStackSize = 50;

        object syncObject = new object();
        int maxSize = defaultStackSize;
        ArrayList myStack = new ArrayList(defaultStackSize);

        public int Size
        {
            get
            {
                lock (syncObject)
                {
                    return myStack.Count;
                }
            }
        }

        public BriterelStack() { }

        public void Push(object obj)
        {
            lock (syncObject)
            {
                // Size takes the same lock again on the same thread, which Monitor allows. With 50
                // items stored, pushing a 51st removes the first item pushed.
                if (Size >= maxSize) myStack.RemoveAt(0);

                myStack.Add(obj);
            }
        }

        public object Pop()
        {
            lock (syncObject)
            {
                if (myStack.Count == 0)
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
        }
    }
}

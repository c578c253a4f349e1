// Stands in for CocosSharp's CCRawList<T>: the plain growable array that holds a node's children,
// indexed and enumerated without version checks, as CocosSharp's own is.
using System;

namespace CocosSharp
{
    public class CCRawList<T>
    {
        T[] elements;
        int count;

        internal CCRawList()
        {
            elements = new T[4];
        }

        public int Count
        {
            get { return count; }
            set
            {
                if (value > elements.Length)
                    Array.Resize(ref elements, value);
                if (value < count)
                    Array.Clear(elements, value, count - value);
                count = value;
            }
        }

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return elements[index];
            }
        }

        public void RemoveAt(int index)
        {
            if ((uint)index >= (uint)count)
                throw new ArgumentOutOfRangeException(nameof(index));
            count--;
            if (index < count)
                Array.Copy(elements, index + 1, elements, index, count - index);
            elements[count] = default(T);
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        internal void Insert(int index, T item)
        {
            if (count == elements.Length)
                Array.Resize(ref elements, elements.Length * 2);
            if (index < count)
                Array.Copy(elements, index, elements, index + 1, count - index);
            elements[index] = item;
            count++;
        }

        internal int IndexOf(T item)
        {
            return Array.IndexOf(elements, item, 0, count);
        }

        internal bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        // The element at index, or the default value when the list has shrunk meanwhile (a
        // thread pool item of the game may change the children while a frame walks them).
        internal T ElementAtOrDefault(int index)
        {
            T[] current = elements;
            return index < count && index < current.Length ? current[index] : default(T);
        }

        public struct Enumerator
        {
            readonly CCRawList<T> list;
            int index;

            internal Enumerator(CCRawList<T> list)
            {
                this.list = list;
                index = -1;
            }

            public T Current
            {
                get { return list.elements[index]; }
            }

            public bool MoveNext()
            {
                index++;
                return index < list.count;
            }
        }
    }
}

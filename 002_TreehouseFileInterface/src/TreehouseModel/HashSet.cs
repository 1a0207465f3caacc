/*
 * Provides a serializable set built on a Dictionary whose keys are the members and whose values
 * are always true. Add and Remove report whether the set changed. The public GetEnumerator wraps
 * the dictionary's enumerator in a DictionarySetEnum that yields keys, while the explicit
 * IEnumerable<T> version returns the key collection's enumerator. Serialization stores and
 * restores the dictionary as one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.Serialization;

namespace TreehouseModel
{
    /// <summary>
    /// Adapts a dictionary enumerator to non-generic IEnumerator and exposes only each key as
    /// Current.
    /// </summary>
    public class DictionarySetEnum<T> : IEnumerator
    {
        /// <summary>
        /// Not readonly, so MoveNext advances this stored struct rather than a copy of it.
        /// </summary>
        Dictionary<T, bool>.Enumerator enumerator;

        public DictionarySetEnum(Dictionary<T, bool> dictionary)
        {
            this.enumerator = dictionary.GetEnumerator();
        }

        #region IEnumerator Members

        public bool MoveNext()
        {
            return this.enumerator.MoveNext();
        }

        public void Reset()
        {
            ((IEnumerator)this.enumerator).Reset();
        }

        public object Current
        {
            get { return this.enumerator.Current.Key; }
        }

        #endregion
    }


    [Serializable]
    public class HashSet<T> : System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<T>, System.Runtime.Serialization.ISerializable
    {
        private Dictionary<T, bool> dictionary = new Dictionary<T, bool>();

        public HashSet()
        {
        }

        #region ISerializable Members

        protected HashSet(SerializationInfo info, StreamingContext context)
        {
            this.dictionary = (Dictionary<T, bool>)info.GetValue("dictionary", typeof(Dictionary<T, bool>));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("dictionary", this.dictionary);
        }

        #endregion


        // Returns false if the item's already there
        public bool Add(T toAdd)
        {
            // The check matters because Dictionary.Add throws on a duplicate key.
            if (this.Contains(toAdd))
            { // Already there, no need to do anything
                return false;
            }
            this.dictionary.Add(toAdd, true);
            return true;
        }

        // Returns false if the item wasn't there
        public bool Remove(T toRemove)
        {
            if (this.Contains(toRemove))
            { // In set?  Remove it, return true
                this.dictionary.Remove(toRemove);
                return true;
            }
            // Wasn't even there - return false
            return false;
        }

        public void Clear()
        {
            this.dictionary.Clear();
        }

        public int Count
        {
            get
            {
                return this.dictionary.Count;
            }
        }
        /// <summary>
        /// For a null key the dictionary throws ArgumentNullException.
        /// </summary>
        public bool Contains(T key)
        {
            return this.dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Returns whichever key the dictionary enumerates first, which is not guaranteed to be the
        /// earliest added; call it only on a non-empty set.
        /// </summary>
        public T First
        {
            get
            {
                IEnumerator enumer = this.GetEnumerator();
                enumer.MoveNext();
                return (T)enumer.Current;
            }
        }

        /// <summary>
        /// Because this method is public and non-generic, a C# foreach over the set uses it and
        /// casts each object Current to the loop variable's type.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new DictionarySetEnum<T>(this.dictionary);
        }

        #region IEnumerable<T> Members

        /// <summary>
        /// Used by callers that go through IEnumerable&lt;T&gt;, such as LINQ; the key collection's
        /// enumerator implements IEnumerator&lt;T&gt;, so the cast holds.
        /// </summary>
        IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
        {
            return (IEnumerator<T>)dictionary.Keys.GetEnumerator();
        }

        #endregion
    }
}

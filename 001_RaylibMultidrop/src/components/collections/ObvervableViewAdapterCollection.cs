/*
 * Mirrors a source collection of D items as an observable list of E wrappers, each holding its
 * item in Composite, and keeps both in step through the source's change events. The constructor
 * copies the current items, and adds, removes, replacements, moves and resets are then replayed on
 * the wrappers. Wrappers are matched to source items by Composite.Equals, taking the first match,
 * so equal source items resolve to the same wrapper. Removed wrappers are disposed, and the
 * finalizer disposes any still held.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using System.Linq;

namespace Raylib.Multidrop.components.collections
{
    internal class ObvervableViewAdapterCollection<C, E, D> : ObservableCollection<E> where C : INotifyCollectionChanged, ICollection where E : class, IComposite<D>, new()
    {
        C _sub;

        public ObvervableViewAdapterCollection(C collection)
        {
            _sub = collection;
            _sub.CollectionChanged += new NotifyCollectionChangedEventHandler(_sub_CollectionChanged);
            copySubToCollection();
        }

        ~ObvervableViewAdapterCollection()
        {
            disposeAllElements();
        }

        void _sub_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Added wrappers go to the end of this list, whatever the source index.
                foreach (D item in e.NewItems)
                {
                    E wrapper = new E();
                    wrapper.Composite = item;
                    this.Add(wrapper);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (D item in e.OldItems)
                {
                    E wrapper = this.First(o => o.Composite.Equals(item));
                    wrapper.Dispose();
                    this.Remove(wrapper);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                int startInsert = -1;
                foreach (D item in e.OldItems)
                {
                    if (startInsert == -1)
                    {
                        var wrapper = this.First(o => o.Composite.Equals(item));
                        wrapper.Dispose();
                        // IndexOf still finds the wrapper after Dispose, since it stays in this
                        // list until RemoveAt.
                        startInsert = this.IndexOf(wrapper);
                        this.RemoveAt(startInsert);
                    }
                    else
                    {
                        var wrapper = this.First(o => o.Composite.Equals(item));
                        wrapper.Dispose();
                        this.RemoveAt(IndexOf(wrapper));
                    }
                }
                foreach (D item in e.NewItems)
                {
                    E wrapper = new E();
                    wrapper.Composite = item;
                    // New wrappers start where the first replaced one stood, so replacing b with x
                    // in a, b, c yields wrappers for a, x, c.
                    this.Insert(startInsert++, wrapper);
                }
            }
            else if(e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Wrappers are disposed before Clear, because Clear drops them without disposing
                // them.
                this.disposeAllElements();
                this.Clear();
                this.copySubToCollection();
            }
            else if (e.Action == NotifyCollectionChangedAction.Move)
            {
                int oldindex = -1;
                int newIndex = e.NewStartingIndex;
                foreach (D item in e.OldItems)
                {
                    oldindex = this.IndexOf(this.First(o => o.Composite.Equals(item)));
                    // Each moved item goes to the next target index, counting up from
                    // NewStartingIndex.
                    this.MoveItem(oldindex, newIndex++);
                }
            }
        }

        private void disposeAllElements()
        {
            foreach (var item in this)
            {
                item.Dispose();
            }
        }

        private void copySubToCollection()
        {
            this.Clear();
            foreach (D item in _sub)
            {
                E wrapper = new E();
                wrapper.Composite = item;
                this.Add(wrapper);
            }
        }
    }
}

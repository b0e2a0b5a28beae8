/*
 * An ObservableCollection with an empty constructor and one that fills it from a sequence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace libmpv.Collections
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> items) : base(items)
        {
        }
    }
}

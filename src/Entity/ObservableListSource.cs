/*
 * Lets an entity collection both raise change events and be bound directly to WinForms controls
 * through IListSource.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;

namespace ERespondent.Entity
{
    public class ObservableListSource<T> : ObservableCollection<T>, IListSource where T : class
    {
        IBindingList _bindingList;

        public ObservableListSource()
        {}

        public ObservableListSource(IEnumerable<T> query)
            : base(query)
        { }

        public ObservableListSource(List<T> list)
            : base(list)
        {}

        bool IListSource.ContainsListCollection
        {
            // False tells the binder this is one list of items, not a list of lists.
            get { return false; }
        }

        System.Collections.IList IListSource.GetList()
        {
            // The binding list is built on first request and then cached, so every binder shares
            // one list kept in step with this collection.
            return _bindingList ?? (_bindingList = this.ToBindingList());
        }
    }
}

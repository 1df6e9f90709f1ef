/*
 * A BaseCollection whose items are sorted with a supplied comparison once at construction and
 * again whenever Sort is called.
 */
using System;
using System.Collections.Generic;

public class BaseCollectionSorted<T> : BaseCollection<T> where T : BaseModel
{
    protected Comparison<T> _SortFunction;

    public BaseCollectionSorted(SimpleJson.JsonArray itemArray, Func<IDictionary<string, object>, T> constructor, Comparison<T> sortFunction)
        : base( itemArray, constructor )
    {
        _SortFunction = sortFunction;

        // Runs after the base constructor has filled _Items.
        Sort();
    }

    public virtual void Sort()
    {
        // With no items or no comparison the order is left as it is; Array.Sort is not stable, so
        // equal items may swap places.
        if(_Items != null && _SortFunction != null)
        {
            Array.Sort( _Items, _SortFunction );
        }
    }
}

/*
 * Pairs a list with a settable selected item, once for untyped IList and once generic over T.
 */
using System.Collections.Generic;


namespace HandsfreeSms
{
    public interface ISelectableList : System.Collections.IList
    {
        object SelectedItem { get; set; }
    }
    public interface ISelectableList<T>: IList<T>
    {
        T SelectedItem { get; set; }
    }
}

/*
 * Assigns the DataContext only when the current value is not a T that the comparer finds equal to
 * the new one, and returns whether it assigned. A null or differently typed current value always
 * leads to assignment.
 */
using System;
using System.Collections.Generic;

namespace WelneLio.UI.Controls
{
    public static class ContentControlExtensions
    {
        public static bool TrySetDatacontext<T>(this ContentControl control, T dataContext, IEqualityComparer<T> equalityComparer)
        {
            if (control.DataContext is T items)
            {
                if (equalityComparer.Equals(items, dataContext))
                    return false;
            }
            control.DataContext = dataContext;
            return true;
        }
    }
}

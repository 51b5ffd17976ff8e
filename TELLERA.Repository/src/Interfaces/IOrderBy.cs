/*
 * Two members that return the items as an IList<T>, named for ascending and descending order.
 */
using System.Collections.Generic;

namespace TELLERA.Repository.Interfaces
{
    public interface IOrderBy<T> 
    {
        IList<T> OrderByAsc();
        IList<T> OrderByDesc();
    }
}

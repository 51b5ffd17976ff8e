/*
 * Collects MapList entries keyed by a property chosen through a lambda. AddDbMap reads the member
 * name from the expression body, stores it in the entry's ColumnName, appends the entry to liste
 * and returns this so that calls can chain.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace TELLERA.Repository.DbMapping
{
    public class DbMapping<T>
    {
        public IList<MapList> liste = new List<MapList>();

        public DbMapping<T> AddDbMap<TProperty>(Expression<Func<T, TProperty>> propertyname, MapList mp)
        {
            mp.ColumnName = GetPropertyInfo(propertyname).Name;
            liste.Add(mp);
            return this;
        }

        private PropertyInfo GetPropertyInfo<TProperty>(Expression<Func<T, TProperty>> propertyLambda)
        {
            // Only a member-access body works: x => x.Name gives Name, and x => x.Name.Length
            // gives Length. A method-call body yields null here, and a field yields a null
            // PropertyInfo, so AddDbMap then throws on Name.
            var exp = propertyLambda.Body as MemberExpression;

            return exp.Member as PropertyInfo;
        }
    }
}

/*
 * Property attribute carrying five settable values (DisplayName, Type, DisplayMember, ValueMember
 * and DataSource) with no logic of its own.
 */
using System;

namespace TELLERA.Repository.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnProperty : Attribute
    {
        public string DisplayName { get; set;}
        public PropertyType Type { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public string DataSource { get; set; }
    }
}

/*
 * Internal, sealed property attribute, at most one per property and not inherited, that stores a
 * default value already converted to the given type; both are read-only after construction.
 */
using System;

namespace TELLERA.Repository.Attributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    sealed class DefaultValueAttribute : Attribute
    {
        private readonly object defaultValue;
        private readonly Type valueType;

        public DefaultValueAttribute(object defaultValue, Type valueType)
        {
            this.valueType = valueType;
            // Conversion happens when the attribute is instantiated: ("5", typeof(int)) stores the
            // int 5, while an unconvertible value throws at that point.
            this.defaultValue = Convert.ChangeType(defaultValue, valueType, null);
        }

        public Type ValueType
        {
            get { return valueType; }
        }

        public object DefaultValue
        {
            get { return defaultValue; }
        }
    }
}

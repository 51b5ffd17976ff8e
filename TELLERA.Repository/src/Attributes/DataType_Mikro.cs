/*
 * Two property attributes with one settable Type each: DataType_Mikro_V12 holds a System.Type,
 * DataType_Mikro_V14 a string.
 */
using System;

namespace TELLERA.Repository.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataType_Mikro_V12  : Attribute
    {
        public Type Type { get; set; }      
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DataType_Mikro_V14  : Attribute
    {
        public string Type { get; set; }      
    }
}

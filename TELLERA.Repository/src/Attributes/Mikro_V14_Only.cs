/*
 * Marks a property; it carries no data, so only its presence matters.
 */
using System;

namespace TELLERA.Repository.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class Mikro_V14_Only : Attribute
    {
    }
}

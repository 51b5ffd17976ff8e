/*
 * Memberless property marker; only its presence on a property can be tested.
 */
using System;

namespace TELLERA.Repository.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class Select_Only : Attribute
    {
    }
}

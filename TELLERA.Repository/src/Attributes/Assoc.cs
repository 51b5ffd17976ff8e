/*
 * Property attribute holding a single Lazy flag, set through the constructor and writable
 * afterwards.
 */
using System;

namespace TELLERA.Repository.Attributes
{
    [AttributeUsage(System.AttributeTargets.Property)]
    public class Assoc : Attribute
    {
        public bool Lazy { get; set; }

        public Assoc(bool lazy)
        {
            Lazy = lazy;
        }
    }
}

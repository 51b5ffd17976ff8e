/*
 * Property attribute holding a caption string; ToString returns that caption, so the attribute
 * prints as its text.
 */
using System;

namespace TELLERA.Repository.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayNameAttribute  : Attribute 
    {
        public string Caption { get; set; }

        public DisplayNameAttribute(string caption)
        {
            Caption = caption;
        }

        public override string ToString()
        {
            return Caption;
        }
    }
}

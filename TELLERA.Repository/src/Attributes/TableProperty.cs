/*
 * Class-level attribute with six settable values: the Name, PageName and IdentityName strings and
 * the MikroTable, MikroColumnControl and IsDbCreate flags; it has no logic.
 */
using System;

namespace TELLERA.Repository.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableProperty : Attribute
    {
        public string Name { get; set; }
        public bool MikroTable { get; set; }
        public bool MikroColumnControl { get; set; }
        public bool IsDbCreate { get; set; }
        public string PageName { get; set; }
        public string IdentityName { get; set; }
    }
}

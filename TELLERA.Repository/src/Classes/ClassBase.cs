/*
 * Stores property values in a Hashtable keyed by name for subclasses, which read them through
 * GetValue and learn of changes through the overridable ValueSetted.
 */
using System.Collections;

namespace TELLERA.Repository.Classes
{
    public class ClassBase
    {
        readonly Hashtable props = new Hashtable();

        protected void SetValue(string propName, object value)
        {
            if (!props.ContainsKey(propName)) props.Add(propName, value);
            // A first set adds the key with this same value, so the comparison finds them equal
            // and ValueSetted is not called.
            if (props[propName] != value)
            {
                props[propName] = value;
                ValueSetted();
            }
        }
        protected T GetValue<T>(string propName)
        {
            return props.ContainsKey(propName) ? (T)props[propName] : default(T);
        }
        protected virtual void ValueSetted()
        {
        }
    }
}

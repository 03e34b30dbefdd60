/*
 * Holds a pin's name and order plus a set of optional attribute objects, with at most one entry
 * per exact runtime type. Lookups match by assignability and return the first stored match in
 * insertion order. SetOptionalAttribute replaces an entry only when the runtime types are equal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public sealed class PropertyMetadata
    {
        #region properties
        private string name;
        private int order;

        public string Name => name;
        public int Order => order;

        private List<object> optionalAttributes = new List<object>();
        #endregion

        #region construction
        public PropertyMetadata(string name, int order = 0)
        {
            // Null, empty and whitespace-only names are rejected; order is not range-checked.
            if(string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Must be a non empty string", "name");
            this.name = name;
            this.order = order;
        }
        #endregion

        public bool HasOptionalAttribute(Type attributeType)
        {
            for (int i = 0; i < optionalAttributes.Count; i++)
            {
                // Matches a stored object of that type or of one derived from it or implementing it.
                if (attributeType.IsInstanceOfType(optionalAttributes[i])) return true;
            }
            return false;
        }

        public bool HasOptionalAttribute<TAttribute>()
        {
            return HasOptionalAttribute(typeof(TAttribute));
        }

        public object GetOptionalAttribute(Type attributeType)
        {
            for (int i = 0; i < optionalAttributes.Count; i++)
            {
                if (attributeType.IsInstanceOfType(optionalAttributes[i])) return optionalAttributes[i];
            }
            return null;
        }

        public TAttribute GetOptionalAttribute<TAttribute>()
        {
            // Casting a null result throws when TAttribute is a non-nullable value type, so call
            // HasOptionalAttribute first for those types.
            return (TAttribute)GetOptionalAttribute(typeof(TAttribute));
        }

        public void SetOptionalAttribute(object attribute)
        {
            for (int i = 0; i < optionalAttributes.Count; i++)
            {
                // The comparison uses the exact type, so storing a subclass instance adds a second
                // entry next to its base-class instance. A later lookup by the base type still
                // returns whichever of the two was stored first.
                if (optionalAttributes[i].GetType() == attribute.GetType())
                {
                    optionalAttributes[i] = attribute;
                    return;
                }
            }
            optionalAttributes.Add(attribute);
        }

        public void SetOptionalAttributes(object[] attributes)
        {
            for (int i = 0; i < attributes.Length; i++)
            {
                SetOptionalAttribute(attributes[i]);
            }
        }
    }
}

/*
 * Holds a node parameter's value directly and raises ValueChanged only when an assignment actually
 * changes it. String persistence is delegated to the supplied converter when it supports T;
 * otherwise it is a no-op that reads as an empty string.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Runtime.Serialization;

namespace SeldaVik.Runtime.Graph
{
	[ComVisible(false)]
	public class NodeParameter<T> : INodeParameter<T>
	{
        readonly PropertyMetadata propertyMetadata;
        readonly Action<string> deserialize;
        readonly Func<string> serialize;
        T value;

        #region IParameter members

        public PropertyMetadata Metadata
        {
            get { return this.propertyMetadata; }
        }

        public Type ParameterType
        {
            get { return typeof(T); }
        }

        public string Name
        {
            get { return this.propertyMetadata.Name; }
        }

        #endregion

        public object RawValue
        {
            get { return this.value; }
        }

        #region IPersist components

        public string Persist
        {
            get
            {
                return this.serialize();
            }
        }

        public void SetValueAsString(string value)
        {
            this.deserialize(value);
        }

        #endregion

        #region INodeParameter<T> Members

        public T Value
        {
            get { return this.value; }
            set {
                // Null assignments are ignored, so a reference-type value cannot be cleared
                // through Value; for non-nullable value types this check never triggers.
                if (value == null) return;
                // Change is decided by the new value's Equals: assigning "A" over "A" raises no
                // event, which keeps SetTitle's first call silent.
                bool changed = !value.Equals(this.value);
                this.value = value;
                if (changed && ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler ValueChanged;

        public bool HideInInspector { get; set; }

        public bool MarkedAsConnected
        {
            get { return false; }
        }

        public string Category { get; set; }

        public bool NonExposable { get; set; }
        #endregion

        public NodeParameter(PropertyMetadata propertyMetadata, T defaultValue, StringParameterConverter stringConverter)
        {
            this.propertyMetadata = propertyMetadata;

            // The default value is stored without raising ValueChanged.
            this.value = defaultValue;

            if (stringConverter.CanSerialize(typeof(T)))
            {
                // Both delegates are built once here and bound to this instance; SetValueAsString
                // and Persist only invoke them.
                deserialize = stringConverter.GetDeserializer<T>(this);
                serialize = stringConverter.GetSerializer<T>(this);
            }
            else
            {
                deserialize = s => { };
                serialize = () => "";
            }
        }
	}
}

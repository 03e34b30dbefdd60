/*
 * Describes one animatable target on a graph node: a parameter, a data sink pin, or an unknown
 * target that carries only a data type. Instances come from the static factories. GetUpdateAction
 * turns the description into a typed setter delegate, so a timeline value of type T can be written
 * to that parameter or pin.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Node Property represent either a pin, a parameter, or an unknown external setter.
    /// It can have a setter, a type, and have specific behaviors linked to it.
    /// </summary>
    [ComVisible(false)]
    public class NodeProperty
    {
        public readonly Type DataType;
        public readonly PropertyType Type;
        public readonly INode Node;
        public readonly INodeParameter Parameter;
        public readonly IDataSinkPinInstance Pin;

        public readonly string PropertyName;

        /// <summary>
        /// The constructor is private, so every instance comes from a factory, which keeps Type
        /// consistent with which of Pin and Parameter is set.
        /// </summary>
        private NodeProperty(INode node, PropertyType type, string name, IDataSinkPinInstance pin, INodeParameter parameter, Type dataType)
        {
            DataType = dataType;
            Node = node;
            Type = type;
            PropertyName = name;
            Pin = pin;
            Parameter = parameter;
        }

        /// <summary>
        /// Unknown properties have no node, pin or parameter and have an empty name, so
        /// GetUpdateAction gives no setter for them.
        /// </summary>
        public static NodeProperty Unknown(Type dataType) { return new NodeProperty(null, PropertyType.Unknown, "", null, null, dataType); }

        #region factories
        public static NodeProperty AsParameter(INode node, INodeParameter parameter)
        {
            return new NodeProperty(node, PropertyType.Parameter, parameter.Name, null, parameter, parameter.ParameterType);
        }

        public static NodeProperty AsPin(INode node, IDataSinkPinInstance pin)
        {
            return new NodeProperty(node, PropertyType.Pin, pin.Name, pin, null,
                pin.DataType);
        }

        #endregion

        /// <summary>
        /// gets an action that will set the type represented by this property.
        /// </summary>
        public Action<T> GetUpdateAction<T>(out Action disposeAction)
        {
            // T must match the parameter's or pin's data type, because the interface casts throw
            // InvalidCastException otherwise.
            if (Type == PropertyType.Parameter)
            {
                var parameter = ((INodeParameter<T>)Parameter);
                disposeAction = () => { };
                return v =>
                {
                    parameter.Value = v;
                };
            }

            if (Type == PropertyType.Pin)
            {
                var pin = ((IDataSink<T>)Pin);
                disposeAction = () => { };
                return pin.GetSinkDataPinUserSetter();
            }

            // The dispose action is a no-op in every branch but is always assigned, so the out
            // parameter is set; callers get a null setter for Unknown properties.
            disposeAction = () => { };
            return null;
        }


        #region nested types
        public enum PropertyType
        {
            Parameter,
            Pin,
            Unknown
        }
        #endregion
    }
}

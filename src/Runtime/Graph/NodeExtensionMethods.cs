/*
 * Graph queries on nodes and pins: lookups by name and raw instance, dependency walks, and typed
 * access to data pins. The upward walk follows only data links from sink pins toward their
 * sources, and the downward walk follows only data links from source pins toward their sinks. Each
 * walk collects into a list that includes the start node and also serves as its visited set. The
 * non-dependent set is the parent patch's nodes minus the node and everything upstream of it. The
 * getter and setter helpers cast a pin's RawInstance to the data interfaces.
 */
using SeldaVik.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public static class NodeExtensionMethods
    {
        /// <summary>
        /// Linear search that returns the first pin with this exact name, or null.
        /// </summary>
        public static IPin FindPin(this INode node, string name)
        {
            for(int i = 0; i < node.Pins.Count; i++)
            {
				var pin = node.Pins[i];
                if(pin.Name == name)
                {
                    return pin;
                }
            }
            return null;
        }

		/// <summary>
        /// Returns the pin whose underlying sink or source pin instance is <paramref name="rawInstance"/>.
		/// </summary>
        public static IPin FindPinByRawInstance(this INode node, object rawInstance)
        {
			for(int i = 0; i < node.Pins.Count; i++)
            {
				var pin = node.Pins[i];
				// Both operands are typed object, so this is a reference comparison, not Equals.
				if (pin.RawInstance == rawInstance)
                {
					return pin;
                }
            }
            return null;
        }

		/// <summary>
        /// Determines whether <paramref name="otherNode"/> is missing from the non dependent nodes of <paramref name="node"/>.
		/// </summary>
		public static bool IsDependent(this INode node, INode otherNode)
		{
            // The non-dependent list excludes the node itself and all its upstream data ancestors.
            // With A's source feeding B's sink, B.IsDependent(A) and B.IsDependent(B) are true,
            // while A.IsDependent(B) is false.
            return !node.GetNonDependentNodes().Contains(otherNode);
		}

		public static List<INode> GetNonDependentNodes(this INode node)
        {
            var patch = node.ParentPatch;
            // Copies every node of the parent patch, then strips out the node and its ancestors;
            // ParentPatch must not be null.
            var result = new List<INode>(patch.Nodes.Count());
            foreach (var n in patch.Nodes)
            {
                result.Add(n);
            }
            NodeExtensionMethods.RemoveParent(result, node);
			return result;
		}

		public static bool IsUpward(this INode node, INode otherNode)
		{
            // Tests whether otherNode lies downstream of node, the node itself included. With A
            // feeding B, A.IsUpward(B) is true and B.IsUpward(A) is false.
            return GetDownwardsNodes(node).Contains(otherNode);
		}

		public static bool IsDownward(this INode node, INode otherNode)
		{
            // Tests whether otherNode lies upstream of node, the node itself included. With A
            // feeding B, B.IsDownward(A) is true.
            return GetUpwardsNodes(node).Contains(otherNode);
		}

		public static List<INode> GetUpwardsNodes(this INode node)
        {
            var result = new List<INode>(node.ParentPatch.Nodes.Count());
            ProcessUp(result, node);
            return result;
        }

		public static List<INode> GetDownwardsNodes(this INode node)
		{
            var result = new List<INode>(node.ParentPatch.Nodes.Count());
            ProcessDown(result, node);
            return result;
		}

        /// <summary>
        /// Nodes in the parent patch that are neither upstream nor downstream of node; the node
        /// itself is excluded because both walks contain it.
        /// </summary>
        public static List<INode> GetUnrelatedNodes(this INode node)
        {
            var parents = node.GetUpwardsNodes();
            var children = node.GetDownwardsNodes();
            var result = new List<INode>();
            foreach (var n in node.ParentPatch.Nodes)
            {
                if (!parents.Contains(n) && !children.Contains(n))
                {
                    result.Add(n);
                }
            }
            return result;
        }

		private static void ProcessUp(List<INode> result, INode node)
        {
            // The result list doubles as the visited set, so a cycle ends the recursion. Contains
            // is linear, which makes a walk quadratic in the number of nodes.
            if (!result.Contains(node))
            {
                result.Add(node);
	            foreach (var pin in node.Pins)
	            {
	                // Only data sink pins count as inputs here, so links on event pins do
	                // not make a node upstream.
	                if (pin.Direction == PinDirection.Sink && pin.PinType == PinType.Data)
	                {
	                    foreach (var p in pin.ConnectedPins)
	                    {
	                        ProcessUp(result, p.ParentNode);
	                    }
	                }
	            }
            }
        }

        private static void ProcessDown(List<INode> result, INode node)
        {
            if (!result.Contains(node))
            {
                result.Add(node);
                foreach (var pin in node.Pins)
                {
                    // Mirror of ProcessUp: only data source pins are followed, so event links do
                    // not make a node downstream.
                    if (pin.Direction == PinDirection.Source && pin.PinType == PinType.Data)
                    {
                        foreach (var p in pin.ConnectedPins)
                        {
                            ProcessDown(result, p.ParentNode);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Tracks visited nodes, so cycles through normal sink pins end and shared ancestors are
		/// walked only once.
		/// </summary>
		private static void RemoveParent(List<INode> result, INode node)
        {
            RemoveParent(result, node, new HashSet<INode>());
        }

		private static void RemoveParent(List<INode> result, INode node, HashSet<INode> visited)
        {
            // HashSet.Add returns false for a node seen before, which stops the recursion there.
            if (!visited.Add(node))
            {
                return;
            }
            result.Remove(node);
			foreach(var pin in node.Pins)
            {
                if (pin.Direction == PinDirection.Sink && pin.PinType == PinType.Data)
                {
                    foreach(var p in pin.ConnectedPins)
                    {
                        RemoveParent(result, p.ParentNode, visited);
                    }
                }
            }
		}

        /// <summary>
        /// Calls pinAction for each data pin that passes the predicate and whose DataType is
        /// exactly TPinDataType; subclasses and interfaces do not match. If a raw instance is both
        /// a sink and a source, the source's type wins because it is checked second.
        /// </summary>
        public static void TraverseDataPins<TPinDataType>(this INode node, Func<IPin, bool> processPredicate, Action<IPin> pinAction)
        {
            foreach (var pin in node.Pins)
            {
                if (pin.PinType == PinType.Data && processPredicate(pin))
                {
                    var dataType = (Type)null;
                    if (pin.RawInstance is IDataSinkPinInstance)
                    {
                        dataType = ((IDataSinkPinInstance)(object)pin.RawInstance).DataType;
                    }
                    if (pin.RawInstance is IDataSourcePinInstance)
                    {
                        dataType = ((IDataSourcePinInstance)(object)pin.RawInstance).DataType;
                    }

                    if (dataType != null)
                    {
                        if (dataType == typeof(TPinDataType))
                        {
                            pinAction(pin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The returned delegate reads Value on every call rather than capturing it once. A source
        /// is preferred over a sink, and the method returns null when the pin is neither for
        /// TPinType.
        /// </summary>
        public static Func<TPinType> GetDataPinGetter<TPinType>(this IPin pin)
        {
            var dataSource = (object)pin.RawInstance as IDataSource<TPinType>;
            Func<TPinType> value = null;
            
            if(dataSource != null)
            {
                value = () => { return dataSource.Value; };
            }
            else
            {
                var dataSink = (object)pin.RawInstance as IDataSink<TPinType>;
                if(dataSink != null)
                {
                    value = () => { return dataSink.Value; };
                }
            }
            return value;
        }

		public static Action<TPinType> GetSinkDataPinUserSetter<TPinType>(this IPin pin)
		{
			// A direct cast, so a pin that is not an IDataSink<TPinType> throws
			// InvalidCastException.
			return GetSinkDataPinUserSetter<TPinType>((IDataSink<TPinType>)(object)pin.RawInstance);
		}

		public static IPatchInstance AsPatch(this INode node)
		{
			// A direct cast that throws for a node that is not a patch, so call IsPatch first.
			return (IPatchInstance)node.NodeInstance;
		}

#region Utilities

		public static bool IsPatch(this INode node)
		{
            return node.NodeInstance is IPatchInstance;
		}

		/// <summary>
		/// Returns a setter for the UserEditableSource created inside the pins <see cref="IDataSink{T}"/> Implementation.
		/// </summary>
		public static Action<TPinType> GetSinkDataPinUserSetter<TPinType>(this IDataSink<TPinType> dataSink)
		{
			// Reads the public instance property UserEditableSource by reflection, once. If the
			// property is absent, GetProperty yields null and this line throws. The returned
			// setter assigns Value on that same source on every call.
			var prop = (IDataSource<TPinType>)dataSink.GetType().GetProperty("UserEditableSource", BindingFlags.Public | BindingFlags.Instance).GetValue(dataSink);
			return v => prop.Value = v;
		}
#endregion
    }
}

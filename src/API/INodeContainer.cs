/*
 * Declares the host a node instance lives in. It exposes a list of named, typed parameters that
 * can be created, attached from reflected members, removed, and observed through add and remove
 * events. It also exposes a title, a Guid and the context. The generic variant adds a pin factory
 * and the hosted instance.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SeldaVik.API
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface INodeContainer
    {
        IFlareContext Context { get; } 
        
        event EventHandler<INodeParameter> ParameterAdded;
        event EventHandler<INodeParameter> ParameterRemoved;

        /// <summary>
        /// Begin and end calls bracket a batch of parameter changes.
        /// </summary>
        void BeginBulkUpdate();
        void EndBulkUpdate();

        INodeParameter<string> Title { get; }
        void SetTitle(string title);
        event EventHandler Renamed;

        void RemoveParameter(string name);

        IReadOnlyList<INodeParameter> Parameters { get; }

        INodeParameter<T> CreateParameter<T>(string name, T defaultvalue);
        void AttachProperty<TProperty>(object instance, MemberInfo pi, string name);

        void MarkAsDefault(INodeParameter p);

        void MarkPlusMinus(INodeParameter<int> parameter);

        void IncrementPMParam();
        void DecrementPMParam();

        Guid UniqueId { get; }
        string TitleAsString { get; }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public interface INodeContainer<TPinFactory> : INodeContainer
        where TPinFactory : IPinFactory
    {
        TPinFactory PinFactory { get; }
        INodeInstance Instance { get; }
    }
}

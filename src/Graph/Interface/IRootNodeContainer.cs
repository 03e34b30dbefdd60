/*
 * Root container that combines data and event pin factories with flow-control pins and pin
 * deletion.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface {
    public interface IRootNodeContainer
        : INodeContainer<IRootPatchPinFactory>, IDataPinFactory, IEventPinFactory {
        /// <summary>
        /// The new modifier hides the inherited PinFactory and gives callers the narrower
        /// IRootPatchPinFactory type.
        /// </summary>
        new IRootPatchPinFactory PinFactory { get; }
        /// <summary>
        /// When no order is passed, it defaults to 100 * 1000 = 100000.
        /// </summary>
        void AppendFlowControl( string name, bool defaultValue, int order = 100 * 1000 );
        void DeletePin( IPinInstance pin );
    }
}

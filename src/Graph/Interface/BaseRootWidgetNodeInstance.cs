/*
 * Hosts a UI element of type T as a graph root node and lets behaviour nodes plug into it.
 * AssignContainer stores the container, opens a "Behaviour" data sink, wires attach and detach to
 * that sink's connection events, then calls the Initialized hook, where subclasses assign control.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;
using SharpDX;
using SharpDX.Mathematics.Interop;
using System.Runtime.InteropServices;

namespace SeldaVik.Graph.Interface
{
    [Content("ContentElement", ContentAttributeType.CustomWidget)]
    [ComVisible(false)]
    public abstract class BaseRootWidgetNodeInstance<T> : IRootNodeInstance where T :IUIElement
	{
        protected T control;
        private IDataCollector<IBehaviour<T>> behaviours;
        public abstract void Evaluate();
        
        protected IRootNodeContainer Container { get; private set; }
		public IUIElement ContentElement => control;
        protected virtual void Initialized()
        {

        }
        public void AssignContainer(IRootNodeContainer container)
        {
            Container = container;
            behaviours = Container.CreateDataSinkCollector<IBehaviour<T>>("Behaviour");
            behaviours.SourceAttached += Behaviours_OnConnect;
            behaviours.SourceDetaching += Behaviours_OnDisconnect;
            // Runs after the handlers are wired, so subclasses can already use Container here;
            // control must be set in this call so that behaviours connected later receive a
            // non-null element.
            Initialized();
        }

        private void Behaviours_OnDisconnect(object sender, GenericEventArgs<object> args)
        {
            behaviours.GetItemFromSource(args.Data).Detach(control);
        }

        private void Behaviours_OnConnect(object sender, GenericEventArgs<object> args)
        {
            behaviours.GetItemFromSource(args.Data).Attach(control);
        }
    }
}

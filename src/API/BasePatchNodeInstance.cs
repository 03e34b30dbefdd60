/*
 * Wraps a patch of type T as a root node instance. The host first calls AssignContainer, which
 * stores the container and runs the derived class's Initialized hook. Initialize then builds the
 * patch, gives it the container and its context, and asks the subclass to create its control.
 * Evaluate runs the patch's own evaluation between the BeforeEvaluate and AfterEvaluate hooks.
 */
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.API
{
    public abstract class BasePatchNodeInstance<T> : IRootNodeInstance, IPatchInstance where T : AbstractPatch, new()
    {

        #region Internal Fields

        protected T patch;

        #endregion

        #region Public Properties

        public bool IsSelected { get; set; }

        public IPatch Patch
        {
            // This is null until Initialize has created the patch.
            get { return patch; }
        }

        #endregion

        #region Protected properties

        protected IRootNodeContainer Container { get; private set; }


        #endregion

        #region Public Events

        public event NodeEventDelegate NodeSelected;

        #endregion

        #region Public Methods

        protected virtual void EventPinConnected(IEventPinInstance pin)
        {
        }

        protected virtual void EventPinDisconnected(IEventPinInstance pin)
        {
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            Container = container;
            Initialized();
        }

        public void Initialize()
        {
            // Container must already be set by AssignContainer. If it is not, reading
            // Container.Context on the next line throws.
            patch = new T {ParentContainer = Container};

            patch.Initialize(Container.Context);
            CreateControl();
        }

        protected virtual void BeforeEvaluate()
        {
        }

        protected virtual void AfterEvaluate()
        {
        }

        public virtual void Evaluate()
        {
            BeforeEvaluate();

            patch.Evaluate();

            AfterEvaluate();
        }

        #endregion

        #region Protected Methods

        protected void OnNodeSelected(Node node)
        {
            // The event is raised only when at least one handler is subscribed.
            if (NodeSelected != null)
                NodeSelected(node);
        }

        protected abstract void Initialized();

        protected abstract void CreateControl();

        #endregion
    }
}

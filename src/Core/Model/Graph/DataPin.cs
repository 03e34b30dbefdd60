/*
 * Wraps a data pin instance as a graph pin. Direction comes from the instance. Connection checks,
 * connects and disconnects are all forwarded to the instances of the two pins. A DataPin only
 * links to another DataPin.
 */
using SeldaVik.Runtime.Graph;
using PropertyMetadata = SeldaVik.Runtime.Graph.PropertyMetadata;

namespace SeldaVik.Core.Model.Graph
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DataPin : Pin
    {
        public bool IsMultiSink { get; private set; }
        public IDataPinInstance Instance { get { return instance; } }

        public override PinDirection Direction
        {
            get
            {
                return Instance.Direction;
            }
        }

        public override PinType PinType
        {
            get
            {
                return PinType.Data;
            }
        }

        private readonly IDataPinInstance instance;

        public DataPin(INode parent, int x, int y, IDataPinInstance instance, bool h, PropertyMetadata metadata) : base(parent, x, y, h)
        {
            this.instance = instance;
            
            RawInstance = instance;

            // Set once at construction: true exactly when the instance implements ISinkCollector.
            IsMultiSink = this.Instance is ISinkCollector;

            Metadata = metadata;
        }

        /// <summary>
        /// Any pin that is not a DataPin is refused without asking the instance. Otherwise the
        /// instance decides, given whether an existing connection would be replaced.
        /// </summary>
        public override bool AllowConnect(IPin otherpin, bool replace)
        {
            if (otherpin is DataPin)
            {
                return Instance.CanConnect(((DataPin)otherpin).Instance, replace);
            }
            else
            {
                return false;
            }
        }

        protected override void OnConnect(IPin otherpin)
        {
            // The cast assumes the other pin is a DataPin, which AllowConnect requires.
            var other = (DataPin)otherpin;

            Instance.Connect(other.Instance);
        }

        /// <summary>
        /// The instance-level connection is removed here, before disconnection finishes.
        /// OnDisconnected then has nothing left to do.
        /// </summary>
        protected override void OnDisconnecting(IPin otherpin)
        {
            var other = (DataPin)otherpin;

            Instance.Disconnect(other.Instance);
        }

        protected override void OnDisconnected(IPin otherpin)
        {
        }
    }
}

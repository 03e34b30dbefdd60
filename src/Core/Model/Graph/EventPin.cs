/*
 * Wraps an event pin instance as a graph pin. Direction and connection decisions come from the
 * instance, and connects and disconnects go to the instances of the two pins. The Collector flag
 * is fixed at construction and is read by Link.IsCollector.
 */
using SeldaVik.Runtime.Graph;


namespace SeldaVik.Core.Model.Graph
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EventPin : Pin
    {
        public IEventPinInstance Instance { get; protected set; }
        public bool Collector { get; private set; }
        public override PinDirection Direction
        {
            get { return Instance.Direction; }
        }

        public override PinType PinType
        {
            get
            {
                return PinType.Event;
            }
        }

        public EventPin(INode parent, int x, int y, IEventPinInstance instance, bool collector, bool h)
            : base(parent, x, y, h)
        {
            Instance = instance;
            RawInstance = instance;

            Collector = collector;
        }

        public override bool AllowConnect(IPin otherpin, bool replace)
        {
            // A hidden pin refuses every connection, even to a compatible EventPin.
            if (!this.IsVisible)
            {
                return false;
            }
            else if (otherpin is EventPin)
            {
                return Instance.CanConnect(((EventPin)otherpin).Instance, replace);
            }
            else
            {
                return false;
            }
        }

        protected override void OnConnect(IPin otherpin)
        {
            // The cast assumes the other pin is an EventPin, which AllowConnect requires.
            var other = (EventPin)otherpin;

            Instance.Connect(other.Instance);
        }

        protected override void OnDisconnecting(IPin otherpin)
        {
            var other = (EventPin)otherpin;

            Instance.Disconnect(other.Instance);
        }

        protected override void OnDisconnected(IPin otherpin)
        {
            
        }
    }
}

/*
 * A connection between two pins, stored as source and sink whatever order the pins were given in.
 * It holds drawing options such as style, colour, width, dash and arrow, and an optional type
 * converter obtained from the sink. Delete undoes the two-way pin connection that
 * AbstractPatch.AddLink made.
 */
using System;
using SeldaVik.Runtime.Graph;
using Color4 = SharpDX.Color4;

namespace SeldaVik.Core.Model.Graph
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Link : ILink
    {
        private IPin source;
        private IPin sink;
        public bool PreferDashed;
        public bool DrawArrow;
        public float? CustomWidth;
        public ITypeConverter Converter { get; private set; }
        public bool IsReadOnly { get; set; }
        public Color4? Color;
        private LinkStyle linkStyle;
        public event EventHandler LinkStyleChanged;
        public LinkStyle LinkStyle
        {
            get { return linkStyle; }
            set
            {
                // LinkStyleChanged fires only when the value actually changes; setting the same
                // style again raises nothing.
                if (linkStyle != value)
                {
                    linkStyle = value;
                    if (LinkStyleChanged != null)
                        LinkStyleChanged(this, EventArgs.Empty);
                }
            }
        }

        public IPin Source { get { return source; } }

        public IPin Sink { get { return sink; } }
        

        public Link(IPin pin1, IPin pin2)
        {
            // Example: pin1 is a Sink and pin2 a Source, so source becomes pin2 and sink becomes
            // pin1.
            source = (pin1.Direction == PinDirection.Source) ? pin1 : pin2;
            sink = (pin1.Direction == PinDirection.Sink) ? pin1 : pin2;
            linkStyle = LinkStyle.Bezier;
            // Converter stays null unless the sink's instance implements ITypeConvertible, in
            // which case the sink supplies a converter for the source's instance.
            if (sink.RawInstance is SeldaVik.Runtime.ITypeConvertible)
            {
                Converter = ((SeldaVik.Runtime.ITypeConvertible)sink.RawInstance).GetConverter(source.RawInstance);
            }
        }

        /// <summary>
        /// True when either end is a collector event pin.
        /// </summary>
        public bool IsCollector()
        {
            return (IsCollector(source) || IsCollector(sink));
        }

        /// <summary>
        /// Data pins are never collectors. Any other pin is cast to EventPin, so a pin that is
        /// neither data nor EventPin would throw.
        /// </summary>
        public bool IsCollector(IPin p)
        {
            if (p.PinType == PinType.Data)
                return false;

            var e = (EventPin)p;
            return e.Collector;
        }

        /// <summary>
        /// Disconnects both directions, mirroring the two Connect calls in AddLink.
        /// </summary>
        public void Delete()
        {
            source.Disconnect(sink);
            sink.Disconnect(source);
        }
    }
}

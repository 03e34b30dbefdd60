/*
 * Keeps an ordered list of pins of type T that grows by calling a creation delegate and shrinks by
 * deleting pins through the pin factory. Resize is the only method that changes the list; GetPin
 * and Pins only read it.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public class PinGroup<T>
    {
        private readonly IPinFactory pinFactory;
        private readonly Func<int,T> createPinFunc;
        private List<T> pins;

        public IReadOnlyList<T> Pins => pins;

        public T GetPin(int index)
        {
            // The index is passed through Utilities.InfiniteModIndexer together with the current
            // count before the list lookup.
            return pins[Utilities.InfiniteModIndexer(index, pins.Count)];      
        }

        public PinGroup(IPinFactory pinFactory, Func<int,T> createPinFunc)
        {
            if (pinFactory == null) throw new ArgumentNullException("pinfactory");
            if (createPinFunc == null) throw new ArgumentNullException("createPinFunc");
            this.pinFactory = pinFactory;
            this.createPinFunc = createPinFunc;

            pins = new List<T>();
        }

        public void Resize(int newValue)
        {
            //Cannot be smaller than zero
            if (newValue < 0) throw new ArgumentOutOfRangeException("newValue", "Muse be greater or equal than zero");
          

            if (newValue == pins.Count)
            {
                return;
            }
            else
            {
                if (newValue > pins.Count)
                {
                    //We need to create new pins, we create 1 based new pins
                    for (int i = pins.Count; i < newValue; i++)
                    {
                        // Pins are numbered from 1, so growing from 2 to 5 calls createPinFunc
                        // with 3, 4 and 5.
                        int idx = i + 1;
                        T newPin = createPinFunc(idx);
                        pins.Add(newPin);
                    }
                    return;
                }
                else
                {
                    // Pins are removed from the end, so the surviving pins keep their positions.
                    // Each removed pin must be an IPinInstance or the cast throws, and it is
                    // deleted from the factory before it leaves the list.
                    while (newValue != pins.Count)
                    {
                        IPinInstance pin = (IPinInstance)pins[pins.Count - 1];
                        pinFactory.DeletePin(pin);
                        pins.RemoveAt(pins.Count - 1);
                    }
                    return;
                }
            }
        }
    }
}

/*
 * One state of a FiniteStateMachine, tracking whether it is current and how long it has been
 * current. Activate and Deactivate both reset ActiveTime to zero and raise events, and the machine
 * listens to Activated to update its current state. Step adds elapsed time only while the state is
 * current.
 */
using System;

namespace SeldaVik.Core.StateMachine
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class State
    {
        public State()
        {
            name = "";
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // Null names are rejected; the constructor starts from an empty name.
                if (value == null)
                {
                    throw new ArgumentNullException("name");
                }
                this.name = value;
            }
        }

        public event EventHandler<StateEventArgs> Activated;

        public event EventHandler<StateEventArgs> Deactivated;

        public bool IsCurrent { get; private set; }

        public float ActiveTime { get; private set; }

        public float MinimumHoldTime { get; set; }

        /// <summary>
        /// Slot for caller data; nothing here reads it.
        /// </summary>
        public object Tag { get; set; }

        public void Step(float dt)
        {
            if (IsCurrent)
            {
                ActiveTime += dt;
            }
        }

        public void Activate()
        {
            IsCurrent = true;
            // Reset on each activation so hold times and idle conditions count from the moment the
            // state became current.
            this.ActiveTime = 0;
            if (Activated != null)
            {
                // Raised after IsCurrent is set, so handlers already see the state as current.
                Activated(this, new StateEventArgs(this));
            }
        }

        public void Deactivate()
        {
            IsCurrent = false;
            ActiveTime = 0;
            if (Deactivated != null)
            {
                Deactivated(this, new StateEventArgs(this));
            }
        }
        

        private string name;
    }
}

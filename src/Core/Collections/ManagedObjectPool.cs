/*
 * Reuses objects of one type from a stack. The constructor pre-builds defaultPoolSize instances,
 * and Acquire pops one or builds a new one when the stack is empty. Recycle pushes an object back
 * for a later Acquire.
 */
namespace SeldaVik.Core.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class ManagedObjectPool<TType>
    {
        private readonly Func<TType> objectConstructor;
        private readonly Action<TType> initializeAction;
        private Stack<TType> available = new Stack<TType>();

        public ManagedObjectPool(Func<TType> objectConstructor, Action<TType> initializeAction, int defaultPoolSize)
        {
            this.objectConstructor = objectConstructor;
            // A null initializer becomes a no-op so Acquire can call it without checks.
            this.initializeAction = initializeAction ?? (t => { });

            for (int i = 0; i < defaultPoolSize; i++)
            {
                this.available.Push(this.objectConstructor());
            }
        }

        public TType Acquire()
        {
            if (this.available.Count > 0)
            {
                var acquiredObject = this.available.Pop();
                // Initialization runs on every acquire, for reused and newly built objects alike,
                // and not on Recycle.
                this.initializeAction(acquiredObject);
                return acquiredObject;
            }

            var newObject = this.objectConstructor();
            this.initializeAction(newObject);
            return newObject;
        }

        public static ManagedObjectPool<TNew> CreateNew<TNew>(Action<TNew> initializeAction, int defaultPoolSize)
            where TNew : new()
        {
            Func<TNew> constructor = Activator.CreateInstance<TNew>;
            return new ManagedObjectPool<TNew>(constructor, initializeAction, defaultPoolSize);
        }

        public void Recycle(TType obj)
        {
            this.available.Push(obj);
        }

        public void Reset()
        {
            // Only drops the idle objects; ones already handed out are unaffected and may still be
            // recycled.
            this.available.Clear();
        }
    }
}

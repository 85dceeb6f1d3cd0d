/*
 * Keeps a process-wide stack of cleanup callbacks and runs them when the current AppDomain unloads
 * or the process exits. A static constructor builds the single instance, and that instance's
 * constructor subscribes SingletonDomainUnload to both events. AddHandler pushes callbacks under a
 * shared static lock, and the unload handler walks the stack under the same lock, so callbacks run
 * newest first. The file also declares an exception type for OpenMP used with several AppDomains,
 * which nothing in this file throws.
 */
namespace CrtImplementationDetails
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Threading;

    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Static lock shared by AddHandler and SingletonDomainUnload, so a push cannot interleave
        /// with the unload walk.
        /// </summary>
        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // Assigned before the singleton is built, so the lock exists before any AddHandler
            // call can use it.
            @lock = new object();
            ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            // The same handler is attached to both events, so if both fire, the stacked callbacks
            // run once per event.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [PrePrepareMethod, SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // The lockTaken flag lets the finally block release the monitor only if Enter
                // actually acquired it, even when an exception interrupts Enter.
                Monitor.Enter(@lock, ref lockTaken);
                IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    // A Stack enumerates from the most recently pushed item down, so later
                    // registrations are cleaned up before earlier ones. Each callback receives the
                    // sender and arguments of the event that fired.
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler) enumerator.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    // The non-generic enumerator is disposed only if it implements IDisposable.
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the callback ahead of time so that it can run inside the constrained
                // unload path.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }

    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        public OpenMPWithMultipleAppdomainsException()
        {
        }

        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

using System;
using System.Threading;
using Can;
using log4net;

namespace CanAccess
{
    /// <summary>
    /// A connection to the CAN bus that can be used to wait for a choosen number of CAN frames
    /// </summary>
    public class CanWait : IDisposable
    {
        private CheckDelegate received;
        private CheckDelegate error;      
        private CanComm.ICanInterface canInterface;

        /// <summary>
        /// Possible wait termination reasond
        /// </summary>
        public enum Terminated
        {
            /// <summary>
            /// Waiting timed out
            /// </summary>
            Timeout = 0,

            /// <summary>
            /// Waited frame was received
            /// </summary>
            Received = 1,

            /// <summary>
            /// Waited for frame was received, but with error code
            /// </summary>
            Error = 2
        }

        /// <summary>
        /// This method is called for every arriving CAN frame
        /// </summary>
        /// <param name="package">Incoming CAN frame</param>
        public delegate bool CheckDelegate(ICanIncoming package);

        /// <summary>
        /// This delegate is used for raising the Received and the Error event.
        /// </summary>
        /// <param name="package">Incoming CAN frame</param>
        public delegate void ReceivedDelegate(ICanIncoming package);

        /// <summary>
        /// This delegate is raised when waiting timed out
        /// </summary>
        public delegate void TimeoutDelegate();

        private delegate void WaitForTimeoutDelegate();

        /// <summary>
        /// This event is raised when one or more packages from a Watch was received
        /// </summary>
        public event ReceivedDelegate Received;

        /// <summary>
        /// This event is raised when one or more packages from a Watch was received but with error code
        /// </summary>
        public event ReceivedDelegate Error;
        
        /// <summary>
        /// This event is raised when waiting timed out
        /// </summary>
        public event TimeoutDelegate TimedOut;

        /// <summary>
        /// Timeout for waiting for termination in milli seconds. -1 is no timeout.
        /// </summary>
        public int Timeout 
        { 
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
                // Every assignment starts another timer on a thread-pool thread, so timing begins
                // only once Timeout is set, and setting it twice runs two timers.
                new WaitForTimeoutDelegate(WaitForTimeout).BeginInvoke(null, this);
            }
        }
        
        /// <summary>
        /// Terminate waiting when a package was received
        /// </summary>
        public bool TerminateOnReceive = true;

        /// <summary>
        /// Terminate waiting when a package was received with error code
        /// </summary>
        public bool TerminateOnError = true;

        /// <summary>
        /// Resetting timeout when a package was received
        /// </summary>
        public bool ResetTimeoutOnReceive = true;
         
        private int timeout = -1;
        private AutoResetEvent terminateEvent = new AutoResetEvent(false);
        /// <summary>
        /// Timeout is the enum's zero value, so TerminateReason reads Timeout until some
        /// termination sets it.
        /// </summary>
        private Terminated terminated = Terminated.Timeout;
        private bool attached = false;
        private AutoResetEvent timeoutEvent = new AutoResetEvent(false);
        private bool disposed = false;

        /// <summary>
        /// A non blocking connection to the CAN bus.
        /// </summary>
        /// <param name="received">The method to be called for every incoming CAN frame</param>
        public CanWait(CanComm.ICanInterface canInterface, CheckDelegate received)
        {
            this.canInterface = canInterface;
            this.received = received;
            // Frames are checked from construction on, so events added after this line can miss
            // frames that arrive earlier.
            Attach();
        }

        /// <summary>
        /// A non blocking connection to the CAN bus.
        /// </summary>
        /// <param name="received">The method to be called for every incoming CAN frame with expected identifier</param>
        /// <param name="error">The method to be called for every incoming CAN frame with error code</param>
        public CanWait(CanComm.ICanInterface canInterface, CheckDelegate received, CheckDelegate error)
        {
            this.canInterface = canInterface;
            this.received = received;
            this.error = error;           
            Attach();
        }

        ~CanWait()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns the terminate reason
        /// </summary>
        public Terminated TerminateReason
        {
            get
            {
                return terminated;
            }
        }

        /// <summary>
        /// Terminates waiting
        /// </summary>
        public void Terminate(Terminated terminated)
        {
            // Detaching first stops further frames from reaching the handler; the reason is stored
            // before the event is set so the woken waiter reads it.
            Detach();
            this.terminated = terminated;
            terminateEvent.Set();
        }

        /// <summary>
        /// Blocks until termination
        /// </summary>
        public Terminated WaitForTermination()
        {
            ILog log4net = LogManager.GetLogger("canopen_bus_scan");
            log4net.Info("Waiting for terminateEvent");
            // With an auto-reset event one Terminate releases a single call, and a later call
            // blocks until another Terminate. With Timeout at -1 only Terminate, from a frame or a
            // caller, ends the wait.
            terminateEvent.WaitOne();
            log4net.Info("terminateEvent set");
            return terminated;
        }

        private void Attach()
        {
            canInterface.PackageReceivedUnfiltered += new Can.Delegates.CanIncoming(canInterface_PackageReceivedUnfiltered);
            attached = true;
        }

        private void Detach()
        {
            // Repeated Terminate or Dispose calls unsubscribe only once.
            if(!attached) return;
            ILog log4net = LogManager.GetLogger("canopen_bus_scan");
            log4net.Info("Detaching");
            // A new delegate over the same target and method compares equal, so this removes the
            // subscription added in Attach.
            canInterface.PackageReceivedUnfiltered -= new Can.Delegates.CanIncoming(canInterface_PackageReceivedUnfiltered);
            log4net.Info("Detached");
            attached = false;
        }

        private void WaitForTimeout()
        {
            // A value of -1 starts no timer. Each ResetTimeout signal restarts a full Timeout
            // interval; only an interval with no signal ends the wait as Timeout and then raises
            // TimedOut.
            if(Timeout == -1) return;
            while(timeoutEvent.WaitOne(Timeout, false));
            if(!attached) return;
            Terminate(Terminated.Timeout);
            RaiseTimedOut();
        }

        private void ResetTimeout()
        {
            timeoutEvent.Set();
        }

        private void canInterface_PackageReceivedUnfiltered(ICanIncoming[] incoming)
        {
            foreach(var i in incoming)
            {
                if(received != null && received(i))
                {
                    RaiseReceived(i);
                    // When termination is off but timeout resetting is on, the frame restarts the
                    // timer and skips the error check. With both flags off it still goes to the
                    // error check, so one frame can raise both Received and Error.
                    if(TerminateOnReceive) 
                    {
                        Terminate(Terminated.Received);
                        // Leaves the rest of this batch unchecked once the wait has ended.
                        break;
                    }
                    else if(ResetTimeoutOnReceive) 
                    {
                        ResetTimeout();
                        continue;
                    }
                }

                if (error != null && error(i))
                {
                    RaiseError(i);
                    if (TerminateOnError)
                    {
                        Terminate(Terminated.Error);
                        break;
                    }
                }
            }
        }

        private void RaiseTimedOut()
        {
            if(TimedOut != null) TimedOut();
        }

        private void RaiseReceived(ICanIncoming package)
        {
            if(Received != null) Received(package);
        }

        private void RaiseError(ICanIncoming package)
        {
            if (Error != null) Error(package);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if(disposed) return;
            Detach();
            timeoutEvent.Close();
            disposed = true;
        }

        #endregion
    }
}

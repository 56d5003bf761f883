/*
 * Runs an action while holding a monitor lock on an object the caller supplies. If the lock is not
 * won within the wait time, it throws TsTimedOutException instead.
 */
using System;
using System.Threading ;

namespace MitaRel.Common.Helpers
{
    public class TsTimedOutException : Exception
    {
        public TsTimedOutException()
        {
        }

        public TsTimedOutException(string msg) : base(msg)
        {
        }
    }
    public static class TsLockHelpers
    {
        /// <summary>
        /// Wait used whenever the caller passes a null timeout. It is a mutable static field, so
        /// changing it affects every later caller.
        /// </summary>
        public static int DEFAULT_LOCK_WAIT_TIME_MILLISECONDS = 2000 ;

        public static void AcquireLock_DoAction(object locker, string lockDescription, int? millisecondsTimeout, Action action)
        {
            if (locker == null)
            {
                throw new ArgumentNullException("locker");
            }

            // lifted from http://msdn.microsoft.com/en-us/library/de0542zz(v=vs.100).aspx
            bool        lockTaken   = false;
            try
            {
                int     timeout     = millisecondsTimeout ?? DEFAULT_LOCK_WAIT_TIME_MILLISECONDS;
                // The ref flag is set only once the lock is held, so the finally block exits the
                // monitor exactly when it was entered. That includes the case where the action
                // throws, and the action's exception still propagates.
                Monitor.TryEnter(locker, timeout, ref lockTaken);
                if (!lockTaken)
                {
                    // For example, the description "cache" with the default wait gives "Failed to
                    // acquire cache lock in 2000 milliseconds".
                    throw new TsTimedOutException(string.Format("Failed to acquire {0}lock in {1} milliseconds", (lockDescription ?? "") + " ", timeout));
                }

                action();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(locker);
            }
        }

        public static void AcquireLock_DoAction(object locker, int? millisecondsTimeout, Action action)
        {
            AcquireLock_DoAction(locker, null, millisecondsTimeout, action);
        }

    }
}

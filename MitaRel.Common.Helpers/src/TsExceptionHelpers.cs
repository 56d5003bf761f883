/*
 * Static helpers that walk an exception's InnerException chain to flatten its messages, find the
 * deepest one or look for an exception type, plus an unreachable-code exception factory.
 */
using System;
using System.Text;

namespace MitaRel.Common.Helpers
{
    public static class TsExceptionHelpers
    {
        /// <summary>
        /// Joins the outer message and each inner one with "-&gt;". For example, A wrapping B
        /// wrapping C gives "A-&gt;B-&gt;C", and null input gives an empty string.
        /// </summary>
        public static string GetExceptionMessages(Exception exception)
        {
            if (exception == null)
            {
                return "" ;
            }

            StringBuilder sb                = new StringBuilder(exception.Message ?? "");
            Exception     e                 = exception.InnerException ;
            while (e != null)
            {
                sb.Append("->" + e.Message ?? "");

                e                           = e.InnerException ;
            }

            return sb.ToString();
        }

        public static string GetMostInnerExceptionMessage(Exception exception)
        {
            // loop has a counter to prevent never ending recursion in certain circumstances
            string retVal       = "" ;
            // The post-decrement test first fails when counter is already -1, so at most 1002
            // exceptions are visited. The last one seen supplies the message, even if the chain
            // goes deeper.
            int     counter     = 1000 ;
            while (exception != null)
            {
                retVal          = exception.Message ?? "";
                exception       = exception.InnerException ;

                // now check counter
                if (counter-- < 0)
                {
                    break;
                }
            }
            return retVal ;
        }

        public static Exception CreateException_UnreachableCodePoint(string context)
        {
            return new Exception(string.Format("This point in code should not have been reached at this moment: {0}.", context));
        }

        /// <summary>
        /// Tests the given exception itself as well as its inner ones, and "is T" also matches
        /// subclasses, so asking for ArgumentException finds a wrapped ArgumentNullException.
        /// </summary>
        public static bool ContainsInnerExceptionOf<T>(Exception exception) where T : Exception
        {
            int counter = 1000;
            while (exception != null)
            {
                if (exception is T)
                {
                    return true;
                }

                exception               = exception.InnerException;

                if (counter-- < 0)
                {
                    break;
                }
            }
            return false;
        }
    }
}

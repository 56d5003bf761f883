/*
 * Contract for a diagnostics provider. It logs messages tagged with a severity, optionally under a
 * category, and answers ShouldLog for each severity. It handles exceptions either as given or
 * after wrapping them in a new message, and each of these can name a policy.
 */
using System.Diagnostics ;


namespace MitaRel.Common.Helpers
{
    public interface           ITsDiagnostics
    {
        void                    Log                             (TraceEventType sevirity, string message) ;

        void                    Log                             (TraceEventType sevirity, string message, string logCategory) ;

        bool                    ShouldLog                       (TraceEventType sevirity) ;

        void                    HandleException                 (object sender, System.Exception e);

        void                    HandleException                 (object sender, System.Exception e, string exceptionPolicy);

        void                    WrapAndHandleException          (object sender, string newExceptionMessage, System.Exception innerException);

        void                    WrapAndHandleException          (object sender, string newExceptionMessage, System.Exception innerException, string exceptionPolicy);

    }
}

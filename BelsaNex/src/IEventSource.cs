/*
 * Defines severity levels, the callback signature and the event contract through which components
 * report log messages.
 */
using System;

namespace BelsaNex
{
    public enum EventSeverityLevel
    {
        Info,        
        Warning,
        Error        
    };
    
    public delegate void dlgEventMessage(EventSeverityLevel level, string msg, Object sender);
    
    public interface IEventSource
    {        
        event dlgEventMessage OnEvent;
    }    
    
    
}

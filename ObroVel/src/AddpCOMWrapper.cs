using System.Runtime.InteropServices;

namespace ObroVel
{
	// Coclass interface of AddpCOMWrapperClass: creating it creates the COM server's object
	[ComImport]
	[Guid("23EF020B-E764-44E1-8ACE-2339D9CC0370")]
	[CoClass(typeof(AddpCOMWrapperClass))]
	public interface AddpCOMWrapper : IAddpCOMWrapper, IAddpEvents_Event
	{
	}

	// Event interface for IAddpEvents, advised through IAddpEvents_EventProvider
	[ComVisible(false)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public interface IAddpEvents_Event
	{
		event IAddpEvents_OnErrorEventHandler OnError;
	}
}

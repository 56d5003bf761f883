/*
 * Exposes a COM component to .NET code: its callable methods through a dual interface and coclass,
 * and its OnError notification through a dispatch source interface. The event provider finds the
 * IAddpEvents connection point the first time a handler is added. For each added handler it
 * advises a new sink helper and keeps the cookie that Advise returns. It unadvises and releases on
 * remove or Dispose. Each sink helper receives the COM OnError callback and forwards the string to
 * the handler stored with it. Add, remove and Dispose share the provider's connection point and
 * sink list under one lock.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ObroVel
{
	#pragma warning disable 108

	// Helper class containing Sink helper functions used by IAddpEvents

	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class IAddpEvents_SinkHelper: IAddpEvents
	{
		/// <summary>
		/// Handler this sink forwards to; the provider's add accessor fills it after advising.
		/// While it is null, callbacks reach the sink but go nowhere.
		/// </summary>
		public IAddpEvents_OnErrorEventHandler m_OnErrorDelegate;
		/// <summary>
		/// Cookie from IConnectionPoint.Advise; Unadvise needs this exact value to detach this sink
		/// and no other.
		/// </summary>
		public int m_dwCookie;
		
		/// <summary>
		/// Internal, so only this assembly creates sinks; both fields stay empty until the
		/// provider's add accessor sets them.
		/// </summary>
		internal IAddpEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnErrorDelegate = null;
		}

		/// <summary>
		/// Called by COM through IAddpEvents with the BStr already marshalled to a string, which is
		/// passed to the stored handler.
		/// </summary>
		public void OnError([In, MarshalAs(UnmanagedType.BStr)] string error)
		{
			if (m_OnErrorDelegate != null)
			{
				m_OnErrorDelegate(error);
				return;
			}
		}
	}

	// EventProvider class implements advising Events for  IAddpEvents

	internal sealed class IAddpEvents_EventProvider: IAddpEvents_Event, IDisposable
	{
		// This Object is needed to implement the interface
		System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

		// This is the sink array list, this is needed to hold multiple sinks
		System.Collections.ArrayList m_aEventSinkHelpers;

		// constructor takes an object, reason is no guarantee what
		// interface the object will support so do a query interface
		public IAddpEvents_EventProvider (object obj)
		{
			// This cast throws InvalidCastException when the object is not a connection point
			// container, so the failure shows up at construction and not at the first
			// subscription.
			m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer) obj;
		}

		/// <summary>
		/// Runs under the same lock as add and remove and unadvises every remaining sink by its
		/// cookie. Setting both fields to null makes a later remove return early and a later add
		/// call Init again. With no handler ever added the connection point is null and nothing is
		/// released.
		/// </summary>
		public void Dispose ()
		{
			lock(this)
			{
				// Unadvise the sinks still advised and release the connection point
				if (m_ConnectionPoint != null)
				{
					foreach (IAddpEvents_SinkHelper aSink in m_aEventSinkHelpers)
						m_ConnectionPoint.Unadvise(aSink.m_dwCookie);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
					m_aEventSinkHelpers = null;
				}
			}
			// Outside the lock; it only tells the runtime not to run a finalizer for this object.
			GC.SuppressFinalize(this);
		}

		// This part initializes the Connection point container
		System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
		/// <summary>
		/// Called from add whenever no connection point is held: on first use, after the last
		/// handler is removed, or after Dispose. If FindConnectionPoint returns a failure HRESULT,
		/// interop throws and the add stops before any sink is created.
		/// </summary>
		private void Init ()
		{
			// Query the Connection Point Container for the IAddpEvents Connection Point
			System.Runtime.InteropServices.ComTypes.IConnectionPoint pConnectionPoint = null;
			// Same value as the Guid attribute on IAddpEvents, so the connection point found is
			// the one that calls IAddpEvents.OnError.
			Guid IID_IAddpEvents = new Guid(0x000E4452, 0x1890, 0x41C4, 0xBE, 0x05, 0x3B, 0x8A, 0xC4, 0xFD, 0x1C, 0xD1);
			m_ConnectionPointContainer.FindConnectionPoint(ref IID_IAddpEvents, out pConnectionPoint);
			m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint) pConnectionPoint;
			// A fresh list goes with each newly found connection point, so cookies from a released
			// one are never unadvised against a new one.
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		// This part defines OnError Event
		public event IAddpEvents_OnErrorEventHandler OnError
		{
			// Define a Add method that allows a client to advise an event sink
			add
			{
				// One lock on this provider serialises add, remove and Dispose, so Init, Advise
				// and list changes never interleave.
				lock(this)
				{
					// Initialize Event Provider, this function does nothing if
					// the event provider has already been initialized
					if (m_ConnectionPoint == null) Init();		

					// Create a Sink Helper object for this Client
					IAddpEvents_SinkHelper aSink = new IAddpEvents_SinkHelper();
					int aCookie = 0;
					// COM keeps the sink and returns a cookie for this subscription. If Advise
					// throws, the sink never reaches the list, so remove and Dispose never see it.
					m_ConnectionPoint.Advise(aSink, out aCookie);
					aSink.m_dwCookie = aCookie;
					aSink.m_OnErrorDelegate = value;

					// Store these sink for future use
					m_aEventSinkHelpers.Add(aSink);
				}
			}

			// Define a Remove method that allows a client to unadvise an event sink
			remove
			{
				lock(this)
				{
					// A null list means no connection point is held (never added, last handler
					// removed, or disposed), so there is nothing to unadvise.
					if (m_aEventSinkHelpers == null) return;

					// The count is read once; the loop breaks right after RemoveAt, so the
					// shrunken list is never indexed with it.
					int aNum = m_aEventSinkHelpers.Count;
					for (int i = 0; i < aNum; i ++)
					{
						// Iterate through List Array to find a match
						IAddpEvents_SinkHelper aSink = (IAddpEvents_SinkHelper) (m_aEventSinkHelpers[(i)]);
						// Delegate Equals compares target and method, and only the first match is
						// removed. Adding the same handler twice makes two sinks, and it takes two
						// removes to unadvise both.
						if ((aSink.m_OnErrorDelegate != null) && (aSink.m_OnErrorDelegate.Equals(value)))
						{
							// Take it out of the list and Unadvise it
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(aSink.m_dwCookie);
							// aNum is the count before removal, so 1 means the list is now empty.
							// The connection point is then released and both fields are cleared,
							// so the next add runs Init again.
							if (aNum == 1)
							{
								// Release COM object if we are the last sink for this CP
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Dual interface identified by this Guid; each method is called through its DispId, and BStr
	/// returns arrive as .NET strings.
	/// </summary>
	[Guid("23EF020B-E764-44E1-8ACE-2339D9CC0370")]
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	public interface IAddpCOMWrapper
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000001)]
		int Initialize();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000002)]
		int Release();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000003)]
		int SearchDevices();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000004)]
		string GetProductName([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000005)]
		string GetName([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000006)]
		string GetIpAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000007)]
		string GetMacAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000008)]
		string GetLastError();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000009)]
		string GetSubnetMask([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x0000000a)]
		string GetDnsAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x0000000b)]
		string GetGatewayAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x0000000c)]
		int GetAdvisory([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x0000000d)]
		string GetInterfaceAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x0000000e)]
		int GetDhcpMode([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x0000000f)]
		uint GetVersion([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000010)]
		int GetVendorId([In] int index);

		/// <summary>
		/// Takes the three addresses as unsigned 32-bit values and the password as a BStr; the int
		/// result comes straight from the COM method.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000012)]
		int ChangeIpConfig([In] int deviceIndex, [In] uint ipAddress, [In] uint gatewayAddress, [In] uint subnetMask, [In, MarshalAs(UnmanagedType.BStr)] string password);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000013)]
		string GetLastAddpErrorMessage();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000015)]
		int RebotDevice([In] int deviceIndex, [In, MarshalAs(UnmanagedType.BStr)] string password);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000016)]
		int AutomaticallyChangeIPConfig([In] int deviceIndex, [In, MarshalAs(UnmanagedType.BStr)] string password);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000017)]
		string GetTechNodeName([In] int deviceIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000018)]
		string GetTechNodeVersion([In] int deviceIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000019)]
		int GetQueryNode([In] int deviceIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x0000001a)]
		int GetIsRunningHttps([In] int deviceIndex);
	}

	/// <summary>
	/// Source interface for events; its Guid matches the one Init looks up, and callbacks arrive
	/// through dispatch.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[Guid("000e4452-1890-41c4-be05-3b8ac4fd1cd1")]
	public interface IAddpEvents
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnError([In, MarshalAs(UnmanagedType.BStr)] string error);
	}
	
	// Define IAddpEvents Event delegate types
	[ComVisible(false)]
	public delegate void IAddpEvents_OnErrorEventHandler([In, MarshalAs(UnmanagedType.BStr)] string error);

	// Coclass implementing IAddpCOMWrapper with IAddpEvents as source interface
	[ComImport]
	[Guid("EEA4C578-B9C0-497B-9031-8CAF728A9000")]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComSourceInterfaces("ObroVel.IAddpEvents\0\0")]
	public class AddpCOMWrapperClass:       IAddpCOMWrapper, AddpCOMWrapper, IAddpEvents_Event
	{
		/// <summary>
		/// ComImport coclass: constructing it creates the COM object by this class's Guid, and each
		/// extern method calls the COM method with the same DispId. ComSourceInterfaces names
		/// IAddpEvents as the interface whose callbacks feed OnError.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000001)]
		public virtual extern int Initialize();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000002)]
		public virtual extern int Release();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000003)]
		public virtual extern int SearchDevices();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000004)]
		public virtual extern string GetProductName([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000005)]
		public virtual extern string GetName([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000006)]
		public virtual extern string GetIpAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000007)]
		public virtual extern string GetMacAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000008)]
		public virtual extern string GetLastError();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000009)]
		public virtual extern string GetSubnetMask([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x0000000a)]
		public virtual extern string GetDnsAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x0000000b)]
		public virtual extern string GetGatewayAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x0000000c)]
		public virtual extern int GetAdvisory([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x0000000d)]
		public virtual extern string GetInterfaceAddress([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x0000000e)]
		public virtual extern int GetDhcpMode([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x0000000f)]
		public virtual extern uint GetVersion([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000010)]
		public virtual extern int GetVendorId([In] int index);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000012)]
		public virtual extern int ChangeIpConfig([In] int deviceIndex, [In] uint ipAddress, [In] uint gatewayAddress, [In] uint subnetMask, [In, MarshalAs(UnmanagedType.BStr)] string password);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000013)]
		public virtual extern string GetLastAddpErrorMessage();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000015)]
		public virtual extern int RebotDevice([In] int deviceIndex, [In, MarshalAs(UnmanagedType.BStr)] string password);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000016)]
		public virtual extern int AutomaticallyChangeIPConfig([In] int deviceIndex, [In, MarshalAs(UnmanagedType.BStr)] string password);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000017)]
		public virtual extern string GetTechNodeName([In] int deviceIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(0x00000018)]
		public virtual extern string GetTechNodeVersion([In] int deviceIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x00000019)]
		public virtual extern int GetQueryNode([In] int deviceIndex);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(0x0000001a)]
		public virtual extern int GetIsRunningHttps([In] int deviceIndex);

		/// <summary>
		/// Extern event; adding and removing handlers is handled by the runtime's COM event support
		/// for the source interface named above.
		/// </summary>
		public virtual extern event IAddpEvents_OnErrorEventHandler OnError;
	}

	#pragma warning restore 108
}

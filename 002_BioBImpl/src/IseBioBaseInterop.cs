/*
 * Wraps the exported functions of the native library named in dllName behind protected methods
 * that a derived class calls. Each wrapper converts its string arguments with
 * Unicode.StringUniToBytes, calls the matching import and turns any return code other than
 * BIOB_SUCCESS into a BioBaseError that carries that code. Methods that get XML back from the
 * library receive a pointer. They read it into a managed string, deserialize it with
 * BioBSerializer and then hand the pointer back through prm_BioB_Free. The nested delegates
 * describe callback signatures, which a derived class instantiates and passes to
 * BBRegisterDeviceCallback. The class has no instance fields, so all device and session state
 * lives on the native side.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using BioBXml;
using VendorDeviceManager;

using System.Security.Permissions;
using System.Xml;

namespace BioBImpl
{
	public class IseBioBaseInterop
	{
		#region Callbacks
		/// <summary>
		/// None of these delegates carries an UnmanagedFunctionPointer attribute, so the platform's
		/// default calling convention is used when one is turned into a function pointer.
		/// </summary>
		protected delegate void BClbkAcquisitionComplete( IntPtr pwDevId, IntPtr pContext, IntPtr pReserved );

		protected delegate void BClbkAcquisitionStart( IntPtr pwDevId, IntPtr pContext, IntPtr pReserved );

		protected delegate void BClbkConnect( IntPtr pwDevId, IntPtr pContext, IntPtr pReserved );

		/// <summary>
		/// pdata is a raw pointer that the handler has to read itself, and dataStatus and
		/// detectedObjects arrive as plain ints.
		/// </summary>
		protected delegate void BClbkDataAvailable( IntPtr pwDevId, IntPtr pContext, int dataStatus, IntPtr pdata, int detectedObjects );

		protected delegate void BClbkDetectObject( IntPtr pwDevId, IntPtr pContext, BioBDeviceDectionAreaState state ) ;

		/// <summary>
		/// This is the only callback whose first argument is not a device id pointer; it receives
		/// the count directly.
		/// </summary>
		protected delegate void BClbkDeviceCount( int deviceCount, IntPtr pContext );

		protected delegate void BClbkDisconnect( IntPtr pwDevId, IntPtr pContext, IntPtr pReserved );

		protected delegate void BClbkInitProgress( IntPtr pwDevId, IntPtr pContext, int scantype, float progressValue );

		protected delegate void BClbkObjectCount( IntPtr pwDevId, IntPtr pContext, BioBObjectCountState objectCountState );

		/// <summary>
		/// The array arrives as a raw pointer plus qualStateCount, so the handler must read each
		/// element with Marshal itself.
		/// </summary>
		protected delegate void BClbkObjectQuality( IntPtr pwDevId, IntPtr pContext, IntPtr pQualStateArray, int qualStateCount );

		protected delegate void BClbkPreview( IntPtr pwDevId, IntPtr pContext, IntPtr pdata );

		protected delegate void BClbkUserInput( IntPtr pwDevId, IntPtr pContext, IntPtr pressedKeys );

		protected delegate void BClbkUserOutput( IntPtr pwDevId, IntPtr pContext, IntPtr pdata );
		#endregion

		/// <summary>
		/// Any non-success code from the native open is thrown as a BioBaseError, and the caller
		/// gets no other signal of failure.
		/// </summary>
		protected void BBOpen()
		{
			int result = prm_BioB_Open();
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		protected void BBClose()
		{
			int result = prm_BioB_Close();
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// bb is replaced with a newly deserialized object, so whatever the caller passed in is
		/// ignored. If the first native call fails, bb keeps the caller's value.
		/// </summary>
		protected void BBGetApiProperties( ref BioBase bb )
		{
			IntPtr ptr = IntPtr.Zero;
			int result = prm_BioB_GetAPIProperties( ref ptr );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
			BioBSerializer bbs = new BioBSerializer();
			// The native string is copied and deserialized before prm_BioB_Free runs, because the
			// pointer is no longer valid to read after that.
			bb = (BioBase)bbs.Deserialize( Unicode.PtrToStringUni( ptr ) );
			result = prm_BioB_Free( ptr );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// The library writes the count straight into the caller's variable through the ref
		/// parameter.
		/// </summary>
		protected void BBGetDeviceCount( ref int pdevices )
		{
			int result = prm_BioB_GetDeviceCount( ref pdevices );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// This follows the same read, deserialize and free sequence as BBGetApiProperties, using
		/// the devices-info export.
		/// </summary>
		protected void BBGetDevicesInfo( ref BioBase bb )
		{
			IntPtr ptr = IntPtr.Zero;
			int result = prm_BioB_GetDevicesInfo( ref ptr );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
			BioBSerializer bbs = new BioBSerializer();
			bb = (BioBase)bbs.Deserialize( Unicode.PtrToStringUni( ptr ) );
			result = prm_BioB_Free( ptr );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// Opening a device that is already open is accepted as success, so repeated calls for the
		/// same id do not throw. reset is marshalled as a 4-byte BOOL.
		/// </summary>
		protected void BBOpenDevice( string pwDevId, bool reset )
		{
			int result = prm_BioB_OpenDevice( Unicode.StringUniToBytes( pwDevId ), reset );
			switch ( result )
			{
				case (int)BioBErrorCodes.BIOB_SUCCESS:
				case (int)BioBErrorCodes.BIOB_DEVICE_ALREADY_OPENED:
					break;
				default:
					throw new BioBaseError( result );
			}
		}
		protected void BBCloseDevice( string pwDevId, bool sendToStandby )
		{
			int result = prm_BioB_CloseDevice( Unicode.StringUniToBytes( pwDevId ), sendToStandby );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// GetFunctionPointerForDelegate does not keep the delegate alive. The caller must hold a
		/// reference to the delegate for as long as the library may invoke it, or the garbage
		/// collector can reclaim it. The callback is registered with a zero context pointer.
		/// </summary>
		protected void BBRegisterDeviceCallback( string pwDevId, BioBEvents evt, Delegate callback )
		{
			IntPtr bClbkPtr = Marshal.GetFunctionPointerForDelegate( callback );
			int result = prm_BioB_RegisterDeviceCallback( Unicode.StringUniToBytes( pwDevId ), IntPtr.Zero, evt, bClbkPtr );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// properties is replaced with an empty collection before any native call, so the caller
		/// gets a fresh object even if the call then throws.
		/// </summary>
		protected void BBGetProperties( string pwDevId, ref DeviceProperties properties )
		{
			properties = new DeviceProperties();
			IntPtr ptr = IntPtr.Zero;
			int result = prm_BioB_GetProperties( Unicode.StringUniToBytes( pwDevId ), ref ptr );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
			BioBSerializer bbs = new BioBSerializer();
			BioBase bb = (BioBase)bbs.Deserialize( Unicode.PtrToStringUni( ptr ) );
			// Each child element becomes one entry, keyed by element name, with the surrounding
			// spaces, tabs and line breaks trimmed. For example, an element Foo whose text is a
			// newline, two spaces, 5 and a newline gives the pair Foo and 5.
			foreach ( XmlElement child in bb.DeviceProperties.Any )
			{
				properties.Add( child.Name, child.InnerText.Trim( new char[] { ' ', '\r', '\n', '\t' } ) );
			}
			result = prm_BioB_Free( ptr );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		protected void BBSetProperties( string pwDevId, string inXml )
		{
			throw new NotSupportedException();
		}
		protected void BBGetProperty( string pwDevId, string pwPropertyName, ref string pptrWval )
		{
			IntPtr ptr = IntPtr.Zero;
			int result = prm_BioB_GetProperty( Unicode.StringUniToBytes( pwDevId ), Unicode.StringUniToBytes( pwPropertyName ), ref ptr );
			// The out value is set before the result is checked, so pptrWval is assigned even when
			// the call then throws. The library's string is freed once it has been copied.
			pptrWval = Unicode.PtrToStringUni( ptr );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
			result = prm_BioB_Free( ptr );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		protected void BBSetProperty( string pwDevId, string pwPropertyName, string ptrWval )
		{
			// The name and the value are both sent as converted byte arrays, so no string
			// marshalling happens here.
			int result = prm_BioB_SetProperty( Unicode.StringUniToBytes( pwDevId ), Unicode.StringUniToBytes( pwPropertyName ), Unicode.StringUniToBytes( ptrWval ) );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		protected void BBCancelAcquisition( string pwDevId )
		{
			int result = prm_BioB_CancelAcquisition( Unicode.StringUniToBytes( pwDevId ) );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// The position and impression enums are passed to the library as their underlying values.
		/// </summary>
		protected void BBBeginAcquisitionProcess( string pwDevId, BioBPositionTypes posType, BioBImpressionTypes impType )
		{
			int result = prm_BioB_BeginAcquisitionProcess( Unicode.StringUniToBytes( pwDevId ), posType, impType );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		protected void BBRequestAcquisitionOverride( string pwDevId )
		{
			int result = prm_BioB_RequestAcquisitionOverride( Unicode.StringUniToBytes( pwDevId ) );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// The window handle is passed through unchanged, and only the modal-type string is
		/// converted.
		/// </summary>
		protected void BBSetVisualizationWindow( string pwDevId, IntPtr window, string pwBioBWindowModalType, BioBOsType os )
		{
			int result = prm_BioB_SetVisualizationWindow( Unicode.StringUniToBytes( pwDevId ), window, Unicode.StringUniToBytes( pwBioBWindowModalType ), os );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// The XML text is converted like any other string argument and is not checked on the
		/// managed side.
		/// </summary>
		protected void BBRenderGraphics( string pwDevId, string inXml )
		{
			int result = prm_BioB_RenderGraphics( Unicode.StringUniToBytes( pwDevId ), Unicode.StringUniToBytes( inXml ) );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// This is meant for pointers the library handed out. The XML-reading methods here already
		/// free their own pointers, so those must not be passed in a second time.
		/// </summary>
		protected void BBFree( IntPtr pString )
		{
			int result = prm_BioB_Free( pString );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		protected void BBIsDeviceAcquiring( string pwDevId, ref bool bLive )
		{
			// Starting from false means the caller's earlier value never shows through if the
			// library leaves the flag unwritten.
			bLive = false;
			int result = prm_BioB_IsDeviceAcquiring( Unicode.StringUniToBytes( pwDevId ), ref bLive );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		protected void BBIsDeviceOpened( string pwDevId, ref bool bOpen )
		{
			// This is reset to false for the same reason as in BBIsDeviceAcquiring.
			bOpen = false;
			int result = prm_BioB_IsDeviceOpened( Unicode.StringUniToBytes( pwDevId ), ref bOpen );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		protected void BBIsDeviceReady( string pwDevId, ref bool bReady )
		{
			bReady = false;
			int result = prm_BioB_IsDeviceReady( Unicode.StringUniToBytes( pwDevId ), ref bReady );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		protected void BBSetOutputData( string pwDevId, BioBSetOutputData data )
		{
			// The struct is passed to the import without ref, so its contents are marshalled as
			// the declaration of BioBSetOutputData dictates.
			int result = prm_BioB_SetOutputData( Unicode.StringUniToBytes( pwDevId ), data );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		/// <summary>
		/// Unlike the other wrappers, this overload does not throw a BioBaseError from the native
		/// call. The error is only written to Trace.
		/// </summary>
		protected void BBSetOutputData( string pwDevId, BioBase bb )
		{
			BioBSerializer bbs = new BioBSerializer();
			string data = bbs.Serialize( bb );
			BioBSetOutputData bbdata = new BioBSetOutputData();
			// The serialized XML is copied into unmanaged memory that this method owns, as
			// single-byte text. It is released only after the native call returns, so the library
			// must not keep the pointer past that call.
			bbdata.Buffer = Marshal.StringToHGlobalAnsi( data );
			// This is the length of the string in characters, which for single-byte text is also
			// its size in bytes.
			bbdata.BufferSize = data.Length;
			// The data is tagged as XML, with no extension struct, no struct name and transaction
			// id 0.
			bbdata.FormatType = BioBOutputDataFormat.BIOB_OUT_XML;
			bbdata.pExtStruct = IntPtr.Zero;
			bbdata.pStructName = IntPtr.Zero;
			bbdata.TransactionID = 0;
			// Catching the BioBaseError lets execution reach FreeHGlobal after a library error, so
			// the buffer is released whether the native call succeeds or fails.
			try
			{
				BBSetOutputData( pwDevId, bbdata );
			}
			catch ( BioBaseError bbe )
			{
				Trace.WriteLine( bbe.Message );
			}
			Marshal.FreeHGlobal( bbdata.Buffer );
		}
		/// <summary>
		/// The adjustment type and value are both sent as converted strings and are not validated
		/// here.
		/// </summary>
		protected void BBAdjustAcquisitionProcess( string pwDevId, string type, string value ) 
		{
			int result = prm_BioB_AdjustAcquisitionProcess( Unicode.StringUniToBytes( pwDevId ), Unicode.StringUniToBytes( type ), Unicode.StringUniToBytes( value ) );
			if ( result != (int)BioBErrorCodes.BIOB_SUCCESS ) throw new BioBaseError( result );
		}
		#region DLL imports
		/// <summary>
		/// The runtime loads this library on the first call to any import. If it cannot be found,
		/// that first call throws DllNotFoundException rather than anything failing when the class
		/// is constructed.
		/// </summary>
		private const String dllName = "bba_iscan";

		/// <summary>
		/// CharSet.Unicode only affects String parameters, and most imports here take byte arrays
		/// instead. SetLastError lets Marshal.GetLastWin32Error report an OS error afterwards,
		/// although the wrappers look only at the returned int.
		/// </summary>
		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_Open" )]
		private static extern int prm_BioB_Open();

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_Close" )]
		private static extern int prm_BioB_Close();

		/// <summary>
		/// The library allocates the returned XML, and it has to be handed back with BioB_Free.
		/// </summary>
		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_GetAPIProperties" )]
		private extern static int prm_BioB_GetAPIProperties( ref IntPtr WcXml );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_GetDeviceCount" )]
		private static extern int prm_BioB_GetDeviceCount( ref int pdevices );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_GetDevicesInfo" )]
		private static extern int prm_BioB_GetDevicesInfo( ref IntPtr WcXml );

		/// <summary>
		/// The byte arrays are marshalled as LPArray, so the native side receives a pointer to the
		/// first already-encoded byte. The library relies on StringUniToBytes for the text's
		/// encoding and terminator.
		/// </summary>
		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_OpenDevice" )]
		private static extern int prm_BioB_OpenDevice( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.Bool )] bool reset );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_CloseDevice" )]
		private static extern int prm_BioB_CloseDevice( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.Bool )] bool sendToStandby );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_RegisterDeviceCallback" )]
		private static extern int prm_BioB_RegisterDeviceCallback( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, IntPtr ptrContext, BioBEvents Event, IntPtr callback );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_GetProperties" )]
		private static extern int prm_BioB_GetProperties( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, ref IntPtr WcXml );

		/// <summary>
		/// This is the only import that takes a managed String, marshalled as a wide-character
		/// pointer, rather than a byte array.
		/// </summary>
		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_SetProperties" )]
		private static extern int prm_BioB_SetProperties( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.LPWStr )] String InXml );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_GetProperty" )]
		private static extern int prm_BioB_GetProperty( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.LPArray )] byte[] pwPropertyName, ref IntPtr pptrWval );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_SetProperty" )]
		private static extern int prm_BioB_SetProperty( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.LPArray )] byte[] pwPropertyName, [MarshalAs( UnmanagedType.LPArray )] byte[] ptrWval );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_CancelAcquisition" )]
		private static extern int prm_BioB_CancelAcquisition( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_BeginAcquisitionProcess" )]
		private static extern int prm_BioB_BeginAcquisitionProcess( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, BioBPositionTypes PosType, BioBImpressionTypes ImpType );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_RequestAcquisitionOverride" )]
		private static extern int prm_BioB_RequestAcquisitionOverride( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_SetVisualizationWindow" )]
		private static extern int prm_BioB_SetVisualizationWindow( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, IntPtr window, [MarshalAs( UnmanagedType.LPArray )] byte[] pwBioBWindowModalType, BioBOsType os );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_RenderGraphics" )]
		private static extern int prm_BioB_RenderGraphics( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.LPArray )] byte[] InXml );

		/// <summary>
		/// This takes any pointer that the imports above return through a ref IntPtr.
		/// </summary>
		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_Free" )]
		private static extern int prm_BioB_Free( IntPtr pString );

		/// <summary>
		/// UnmanagedType.Bool on a ref bool has the library write a 4-byte integer, and any nonzero
		/// value reads back as true.
		/// </summary>
		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_IsDeviceAcquiring" )]
		private static extern int prm_BioB_IsDeviceAcquiring( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.Bool )] ref bool bLive );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_IsDeviceOpened" )]
		private static extern int prm_BioB_IsDeviceOpened( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.Bool )] ref bool bOpen );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_IsDeviceReady" )]
		private static extern int prm_BioB_IsDeviceReady( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.Bool )] ref bool bReady );

		/// <summary>
		/// BioBSetOutputData is passed by value here, and its Buffer field points to memory the
		/// caller allocated.
		/// </summary>
		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_SetOutputData" )]
		private static extern int prm_BioB_SetOutputData( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, BioBSetOutputData Data );

		[DllImport( dllName, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BioB_AdjustAcquisitionProcess" )]
		private static extern int prm_BioB_AdjustAcquisitionProcess( [MarshalAs( UnmanagedType.LPArray )] byte[] pwDevID, [MarshalAs( UnmanagedType.LPArray )] byte[] type, [MarshalAs( UnmanagedType.LPArray )] byte[] value );
		#endregion
	}
}

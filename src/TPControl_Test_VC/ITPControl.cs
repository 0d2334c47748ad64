/*
 * Declares the COM interface of the touch panel control API, which covers device listing, status,
 * settings, EEPROM access, raw commands and event registration. Each method returns an int code
 * that TPSUCCEEDED checks, and any results come back through ref parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace TPControlAPI
{
    /// <summary>
    /// This fixed Guid is the COM identity of the interface, so clients that were built against it
    /// stop matching if it changes.
    /// </summary>
    [Guid("06D29E25-709C-4bc2-8BF8-B50C395B3F36")]
    public interface ITPControl
    {
        /*
        *	TP Control API Functions
        *
        *	Description
        *		Initialization, touch event notify, enable/disable control, etc.
        */

        int GetDeviceList(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)] ref int[] devList,
            ref int devNum);

        int GetDeviceStatus( // (v)
		    int device,
		    ref int statusCode);
        int DeviceReset
            (int device);

        int GetTouchEventStatus( // (v)
            int device,
	        ref bool enable);
        int SetTouchEventStatus( // (v)
            int device,
	        bool enable);

        int GetEEPROMStatus( // (v)
            int device,
            ref bool enable);
        int SetEEPROMStatus( // (v)
            int device,
            bool enable);

        int GetBeepStatus( // (v)
            int device,
            ref bool enable);
        int SetBeepStatus( // (v)
		    int device,
		    bool enable);

        int GetDeviceID( // (v)
		    int device,
		    ref int id);
        int SetDeviceID( // (v)
		    int device,
		    int newId);

        /// <summary>
        /// Pairs with DeregisterTouchEventNotify, which takes only the device.
        /// </summary>
        int RegisterTouchEventNotify(
            int device,
            IntPtr handle);
        int DeregisterTouchEventNotify(// (v)
            int device);

        /// <summary>
        /// The data array crosses as a SafeArray of 16-bit elements, and pointCount travels with it
        /// by ref.
        /// </summary>
        int GetEEPROMData(// (v)
            int device,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I2)] ref UInt16[] data,
            ref int pointCount);

        int SetEEPROMData( // (v)
            int device,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I2)] ref UInt16[] data,
            int pointCount);

        /// <summary>
        /// Request and Result have no MarshalAs attribute, so the default byte array marshalling
        /// applies.
        /// </summary>
        int SendCommand(// (v)
			int device,
			ref Byte[] Request,
			ref Byte[] Result
		);

        /// <summary>
        /// Pairs with UnregisterApiError, which takes only the device.
        /// </summary>
        int RegisterApiError(
            int device,
            IntPtr handle);

        int UnregisterApiError(
            int device);

        int SetRightClickMode(// (v)
            int device);

        int SetComPortNo(// (v)
            int device,
            int portNo);

        /// <summary>
        /// Takes a device ID and a COM port number instead of the device value that the other
        /// methods use.
        /// </summary>
        int SerialDeviceEnable(// (v)
            int deviceID,
            int portNo,
            bool enable);
    }
}

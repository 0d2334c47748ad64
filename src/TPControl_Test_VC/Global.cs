/*
 * Holds the constants and bit-packing helpers shared by the touch panel control API. A device is
 * named by one int that packs its type in bits 4-7 and its ID in bits 0-3, and the helpers split
 * that value and the two message parameters back into fields. Every API call returns an int that
 * is a success when it is zero or more, and each error code is negative.
 */
using System.Runtime.InteropServices;

namespace TPControlAPI 
{
    [ComVisible(false)]
    public static class DeviceType
    {
        public const int TYPE_USB    = 0;
        public const int TYPE_SERIAL = 1;

        /// <summary>
        /// Only 0 (USB) and 1 (serial) pass; any other value, such as 2, is rejected.
        /// </summary>
        internal static bool IsDefined(int value)
        {
            return value == TYPE_USB || value == TYPE_SERIAL;
        }
        internal static int[] GetValues()
        {
            return new int[] { TYPE_USB, TYPE_SERIAL };
        }
    }

    [ComVisible(false)]
    public static class TPControlUtility
    {
        public static int DEVINFO2TYPE(int deviceInfo)
        {
            // For example, CREATEDEVINFO(1, 3) gives 0x13, and then DEVINFO2TYPE(0x13) returns 1
            // and DEVINFO2ID(0x13) returns 3.
            return (((deviceInfo) >> 4) & 0x0F);
        }
        public static int DEVINFO2ID(int deviceInfo)
        {
            return ((deviceInfo) & 0x0F);
        }
        public static int CREATEDEVINFO(int deviceType, int deviceID)
        {
            // Each part is masked to 4 bits, so an ID of 17 is stored as 1 and cannot be told
            // apart from ID 1.
            return (((deviceType) & 0x0F) << 4) | ((deviceID) & 0x0F);
        }
        public static int WP2CALX(int wParam)
        {
            // The upper 16 bits of wParam hold X and the lower 16 hold Y; the mask drops the sign
            // bits that the arithmetic shift copies in.
            return (((wParam) >> 16) & 0xFFFF);
        }
        public static int WP2CALY(int wParam)
        {
            return ((wParam) & 0xFFFF);
        }
        public static int LP2STAT(int lParam)
        {
            // Returns bit 8 of lParam as 0 or 1.
            return (((lParam) >> 8) & 0x01);
        }
        public static int LP2DEVTYPE(int lParam)
        {
            // The low byte of lParam has the same layout as the packed device info, so these give
            // the same results as DEVINFO2TYPE and DEVINFO2ID.
            return (((lParam) >> 4) & 0x0F);
        }
        public static int LP2DEVID(int lParam)
        {
            return ((lParam) & 0x0F);
        }
        public static int LP2RAWX_DEBUG(int lParam)
        {
            // Raw X is 10 bits (0-1023) taken from bits 22-31; raw Y comes from bits 12-21.
            return (((lParam) >> 22) & 0x03FF); // DeviceType = 1
        }
        public static int LP2RAWY_DEBUG(int lParam)
        {
            return (((lParam) >> 12) & 0x3FF); // DeviceType = 1
        }
        public static bool TPSUCCEEDED(int ErrorCode)
        {
            // Zero and any positive value count as success.
            return (ErrorCode >= 0);
        }
    }

    [ComVisible(false)]
    public static class ButtonStatus
    {
        public const int BSTATE_RELEASE = 0;
        public const int BSTATE_PRESS = 1;
    }

    [ComVisible(false)]
    public static class DeviceStatus
    {   
        public const int DSTATE_OK        = 0;
        public const int DSTATE_DISABLE   = 1;
        public const int DSTATE_NAK       = 2;
        public const int DSTATE_NO_SIGNAL = 3;
        public const int DSTATE_NG        = 4;
    }

    [ComVisible(false)]
    public static class ErrorCodes
    {
        //--- Successfull Code ----//
        public const int TPER_SUCCESS                    = 0;
	    //--- Error Code ---//
        public const int TPER_SERVICE_CONNECT_ERROR      = -2147483647;
        public const int TPER_SERVICE_REQUEST_ERROR      = -2147483646;
        public const int TPER_DEVICE_NOTFOUND            = -2147483645;
        public const int TPER_REGISTRY_LOAD_FAILED       = -2147483644;
        public const int TPER_REGISTRY_STORE_FAILED      = -2147483643;
        public const int TPER_PARAMETER_INVALID          = -2147483631;
        public const int TPER_REGISTRY_BUFFER_TOO_SMALL  = -2147483630;
	    public const int TPER_FUNCTION_NOT_SUPPORTED     = -2147483615;
    }
    
    [ComVisible(false)]
    public static class GeneralDefine
    {
        public const int TPTouchEvent = 0x8000 + 0x03E8;
        public const int ApiErrorEvent = 0x8000 + 0x03E9;
        public const int MAX_DeviceNum = 8;

        /// <summary>
        /// Each size is four times its suffix: 4*4=16, 5*4=20, 9*4=36.
        /// </summary>
        public const int EEPROMDataSize_4 = 16;
        public const int EEPROMDataSize_5 = 20;
        public const int EEPROMDataSize_9 = 36;
    }
}

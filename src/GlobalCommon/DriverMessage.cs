/*
 * Message types exchanged with the touch panel service. A DriverRequest names an operation, a
 * target device type, a device number and a unique code. The service answers with a DriverResponse
 * carrying a success flag, a device state and a list of DeviceStatusItem entries. All three
 * classes are marked Serializable.
 */
using System;

namespace GlobalCommon.ProcessConnection {
	/// <summary>サービスへの要求種別</summary>
	public enum DriverRequestMode {
		GET_DEVICE_LIST,
		GET_STATUS,
		RESET,
		GET_TP_EVENT_MODE,
		SET_TP_EVENT_MODE,
		RELOAD_REG,
		CALIBRATION_DEFAULT,
		CHANGE_USB_ID,
		REGISTER_TOUCH_EVENT_NOTIFY,
		DEREGISTER_TOUCH_EVENT_NOTIFY,
		GET_CAL_DATA,
		SET_CAL_DATA,
		SEND_IOCTL_COMMAND,
		REGISTER_API_ERROR_NOTIFY,
		DEREGISTER_API_ERROR_NOTIFY,
		SET_RIGHT_CLICK_MODE_YES
	}

	/// <summary>サービスへの要求</summary>
	[Serializable]
	public class DriverRequest {
		public DriverRequestMode RequestMode;
		public DeviceTypes DeviceType;
		public int DeviceNo;
		public string UniqueCode;
		/// <summary>要求ごとの追加値(object[])</summary>
		public object ExValue;

		public DriverRequest() {
		}

		public DriverRequest( DriverRequestMode mode, DeviceTypes type, int id, string uniqueCode ) {
			RequestMode = mode;
			DeviceType = type;
			DeviceNo = id;
			UniqueCode = uniqueCode;
		}
	}

	/// <summary>サービスからの応答</summary>
	[Serializable]
	public class DriverResponse {
		public bool Result;
		/// <summary>デバイスステータス(DeviceStatus.DSTATE_*)</summary>
		public int DeviceAct;
		/// <summary>
		/// Starts as an empty array rather than null, so callers can enumerate Value on responses
		/// that list no devices.
		/// </summary>
		public DeviceStatusItem[] Value = new DeviceStatusItem[0];
		/// <summary>要求ごとの返却値(object[])</summary>
		public object ExValue;
	}

	/// <summary>デバイス情報</summary>
	[Serializable]
	public class DeviceStatusItem {
		public DeviceTypes DeviceType;
		public int ID;
		public string Port;
		public string UniqueCode;
		/// <summary>EEPROMが搭載されているか</summary>
		public bool EEPROMEnable;
		/// <summary>EEPROM内キャリブレーションを使用しているか</summary>
		public bool FirmwaraCalibrating;
		public bool TPEventEnable;
	}
}

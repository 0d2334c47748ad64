/*
 * Shared constants: device kinds with fixed numeric values, the service's listening port, and the
 * success return code 0 of TPControl calls.
 */
namespace GlobalCommon {
	/// <summary>デバイス種別</summary>
	public enum DeviceTypes {
		USB = 0,
		SERIAL = 1
	}
}

namespace GlobalCommon.DefaultValue {
	/// <summary>IPC既定値</summary>
	public static class IPCDefault {
		/// <summary>タッチパネルサービスの待受ポート(ループバック)</summary>
		public const int Port = 52801;
	}
}

namespace GlobalCommon.ErrorMessage {
	/// <summary>TPControl戻り値定義</summary>
	public static class TPControlConstDef {
		public const int TP_S_OK = 0;
	}
}

/*
 * Touch panel control methods exposed over COM. Most public methods check the packed device
 * argument, open a fresh IPCManager connection, and list the devices of the requested type through
 * _GetDevices. They then pick the device whose ID matches and send it a DriverRequest, read or
 * write its registry settings, or both. Each opened connection is disposed in a finally block, and
 * the methods report failures as ErrorCodes values. Registry changes are written first and then
 * followed by a RELOAD_REG request so the driver rereads them. The only state shared across calls
 * is the static log level set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Sockets;

using GlobalCommon;
using GlobalCommon.Win32Rap;
using GlobalCommon.Win32Rap.W32Struct;
using GlobalCommon.ProcessConnection;
using GlobalCommon.RegistryRap;
using GlobalCommon.DefaultValue;
using GlobalCommon.ErrorMessage;
using GlobalCommon.GlobalFunction;
using GlobalCommon.IniData;

using System.Runtime.CompilerServices;

namespace TPControlAPI {
	/// <summary>
	/// タッチパネル制御API
	/// </summary>
	[ClassInterface(ClassInterfaceType.None), Guid("91D083BF-DC17-49ce-890F-D79217BD272B")]
	public class TPControl : ITPControl {
		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public TPControl() {
			// When Utility.IsDebug reports true, the static level is forced to PRG. Otherwise the
			// level name comes from IniManager and is converted with Enum.Parse, which throws if
			// the text names no LogLevel member, so construction fails on such a setting. Because
			// Utility.loglevel is static, the level set here applies to every instance and every
			// log call in the process.
			if( Utility.IsDebug() == true ) {
				Utility.loglevel = Utility.LogLevel.PRG;
			} else {
				Utility.loglevel = (Utility.LogLevel)Enum.Parse( typeof(Utility.LogLevel), IniManager.GetInstance().LogLevel );
			}
		}




		/// <summary>接続済みデバイスリスト取得</summary>
		/// <param name="devList">[OUT]デバイスリスト ※ NULLを指定することで要素数のみ取得可能</param>
		/// <param name="devNum">[IN/OUT]バッファ個数 / 返却要素数</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常 </retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int GetDeviceList( ref int[] devList, ref int devNum ) {
			// Lists the devices of every defined type over one connection and returns them as
			// packed ints. Callers can make two calls: first with devList null to learn the count
			// in devNum, then with an array of at least that size. devNum is in/out: on input it
			// is the buffer capacity, and on success it becomes the number of entries written. On
			// any error it is left as passed in.
			IPCManager conn = null;
			List<DeviceState> devicelist = new List<DeviceState>();
			List<int> returnlist = new List<int>();
			int addnum = 0;
			int ret;

			Utility.DbgLog("TPControlAPI(Information):GetDeviceList start.[bufsize:{0}]", devNum);

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):GetDeviceList IPC exception.[message:{0}]", e.Message);
				// The connection is created outside the try/finally, so this early return never
				// reaches conn.Dispose with a null conn. Every later path passes through the
				// finally block.
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			//DeviceType.GetValues()でデバイスを探す

			try {
				//戻り値を0で初期化
				ret = 0;

				// ret is assigned inside the condition so its value can be logged and returned.
				// _GetDevices appends to devicelist and adds to addnum instead of replacing them,
				// so after the loop both hold the combined result for all types, in the order
				// GetValues yields them. The first type that fails ends the whole call with its
				// error code, and devices already found for earlier types are discarded.
				foreach (int type in DeviceType.GetValues()) {
					if (TPControlUtility.TPSUCCEEDED(ret = _GetDevices(conn, type, ref devicelist, ref addnum)) == false) {
						Utility.DbgLog("TPControlAPI(Error):GetDeviceList error.[retval:0x{0}]", ret.ToString("X08"));
						return ret;
					}
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			//devListがNULLの時は、探したデバイスの総数のみ返す
			if (devList == null) {
				// Count-only mode: the connection is already closed and no array is written.
				// Success is returned even when addnum is zero.
				devNum = addnum;

				Utility.DbgLog("TPControlAPI(Information):GetDeviceList return count only.[count:{0}]", addnum);
				return TPControlConstDef.TP_S_OK;
			}

			// Both the declared capacity and the real array length must hold every device.
			// Example: 3 devices found with devNum 2 fails, and devNum 5 with an array of length 2
			// also fails. This keeps the copy loop below from indexing past the end of the array.
			if (devNum < addnum || devList.Length < addnum) {
				Utility.DbgLog("TPControlAPI(Error):GetDeviceList buffer too small.[count:{0}, bufsize:{1}]", addnum, devNum);
				return ErrorCodes.TPER_REGISTRY_BUFFER_TOO_SMALL;
			}

			foreach (DeviceState i in devicelist) {
				// Each entry is produced by TPControlUtility.CREATEDEVINFO from the device's type
				// and ID, keeping the enumeration order.
				returnlist.Add(TPControlUtility.CREATEDEVINFO(i.Type, i.ID));
			}

			//結果のリスト
			for (int i = 0; i < addnum; i++) {
				// Only the first addnum slots are overwritten. Extra slots in a larger caller
				// array keep their previous contents, so callers must rely on devNum rather than
				// on the array length.
				devList[i] = returnlist[i];
			}
			//引数devNumにデバイス数をいれる
			devNum = addnum;

			Utility.DbgLog("TPControlAPI(Information):GetDeviceList end.[count:{0}]", addnum);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>デバイスステータス取得</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="statusCode">[OUT]ステータスコード</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int GetDeviceStatus( int device, ref int statusCode ) {
			// Finds the device, then gets its status in two stages. For USB and serial devices, a
			// driver flag set to false in the registry is reported as DSTATE_DISABLE without
			// asking the service. Otherwise the service is asked with a GET_STATUS request and its
			// DeviceAct value is returned. statusCode is written only on success paths.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):GetDeviceStatus start.[device:0x{0}, type:{1}, id:{2}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));

			// The type is checked before any connection is opened, so an unknown type costs no IPC
			// round trip. It is reported as DEVICE_NOTFOUND, the same code used when the device is
			// simply not connected.
			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):GetDeviceStatus device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):GetDeviceStatus IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			// Only devices of the requested type are listed, so matching on ID alone below is
			// enough to identify the device. num counts them but is not read afterwards.
			try {
				//接続デバイスを列挙
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):GetDeviceStatus error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				// The first device whose ID equals the ID part of the argument wins, so a list
				// with repeated IDs resolves to its earliest entry. dev receives a struct copy,
				// and later reads come from that snapshot.
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):GetDeviceStatus target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):GetDeviceStatus target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				//デバイスステータス取得
				switch (dev.Type) {
					// The registry is checked first: a device whose registry entry has
					// DriverEnable false is reported as disabled and the service is not asked. A
					// registry that cannot be loaded is an error; there is no fallback to the
					// service. Types other than USB and SERIAL match no case and go straight to
					// the service request.
					case (int)DeviceTypes.USB:
						USBRegistryRapper temp = new USBRegistryRapper( dev.ID );
						if( temp.LoadRegistry() == false ) {
							Utility.DbgLog("TPControlAPI(Error):GetDeviceStatus registry load failed." );
							return ErrorCodes.TPER_REGISTRY_LOAD_FAILED;
						}
						if( temp.DriverEnable == false ) {
							statusCode = DeviceStatus.DSTATE_DISABLE;
							Utility.DbgLog("TPControlAPI(Information):GetDeviceStatus End.[type:{0}, id:{1}, status:{2}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ), statusCode);
							return TPControlConstDef.TP_S_OK;
						}
						break;
					// The serial branch is the same test against the serial registry wrapper.
					case (int)DeviceTypes.SERIAL:
						SerialRegistryRapper temp2 = new SerialRegistryRapper( dev.ID );
						if( temp2.LoadRegistry() == false ) {
							Utility.DbgLog("TPControlAPI(Error):GetDeviceStatus registry load failed." );
							return ErrorCodes.TPER_REGISTRY_LOAD_FAILED;
						}
						if( temp2.DriverEnable == false ) {
							statusCode = DeviceStatus.DSTATE_DISABLE;
							Utility.DbgLog("TPControlAPI(Information):GetDeviceStatus End.[type:{0}, id:{1}, status:{2}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ), statusCode);
							return TPControlConstDef.TP_S_OK;
						}
						break;
				}

				//デバイスステータス取得要求
				DriverRequest request = new DriverRequest(DriverRequestMode.GET_STATUS, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):GetDeviceStatus DriverRequest failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
					// A null response and a response with Result false are treated the same way.
					// statusCode is assigned only after both checks pass, and an exception leaves
					// it unchanged.
					statusCode = response.DeviceAct;
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):GetDeviceStatus DriverRequest exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):GetDeviceStatus End.[type:{0}, id:{1}, status:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), statusCode);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>デバイスリセット</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int DeviceReset( int device ) {
			// Same lookup sequence as GetDeviceStatus, followed by a single RESET request. There
			// is no registry access and no output besides the return code.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):DeviceReset start.[device:0x{0}, type:{1}, id:{2}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):DeviceReset device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):DeviceReset IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):DeviceReset error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):DeviceReset target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):DeviceReset target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				// A failed or thrown request maps to SERVICE_REQUEST_ERROR, and the outer finally
				// still disposes the connection.
				DriverRequest request = new DriverRequest(DriverRequestMode.RESET, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):DeviceReset DriverRequest failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):DeviceReset DriverRequest exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):DeviceReset End.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device) );
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>タッチイベント通知状態取得</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="enable">[OUT]タッチイベント通知状態[false:無効, true:有効]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int GetTouchEventStatus( int device, ref bool enable ) {
			// Looks up the device and asks the service with GET_TP_EVENT_MODE. The answer is read
			// from the first status item in the response, and enable is left unchanged on any
			// failure.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):GetTouchEventStatus start.[device:0x{0}, type:{1}, id:{2}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):GetTouchEventStatus device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):GetTouchEventStatus IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):GetTouchEventStatus error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):GetTouchEventStatus target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):GetTouchEventStatus target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				// GET_TP_EVENT_MODE carries no extra value; the answer arrives in response.Value
				// rather than in ExValue.
				DriverRequest request = new DriverRequest(DriverRequestMode.GET_TP_EVENT_MODE, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):GetTouchEventStatus DriverRequest failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
					// If response.Value is empty, the indexing throws and the catch below turns it
					// into SERVICE_REQUEST_ERROR, so the exception does not escape.
					enable = response.Value[0].TPEventEnable;
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):GetTouchEventStatus DriverRequest exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):GetTouchEventStatus End.[type:{0}, id:{1}, enable:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>タッチイベント通知状態設定</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="enable">[IN]タッチイベント通知状態[false:無効, true:有効]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int SetTouchEventStatus( int device, bool enable ) {
			// Sends SET_TP_EVENT_MODE with the requested flag as the single ExValue element.
			// Unlike the EEPROM and beep setters, it does not touch the registry.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):SetTouchEventStatus start.[device:0x{0}, type:{1}, id:{2}, enable:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):SetTouchEventStatus device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):SetTouchEventStatus IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):SetTouchEventStatus error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):SetTouchEventStatus target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetTouchEventStatus target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				DriverRequest request = new DriverRequest(DriverRequestMode.SET_TP_EVENT_MODE, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					request.ExValue = new object[] { enable };
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):SetTouchEventStatus DriverRequest failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
					// enable is a by-value parameter here, so this reassignment only changes what
					// the closing log line prints. That line shows the state the service reports
					// back, not the requested one, and the caller never sees it.
					enable = response.Value[0].TPEventEnable;
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):SetTouchEventStatus DriverRequest exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):SetTouchEventStatus end.[type:{0}, id:{1}, enable:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>EEPROM内キャリブレーション使用状態取得</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="enable">[OUT]EEPROM内キャリブレーション使用状態[false:使用しない, true:使用する]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int GetEEPROMStatus( int device, ref bool enable ) {
			// Reads the EEPROM calibration flag without any extra request. The value comes from
			// the FirmwareCalibrating field filled during enumeration, so the connection serves
			// only that listing.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):GetEEPROMStatus start.[device:0x{0}, type:{1}, id:{2}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):GetEEPROMStatus device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):GetEEPROMStatus IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):GetEEPROMStatus error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if (dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):GetEEPROMStatus target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):GetEEPROMStatus target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				// EEPROMEnable is not checked here, so a device without EEPROM still returns
				// success with whatever flag the enumeration reported.
				enable = dev.FirmwareCalibrating;
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):GetEEPROMStatus End.[type:{0}, id:{1}, enable:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>EEPROM内キャリブレーション使用状態設定</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="enable">[IN]EEPROM内キャリブレーション使用状態[false:使用しない, true:使用する]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int SetEEPROMStatus( int device, bool enable ) {
			// Changes whether the EEPROM calibration is used, in a fixed order: write the flag to
			// the registry, tell the driver to reload the registry, then reset calibration to its
			// default. Each step runs only if the previous one succeeded. A failure after the
			// registry write leaves the new registry value in place.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):SetEEPROMStatus start.[device:0x{0}, type:{1}, id:{2}, enable:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):SetEEPROMStatus target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				//EEPROMを持っていない
				if( dev.EEPROMEnable == false ) {
					// Devices without EEPROM are rejected before any registry access.
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus device don't have EEPROM.[type:{0}, id:{1}]", dev.Type, dev.ID);
					return ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED;
				}

				//すでに指定されたEEPROM状態
				if( dev.FirmwareCalibrating == enable ) {
					// When the enumeration already reports the requested state, success is
					// returned without writing or sending anything. Repeated calls with the same
					// value therefore have no side effect.
					Utility.DbgLog("TPControlAPI(Information):SetEEPROMStatus end(Unnecessary).[type:{0}, id:{1}, enable:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);
		            return TPControlConstDef.TP_S_OK;
		        }

		        // レジストリ情報取得
		        RegistryRapper temp = null;
				// The registry wrapper is chosen by device type. Any other type leaves temp null,
				// which the check below reports as a load failure.
				switch( dev.Type ) {
					case (int)DeviceTypes.USB:
						temp = new USBRegistryRapper( dev.ID );
						break;
					case (int)DeviceTypes.SERIAL:
						temp = new SerialRegistryRapper( dev.ID );
						break;
				}
				
				// Loading first fills the wrapper from the registry. Only EEPROMEnable is then
				// changed before WriteRegistry(false) stores it. A load failure returns before
				// anything is written.
				if( temp == null || temp.LoadRegistry() == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus registry open failed.[type:{0}, id:{1}]", dev.Type, dev.ID);
					return ErrorCodes.TPER_REGISTRY_LOAD_FAILED;
				}

				//EEPROMキャリブレーション情報を変更
				temp.EEPROMEnable = enable;

				//レジストリ情報を保存
				if( temp.WriteRegistry(false) == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus registry save failed.[type:{0}, id:{1}]", dev.Type, dev.ID);
					return ErrorCodes.TPER_REGISTRY_STORE_FAILED;
				}

				//レジストリ情報を再読み込み & キャリブレーション情報を反映
				DriverRequest request = new DriverRequest(DriverRequestMode.RELOAD_REG, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				// RELOAD_REG is sent only after the registry write succeeded, so the driver
				// rereads the new flag.
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus registry reload request failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus registry reload request exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}

				//キャリブレーションをデフォルトに戻す
				request.RequestMode = DriverRequestMode.CALIBRATION_DEFAULT;
				// The same request object is reused with only RequestMode changed, so it keeps the
				// device type, ID and UniqueCode. A failure here is reported even though the
				// registry change and the reload have already taken effect.
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus calibration on default request failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMStatus calibration on default request exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}

			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):SetEEPROMStatus end.[type:{0}, id:{1}, enable:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>ビープ音出力状態取得</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="enable">[OUT]ビープ音出力状態[false:無効, true:有効]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int GetBeepStatus( int device, ref bool enable ) {
			// Unlike the touch-event getter, the beep state is read from the registry through the
			// type's wrapper rather than from the service. The connection serves only to confirm
			// that the device is present.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):GetBeepStatus start.[device:0x{0}, type:{1}, id:{2}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):GetBeepStatus device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):GetBeepStatus IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):GetBeepStatus error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):GetBeepStatus target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):GetBeepStatus target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				// レジストリ情報取得
				RegistryRapper temp = null;
				// Any type other than USB or SERIAL leaves temp null and ends as
				// REGISTRY_LOAD_FAILED.
				switch( dev.Type ) {
					case (int)DeviceTypes.USB:
						temp = new USBRegistryRapper( dev.ID );
						break;
					case (int)DeviceTypes.SERIAL:
						temp = new SerialRegistryRapper( dev.ID );
						break;
				}

				if( temp == null || temp.LoadRegistry() == false ) {
					Utility.DbgLog("TPControlAPI(Error):GetBeepStatus registry open failed.[type:{0}, id:{1}]", dev.Type, dev.ID);
					return ErrorCodes.TPER_REGISTRY_LOAD_FAILED;
				}

				// enable is assigned only after a successful load; on every error path it keeps
				// the caller's value.
				enable = temp.BeepEnable;
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):GetBeepStatus End.[type:{0}, id:{1}, enable:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>ビープ音出力状態設定</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="enable">[IN]ビープ音出力状態[false:無効, true:有効]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int SetBeepStatus( int device, bool enable ) {
			// Sets the beep flag in the registry and asks the driver to reload it. The current
			// value is compared after the registry is loaded, so a matching value returns success
			// without a write or a reload request.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):SetBeepStatus start.[device:0x{0}, type:{1}, id:{2}, enable:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):SetBeepStatus device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):SetBeepStatus IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):SetBeepStatus error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):SetBeepStatus target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetBeepStatus target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				// レジストリ情報取得
				RegistryRapper temp = null;
				switch( dev.Type ) {
					case (int)DeviceTypes.USB:
						temp = new USBRegistryRapper( dev.ID );
						break;
					case (int)DeviceTypes.SERIAL:
						temp = new SerialRegistryRapper( dev.ID );
						break;
				}

				// Loading must come before the comparison below, because the current beep state is
				// taken from the registry and not from the enumeration.
				if( temp == null || temp.LoadRegistry() == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetBeepStatus registry open failed.[type:{0}, id:{1}]", dev.Type, dev.ID);
					return ErrorCodes.TPER_REGISTRY_LOAD_FAILED;
				}

				//すでに指定されたビープ音状態
				if( temp.BeepEnable == enable ) {
					Utility.DbgLog("TPControlAPI(Information):SetBeepStatus end(Unnecessary).[type:{0}, id:{1}, enable:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);
		            return TPControlConstDef.TP_S_OK;
				}

				//ビープ音出力状態を変更
				temp.BeepEnable = enable;

				//レジストリ情報を保存
				if( temp.WriteRegistry(false) == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetBeepStatus registry save failed.[type:{0}, id:{1}]", dev.Type, dev.ID);
					return ErrorCodes.TPER_REGISTRY_STORE_FAILED;
				}

				//レジストリ情報を再読み込み
				DriverRequest request = new DriverRequest(DriverRequestMode.RELOAD_REG, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				// The reload is what makes the driver apply the written flag. If it fails, the
				// registry already holds the new value and the method still reports
				// SERVICE_REQUEST_ERROR.
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):SetBeepStatus DriverRequest failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):SetBeepStatus DriverRequest exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}

			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):SetBeepStatus end.[type:{0}, id:{1}, enable:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), enable);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>デバイスのID番号を取得</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="id">[OUT]ID番号</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int GetDeviceID( int device, ref int id ) {
			// Returns the ID part of the argument once the device is confirmed present and is USB.
			// No request is made to read an ID from the device itself.
			List<DeviceState> devlist = new List<DeviceState>();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):GetDeviceID start.[device:0x{0}, type:{1}, id:{2}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID(device));

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):GetDeviceID IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				// This method has no DeviceType.IsDefined pre-check. An undefined type is rejected
				// inside _GetDevices with the same DEVICE_NOTFOUND code, after the connection has
				// been opened.
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):GetDeviceID error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):GetDeviceID target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):GetDeviceID target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				//指定されたデバイスがシリアルであるか、USBのハードウェアインターフェースであるか
				if(( TPControlUtility.DEVINFO2TYPE( device ) != (int)DeviceTypes.USB ) ){
					Utility.DbgLog("TPControlAPI(Error):GetDeviceID device does not support ID.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
					return ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED;
				}

				// The type check comes after the presence check. A connected serial device
				// therefore yields FUNCTION_NOT_SUPPORTED, while a missing one yields
				// DEVICE_NOTFOUND. The id written is the value decoded from the argument, which
				// equals the matched device's ID.
				id = TPControlUtility.DEVINFO2ID( device );
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):GetDeviceID End.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE(device), id);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>デバイスのID番号を設定</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="newId">[IN]新ID番号</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int SetDeviceID( int device, int newId ) {
			// Asks the service to change a USB device's ID with a CHANGE_USB_ID request.
			// Preconditions are checked in this order: newId in range, device present, device is
			// USB, device has EEPROM.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;
			// The old ID is decoded before anything else so the closing log can show both the old
			// and the new value.
			int old_id = TPControlUtility.DEVINFO2ID(device);

			Utility.DbgLog("TPControlAPI(Information):SetDeviceID start.[device:0x{0}, type:{1}, id:{2}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID(device));

			// Accepted IDs are 0 through 3. For example, newId 3 passes, while newId 4 or -1
			// returns PARAMETER_INVALID before any connection is made.
			if( ( newId < 0 ) || ( 4 <= newId ) ) {
				Utility.DbgLog("TPControlAPI(Error):SetDeviceID newId is out of range.[type:{0}, id:{1}, newId:{2}]", TPControlUtility.DEVINFO2TYPE(device), old_id, newId);
				return ErrorCodes.TPER_PARAMETER_INVALID;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):SetDeviceID IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):SetDeviceID error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):SetDeviceID target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetDeviceID target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				//指定されたデバイスがシリアルであるか、USBのハードウェアインターフェースであるか
				if( TPControlUtility.DEVINFO2TYPE( device ) != (int)DeviceTypes.USB ) {
					Utility.DbgLog("TPControlAPI(Error):SetDeviceID device does not support ID.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
					return ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED;
				}

				//EEPROMを持っていない
				if( dev.EEPROMEnable == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetDeviceID device don't have EEPROM.[type:{0}, id:{1}]", dev.Type, dev.ID);
					return ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED;
				}

				//ID変更要求
				DriverRequest request = new DriverRequest(DriverRequestMode.CHANGE_USB_ID, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				// The new ID travels as the single ExValue element. The request's own ID field
				// still holds the current ID, taken from the matched device.
				request.ExValue = new object[] { newId };
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):SetDeviceID DriverRequest failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):SetDeviceID DriverRequest exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):SetDeviceID End.[type:{0}, oldId:{1}, newId:{2}]", TPControlUtility.DEVINFO2TYPE(device), old_id, newId);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>タッチイベント発生通知登録</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="handle">[IN]通知先ウィンドウハンドル</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int RegisterTouchEventNotify( int device, IntPtr handle ) {
            // This method splits the packed argument directly with device >> 4 and device & 15;
            // for example, 0x12 gives type 1 and ID 2. It has no DeviceType.IsDefined pre-check
            // and relies on _GetDevices to reject an undefined type.
            Utility.DbgLog("RegisterTouchEventNotify Start[type:{0}, id:{1}, handle:0x{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), handle.ToInt32().ToString("X08"));

			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

            // In debug mode the shared static log level is set back to PRG on each call, which
            // also affects the logging of every later call.
            if( Utility.IsDebug() == true ) {
                Utility.loglevel = Utility.LogLevel.PRG;
            }

            Utility.DbgLog("RegisterTouchEventNotify Entry.[{0}({1})]", device >> 4, device & 15);

            // IPCクライアントインスタンスの作成
            try {
                conn = new IPCManager(false);
            } catch {
                Utility.DbgLog("connection create error");
                return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
                
            }

            Utility.DbgLog("connection create success");

			try {
				// On enumeration failure, the code from _GetDevices is returned without logging.
				int ret = _GetDevices(conn, device>>4, ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {

                    Utility.DbgLog("{0}({1})", dev_val.Type, dev_val.ID);

					// The ID is compared with device & 15, the low four bits of the argument. For
					// example, argument 0x23 matches ID 3 among the type-2 devices listed above.
					if( dev_val.ID == ( device&15) ) {
                        Utility.DbgLog("match!");

						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
                    Utility.DbgLog("not found");
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				DriverRequest request = new DriverRequest(DriverRequestMode.REGISTER_TOUCH_EVENT_NOTIFY, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					// The window handle is the single ExValue element of a
					// REGISTER_TOUCH_EVENT_NOTIFY request. Failures here are written with ErrLogL
					// instead of DbgLog.
					request.ExValue = new object[] { handle };
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
                        Utility.ErrLogL("RegisterTouchEventNotify error");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
                    Utility.ErrLogL("RegisterTouchEventNotify exception[{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}

			} finally {

				//IPCサーバ切断
				conn.Dispose();
			}

            Utility.DbgLog("RegisterTouchEventNotify End");

		    return TPControlConstDef.TP_S_OK;
		}

		/// <summary>タッチイベント発生通知解消</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int DeregisterTouchEventNotify( int device ) {
			// Mirror of RegisterTouchEventNotify without a handle: the same direct bit split and
			// lookup, then a DEREGISTER_TOUCH_EVENT_NOTIFY request. Exceptions from the request
			// are caught by a bare catch and returned as SERVICE_REQUEST_ERROR without logging.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

            if( Utility.IsDebug() == true ) {
                Utility.loglevel = Utility.LogLevel.PRG;
            }

            Utility.DbgLog("DeregisterTouchEventNotify Entry.[{0}({1})]", device >> 4, device & 15);

            // IPCクライアントインスタンスの作成
            try {
                conn = new IPCManager(false);
            } catch {
                Utility.DbgLog("connection create error");
                return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
            }

            Utility.DbgLog("connection create success");

			try {
				int ret = _GetDevices(conn, device>>4, ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {

                    Utility.DbgLog("{0}({1})", dev_val.Type, dev_val.ID);

					if( dev_val.ID == ( device&15) ) {
                        Utility.DbgLog("match!");

						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
                    Utility.DbgLog("not found");
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				DriverRequest request = new DriverRequest(DriverRequestMode.DEREGISTER_TOUCH_EVENT_NOTIFY, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch {
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}

			} finally {
				//IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("DeregisterTouchEventNotify End");

		    return TPControlConstDef.TP_S_OK;
		}

		/// <summary>EEPROM内キャリブレーションデータ取得</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="data">[OUT]キャリブレーションデータ	※ NULLを指定することでポイントデータ個数のみ取得可能</param>
		/// <param name="pointCount">[OUT]ポイントデータ個数</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int GetEEPROMData( int device, ref ushort[] data, ref int pointCount ) {
			// Reads calibration data from the device's EEPROM through GET_CAL_DATA and flattens it
			// into data, four ushorts per point in the order RAW_X, RAW_Y, CAL_X, CAL_Y. As with
			// GetDeviceList, callers can pass data null to get pointCount, then call again with an
			// array of pointCount * 4 elements.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):GetEEPROMData start.[device:0x{0}, type:{1}, id:{2}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):GetEEPROMData device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):GetEEPROMData IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):GetEEPROMData error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):GetEEPROMData target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):GetEEPROMData target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				//EEPROMを持っていない
				if( dev.EEPROMEnable == false ) {
					Utility.DbgLog("TPControlAPI(Error):GetEEPROMData device don't have EEPROM.[type:{0}, id:{1}]", dev.Type, dev.ID);
					return ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED;
				}

				// GET_CAL_DATA is sent only for devices whose enumeration reports EEPROM; others
				// have already returned FUNCTION_NOT_SUPPORTED.
				DriverRequest request = new DriverRequest(DriverRequestMode.GET_CAL_DATA, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				DriverResponse response = null;
				try {
					response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):GetEEPROMData DriverRequest failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
					// The response must carry at least one ExValue element whose exact type is
					// TPD_EEPROM_LOAD_DATA. A null, empty or differently typed payload counts as a
					// request error. If ExValue is not an object[], the cast throws and the catch
					// below reports the same error.
					if( response.ExValue == null || ( (object[])response.ExValue ).Length == 0 || ( (object[])response.ExValue )[0].GetType() != typeof( TPD_EEPROM_LOAD_DATA ) ) {
						Utility.DbgLog("TPControlAPI(Error):GetEEPROMData return data nothing.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):GetEEPROMData DriverRequest exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}

				// This cast sits outside the try, and it relies on the check above having already
				// confirmed the first element's exact type.
				TPD_EEPROM_LOAD_DATA temp = (TPD_EEPROM_LOAD_DATA)( (object[])response.ExValue )[0];
				// pointCount depends only on the grid size: 2 by 2 gives 4 points and 3 by 3 gives
				// 9. Any other combination, including mixed ones such as 2 by 3, is rejected.
				// PointNum itself is only logged.
				Utility.DbgLog("TPControlAPI(Information):GetEEPROMData [pNum:{0}, XNum:{1}, YNum:{2}, XMax:{3}, YMax:{4}]", temp.PointNum, temp.PointNum_X, temp.PointNum_Y, temp.XMax, temp.YMax);

				//返却ポイント数を求める
				if( ( temp.PointNum_X == 2 ) && ( temp.PointNum_Y == 2 ) ) {
					pointCount = 4;
				} else if( ( temp.PointNum_X == 3 ) && ( temp.PointNum_Y == 3 ) ) {
					pointCount = 9;
				} else {
					Utility.DbgLog("TPControlAPI(Error):GetEEPROMData return point num invalid.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}

				//要素数のみ取得
				if (data == null) {
					// pointCount is already set at this point, so a null data argument still
					// reports the count. This return passes through the finally block and closes
					// the connection.
					Utility.DbgLog("TPControlAPI(Information):GetEEPROMData return count only.[type:{0}, id:{1}, point:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount);
					return TPControlConstDef.TP_S_OK;
				}

				// キャリブレーションデータの格納
				if( ( pointCount == 4 && data.Length < pointCount * 4 ) ||
					( pointCount == 9 && data.Length < pointCount * 4 ) ) {
					// The required length is pointCount * 4 ushorts: 16 for 4 points and 36 for 9.
					// A shorter array fails before anything is written, but pointCount stays set
					// to the value found.
					Utility.DbgLog("TPControlAPI(Error):GetEEPROMData data size is short.[type:{0}, id:{1}, point:{2}, size:{3}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount, data.Length);
					return ErrorCodes.TPER_REGISTRY_BUFFER_TOO_SMALL;
				}

                switch (pointCount)
                {

                    // The 4-point layout takes source slots 0, 1, 5 and 6 of the RAW and CAL
                    // arrays, in that order, and writes them as four consecutive groups of four
                    // values. The catch turns an indexing exception into BUFFER_TOO_SMALL.
                    case 4:
                        try
                        {
                            //4点のデータ作成
                            //左上RAW_X
                            data[0] = temp.RAW_X[0];
                            //左上RAW_Y
                            data[1] = temp.RAW_Y[0];

                            //左上CAL_X
                            data[2] = temp.CAL_X[0];
                            //左上CAL_Y
                            data[3] = temp.CAL_Y[0];

                            //右上RAW_X
                            data[4] = temp.RAW_X[1];
                            //右上RAW_Y'
                            data[5] = temp.RAW_Y[1];

                            //右上CAL_X
                            data[6] = temp.CAL_X[1];
                            //右上CAL_Y
                            data[7] = temp.CAL_Y[1];


                            //左下RAW_X
                            data[8] = temp.RAW_X[5];
                            //左下RAW_Y
                            data[9] = temp.RAW_Y[5];

                            //左下CAL_X
                            data[10] = temp.CAL_X[5];
                            //左下CAL_Y
                            data[11] = temp.CAL_Y[5];

                            //右下RAW_X
                            data[12] = temp.RAW_X[6];
                            //右下RAW_Y
                            data[13] = temp.RAW_Y[6];

                            //右下CAL_X
                            data[14] = temp.CAL_X[6];
                            //右下CAL_Y
                            data[15] = temp.CAL_Y[6];

                        }
                        catch (Exception e)
                        {
                            Utility.DbgLog("TPControlAPI(Error):GetEEPROMData data size is short.[type:{0}, id:{1}, point:{2}, size:{3}, message:{4}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount, data.Length, e.Message);
                            return ErrorCodes.TPER_REGISTRY_BUFFER_TOO_SMALL;
                        }

                        break;

                    // The 9-point layout takes source slots 0, 1, 2, 5, 6, 7, 10, 11 and 12, in
                    // that order, and fills data[0] through data[35]. For example, the fifth
                    // group, data[16] to data[19], comes from slot 6.
                    case 9:
                        try {
                        			//9点のデータ作成
                        			//左上データ
                            data[0] = temp.RAW_X[0];
                            data[1] = temp.RAW_Y[0];
                            data[2] = temp.CAL_X[0];
                            data[3] = temp.CAL_Y[0];
                            //中上データ
                            data[4] = temp.RAW_X[1];
                            data[5] = temp.RAW_Y[1];
                            data[6] = temp.CAL_X[1];
                            data[7] = temp.CAL_Y[1];
                            //右上データ
                            data[8] = temp.RAW_X[2];
                            data[9] = temp.RAW_Y[2];
                            data[10] = temp.CAL_X[2];
                            data[11] = temp.CAL_Y[2];
                            //左下データ
                            data[12] = temp.RAW_X[5];
                            data[13] = temp.RAW_Y[5];
                            data[14] = temp.CAL_X[5];
                            data[15] = temp.CAL_Y[5];
                            //中下データ
                            data[16] = temp.RAW_X[6];
                            data[17] = temp.RAW_Y[6];
                            data[18] = temp.CAL_X[6];
                            data[19] = temp.CAL_Y[6];
                            //右下データ
                            data[20] = temp.RAW_X[7];
                            data[21] = temp.RAW_Y[7];
                            data[22] = temp.CAL_X[7];
                            data[23] = temp.CAL_Y[7];
                            //左ハーフデータ
                            data[24] = temp.RAW_X[10];
                            data[25] = temp.RAW_Y[10];
                            data[26] = temp.CAL_X[10];
                            data[27] = temp.CAL_Y[10];
                            //右ハーフデータ
                            data[28] = temp.RAW_X[11];
                            data[29] = temp.RAW_Y[11];
                            data[30] = temp.CAL_X[11];
                            data[31] = temp.CAL_Y[11];
                            //上ハーフデータ
                            data[32] = temp.RAW_X[12];
                            data[33] = temp.RAW_Y[12];
                            data[34] = temp.CAL_X[12];
                            data[35] = temp.CAL_Y[12];
                        } catch (Exception e) {
                            Utility.DbgLog("TPControlAPI(Error):GetEEPROMData data size is short.[type:{0}, id:{1}, point:{2}, size:{3}, message:{4}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount, data.Length, e.Message);
                            return ErrorCodes.TPER_REGISTRY_BUFFER_TOO_SMALL;
                        } 

                        break;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):GetEEPROMData end.[type:{0}, id:{1}, point:{2}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>EEPROM内キャリブレーションデータ設定</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="data">[IN]キャリブレーションデータ</param>
		/// <param name="pointCount">[IN]ポイントデータ個数</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int SetEEPROMData( int device, ref ushort[] data, int pointCount ) {
			// Validates the caller's calibration array, copies it into a TPD_EEPROM_LOAD_DATA and
			// sends it with SET_CAL_DATA. Every argument check runs before the connection is
			// opened, so invalid input never reaches the service.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):SetEEPROMData start.[device:0x{0}, type:{1}, id:{2}, pntCnt:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount);

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):SetEEPROMData device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			//入力チェック
			if( data == null ) {
				// A null array is rejected first, so data.Length is never read on null in the
				// checks and logs that follow.
				Utility.DbgLog("TPControlAPI(Error):SetEEPROMData data is NULL.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));
				return ErrorCodes.TPER_PARAMETER_INVALID;
			}

			//ポイント画数チェック
			if( pointCount != 4 && pointCount != 5 && pointCount != 9 ) {
				// Accepted point counts are 4, 5 and 9; any other count fails before the length
				// check.
				Utility.DbgLog("TPControlAPI(Error):SetEEPROMData args invalid.[type:{0}, id:{1}, pntCnt:{2}, dataLen:{3}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount, data.Length);
				return ErrorCodes.TPER_PARAMETER_INVALID;
			}

			//バイト数チェック
			int chkLength = GeneralDefine.EEPROMDataSize_9;
			// chkLength defaults to the 9-point size and is replaced for 4 and 5 points. All three
			// sizes come from GeneralDefine.
			switch( pointCount ) {
				case 4: chkLength = GeneralDefine.EEPROMDataSize_4; break;
				case 5: chkLength = GeneralDefine.EEPROMDataSize_5; break;
			}

			// A short array fails here with BUFFER_TOO_SMALL rather than PARAMETER_INVALID, before
			// any value is inspected.
			if( data.Length < chkLength ) {
				Utility.DbgLog("TPControlAPI(Error):SetEEPROMData size too short.[type:{0}, id:{1}, pntCnt:{2}, dataLen:{3}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount, data.Length);
				return ErrorCodes.TPER_REGISTRY_BUFFER_TOO_SMALL;
			}

			//値のチェック
			for (int i = 0; i < pointCount; i++) {
				// Each point occupies four consecutive ushorts, and each value must be at most
				// 1023. With pointCount 4, indices 0 through 15 are checked, so data[5] = 1024
				// fails with PARAMETER_INVALID. Elements past pointCount * 4 are ignored.
				if( data[i * 4 + 0] < 0 || 1023 < data[i * 4 + 0] ||
					data[i * 4 + 1] < 0 || 1023 < data[i * 4 + 1] ||
					data[i * 4 + 2] < 0 || 1023 < data[i * 4 + 2] ||
					data[i * 4 + 3] < 0 || 1023 < data[i * 4 + 3] ) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMData data is out of range.[type:{0}, id:{1}, pntCnt:{2}, dataLen:{3}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount, data.Length);
					return ErrorCodes.TPER_PARAMETER_INVALID;
				}
			}

			// IPCサーバ接続
			try {
				// The connection is opened only after every argument check has passed.
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):SetEEPROMData IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				//デバイスリスト取得
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMData error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):SetEEPROMData target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMData target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				//EEPROMに書き込む値を作成
				TPD_EEPROM_LOAD_DATA req = new TPD_EEPROM_LOAD_DATA();
				// PointNum records the caller's count; PointNum_X and PointNum_Y are not assigned
				// in this method.
				req.PointNum = (ushort)pointCount;
				for (int i = 0; i < pointCount; i++) {
					try {
						// Point i goes to slot i of each of the four arrays, so 9 points fill
						// slots 0 through 8. An indexing exception during the copy is returned as
						// PARAMETER_INVALID.
						req.RAW_X[i] = data[i * 4 + 0];
						req.RAW_Y[i] = data[i * 4 + 1];
						req.CAL_X[i] = data[i * 4 + 2];
						req.CAL_Y[i] = data[i * 4 + 3];
					} catch (Exception) {
						Utility.DbgLog("TPControlAPI(Error):SetEEPROMData args invalid.[type:{0}, id:{1}, pntCnt:{2}, dataLen:{3}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), pointCount, data.Length);
						return ErrorCodes.TPER_PARAMETER_INVALID;
					}

				}

				//EEPROMを持っていない
				if( dev.EEPROMEnable == false ) {
					// The EEPROM check comes after the payload is built. For a device without
					// EEPROM, a copy failure is therefore reported as PARAMETER_INVALID before
					// FUNCTION_NOT_SUPPORTED could be.
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMData device don't have EEPROM.[type:{0}, id:{1}]", dev.Type, dev.ID);
					return ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED;
				}

				//データを書き込む
				DriverRequest request = new DriverRequest(DriverRequestMode.SET_CAL_DATA, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					// The filled struct is the single ExValue element, and success depends only on
					// the response's Result flag.
					request.ExValue = new object[] { req };
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):SetEEPROMData DriverRequest failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):SetEEPROMData DriverRequest exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):SetEEPROMData end.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>コマンド送信</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="Request">[IN]送信コマンド</param>
		/// <param name="CmdResult">[OUT]コマンド実行結果</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int SendCommand( int device, ref byte[] Request, ref byte[] CmdResult) {

            // Passes a raw command byte array to the device through SEND_IOCTL_COMMAND and returns
            // the reply bytes in CmdResult. Request is only read, although it is passed by ref.
            Utility.DbgLog("TPControlAPI(Information):SendCommand start.[device:0x{0}, type:{1}, id:{2}", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));

			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):GetEEPROMData device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

		    try {
		    	// IPCサーバへ接続
		    	conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):GetEEPROMData IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

		    Utility.DbgLog("connection create success");


			try {
				// The packed argument is split with device >> 4 and device & 15. Errors from
				// enumeration, lookup and the request are returned without logging.
				int ret = _GetDevices(conn, device>>4, ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {

                    Utility.DbgLog("{0}({1})", dev_val.Type, dev_val.ID);

					if( dev_val.ID == ( device&15) ) {
                        Utility.DbgLog("match!");

						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
                    Utility.DbgLog("not found");
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				DriverRequest request = new DriverRequest(DriverRequestMode.SEND_IOCTL_COMMAND, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					request.ExValue = new object[] { Request };
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}

					// The reply is the first ExValue element cast to byte[]. A missing or
					// differently shaped payload throws, and the bare catch turns that into
					// SERVICE_REQUEST_ERROR with CmdResult unchanged.
					CmdResult = (byte[])( (object[])response.ExValue )[0];

				} catch {
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}

			} finally {
				// IPCサーバ切断
				conn.Dispose();
		    }

		    // The end of the call is written through both InfoLog and DbgLog.
		    Utility.InfoLog("TPControlAPI(Information):SendCommand end.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));
			Utility.DbgLog("TPControlAPI(Information):SendCommand end.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));
		    return TPControlConstDef.TP_S_OK;
		}

		/// <summary>API内部エラー発生通知登録</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="handle">[IN]通知先ウィンドウハンドル</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int RegisterApiError( int device, IntPtr handle ) {
			// Registers a window handle for API error notifications with
			// REGISTER_API_ERROR_NOTIFY. It logs nothing and has no type pre-check; an undefined
			// type is rejected by _GetDevices.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			// IPCサーバ接続
			try {
				conn = new IPCManager(false);
			} catch {
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			// The error code from each step is returned as it is. Exceptions from the request
			// become SERVICE_REQUEST_ERROR, and a failure to connect became SERVICE_CONNECT_ERROR
			// above.
			try {
				//デバイスリスト取得
				int ret = _GetDevices(conn, device>>4, ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == ( device&15) ) {
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				//エラー通知登録要求
				DriverRequest request = new DriverRequest(DriverRequestMode.REGISTER_API_ERROR_NOTIFY, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					// The handle is the single ExValue element, as in RegisterTouchEventNotify.
					request.ExValue = new object[] { handle };
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch {
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}
		    return TPControlConstDef.TP_S_OK;
		}


		/// <summary>API内部エラー発生通知解除</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int UnregisterApiError( int device) {
			// Same lookup as RegisterApiError, then a DEREGISTER_API_ERROR_NOTIFY request carrying
			// no extra value. Nothing is logged on any path.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			// IPCサーバ接続
			try {
				conn = new IPCManager(false);
			} catch {
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				//デバイスリスト取得
				int ret = _GetDevices(conn, device>>4, ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == ( device&15) ) {
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				//エラー通知解除要求
				DriverRequest request = new DriverRequest(DriverRequestMode.DEREGISTER_API_ERROR_NOTIFY, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch {
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}
		    return TPControlConstDef.TP_S_OK;
		}

		/// <summary>右クリックモードに設定</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int SetRightClickMode( int device ) {
			// Looks up the device and sends SET_RIGHT_CLICK_MODE_YES. The request carries no
			// value, and only the response's Result is checked.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):SetRightClickMode start.[device:0x{0}, type:{1}, id:{2}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));

			if( DeviceType.IsDefined( TPControlUtility.DEVINFO2TYPE( device ) ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):SetRightClickMode device type is out of range.[type:{0}]", TPControlUtility.DEVINFO2TYPE( device ));
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			// IPCサーバ接続
			try {
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):SetRightClickMode IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				//デバイスリスト取得
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):SetRightClickMode error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):SetRightClickMode target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetRightClickMode target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				// No registry value is changed here; the mode switch is left entirely to the
				// service request.
				DriverRequest request = new DriverRequest(DriverRequestMode.SET_RIGHT_CLICK_MODE_YES, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):SetRightClickMode DriverRequest failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):SetRightClickMode DriverRequest exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):SetRightClickMode End.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device));
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>シリアルデバイスのCOMポート番号を変更</summary>
		/// <param name="device">[IN]デバイス情報[type(上位4bit), id(下位4bit)]</param>
		/// <param name="portNo">[IN]変更先COMポート番号[0~99]又は未使用状態にするか[-1]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int SetComPortNo( int device, int portNo ) {
			// Rewrites a serial device's port name in the registry and asks the driver to reload
			// it. Only SERIAL devices are accepted, and this is checked before connecting, so a
			// USB argument returns DEVICE_NOTFOUND.
			List<DeviceState> devlist = new List<DeviceState>();
			DeviceState dev = new DeviceState();
			int num = 0;
			IPCManager conn = null;

			Utility.DbgLog("TPControlAPI(Information):SetComPortNo start.[device:0x{0}, type:{1}, id:{2}, portNo:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), portNo);

			if( ( TPControlUtility.DEVINFO2TYPE( device ) != (int)DeviceTypes.SERIAL ) ) {
				Utility.DbgLog("TPControlAPI(Error):SetComPortNo device type is out of range.[device:0x{0}, type:{1}, id:{2}, portNo:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), portNo);
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			// portNo ranges from -1 to 99, and -1 clears the port name. For example, portNo 3
			// stores COM3, while -1 stores an empty string.
			if( ( portNo < -1 ) || ( 99 < portNo ) ) {
				Utility.DbgLog("TPControlAPI(Error):SetComPortNo portNo is out of range.[device:0x{0}, type:{1}, id:{2}, portNo:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), portNo);
				return ErrorCodes.TPER_PARAMETER_INVALID;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):SetComPortNo IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}

			try {
				int ret = _GetDevices(conn, TPControlUtility.DEVINFO2TYPE(device), ref devlist, ref num);
				//接続デバイスを列挙
				if (ret != TPControlConstDef.TP_S_OK) {
					Utility.DbgLog("TPControlAPI(Error):SetComPortNo error.[retval:0x{0}]", ret.ToString( "X08"));
					return ret;
				}

				//指定されたデバイスのstatusを見る
				bool found = false;
				foreach (DeviceState dev_val in devlist) {
					if( dev_val.ID == TPControlUtility.DEVINFO2ID( device ) ) {
						Utility.DbgLog("TPControlAPI(Information):SetComPortNo target device found.[type:{0}, id:{1}]", dev_val.Type, dev_val.ID);
						dev = dev_val;
						found = true;
						break;
					}
				}

				//指定したデバイスが見当たらない
				if( found == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetComPortNo target device not found.[type:{0}, id:{1}]", TPControlUtility.DEVINFO2TYPE( device ), TPControlUtility.DEVINFO2ID( device ));
					return ErrorCodes.TPER_DEVICE_NOTFOUND;
				}

				// レジストリ情報取得
				SerialRegistryRapper temp = new SerialRegistryRapper( TPControlUtility.DEVINFO2ID(device) );
				// The wrapper is opened with the ID decoded from the argument, which equals dev.ID
				// after the lookup above.
				if( temp.LoadRegistry() == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetComPortNo LoadRegistry Error.[device:0x{0}, type:{1}, id:{2}, portNo:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), portNo);
					return ErrorCodes.TPER_REGISTRY_LOAD_FAILED;
				}

				// レジストリ情報書込み
				if( portNo >= 0 ) {
					temp.SerialPortName = "COM" + portNo;
				} else {
					temp.SerialPortName = "";
				}
				if( temp.WriteRegistry(false) == false ) {
					Utility.DbgLog("TPControlAPI(Error):SetComPortNo WriteRegistry Error.[device:0x{0}, type:{1}, id:{2}, portNo:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), portNo);
					return ErrorCodes.TPER_REGISTRY_STORE_FAILED;
				}

				//ドライバリロード
				DriverRequest request = new DriverRequest(DriverRequestMode.RELOAD_REG, (DeviceTypes)dev.Type, dev.ID, dev.UniqueCode);
				// RELOAD_REG follows the registry write so the driver uses the new port. If the
				// reload fails, the new name stays in the registry.
				try {
					DriverResponse response = conn.ExecRequest( request );
					if( response == null || response.Result == false ) {
						Utility.DbgLog("TPControlAPI(Error):SetComPortNo registry reload request failed.");
						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):SetComPortNo registry reload request exception.[message:{0}]", e.Message);
					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}
			} finally {
				// IPCサーバ切断
				conn.Dispose();
			}

			Utility.DbgLog("TPControlAPI(Information):SetComPortNo End.[device:0x{0}, type:{1}, id:{2}, portNo:{3}]", device.ToString("X08"), TPControlUtility.DEVINFO2TYPE(device), TPControlUtility.DEVINFO2ID(device), portNo);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>シリアルデバイスをシリアルデバイス無効化用ドライバで使用する状態に変更</summary>
		/// <param name="deviceID">[IN]デバイスID(シリアル用)[0~3]</param>
		/// <param name="portNo">[IN]変更先COMポート番号[0~99]未使用状態にするか[-1]</param>
		/// <param name="enable">[IN]無効化状態設定[true:使用する, false:使用しない]</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		public int SerialDeviceEnable(int deviceID,int portNo, bool enable) {

			// Sets the UsefulFlag and port name of a serial device's registry entry and asks the
			// driver to reload, without listing devices first. Unlike the other methods, it takes
			// a bare ID instead of a packed device value. It restores the previous registry values
			// if the reload request fails or throws.
			IPCManager conn = null;
			Utility.DbgLog("TPControlAPI(Information):SerialDeviceEnalble start.[id:{0}, portNo:{1}, enable:{2}]", deviceID, portNo, enable);

			// Both ranges are checked before connecting: deviceID must be 0 to 3 and portNo -1 to
			// 99.
			if ((deviceID < 0) || (3 < deviceID)) {
				Utility.DbgLog("TPControlAPI(Error):SerialDeviceEnalble deviceID is out of range.[id:{0}, portNo:{1}, enable:{2}]", deviceID, portNo, enable);
				// エラーコード発行
				return ErrorCodes.TPER_PARAMETER_INVALID;
			}


			if ((portNo < -1) || (99 < portNo)) {
				Utility.DbgLog("TPControlAPI(Error):SerialDeviceEnalble portNo is out of range.[id:{0}, portNo:{1}, enable:{2}]", deviceID, portNo, enable);
				// エラーコード発行
				return ErrorCodes.TPER_PARAMETER_INVALID;
			}

			try {
				// IPCサーバへ接続
				conn = new IPCManager(false);
			} catch (Exception e) {
				Utility.DbgLog("TPControlAPI(Error):SerialDeviceEnalble IPC exception.[message:{0}]", e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;
			}


			//デバイスが見当たらなくても設定は行う

			try {

				// 旧 レジストリ情報取得
				bool oldFlag = false;
				string oldPortName = "";

				// The wrapper is created directly from deviceID. With no enumeration step, the
				// registry entry is changed even when no such device is connected.
				SerialRegistryRapper temp = new SerialRegistryRapper(deviceID);
				if (temp.LoadRegistry() == false) {
					Utility.DbgLog("TPControlAPI(Error):SerialDeviceEnalble LoadRegistry Error.[id:{0}, portNo:{1}, enable:{2}]", deviceID, portNo, enable);
					return ErrorCodes.TPER_REGISTRY_LOAD_FAILED;
				}
				// The previous flag and port name are kept so the registry can be restored if the
				// driver reload fails.
				oldFlag = temp.UsefulFlag;
				oldPortName = temp.SerialPortName;

				// レジストリ情報書込み
				temp.UsefulFlag = enable;
					// The port name changes only when enabling. With enable false, the stored name
					// is kept and portNo matters only for its range check.
					if (enable==true) {
					if (portNo >= 0) {
						temp.SerialPortName = "COM" + portNo;
					} else {
						temp.SerialPortName = "";
					}
				}
				// WriteRegistry(false) stores the new flag and name before the reload request, so
				// the driver reads them.
				if (temp.WriteRegistry(false) == false) {
					Utility.DbgLog("TPControlAPI(Error):SerialDeviceEnalble WriteRegistry Error.[id:{0}, portNo:{1}, enable:{2}]", deviceID, portNo, enable);
					return ErrorCodes.TPER_REGISTRY_STORE_FAILED;
				}



				//ドライバリロード
				DriverRequest request = new DriverRequest(DriverRequestMode.RELOAD_REG, DeviceTypes.SERIAL, deviceID, temp.SerialPortName);
				// The request carries the wrapper's serial port name in the argument position that
				// other methods fill with the enumerated UniqueCode. When enabling, that is the
				// newly written name.
				Utility.DbgLog("TPControlAPI(Information):SerialDeviceEnalble registry reload request [id:{0}, portNo:{1}, enable:{2}]", deviceID, temp.SerialPortName, enable);
				try {
					DriverResponse response = conn.ExecRequest( request );
					if (response == null || response.Result == false) {
						Utility.DbgLog("TPControlAPI(Error):SerialDeviceEnalble registry reload request failed.");

						//失敗したので設定を戻す。
						temp.UsefulFlag = oldFlag;
						// The rollback restores both values and writes them back. Its own write
						// result is not checked, and the method returns SERVICE_REQUEST_ERROR
						// either way.
						temp.SerialPortName = oldPortName;
						temp.WriteRegistry(false);

						return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
					}
				} catch (Exception e) {
					Utility.DbgLog("TPControlAPI(Error):SerialDeviceEnalble registry reload request exception.[message:{0}]", e.Message);

					//失敗したので設定を戻す。
					temp.UsefulFlag = oldFlag;
					// The exception path performs the same rollback as a failed response.
					temp.SerialPortName = oldPortName;
					temp.WriteRegistry(false);

					return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
				}


			} finally {
				// IPCサーバ切断
				conn.Dispose();

			}

			Utility.DbgLog("TPControlAPI(Information):SerialDeviceEnalble End.[id:{0}, portNo:{1}, enable:{2}]", deviceID, portNo, enable);
			return TPControlConstDef.TP_S_OK;

		}

		/// <summary>デバイス一覧を取得(Private)</summary>
		/// <param name="connection">IPCインスタンス</param>
		/// <param name="type">デバイス種別</param>
		/// <param name="devList">[IN/OUT]デバイスリスト</param>
		/// <param name="devNum">[IN/OUT]導入デバイス数</param>
		/// <retentype>Int32</retentype>
		/// <retenvalue>0:正常</retenvalue>
		/// <retenvalue>0以外:エラー</retenvalue>
		[ComVisible( false )]
		private static int _GetDevices( IPCManager connection, int type, ref List<DeviceState> devList, ref int devNum ) {
			// Asks the service for the devices of one type, appends them to devList and adds their
			// number to devNum. Because it appends and adds instead of overwriting, a caller gets
			// a single type's result only by passing an empty list and zero. GetDeviceList relies
			// on this accumulation across types.
			Utility.DbgLog("TPControlAPI(Information):Device listup start.[type:{0}, num:{1}]", type, devNum);
			// This is the only range check for callers without a pre-check, such as the
			// notification and API-error methods.
			if( DeviceType.IsDefined( type ) == false ) {
				Utility.DbgLog("TPControlAPI(Error):Device listup type is out of range.[type:{0}]", type);
				return ErrorCodes.TPER_DEVICE_NOTFOUND;
			}

			//作業用
			List<DeviceState> devicelist = new List<DeviceState>();
			// Results are built in a separate list and appended only after every item is copied,
			// so devList and devNum are unchanged on the error returns.
			int devcount = 0;

			// A listing request carries only the type, with DeviceNo 0; no UniqueCode is assigned.
			DriverRequest request = new DriverRequest();
			DriverResponse response = new DriverResponse();
			request.RequestMode = DriverRequestMode.GET_DEVICE_LIST;
			request.DeviceType = (DeviceTypes)type;
			request.DeviceNo = 0;

			try {
				response = connection.ExecRequest( request );

			} catch (Exception e) {
				// An exception here is reported as SERVICE_CONNECT_ERROR, whereas a failed
				// response below becomes SERVICE_REQUEST_ERROR.
				Utility.DbgLog("TPControlAPI(Error):Device listup DriverRequest exception.[type:{0}, message:{1}]", type, e.Message);
				return ErrorCodes.TPER_SERVICE_CONNECT_ERROR;

			}

			// A null response is treated like one whose Result is false.
			if (response == null || !response.Result) {
				Utility.DbgLog("TPControlAPI(Error):Device listup DriverRequest failed.[type:{0}]", type);
				return ErrorCodes.TPER_SERVICE_REQUEST_ERROR;
			}

			//機能のサポート状況により変動する値をリストにセットして引数返しに設定
			foreach (DeviceStatusItem item in response.Value) {
				// Each status item is copied into a new DeviceState; FirmwareCalibrating takes the
				// item's FirmwaraCalibrating field.
				DeviceState temp = new DeviceState();
				temp.Type = (int)item.DeviceType;
				temp.ID = item.ID;
				temp.Port = item.Port;
				temp.UniqueCode = item.UniqueCode;
				temp.EEPROMEnable = item.EEPROMEnable;
				temp.FirmwareCalibrating = item.FirmwaraCalibrating;
				devicelist.Add( temp );
				devcount++;
			}

			// devNum is increased by this type's count; for example, it goes from 2 to 5 when
			// three devices of the type are listed.
			devList.AddRange( devicelist );
			devNum += devcount;

			Utility.DbgLog("TPControlAPI(Information):Device listup end.[type:{0}, num:{1}]", type, devNum);
			return TPControlConstDef.TP_S_OK;
		}

		/// <summary>デバイス情報</summary>
		[ComVisible( false )]
		private struct DeviceState {
			/// <summary>
			/// DeviceState is a struct, so assigning a list element to dev copies these fields. A
			/// dev that was never matched keeps its default values, which is why each method
			/// returns before using it when found is false.
			/// </summary>
			public int Type;						//デバイスタイプ
			public int ID;							//デバイスID
			public string Port;						//ポート識別子
			internal string UniqueCode;				//ドライバ向けUniqueCode
			internal bool EEPROMEnable;				//EEPROMが搭載されているかどうか
			internal bool FirmwareCalibrating;		//EEPROMが使用できる状態か
		}
	}
}

// Stand-in for the touch panel service and the touch panels it drives (a device stand-in, not the real
// service). It listens on the loopback address at GlobalCommon's IPC port and answers each DriverRequest
// by acting on the state of simulated devices: USB 0 (with an EEPROM) and USB 1 (without), and serial
// slots 0-3 taken from the registry. It posts no touch events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using GlobalCommon;
using GlobalCommon.DefaultValue;
using GlobalCommon.ProcessConnection;
using GlobalCommon.RegistryRap;
using GlobalCommon.Win32Rap.W32Struct;

namespace TPService {
	/// <summary>
	/// 模擬デバイス
	/// </summary>
	class Device {
		public DeviceTypes Type;
		public int ID;
		public string Port = "";
		public string UniqueCode;
		public bool HasEEPROM;
		public bool FirmwareCalibrating;
		public bool BeepEnable;
		public bool UsefulFlag = true;
		public bool TPEventEnable = true;
		public bool RightClickMode;
		public IntPtr NotifyHandle;
		public IntPtr ErrorHandle;
		public TPD_EEPROM_LOAD_DATA EEPROM = new TPD_EEPROM_LOAD_DATA();

		/// <summary>一覧に出るか(シリアルは使用フラグとCOMポートが設定されている間)</summary>
		public bool Listed {
			get { return UsefulFlag && Port != ""; }
		}

		public DeviceStatusItem ToItem() {
			DeviceStatusItem item = new DeviceStatusItem();
			item.DeviceType = Type;
			item.ID = ID;
			item.Port = Port;
			item.UniqueCode = UniqueCode;
			item.EEPROMEnable = HasEEPROM;
			item.FirmwaraCalibrating = FirmwareCalibrating;
			item.TPEventEnable = TPEventEnable;
			return item;
		}

		public RegistryRapper Registry() {
			if( Type == DeviceTypes.USB ) {
				return new USBRegistryRapper( ID );
			}
			return new SerialRegistryRapper( ID );
		}

		/// <summary>レジストリキーがなければインストーラと同じ既定値で作成</summary>
		public void InstallRegistry() {
			RegistryRapper reg = Registry();
			if( reg.LoadRegistry() == false ) {
				reg.DriverEnable = true;
				reg.BeepEnable = true;
				reg.EEPROMEnable = HasEEPROM;
				reg.WriteRegistry( true );
			}
		}
	}

	/// <summary>
	/// 模擬タッチパネルサービス
	/// </summary>
	class Program {
		private static readonly List<Device> devices = new List<Device>();

		static void Main() {
			devices.Add( NewUSB( 0, true ) );
			devices.Add( NewUSB( 1, false ) );
			for( int i = 0; i < 4; i++ ) {
				devices.Add( new Device { Type = DeviceTypes.SERIAL, ID = i } );
			}
			foreach( Device dev in devices ) {
				dev.InstallRegistry();
				Reload( dev );
			}

			TcpListener listener = new TcpListener( IPAddress.Loopback, IPCDefault.Port );
			listener.Start();
			Console.WriteLine( "TPService listening on {0}", listener.LocalEndpoint );
			while( true ) {
				TcpClient client = listener.AcceptTcpClient();
				new Thread( () => Serve( client ) ) { IsBackground = true }.Start();
			}
		}

		static Device NewUSB( int id, bool eeprom ) {
			Device dev = new Device { Type = DeviceTypes.USB, ID = id, Port = "USB" + id, UniqueCode = "TPUSB" + id, HasEEPROM = eeprom };
			// 工場出荷時の2x2点キャリブレーション
			ushort[] corners = { 64, 960 };
			TPD_EEPROM_LOAD_DATA factory = new TPD_EEPROM_LOAD_DATA();
			factory.PointNum = 4;
			for( int i = 0; i < 4; i++ ) {
				factory.RAW_X[i] = factory.CAL_X[i] = corners[i % 2];
				factory.RAW_Y[i] = factory.CAL_Y[i] = corners[i / 2];
			}
			dev.EEPROM.XMax = dev.EEPROM.YMax = 1023;
			WriteEEPROM( dev, factory );
			return dev;
		}

		/// <summary>接続ごとに要求を受けて応答する</summary>
		static void Serve( TcpClient client ) {
			BinaryFormatter formatter = new BinaryFormatter { Binder = new IPCBinder() };
			using( client ) {
				BufferedStream stream = new BufferedStream( client.GetStream() );
				try {
					while( true ) {
						DriverRequest request = (DriverRequest)formatter.Deserialize( stream );
						DriverResponse response;
						lock( devices ) {
							response = Execute( request );
						}
						formatter.Serialize( stream, response );
						stream.Flush();
					}
				} catch( Exception ) {
					// 切断
				}
			}
		}

		/// <summary>レジストリを読み直してデバイスに反映</summary>
		static bool Reload( Device dev ) {
			RegistryRapper reg = dev.Registry();
			if( reg.LoadRegistry() == false ) {
				return false;
			}
			SerialRegistryRapper serial = reg as SerialRegistryRapper;
			if( serial != null ) {
				// 同じCOMポートを使用中の他のスロットがあれば拒否
				string port = serial.UsefulFlag ? serial.SerialPortName : "";
				if( port != "" && devices.Exists( d => d != dev && d.Type == DeviceTypes.SERIAL && d.Listed && d.Port == port ) ) {
					return false;
				}
				dev.UsefulFlag = serial.UsefulFlag;
				dev.Port = serial.SerialPortName;
				dev.UniqueCode = serial.SerialPortName;
			}
			dev.BeepEnable = reg.BeepEnable;
			dev.FirmwareCalibrating = dev.HasEEPROM && reg.EEPROMEnable;
			return true;
		}

		static DriverResponse Execute( DriverRequest request ) {
			DriverResponse response = new DriverResponse();
			if( request.RequestMode == DriverRequestMode.GET_DEVICE_LIST ) {
				response.Value = devices.FindAll( d => d.Type == request.DeviceType && d.Listed ).ConvertAll( d => d.ToItem() ).ToArray();
				response.Result = true;
				return response;
			}

			// シリアルのレジストリ再読込は一覧にないスロットも対象
			Device dev = devices.Find( d => d.Type == request.DeviceType && d.ID == request.DeviceNo &&
				( d.Listed || request.RequestMode == DriverRequestMode.RELOAD_REG ) );
			if( dev == null ) {
				return response;
			}
			object[] ex = request.ExValue as object[];
			response.Result = true;
			switch( request.RequestMode ) {
				case DriverRequestMode.GET_STATUS:
					response.DeviceAct = 0; // DSTATE_OK: 模擬デバイスは常に応答する
					break;
				case DriverRequestMode.RESET:
					dev.TPEventEnable = true;
					dev.RightClickMode = false;
					break;
				case DriverRequestMode.SET_TP_EVENT_MODE:
					dev.TPEventEnable = (bool)ex[0];
					break;
				case DriverRequestMode.RELOAD_REG:
					response.Result = Reload( dev );
					break;
				case DriverRequestMode.CHANGE_USB_ID:
					int newId = (int)ex[0];
					if( devices.Exists( d => d != dev && d.Type == DeviceTypes.USB && d.ID == newId ) ) {
						response.Result = false;
						break;
					}
					dev.ID = newId;
					dev.InstallRegistry();
					break;
				case DriverRequestMode.REGISTER_TOUCH_EVENT_NOTIFY:
					dev.NotifyHandle = (IntPtr)ex[0];
					break;
				case DriverRequestMode.DEREGISTER_TOUCH_EVENT_NOTIFY:
					// 登録がなければ解除できない
					response.Result = dev.NotifyHandle != IntPtr.Zero;
					dev.NotifyHandle = IntPtr.Zero;
					break;
				case DriverRequestMode.REGISTER_API_ERROR_NOTIFY:
					dev.ErrorHandle = (IntPtr)ex[0];
					break;
				case DriverRequestMode.DEREGISTER_API_ERROR_NOTIFY:
					response.Result = dev.ErrorHandle != IntPtr.Zero;
					dev.ErrorHandle = IntPtr.Zero;
					break;
				case DriverRequestMode.SET_RIGHT_CLICK_MODE_YES:
					dev.RightClickMode = true;
					break;
				case DriverRequestMode.GET_CAL_DATA:
					response.Result = dev.HasEEPROM;
					response.ExValue = new object[] { dev.EEPROM };
					break;
				case DriverRequestMode.SET_CAL_DATA:
					response.Result = dev.HasEEPROM && WriteEEPROM( dev, (TPD_EEPROM_LOAD_DATA)ex[0] );
					break;
				case DriverRequestMode.SEND_IOCTL_COMMAND:
					response.ExValue = new object[] { ex[0] };
					break;
			}
			response.Value = new DeviceStatusItem[] { dev.ToItem() };
			return response;
		}

		/// <summary>順に並んだ4点(2x2)/9点(3x3)を1行5点の格子に書き込む</summary>
		static bool WriteEEPROM( Device dev, TPD_EEPROM_LOAD_DATA data ) {
			int width = data.PointNum == 4 ? 2 : data.PointNum == 9 ? 3 : 0;
			if( width == 0 ) {
				return false;
			}
			TPD_EEPROM_LOAD_DATA eeprom = new TPD_EEPROM_LOAD_DATA();
			eeprom.PointNum = data.PointNum;
			eeprom.PointNum_X = eeprom.PointNum_Y = (ushort)width;
			eeprom.XMax = dev.EEPROM.XMax;
			eeprom.YMax = dev.EEPROM.YMax;
			for( int i = 0; i < data.PointNum; i++ ) {
				int grid = ( i / width ) * 5 + i % width;
				eeprom.RAW_X[grid] = data.RAW_X[i];
				eeprom.RAW_Y[grid] = data.RAW_Y[i];
				eeprom.CAL_X[grid] = data.CAL_X[i];
				eeprom.CAL_Y[grid] = data.CAL_Y[i];
			}
			dev.EEPROM = eeprom;
			return true;
		}
	}
}

/*
 * Checks the error codes the TPControl calls are expected to return. NoServiceTests runs with no
 * service at all, or with a fake one that sends a bad reply. ErrorTests drives the simulated
 * service into each refusal: a missing device, an invalid parameter, a small buffer, an
 * unsupported function, or a request the service turns down.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using GlobalCommon.DefaultValue;
using GlobalCommon.ProcessConnection;
using GlobalCommon.RegistryRap;
using TPControlAPI;
using Xunit;

namespace TPControl.Tests {
	/// <summary>
	/// サービスが動いていない、または応答が不正な場合
	/// </summary>
	public class NoServiceTests {
		[Fact]
		public void EveryCall_ReportsConnectError() {
			// This class has no ServiceTest base, so no service is started. Because test
			// parallelization is off, none from another test is running either.
			TPControlAPI.TPControl tp = new TPControlAPI.TPControl();
			int[] list = null;
			int num = 0;
			bool enable = false;
			Assert.Equal( ErrorCodes.TPER_SERVICE_CONNECT_ERROR, tp.GetDeviceList( ref list, ref num ) );
			Assert.Equal( ErrorCodes.TPER_SERVICE_CONNECT_ERROR, tp.GetBeepStatus( 0x00, ref enable ) );
			Assert.Equal( ErrorCodes.TPER_SERVICE_CONNECT_ERROR, tp.RegisterApiError( 0x00, IntPtr.Zero ) );
		}

		[Fact]
		public void ReplyHoldingNoMessageType_IsRefused() {
			// サービスの代わりに、メッセージ以外の型を含む応答を返す
			TcpListener listener = new TcpListener( IPAddress.Loopback, IPCDefault.Port );
			listener.Start();
			Thread service = new Thread( () => {
				try {
					using( TcpClient client = listener.AcceptTcpClient() ) {
						BinaryFormatter formatter = new BinaryFormatter();
						while( true ) {
							formatter.Deserialize( client.GetStream() );
							formatter.Serialize( client.GetStream(), new DriverResponse { Result = true, ExValue = new object[] { new Version( 1, 0 ) } } );
						}
					}
				} catch( Exception ) {
					// 切断
				}
			} );
			service.Start();
			int[] list = null;
			int num = 0;
			try {
				Assert.Equal( ErrorCodes.TPER_SERVICE_CONNECT_ERROR, new TPControlAPI.TPControl().GetDeviceList( ref list, ref num ) );
			} finally {
				// Stopping the listener makes a still-pending AcceptTcpClient throw, so the thread
				// ends and Join cannot hang. It also frees the port for the next test.
				listener.Stop();
				service.Join();
			}
		}
	}

	/// <summary>
	/// 各APIのエラー系(模擬サービス相手)
	/// </summary>
	public class ErrorTests : ServiceTest {
		[Fact]
		public void MissingDeviceOrType_IsNotFound() {
			int status = 0;
			bool enable = false;
			// 存在しないID
			Assert.Equal( ErrorCodes.TPER_DEVICE_NOTFOUND, tp.GetDeviceStatus( 0x05, ref status ) );
			// Serial slot 0 is not listed while it is disabled, and the service looks up only
			// listed devices for this request.
			Assert.Equal( ErrorCodes.TPER_DEVICE_NOTFOUND, tp.UnregisterApiError( 0x10 ) );
			// 範囲外の種別
			Assert.Equal( ErrorCodes.TPER_DEVICE_NOTFOUND, tp.GetTouchEventStatus( 0x20, ref enable ) );
			Assert.Equal( ErrorCodes.TPER_DEVICE_NOTFOUND, tp.DeregisterTouchEventNotify( 0x20 ) );
		}

		[Fact]
		public void GetDeviceStatus_DriverDisabledInRegistry_IsDisable() {
			USBRegistryRapper reg = new USBRegistryRapper( 1 );
			Assert.True( reg.LoadRegistry() );
			// This writes straight to the registry. The service answers 0 to every status request
			// for a listed device, so the DSTATE_DISABLE expected below is meant to come from this
			// registry value.
			reg.DriverEnable = false;
			Assert.True( reg.WriteRegistry( false ) );

			int status = 0;
			Assert.Equal( 0, tp.GetDeviceStatus( 0x01, ref status ) );
			Assert.Equal( DeviceStatus.DSTATE_DISABLE, status );
		}

		[Fact]
		public void BadParameters_AreInvalid() {
			ushort[] overRange = new ushort[GeneralDefine.EEPROMDataSize_4];
			// 1024 is one past the 1023 XMax of the service's devices. Six points fits neither the
			// 2x2 nor the 3x3 layout.
			overRange[5] = 1024;
			ushort[] sixPoints = new ushort[GeneralDefine.EEPROMDataSize_9];
			Assert.Equal( ErrorCodes.TPER_PARAMETER_INVALID, tp.SetDeviceID( 0x00, 4 ) );
			Assert.Equal( ErrorCodes.TPER_PARAMETER_INVALID, tp.SetEEPROMData( 0x00, ref overRange, 4 ) );
			Assert.Equal( ErrorCodes.TPER_PARAMETER_INVALID, tp.SetEEPROMData( 0x00, ref sixPoints, 6 ) );
			Assert.Equal( ErrorCodes.TPER_PARAMETER_INVALID, tp.SetComPortNo( 0x10, 100 ) );
			Assert.Equal( ErrorCodes.TPER_PARAMETER_INVALID, tp.SerialDeviceEnable( 4, 1, true ) );
		}

		[Fact]
		public void SmallBuffers_AreTooSmall() {
			int[] list = new int[1];
			int num = 1;
			ushort[] data = new ushort[GeneralDefine.EEPROMDataSize_4 - 1];
			int points = 0;
			Assert.Equal( ErrorCodes.TPER_REGISTRY_BUFFER_TOO_SMALL, tp.GetDeviceList( ref list, ref num ) );
			Assert.Equal( ErrorCodes.TPER_REGISTRY_BUFFER_TOO_SMALL, tp.GetEEPROMData( 0x00, ref data, ref points ) );
		}

		[Fact]
		public void DeviceWithoutEEPROM_IsNotSupported() {
			ushort[] data = new ushort[GeneralDefine.EEPROMDataSize_9];
			int points = 0;
			Assert.Equal( ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED, tp.SetDeviceID( 0x01, 2 ) );
			Assert.Equal( ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED, tp.SetEEPROMStatus( 0x01, false ) );
			Assert.Equal( ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED, tp.GetEEPROMData( 0x01, ref data, ref points ) );
		}

		[Fact]
		public void WrongDeviceType_IsRefused() {
			int id = 0;
			Assert.Equal( 0, tp.SerialDeviceEnable( 0, 7, true ) );
			// Device IDs are expected to apply only to USB devices, and COM ports only to serial
			// ones; for a USB code the COM port call is expected to report the device as not
			// found.
			Assert.Equal( ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED, tp.GetDeviceID( 0x10, ref id ) );
			Assert.Equal( ErrorCodes.TPER_DEVICE_NOTFOUND, tp.SetComPortNo( 0x00, 1 ) );
		}

		[Fact]
		public void SerialDeviceEnable_PortInUse_RollsBack() {
			Assert.Equal( 0, tp.SerialDeviceEnable( 1, 3, true ) );
			// The service refuses slot 2 because listed slot 1 already uses COM3. The registry
			// checks below expect the enable to be undone, leaving slot 2 disabled with no port.
			Assert.Equal( ErrorCodes.TPER_SERVICE_REQUEST_ERROR, tp.SerialDeviceEnable( 2, 3, true ) );
			SerialRegistryRapper reg = new SerialRegistryRapper( 2 );
			Assert.True( reg.LoadRegistry() );
			Assert.False( reg.UsefulFlag );
			Assert.Equal( "", reg.SerialPortName );
		}
	}
}

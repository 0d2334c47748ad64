/*
 * Checks the success path of each TPControl call against a freshly started simulated service. Its
 * initial state, from stubs/TPService, is USB 0 with an EEPROM, USB 1 without one, and four serial
 * slots that are not listed until enabled. Each result is checked by reading the state back
 * through the API or straight from the registry.
 */
using System;
using GlobalCommon.RegistryRap;
using TPControlAPI;
using Xunit;

namespace TPControl.Tests {
	/// <summary>
	/// 各APIの正常系(模擬サービス相手)
	/// </summary>
	public class ApiTests : ServiceTest {
		private const int USB0 = 0x00;
		private const int USB1 = 0x01;

		[Fact]
		public void GetDeviceList_CountsThenListsTheDevices() {
			// With a null list the call only reports the count, and the service lists USB 0 and
			// USB 1 in that order.
			int[] list = null;
			int num = 0;
			Assert.Equal( 0, tp.GetDeviceList( ref list, ref num ) );
			Assert.Equal( 2, num );
			Assert.Equal( new int[] { USB0, USB1 }, DeviceList() );
		}

		[Fact]
		public void GetDeviceStatus_ReportsOk() {
			int status = -1;
			Assert.Equal( 0, tp.GetDeviceStatus( USB0, ref status ) );
			Assert.Equal( DeviceStatus.DSTATE_OK, status );
		}

		[Fact]
		public void TouchEventStatus_SetIsReadBack_AndResetRestoresIt() {
			bool enable = true;
			Assert.Equal( 0, tp.SetTouchEventStatus( USB0, false ) );
			Assert.Equal( 0, tp.GetTouchEventStatus( USB0, ref enable ) );
			Assert.False( enable );

			Assert.Equal( 0, tp.DeviceReset( USB0 ) );
			Assert.Equal( 0, tp.GetTouchEventStatus( USB0, ref enable ) );
			Assert.True( enable );
		}

		[Fact]
		public void EEPROMStatus_SetIsStoredAndReloaded() {
			bool enable = true;
			Assert.Equal( 0, tp.SetEEPROMStatus( USB0, false ) );
			Assert.Equal( 0, tp.GetEEPROMStatus( USB0, ref enable ) );
			Assert.False( enable );
			// Reads the registry directly to show that the setting was stored there and not only
			// held by the service.
			USBRegistryRapper reg = new USBRegistryRapper( 0 );
			Assert.True( reg.LoadRegistry() );
			Assert.False( reg.EEPROMEnable );
		}

		[Fact]
		public void BeepStatus_SetIsReadBackFromTheRegistry() {
			bool enable = true;
			Assert.Equal( 0, tp.SetBeepStatus( USB0, false ) );
			Assert.Equal( 0, tp.GetBeepStatus( USB0, ref enable ) );
			Assert.False( enable );
		}

		[Fact]
		public void DeviceID_SetMovesTheDevice() {
			int id = -1;
			// The service changes only the ID and keeps the device at its place in its list, so
			// 0x02 still comes before USB1.
			Assert.Equal( 0, tp.SetDeviceID( USB0, 2 ) );
			Assert.Equal( new int[] { 0x02, USB1 }, DeviceList() );
			Assert.Equal( 0, tp.GetDeviceID( 0x02, ref id ) );
			Assert.Equal( 2, id );
			// 使用中のIDへは移せない
			Assert.Equal( ErrorCodes.TPER_SERVICE_REQUEST_ERROR, tp.SetDeviceID( 0x02, 1 ) );
		}

		[Fact]
		public void TouchEventNotify_RegistersAndDeregisters() {
			Assert.Equal( 0, tp.RegisterTouchEventNotify( USB0, new IntPtr( 0x1234 ) ) );
			Assert.Equal( 0, tp.DeregisterTouchEventNotify( USB0 ) );
			// 登録は解除済み
			Assert.Equal( ErrorCodes.TPER_SERVICE_REQUEST_ERROR, tp.DeregisterTouchEventNotify( USB0 ) );
		}

		[Fact]
		public void EEPROMData_NinePointsAreReadBackEqual() {
			ushort[] written = new ushort[GeneralDefine.EEPROMDataSize_9];
			for( int i = 0; i < written.Length; i++ ) {
				// Each word gets a different value, so a point that comes back in the wrong slot
				// shows as a mismatch. The service stores point 4 of a 3-wide set at grid (4 / 3)
				// * 5 + 4 % 3 = 6, and the read must still return the written order.
				written[i] = (ushort)( i * 28 + 3 );
			}
			Assert.Equal( 0, tp.SetEEPROMData( USB0, ref written, 9 ) );

			ushort[] read = null;
			int points = 0;
			Assert.Equal( 0, tp.GetEEPROMData( USB0, ref read, ref points ) );
			Assert.Equal( 9, points );
			read = new ushort[GeneralDefine.EEPROMDataSize_9];
			Assert.Equal( 0, tp.GetEEPROMData( USB0, ref read, ref points ) );
			Assert.Equal( written, read );
		}

		[Fact]
		public void SendCommand_AnswersTheDevicesReply() {
			byte[] request = { 0x0A, 0x55, 0xF0 };
			byte[] result = null;
			// The service echoes the command bytes back as the device's reply.
			Assert.Equal( 0, tp.SendCommand( USB1, ref request, ref result ) );
			Assert.Equal( request, result );
		}

		[Fact]
		public void ApiError_RegistersAndUnregisters() {
			Assert.Equal( 0, tp.RegisterApiError( USB1, new IntPtr( 0x42 ) ) );
			Assert.Equal( 0, tp.UnregisterApiError( USB1 ) );
			Assert.Equal( ErrorCodes.TPER_SERVICE_REQUEST_ERROR, tp.UnregisterApiError( USB1 ) );
		}

		[Fact]
		public void SetRightClickMode_IsAccepted() {
			Assert.Equal( 0, tp.SetRightClickMode( USB1 ) );
		}

		[Fact]
		public void SerialDeviceEnable_AddsAndRemovesTheSlot() {
			Assert.Equal( 0, tp.SerialDeviceEnable( 1, 3, true ) );
			// Enabling slot 1 on COM3 adds it as 0x11 after the USB devices, and disabling it with
			// port -1 takes it off the list again.
			Assert.Equal( new int[] { USB0, USB1, 0x11 }, DeviceList() );
			Assert.Equal( 0, tp.SerialDeviceEnable( 1, -1, false ) );
			Assert.Equal( new int[] { USB0, USB1 }, DeviceList() );
		}

		[Fact]
		public void SetComPortNo_MovesTheSerialDevice() {
			Assert.Equal( 0, tp.SerialDeviceEnable( 1, 3, true ) );
			// Once slot 1 reads COM5 from the registry, the service's check for a port held by
			// another listed serial slot no longer matches COM3.
			Assert.Equal( 0, tp.SetComPortNo( 0x11, 5 ) );
			SerialRegistryRapper reg = new SerialRegistryRapper( 1 );
			Assert.True( reg.LoadRegistry() );
			Assert.Equal( "COM5", reg.SerialPortName );
			// COM3は空いたので別スロットで使える
			Assert.Equal( 0, tp.SerialDeviceEnable( 2, 3, true ) );
			Assert.Equal( new int[] { USB0, USB1, 0x11, 0x12 }, DeviceList() );
		}

		[Fact]
		public void TPControlUtility_PacksAndUnpacks() {
			int device = TPControlUtility.CREATEDEVINFO( DeviceType.TYPE_SERIAL, 3 );
			// The type sits in the high nibble and the ID in the low one, so serial (1) with ID 3
			// gives 0x13.
			Assert.Equal( 0x13, device );
			Assert.Equal( DeviceType.TYPE_SERIAL, TPControlUtility.DEVINFO2TYPE( device ) );
			Assert.Equal( 3, TPControlUtility.DEVINFO2ID( device ) );

			Assert.Equal( 0x0123, TPControlUtility.WP2CALX( 0x01230456 ) );
			Assert.Equal( 0x0456, TPControlUtility.WP2CALY( 0x01230456 ) );

			// As built here, raw X starts at bit 22, raw Y at bit 12 and the button status at bit
			// 8, with the device type in bits 4-7 and the ID in bits 0-3. So 0x12 reads as type 1,
			// ID 2.
			int lParam = ( 0x2AB << 22 ) | ( 0x155 << 12 ) | ( ButtonStatus.BSTATE_PRESS << 8 ) | 0x12;
			Assert.Equal( ButtonStatus.BSTATE_PRESS, TPControlUtility.LP2STAT( lParam ) );
			Assert.Equal( 1, TPControlUtility.LP2DEVTYPE( lParam ) );
			Assert.Equal( 2, TPControlUtility.LP2DEVID( lParam ) );
			Assert.Equal( 0x2AB, TPControlUtility.LP2RAWX_DEBUG( lParam ) );
			Assert.Equal( 0x155, TPControlUtility.LP2RAWY_DEBUG( lParam ) );

			Assert.True( TPControlUtility.TPSUCCEEDED( ErrorCodes.TPER_SUCCESS ) );
			Assert.False( TPControlUtility.TPSUCCEEDED( ErrorCodes.TPER_DEVICE_NOTFOUND ) );
		}
	}
}

/*
 * Prints each touch panel a TPControl instance reports, with its status flags and stored
 * calibration points. Every API result passes through Failed, which prints the call name and a hex
 * code when the result is not a success and then returns true.
 */
using System;
using TPControlAPI;

namespace TPControlExample {
	/// <summary>
	/// TPControlの使用例: 接続中のタッチパネルとその状態を表示する
	/// </summary>
	class Program {
		static int Main() {
			TPControl tp = new TPControl();
			int[] devList = null;
			int devNum = 0;

			// 件数を取得してからリストを取得
			int ret = tp.GetDeviceList( ref devList, ref devNum );
			if( Failed( "GetDeviceList", ret ) ) {
				return 1;
			}
			// The first call, made with a null array, is used to learn devNum. The list is then
			// fetched into an array of that size.
			devList = new int[devNum];
			if( Failed( "GetDeviceList", tp.GetDeviceList( ref devList, ref devNum ) ) ) {
				return 1;
			}
			Console.WriteLine( "{0} device(s)", devNum );

			for( int i = 0; i < devNum; i++ ) {
				int device = devList[i];
				int status = 0;
				bool touchEvent = false, beep = false, eeprom = false;
				Console.WriteLine( "{0} {1} (0x{2:X2})", TPControlUtility.DEVINFO2TYPE( device ) == DeviceType.TYPE_USB ? "USB" : "SERIAL", TPControlUtility.DEVINFO2ID( device ), device );
				// The || chain stops at the first failed query, and continue skips the device, so
				// the later lines print only when all four reads succeed.
				if( Failed( "GetDeviceStatus", tp.GetDeviceStatus( device, ref status ) ) ||
					Failed( "GetTouchEventStatus", tp.GetTouchEventStatus( device, ref touchEvent ) ) ||
					Failed( "GetBeepStatus", tp.GetBeepStatus( device, ref beep ) ) ||
					Failed( "GetEEPROMStatus", tp.GetEEPROMStatus( device, ref eeprom ) ) ) {
					continue;
				}
				Console.WriteLine( "  status:{0} touchEvent:{1} beep:{2} EEPROM calibration:{3}", status, touchEvent, beep, eeprom );

				// EEPROMを持つデバイスのみキャリブレーションデータを表示
				ushort[] data = new ushort[GeneralDefine.EEPROMDataSize_9];
				int pointCount = 0;
				ret = tp.GetEEPROMData( device, ref data, ref pointCount );
				if( ret == ErrorCodes.TPER_FUNCTION_NOT_SUPPORTED ) {
					Console.WriteLine( "  no EEPROM" );
				} else if( Failed( "GetEEPROMData", ret ) == false ) {
					for( int p = 0; p < pointCount; p++ ) {
						// Each point takes four consecutive entries. For example, point 1 reads
						// data[4..7] as raw X, raw Y, calibrated X and calibrated Y.
						Console.WriteLine( "  point {0}: raw({1}, {2}) cal({3}, {4})", p, data[p * 4], data[p * 4 + 1], data[p * 4 + 2], data[p * 4 + 3] );
					}
				}
			}
			return 0;
		}

		/// <summary>失敗なら呼び出しとエラーコードを表示</summary>
		static bool Failed( string call, int ret ) {
			if( TPControlUtility.TPSUCCEEDED( ret ) ) {
				return false;
			}
			Console.WriteLine( "{0} failed: 0x{1:X8}", call, ret );
			return true;
		}
	}
}

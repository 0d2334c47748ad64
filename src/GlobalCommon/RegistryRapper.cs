/*
 * Loads and stores per-device flags under an HKLM key built from a device-type name and a number.
 * A USB subclass uses the base as is, and a serial subclass adds a port name and a usage flag.
 * LoadRegistry and WriteRegistry open the key and hand it to the virtual Load or Write. Subclasses
 * extend these by calling the base first, so the shared flags keep the same value names.
 */
using Microsoft.Win32;

namespace GlobalCommon.RegistryRap {
	/// <summary>
	/// デバイスごとのレジストリ設定(HKLM\SOFTWARE\TPControl\[USB|SERIAL]\id)
	/// </summary>
	public abstract class RegistryRapper {
		private readonly string keyPath;

		public bool DriverEnable;
		public bool EEPROMEnable;
		public bool BeepEnable;

		protected RegistryRapper( string type, int id ) {
			// Example: type "USB" with id 3 gives SOFTWARE\TPControl\USB\3.
			keyPath = @"SOFTWARE\TPControl\" + type + @"\" + id;
		}

		/// <summary>レジストリ読込(キーがなければfalse)</summary>
		public bool LoadRegistry() {
			using( RegistryKey key = Registry.LocalMachine.OpenSubKey( keyPath ) ) {
				if( key == null ) {
					return false;
				}
				Load( key );
			}
			return true;
		}

		/// <summary>レジストリ書込</summary>
		/// <param name="create">キーがなければ作成するか(falseでキーがなければfalse)</param>
		public bool WriteRegistry( bool create ) {
			// CreateSubKey also opens an existing key, so create true both updates and adds.
			using( RegistryKey key = create ? Registry.LocalMachine.CreateSubKey( keyPath ) : Registry.LocalMachine.OpenSubKey( keyPath, true ) ) {
				if( key == null ) {
					return false;
				}
				Write( key );
			}
			return true;
		}

		protected virtual void Load( RegistryKey key ) {
			// Values must be stored as DWORD for the int cast. A missing value defaults to 0,
			// giving false, and any nonzero value gives true.
			DriverEnable = (int)key.GetValue( "DriverEnable", 0 ) != 0;
			EEPROMEnable = (int)key.GetValue( "EEPROMEnable", 0 ) != 0;
			BeepEnable = (int)key.GetValue( "BeepEnable", 0 ) != 0;
		}

		protected virtual void Write( RegistryKey key ) {
			key.SetValue( "DriverEnable", DriverEnable ? 1 : 0 );
			key.SetValue( "EEPROMEnable", EEPROMEnable ? 1 : 0 );
			key.SetValue( "BeepEnable", BeepEnable ? 1 : 0 );
		}
	}

	/// <summary>USBデバイスのレジストリ設定</summary>
	public class USBRegistryRapper : RegistryRapper {
		public USBRegistryRapper( int id ) : base( "USB", id ) {
		}
	}

	/// <summary>シリアルデバイスのレジストリ設定</summary>
	public class SerialRegistryRapper : RegistryRapper {
		/// <summary>COMポート名(未使用は"")</summary>
		public string SerialPortName = "";
		/// <summary>使用するか</summary>
		public bool UsefulFlag;

		public SerialRegistryRapper( int id ) : base( "SERIAL", id ) {
		}

		protected override void Load( RegistryKey key ) {
			base.Load( key );
			SerialPortName = (string)key.GetValue( "SerialPortName", "" );
			UsefulFlag = (int)key.GetValue( "UsefulFlag", 0 ) != 0;
		}

		protected override void Write( RegistryKey key ) {
			base.Write( key );
			key.SetValue( "SerialPortName", SerialPortName );
			key.SetValue( "UsefulFlag", UsefulFlag ? 1 : 0 );
		}
	}
}

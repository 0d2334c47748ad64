/*
 * Reads the LogLevel setting once, when the static singleton is created, from an ini file beside
 * the assembly. The value defaults to ERR and is overwritten by each matching key=value line, so
 * the last one wins.
 */
using System.IO;

namespace GlobalCommon.IniData {
	/// <summary>
	/// 設定ファイル(GlobalCommon.dllと同じフォルダのTPControl.ini)
	/// </summary>
	public class IniManager {
		private static readonly IniManager instance = new IniManager();

		/// <summary>ログレベル名(Utility.LogLevel)</summary>
		public string LogLevel { get; private set; }

		private IniManager() {
			LogLevel = "ERR";
			string path = Path.Combine( Path.GetDirectoryName( typeof( IniManager ).Assembly.Location ), "TPControl.ini" );
			if( File.Exists( path ) == false ) {
				return;
			}
			foreach( string line in File.ReadAllLines( path ) ) {
				string[] pair = line.Split( new char[] { '=' }, 2 );
				if( pair.Length == 2 && pair[0].Trim() == "LogLevel" ) {
					LogLevel = pair[1].Trim();
				}
			}
		}

		/// <summary>インスタンス取得</summary>
		public static IniManager GetInstance() {
			return instance;
		}
	}
}

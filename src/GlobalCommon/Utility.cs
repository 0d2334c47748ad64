/*
 * Logging helpers that append timestamped lines to TPControl.log in the temp folder, filtered by
 * the static loglevel threshold, plus a check for an attached debugger.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace GlobalCommon.GlobalFunction {
	/// <summary>
	/// 共通関数
	/// </summary>
	public static class Utility {
		/// <summary>ログレベル(後ろほど詳細)</summary>
		public enum LogLevel {
			NONE,
			ERR,
			INFO,
			DBG,
			PRG
		}

		/// <summary>出力するログレベル(これ以下のレベルを出力)</summary>
		public static LogLevel loglevel = LogLevel.ERR;

		/// <summary>ログファイル</summary>
		private static readonly string logFile = Path.Combine( Path.GetTempPath(), "TPControl.log" );
		private static readonly object logLock = new object();

		/// <summary>デバッガ接続中か</summary>
		public static bool IsDebug() {
			return Debugger.IsAttached;
		}

		/// <summary>デバッグログ出力</summary>
		public static void DbgLog( string format, params object[] args ) {
			WriteLog( LogLevel.DBG, format, args );
		}

		/// <summary>情報ログ出力</summary>
		public static void InfoLog( string format, params object[] args ) {
			WriteLog( LogLevel.INFO, format, args );
		}

		/// <summary>エラーログ出力</summary>
		public static void ErrLogL( string format, params object[] args ) {
			WriteLog( LogLevel.ERR, format, args );
		}

		/// <summary>ログ出力(Private)</summary>
		private static void WriteLog( LogLevel level, string format, object[] args ) {
			// The enum order sets the filter. With loglevel ERR, ERR passes, while INFO and DBG
			// compare greater and are dropped; with NONE, every level is dropped.
			if( level > loglevel ) {
				return;
			}
			string line = string.Format( "{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, string.Format( format, args ), Environment.NewLine );
			// The lock serializes appends from threads in this process so that whole lines are
			// written one at a time.
			lock( logLock ) {
				File.AppendAllText( logFile, line );
			}
		}
	}
}

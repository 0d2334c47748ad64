/*
 * Gives each test an empty Mono registry folder and a newly started TPService process, and kills
 * that process afterwards. The folder is shared with the service through the MONO_REGISTRY_PATH
 * variable, which the child process inherits. Parallel runs are off because every test uses the
 * same port and the same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using TPControlAPI;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace TPControl.Tests {
	/// <summary>
	/// 各テストで空のレジストリと新しい模擬サービス(stubs/TPService)を用意する
	/// </summary>
	public abstract class ServiceTest : IDisposable {
		private static readonly string RegistryPath = Path.Combine( Path.GetTempPath(), "TPControl.Tests." + Process.GetCurrentProcess().Id );
		protected readonly TPControlAPI.TPControl tp = new TPControlAPI.TPControl();
		private readonly Process service;

		static ServiceTest() {
			Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", RegistryPath );
		}

		protected ServiceTest() {
			if( Directory.Exists( RegistryPath ) ) {
				Directory.Delete( RegistryPath, true );
			}
			string exe = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "TPService.exe" );
			service = Process.Start( new ProcessStartInfo( "mono", "\"" + exe + "\"" ) { UseShellExecute = false, RedirectStandardOutput = true } );
			// 待受開始の1行を待つ
			service.StandardOutput.ReadLine();
		}

		public void Dispose() {
			service.Kill();
			service.WaitForExit();
		}

		/// <summary>接続中のデバイス一覧</summary>
		protected int[] DeviceList() {
			int[] list = new int[GeneralDefine.MAX_DeviceNum];
			// num carries the buffer size in and the device count out, and the list is cut down to
			// that count.
			int num = list.Length;
			Assert.Equal( 0, tp.GetDeviceList( ref list, ref num ) );
			Array.Resize( ref list, num );
			return list;
		}
	}
}

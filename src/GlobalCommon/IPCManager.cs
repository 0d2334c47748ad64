/*
 * Carries one request and its one reply over a loopback TCP connection to IPCDefault.Port, each
 * message being a single BinaryFormatter object on a buffered stream. The constructor connects at
 * once and throws if nothing listens; ExecRequest writes, flushes, then blocks reading the reply.
 * IPCBinder limits what Deserialize will rebuild to the listed message types.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GlobalCommon.DefaultValue;
using GlobalCommon.Win32Rap.W32Struct;

namespace GlobalCommon.ProcessConnection {
	/// <summary>
	/// タッチパネルサービスとのIPC接続(ループバックTCP、1メッセージ1オブジェクト)
	/// </summary>
	public class IPCManager : IDisposable {
		private readonly TcpClient client;
		private readonly BufferedStream stream;
		private readonly BinaryFormatter formatter = new BinaryFormatter { Binder = new IPCBinder() };

		/// <summary>サービスへ接続(サービスがなければ例外)</summary>
		/// <param name="noDelay">送信を遅延させないか</param>
		public IPCManager( bool noDelay ) {
			client = new TcpClient();
			client.NoDelay = noDelay;
			client.Connect( IPAddress.Loopback, IPCDefault.Port );
			stream = new BufferedStream( client.GetStream() );
		}

		/// <summary>要求を送り応答を受け取る</summary>
		public DriverResponse ExecRequest( DriverRequest request ) {
			formatter.Serialize( stream, request );
			// Without the flush the request can stay in the buffer while Deserialize waits for a
			// reply that the peer never gets to send.
			stream.Flush();
			return (DriverResponse)formatter.Deserialize( stream );
		}

		/// <summary>切断</summary>
		public void Dispose() {
			client.Close();
		}
	}

	/// <summary>
	/// IPCメッセージの型だけを復元するバインダ(それ以外の型は拒否)
	/// </summary>
	public class IPCBinder : SerializationBinder {
		private static readonly Type[] MessageTypes = {
			typeof( DriverRequest ), typeof( DriverRequestMode ), typeof( DriverResponse ), typeof( DeviceStatusItem ),
			typeof( DeviceTypes ), typeof( TPD_EEPROM_LOAD_DATA ), typeof( IntPtr )
		};

		public override Type BindToType( string assemblyName, string typeName ) {
			// Only the full type name is matched and assemblyName is ignored, so the assembly the
			// sender named does not matter.
			Type type = Array.Find( MessageTypes, t => t.FullName == typeName );
			if( type == null ) {
				throw new SerializationException( "Not an IPC message type: " + typeName );
			}
			return type;
		}
	}
}

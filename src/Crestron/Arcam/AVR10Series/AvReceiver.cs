/*
 * Forwards connection control to the receiver protocol, which it casts to AVR_Protocol; any other
 * protocol type throws InvalidCastException. The explicit ITcp port returns the base port.
 */
using System;
using Crestron.SimplSharp;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.RADAVReceiver;

namespace Janus.Crestron.Arcam.AVR10Series {
	/// <summary>
	/// Base Class For Extending Composition (CNC) Driver
	/// </summary>
	public abstract class AvReceiver : ABasicAVReceiver, ITcp, ISerial, IDisposable {

		public abstract void Initialize(IPAddress address, int port);

		public override void Connect() {
			((AVR_Protocol) ReceiverProtocol).doConnect();
		}

		public override void Disconnect() {
			((AVR_Protocol) ReceiverProtocol).doDisconnect();
		}

		public override void Reconnect() {
			((AVR_Protocol) ReceiverProtocol).doReconnect();
		}

		int ITcp.Port {
			get { return base.Port; }
		}
	}
}

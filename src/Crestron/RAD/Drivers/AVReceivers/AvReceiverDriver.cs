using Crestron.SimplSharp;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using Janus.Crestron.Arcam.AVR10Series;

namespace Crestron.RAD.Drivers.AVReceivers {
	/// <summary>
	/// The AV receiver driver the host loads: its protocol drives the receiver through AVRCS.
	/// </summary>
	public class AvReceiver : Janus.Crestron.Arcam.AVR10Series.AvReceiver {

		private const byte ID = 0x01;

		public override void Initialize(IPAddress address, int port) {
			Port = port;
			AVR_Protocol protocol = new AVR_Protocol(new TcpTransport(), ID, address.ToString());
			protocol.ResponseValidation = new DelimiterValidator(ID, new DataValidation());
			ReceiverProtocol = protocol;

			// The driver data declares the receiver's second zone.
			AvrZoneData driverData = new AvrZoneData();
			driverData.AvrZone.Add(new AvrZone { Name = "Zone 2" });
			protocol.Initialize(driverData);
		}
	}
}

// Stand-in for the Crestron RAD framework's AV receiver device type (host platform), plain: it keeps what
// the driver reports and raises it on one event, StateChanged, for the host (the example and the tests).
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;

namespace Crestron.RAD.DeviceTypes.RADAVReceiver
{
    public enum AvrStateObjects
    {
        Volume
    }

    public class Volume
    {
        public bool MuteIsOn { get; set; }
        public uint VolumeIs { get; set; }

        public override string ToString()
        {
            return "VolumeIs=" + VolumeIs + " MuteIsOn=" + MuteIsOn;
        }
    }

    public abstract class AAvrZone
    {
        private bool _isMuted;
        private uint _volumePercent;

        internal AAVReceiverProtocol Owner;

        public string Name { get; set; }

        public bool IsMuted
        {
            get { return _isMuted; }
            set { _isMuted = value; Report("IsMuted", value); }
        }

        public uint VolumePercent
        {
            get { return _volumePercent; }
            set { _volumePercent = value; Report("VolumePercent", value); }
        }

        private void Report(string what, object value)
        {
            if (Owner != null)
            {
                Owner.Report(Name + " " + what, value);
            }
        }
    }

    public class AvrZone : AAvrZone
    {
    }

    /// <summary>The driver data: the receiver's zones beyond zone 1.</summary>
    public class AvrZoneData
    {
        public List<AvrZone> AvrZone = new List<AvrZone>();
    }

    public abstract class AAVReceiverProtocol : IDisposable
    {
        /// <summary>
        /// The transport and id are ignored here; the RAD base protocol keeps them and sends and
        /// receives through that transport.
        /// </summary>
        protected AAVReceiverProtocol(TcpTransport transport, byte id)
        {
        }

        /// <summary>Every report by name, the last value kept.</summary>
        public Dictionary<string, object> State = new Dictionary<string, object>();

        public event Action<string, object> StateChanged;

        public ResponseValidation ResponseValidation { get; set; }
        public AvrZoneData AvrZoneData { get; private set; }
        public uint MaxVolume { get; set; }
        public bool EnableLogging { get; set; }
        public uint UnscaledVolumeIs { get; set; }
        public uint UnscaledRampingVolumeIs { get; set; }

        internal void Report(string what, object value)
        {
            lock (State)
            {
                State[what] = value;
            }
            if (StateChanged != null)
            {
                StateChanged(what, value);
            }
        }

        public virtual void Initialize(object driverData)
        {
            AvrZoneData = driverData as AvrZoneData;
            if (AvrZoneData != null)
            {
                foreach (AvrZone zone in AvrZoneData.AvrZone)
                {
                    zone.Owner = this;
                }
            }
        }

        public virtual void Dispose()
        {
        }

        protected void Log(string message) { Report("Log", message); }
        /// <summary>
        /// These DeConstruct methods only report the raw response under a fixed name; in the RAD
        /// framework they parse the response, update the device's state objects and raise its
        /// events.
        /// </summary>
        protected void DeConstructPower(string response) { Report("Power", response); }
        protected void DeConstructInput(string response) { Report("Input", response); }
        protected void DeConstructAudioInput(string response) { Report("AudioInput", response); }
        protected void DeConstructVolume(string response) { Report("VolumeLevel", response); }
        protected void DeConstructBass(string response) { Report("Bass", response); }
        protected void DeConstructTreble(string response) { Report("Treble", response); }
        protected void FireEvent(AvrStateObjects stateObject, object value) { Report(stateObject.ToString(), value); }
        protected void ConnectionChanged(bool connected) { Report("Connected", connected); }

        protected void OverrideDeconstructZonePower(AvrZone zone, string response) { Report(zone.Name + " Power", response); }
        protected void OverrideDeconstructZoneMute(AvrZone zone, string response) { Report(zone.Name + " Mute", response); }
        protected void OverrideDeconstructZoneInput(AvrZone zone, string response) { Report(zone.Name + " Input", response); }
        protected void OverrideDeconstructZoneAudioInput(AvrZone zone, string response) { Report(zone.Name + " AudioInput", response); }
        protected void OverrideDeconstructZoneVolume(AvrZone zone, string response) { Report(zone.Name + " VolumeLevel", response); }

        /// <summary>
        /// The command methods do nothing in this stub, while in the RAD framework they build the
        /// command and send it through the transport; here a driver must override them to send
        /// anything.
        /// </summary>
        public virtual void PowerOn() { }
        public virtual void PowerOff() { }
        public virtual void Mute() { }
        public virtual void MuteOn() { }
        public virtual void MuteOff() { }
        public virtual void SetVolume(uint volume) { }
        public virtual void PressVolumeUp() { }
        public virtual void PressVolumeDown() { }
        public virtual void ReleaseVolume() { }
        public virtual void SetBass(int action) { }
        public virtual void BassUp(CommandAction action) { }
        public virtual void BassDown(CommandAction action) { }
        public virtual void SetTreble(int action) { }
        public virtual void TrebleUp(CommandAction action) { }
        public virtual void TrebleDown(CommandAction action) { }
        public virtual void SetVideoInput(VideoConnections videoConnection) { }
        public virtual void SetAudioInput(AudioConnections audioConnection) { }
        public virtual void SetUserAttribute(string attributeId, string attributeValue) { }
        public virtual void SetUserAttribute(string attributeId, bool attributeValue) { }

        public virtual bool OverrideZonePowerOn(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZonePowerOff(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZonePowerToggle(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneMute(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneMuteOn(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneMuteOff(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneIncrementVolume(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneDecrementVolume(CommonCommandGroupType zone) { return false; }
        public virtual bool OverrideZoneVolumeUp(CommonCommandGroupType zone, CommandAction action) { return false; }
        public virtual bool OverrideZoneVolumeDown(CommonCommandGroupType zone, CommandAction action) { return false; }
        public virtual bool OverrideZoneSetVolume(CommonCommandGroupType zone, uint volume) { return false; }
        public virtual bool OverrideZoneSetVideoInputSource(CommonCommandGroupType zone, VideoConnections input) { return false; }
        public virtual bool OverrideZoneSetAudioInputSource(CommonCommandGroupType zone, AudioConnections input) { return false; }
    }

    /// <summary>The driver the host loads; the host calls its ReceiverProtocol.</summary>
    public abstract class ABasicAVReceiver : IDisposable
    {
        public AAVReceiverProtocol ReceiverProtocol { get; protected set; }
        public int Port { get; protected set; }

        public virtual void Connect() { }
        public virtual void Disconnect() { }
        public virtual void Reconnect() { }

        public virtual void Dispose()
        {
            if (ReceiverProtocol != null)
            {
                ReceiverProtocol.Dispose();
            }
        }
    }
}

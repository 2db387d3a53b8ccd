// Stand-in for the control system's driver framework (Crestron.RAD) and SIMPL# (Crestron.SimplSharp):
// only the members that the driver calls, as no registry serves them. The framework's work is not rebuilt.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Crestron.SimplSharp;

namespace Crestron.SimplSharp.CrestronXml { }
namespace Crestron.RAD.Common.Attributes.Programming { }
namespace Crestron.RAD.Common.Attributes.Security { }
namespace Crestron.RAD.Common.TransportHub { }
namespace Crestron.RAD.Common.Enums { }
namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Input { }
namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Output { }

namespace Crestron.SimplSharp
{
    public class SimplSharpString
    {
        private readonly string _value;

        public SimplSharpString(string value)
        {
            _value = value;
        }

        public static implicit operator SimplSharpString(string value)
        {
            return new SimplSharpString(value);
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public static class CrestronConsole
    {
        /// <summary>
        /// Writes to the process's standard output, where SIMPL# prints to the control system's
        /// console.
        /// </summary>
        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace Crestron.RAD.Common.ExtensionMethods
{
    public static class StringExtensions
    {
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}

namespace Crestron.RAD.Common.Transports
{
    public class TcpTransport
    {
        /// <summary>
        /// Stop does nothing in this stub, while the framework's TcpTransport ends its connection.
        /// </summary>
        public void Stop() { }
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    public interface ITcp
    {
        void Initialize(IPAddress ipAddress, int port);
        int Port { get; }
    }

    public interface ISerial { }

    public interface IPairedDevice
    {
        DeviceTypes.Gateway.GatewayPairedDeviceInformation PairedDeviceInformation { get; }
        void SetConnectionStatus(bool status);
    }
}

namespace Crestron.RAD.DeviceTypes.Gateway
{
    public record GatewayPairedDeviceInformation(string Id, string Name, string Information, string Manufacturer, string Model, string DeviceType, string DeviceSubType);
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender
{
    public class AudioVideoExtender
    {
        public string ApiIdentifier { get; set; }
        public bool Muted { get; set; }
        public uint VolumePercent { get; set; }
        public bool PowerIsOn { get; set; }
    }
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher
{
    public abstract class AAudioVideoSwitcher
    {
        private AAudioVideoSwitcherProtocol _deviceProtocol;

        /// <summary>
        /// Reads the driver data embedded under the concrete driver's class name.
        /// </summary>
        protected AAudioVideoSwitcher()
        {
            using (var stream = GetType().Assembly.GetManifestResourceStream(GetType().Name + ".json"))
            {
                DriverData = JsonSerializer.Deserialize<JsonElement>(stream);
            }
        }

        protected object DriverData { get; private set; }
        protected int Port { get; set; }
        public byte Id { get; set; }
        public bool Connected { get; protected set; }

        public AAudioVideoSwitcherProtocol DeviceProtocol
        {
            get
            {
                return _deviceProtocol;
            }
            protected set
            {
                _deviceProtocol = value;
                _deviceProtocol.ConnectionReport = delegate (bool connected) { Connected = connected; };
            }
        }
    }

    public abstract class AAudioVideoSwitcherProtocol
    {
        private readonly List<AudioVideoExtender> _extenders = new List<AudioVideoExtender>();
        internal Action<bool> ConnectionReport;

        /// <summary>
        /// The transport and id are dropped in this stub, while the framework's protocol base keeps
        /// them to send and identify with.
        /// </summary>
        protected AAudioVideoSwitcherProtocol(TcpTransport transport, byte id) { }

        public bool EnableLogging { get; set; }

        /// <summary>
        /// Makes one extender for each identifier in the driver data.
        /// </summary>
        public virtual void Initialize(object driverData)
        {
            foreach (var identifier in ((JsonElement)driverData).GetProperty("Extenders").EnumerateArray())
            {
                _extenders.Add(new AudioVideoExtender { ApiIdentifier = identifier.GetString() });
            }
        }

        public AudioVideoExtender GetExtenderByApiIdentifier(string apiIdentifier)
        {
            return _extenders.Find(extender => extender.ApiIdentifier == apiIdentifier);
        }

        protected void ConnectionChanged(bool connection)
        {
            if (ConnectionReport != null)
            {
                ConnectionReport(connection);
            }
        }

        protected void Log(string message)
        {
            if (EnableLogging)
            {
                CrestronConsole.PrintLine(message);
            }
        }

        public virtual void Dispose() { }
        public abstract void RouteVideoInput(string inputId, string outputId);
        public abstract void RouteAudioInput(string inputId, string outputId);
        public virtual void ExtenderSetVolume(AudioVideoExtender extender, uint volume) { }
        public virtual void ExtenderMute(AudioVideoExtender extender) { }
        public virtual void ExtenderMuteOn(AudioVideoExtender extender) { }
        public virtual void ExtenderMuteOff(AudioVideoExtender extender) { }
        public virtual void ExtenderPowerOn(AudioVideoExtender extender) { }
        public virtual void ExtenderPowerOff(AudioVideoExtender extender) { }
        public virtual void SetUserAttribute(string attributeId, string attributeValue) { }
        public virtual void SetUserAttribute(string attributeId, bool attributeValue) { }
    }
}

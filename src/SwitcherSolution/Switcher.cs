using Crestron.RAD.Common;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronXml;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Attributes.Security;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.TransportHub;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Input;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Output;
using System.Net;
namespace SwitcherSolution
{
    /// <summary>
    /// Base switcher that carries the zone count for the protocol.
    /// </summary>
    public class Switcher : AAudioVideoSwitcher, ITcp, ISerial
    {
        public ushort NumZones { get; set; }

        public Switcher()
            : base()
        {
        }

        #region Implementation of ITcp

        /// <summary>
        /// Exposes the base port explicitly through the TCP interface.
        /// </summary>
        int ITcp.Port
        {
            get { return base.Port; }
        }

        /// <summary>
        /// Called by the control system with the amplifier's address: creates the protocol, hands
        /// it on, then initializes it, so its first connection report reaches Connected.
        /// </summary>
        public void Initialize(IPAddress ipAddress, int port)
        {
            Port = port;
            DeviceProtocol = new SwitcherProtocol(new TcpTransport(), Id, ipAddress.ToString(), port, NumZones);
            DeviceProtocol.Initialize(DriverData);
        }

        #endregion

    }
}

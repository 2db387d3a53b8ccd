/*
 * Two-zone Bowers & Wilkins CDA switcher device that fixes the zone count at 2 before
 * Switcher.Initialize passes NumZones to SwitcherProtocol. It also exposes gateway pairing details
 * and a hook the gateway uses to set the Connected flag.
 */
using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Janus.Crestron.Bowers_And_Wilkins.CDA_Series;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.Common.Enums;
using Crestron.SimplSharp;

namespace Janus.Crestron.Bowers_And_Wilkins.CDA_2_Zone.IP
{
    public class AVSwitch_Bowers_And_Wilkins_CDA_2_Zone_IP : SwitcherSolution.Switcher, IPairedDevice
    {
        private readonly string _deviceId;
        private readonly string _name;
        private readonly string _information;
        private GatewayPairedDeviceInformation _pairedDeviceInfo;

        #region Constructors
        /// <summary>
        /// Leaves the pairing fields unset, so PairedDeviceInformation returns null for objects
        /// built this way.
        /// </summary>
        public AVSwitch_Bowers_And_Wilkins_CDA_2_Zone_IP()
        {
            NumZones = 2;
        }

        public AVSwitch_Bowers_And_Wilkins_CDA_2_Zone_IP(string id, string name, string information)
        {
            _deviceId = id;
            _name = name;
            _information = information;
            NumZones = 2;

            // Combines the caller's id, name and information with fixed manufacturer, model and
            // type strings.
            _pairedDeviceInfo = new GatewayPairedDeviceInformation(id, name, information, "Janus Technology", "SwitcherTemplate", "AV Switcher", "");
        }
        #endregion

        #region AGateway Implementation

        public GatewayPairedDeviceInformation PairedDeviceInformation
        {
            get
            {
                return _pairedDeviceInfo;
            }
        }

        /// <summary>
        /// Sets the inherited Connected flag directly from the gateway's report.
        /// </summary>
        public void SetConnectionStatus(bool status)
        {
            Connected = status;
        }

        #endregion

    }
}

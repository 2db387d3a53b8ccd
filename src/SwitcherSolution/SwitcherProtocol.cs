/*
 * Adapts the Crestron switcher framework to a BowersAndWilkinsCDA controller. Initialize builds
 * one controller, wires its feedback delegates and asks it to open a TCP link for the configured
 * zone count. Extender commands turn an "OUTPUT#n" or "INPUT#n" identifier into zone n and call
 * the matching controller method. Feedback runs the other way, finding extender "OUTPUT#zone" and
 * updating its mute, volume or power state, and connection reports become ConnectionChanged calls.
 * Routing requests are only logged, and Dispose unhooks and releases the controller.
 */
using System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Attributes.Security;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Janus.Crestron.Bowers_And_Wilkins.CDA_Series;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Input;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Output;
using System.Linq;
using Janus.Debug;

namespace SwitcherSolution
{
    class SwitcherProtocol : AAudioVideoSwitcherProtocol
    {
        /// <summary>
        /// Created by Initialize and set to null by Dispose; every extender command and the
        /// SubnetMask and MACAddress attributes call into it, so they depend on Initialize having
        /// run.
        /// </summary>
        public BowersAndWilkinsCDA instance;
        protected string _ipAddress;
        protected int _port;
        protected ushort _numZones;

        /// <summary>
        /// One static logger shared by all instances of this class.
        /// </summary>
        protected static readonly Debug DBG = Debug.DBG;

        #region Console
        /// <summary>
        /// Splits the command on spaces and forwards the word array only when the first word
        /// contains "debug" in any case, so "Debug on" passes ["Debug", "on"] and "status" is
        /// dropped.
        /// </summary>
        public void ConsoleCommand(SimplSharpString cmd)
        {
            var arg = cmd.ToString().Split(' ');
            if (arg[0].ToLower().Contains("debug"))
            {
                Debug.ConsoleCommand(arg);
            }
        }

        #endregion

        public SwitcherProtocol(TcpTransport transport, byte id, string ipAddress, int port, ushort numZones)
            : base(transport, id)
        {
            _ipAddress = ipAddress;
            _port = port;
            // The framework transport is stopped at once; the device link is requested later in
            // Initialize through CreateTCPConnection, using the stored address and port.
            transport.Stop();
            _numZones = numZones;
        }

        #region Lifetime Overrides
        /// <summary>
        /// Device specific initialize
        /// </summary>
        public override void Initialize(object driverData)
        {
            base.Initialize(driverData);

            // Guard so a second Initialize reuses the existing controller and connection; after
            // Dispose nulls it, the next Initialize builds a new one.
            if (instance == null)
            {
                instance = new BowersAndWilkinsCDA();

                // Handlers are attached before the connection is requested, so reports raised once
                // it connects find them. The three feedback delegates are assigned with =,
                // replacing any previous handler, while connection status is added with +=.
                instance.MuteDelegate = new BowersAndWilkinsCDA.TwoIntegerDelegate(_onMuteDelegate);
                instance.VolumeDelegate = new BowersAndWilkinsCDA.TwoIntegerDelegate(_onVolumeDelegate);
                instance.PowerDelegate = new BowersAndWilkinsCDA.TwoIntegerDelegate(_onPowerDelegate);
                instance.ConnectionStatusValueDelegate += new BowersAndWilkinsCDA.IntegerDelegate(_onConnectionStatusDelegate);
                // The int port is cast to ushort without a check, so 70000 would become 4464.
                instance.CreateTCPConnection(_ipAddress, (ushort)_port, _numZones);
            }
        }

        /// <summary>
        /// Disconnect any attached devices and protocol go byebye :(
        /// </summary>
        public override void Dispose()
        {
            DBG.v(this + ".Dispose instance = " + instance);
            if (instance != null)
            {
                // Handlers are detached before the controller is disposed, so it keeps no delegate
                // pointing back at this protocol.
                instance.MuteDelegate = null;
                instance.VolumeDelegate = null;
                instance.PowerDelegate = null;
                // Removing with a new delegate works because delegates compare equal when target
                // and method match, so this undoes the += in Initialize.
                instance.ConnectionStatusValueDelegate -= new BowersAndWilkinsCDA.IntegerDelegate(_onConnectionStatusDelegate);
                instance.Dispose();
                // Nulling lets a later Initialize create a fresh controller.
                instance = null;
            }

            base.Dispose();
        }

        #endregion

        #region BowersAndWilkinsCDA Delegate Events

        /// <summary>
        /// Zone n maps to extender "OUTPUT#n"; state 1 sets Muted true and any other value sets it
        /// false, so zone 2 with state 0 unmutes "OUTPUT#2".
        /// </summary>
        private void _onMuteDelegate(ushort zone, ushort state)
        {
            DBG.d(string.Format("_onMuteFeedback output {0} - level {1}", zone, state));
            string ApiIdent = string.Format("OUTPUT#{0}", zone);
            DBG.v(string.Format("_onMuteFeedback - ApiIdentifier : {0}", ApiIdent));
            if (ApiIdent.HasValue())
            {
                var avExtender = GetExtenderByApiIdentifier(ApiIdent);
                avExtender.Muted = state == 1;
                DBG.v(string.Format("_onMuteFeedback - avExtender : {0} - level : {1}", avExtender.ApiIdentifier, state == 1));
            }
        }

        private void _onVolumeDelegate(ushort zone, ushort level)
        {
            DBG.i(string.Format("_onVolumeFeedback output {0} - level {1}", zone, level));
            string ApiIdent = string.Format("OUTPUT#{0}", zone);
            DBG.d(string.Format("_onVolumeFeedback - ApiIdentifier : {0}", ApiIdent));
            if (ApiIdent.HasValue())
            {
                var avExtender = GetExtenderByApiIdentifier(ApiIdent);
                // The reported level is copied as VolumePercent with no scaling, just as
                // ExtenderSetVolume passes its value to SetVolume unscaled.
                avExtender.VolumePercent = level;
                DBG.d(string.Format("onVolumeDelegate - avExtender : {0} - level : {1}", avExtender.ApiIdentifier, level));
            }
        }

        private void _onPowerDelegate(ushort zone, ushort state)
        {
            DBG.d(string.Format("_onPowerFeedback output {0} - level {1}", zone, state));
            string ApiIdent = string.Format("OUTPUT#{0}", zone);
            DBG.v(string.Format("_onPowerFeedback - ApiIdentifier : {0}", ApiIdent));
            if (ApiIdent.HasValue())
            {
                var avExtender = GetExtenderByApiIdentifier(ApiIdent);
                // State 1 means powered on; any other value is treated as off.
                avExtender.PowerIsOn = state == 1;
                DBG.v(string.Format("_onPowerFeedback - avExtender : {0} - level : {1}", avExtender.ApiIdentifier, state == 1));
            }
        }

        private void _onConnectionStatusDelegate(ushort status)
        {
            DBG.d(string.Format("_onConnectionStatusFeedback - status {0}", status));
            // Only status 1 reports connected; 0 or any other value reports disconnected.
            ConnectionChanged(1 == status);
        }
        #endregion

        /// <summary>
        /// Strips the "OUTPUT#" and "INPUT#" prefixes and parses the rest, so "OUTPUT#2" gives 2.
        /// Text that is empty, non-numeric, negative or above 65535, such as "ZONE2" or
        /// "OUTPUT#70000", throws, is logged and yields 0, which callers treat as no zone.
        /// </summary>
        private ushort GetIdFromIdent(string ident)
        {
            try
            {
                return Convert.ToUInt16(ident.Replace("OUTPUT#", "").Replace("INPUT#", ""));
            }
            catch (Exception ex)
            {
                DBG.e(string.Format("Could not get id from : {0}", ident));
                DBG.e(ex.ToString());
            }
            return 0;
        }

        #region Switching methods

        /// <summary>
        /// Routing only logs when both ids are present; no command is sent to the controller.
        /// </summary>
        public override void RouteVideoInput(string inputId, string outputId)
        {
            if (!String.IsNullOrEmpty(inputId) && !String.IsNullOrEmpty(outputId))
            {
                DBG.i("RouteVideoInput, inputId ====> " + inputId + " , outputId ====> " + outputId);
            }
        }

        public override void RouteAudioInput(string inputId, string outputId)
        {
            if (!String.IsNullOrEmpty(inputId) && !String.IsNullOrEmpty(outputId))
            {
                DBG.i("RouteAudioInput, inputId ====> " + inputId + " , outputId ====> " + outputId);
            }
        }

        #endregion



        #region Extender Command Methods

        /// <summary>
        /// Enable setting an AudioVideo volume level
        /// </summary>
        public override void ExtenderSetVolume(AudioVideoExtender extender, uint volume)
        {
            DBG.i(string.Format("Extender {0} to Volume {1}", extender.ApiIdentifier, volume));
            if (!string.IsNullOrEmpty(extender.ApiIdentifier))
            {
                // ExtenderSetVolume and the mute and power methods below share this pattern: parse
                // the zone from the extender identifier and call the controller only for a
                // non-zero zone.
                ushort id = GetIdFromIdent(extender.ApiIdentifier);

                if (id > 0)
                {
                    // The uint volume is cast to ushort unchecked, so 65537 would arrive as 1.
                    instance.SetVolume(id, (ushort)volume);
                }
            }
        }

        /// <summary>
        /// Enable muting the AudioVideo device
        /// </summary>
        public override void ExtenderMute(AudioVideoExtender extender)
        {
            // The base class handler runs before the command is sent to the controller.
            base.ExtenderMute(extender);
            DBG.i(string.Format("Extender {0} to Mute", extender.ApiIdentifier));
            if (!string.IsNullOrEmpty(extender.ApiIdentifier))
            {
                ushort id = GetIdFromIdent(extender.ApiIdentifier);

                if (id > 0)
                {
                    // Mute, MuteOn and MuteOff each map to their own controller call; this one
                    // sends Mute with only the zone and no on or off value.
                    instance.Mute(id);
                }
            }
        }

        /// <summary>
        /// Enable Mute The AudioVideo device
        /// </summary>
        public override void ExtenderMuteOn(AudioVideoExtender extender)
        {
            base.ExtenderMuteOn(extender);
            DBG.i(string.Format("Extender {0} to MuteOn", extender.ApiIdentifier));
            if (!string.IsNullOrEmpty(extender.ApiIdentifier))
            {
                ushort id = GetIdFromIdent(extender.ApiIdentifier);

                if (id > 0)
                {
                    instance.MuteOn(id);
                }
            }
        }

        /// <summary>
        /// Enable unmuting the AudioVideo device
        /// </summary>
        public override void ExtenderMuteOff(AudioVideoExtender extender)
        {
            base.ExtenderMuteOff(extender);
            DBG.i(string.Format("Extender {0} to MuteOff", extender.ApiIdentifier));
            if (!string.IsNullOrEmpty(extender.ApiIdentifier))
            {
                ushort id = GetIdFromIdent(extender.ApiIdentifier);

                if (id > 0)
                {
                    instance.MuteOff(id);
                }
            }
        }

        /// <summary>
        /// Enable Power On AudioVideo device
        /// </summary>
        public override void ExtenderPowerOn(AudioVideoExtender extender)
        {
            // Power methods follow the same order: base handler, log, then PowerOn or PowerOff for
            // the parsed zone.
            base.ExtenderPowerOn(extender);
            DBG.i(string.Format("Extender {0} to PowerOn", extender.ApiIdentifier));
            if (!string.IsNullOrEmpty(extender.ApiIdentifier))
            {
                ushort id = GetIdFromIdent(extender.ApiIdentifier);

                if (id > 0)
                {
                    instance.PowerOn(id);
                }
            }
        }

        /// <summary>
        /// Enable Power Off AudioVideo device
        /// </summary>
        public override void ExtenderPowerOff(AudioVideoExtender extender)
        {
            base.ExtenderPowerOff(extender);
            DBG.i(string.Format("Extender {0} to PowerOff", extender.ApiIdentifier));
            if (!string.IsNullOrEmpty(extender.ApiIdentifier))
            {
                ushort id = GetIdFromIdent(extender.ApiIdentifier);

                if (id > 0)
                {
                    instance.PowerOff(id);
                }
            }
        }
        #endregion

        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            // The attribute id is logged whether or not EnableLogging is set; empty values are
            // then ignored for every attribute.
            Log("attributeId" + attributeId);
            if (string.IsNullOrEmpty(attributeValue))
            {
                if (EnableLogging)
                {
                    Log("User attribute value was null or empty");
                }
                return;
            }

            switch (attributeId)
            {
                case "Support":
                    // Lets a value such as "debug ..." reach ConsoleCommand, which acts only on
                    // debug commands.
                    ConsoleCommand(attributeValue);
                    break;
                case "SubnetMask":
                    // The subnet mask and MAC address are handed to the controller only after
                    // Janus.Utils.IP validation; rejected values are logged and the controller
                    // property is left unchanged.
                    if (Janus.Utils.IP.validateNetMask(attributeValue))
                    {
                        this.instance.SubnetMask = attributeValue;
                    }
                    else
                    {
                        if (EnableLogging)
                        {
                            Log("Invalid Subnet Mask: " + attributeValue);
                        }
                    }
                    break;
                case "MACAddress":
                    if (Janus.Utils.IP.validateMacAddress(attributeValue))
                    {
                        this.instance.MACAddress = attributeValue;
                    }
                    else
                    {
                        if (EnableLogging)
                        {
                            Log("Invalid MAC Address: " + attributeValue);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Boolean attributes are accepted and ignored.
        /// </summary>
        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
        }
    }
}

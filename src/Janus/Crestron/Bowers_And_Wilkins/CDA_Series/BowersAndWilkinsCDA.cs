// The amplifier's own control protocol was not available, so this library speaks a plain one of its
// own: ASCII lines ended by CR LF. Sent: VOL z n, MUTE z (toggle), MUTEON z, MUTEOFF z, POWERON z,
// POWEROFF z, STATUS z, SUBNET mask, MAC address. Received: VOL z n, MUTE z 0|1, POWER z 0|1.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Janus.Crestron.Bowers_And_Wilkins.CDA_Series
{
    /// <summary>
    /// TCP link to a CDA amplifier, for zones 1 to the count given to CreateTCPConnection.
    /// </summary>
    public class BowersAndWilkinsCDA
    {
        public delegate void TwoIntegerDelegate(ushort zone, ushort value);
        public delegate void IntegerDelegate(ushort value);

        public TwoIntegerDelegate VolumeDelegate;
        public TwoIntegerDelegate MuteDelegate;
        public TwoIntegerDelegate PowerDelegate;
        public IntegerDelegate ConnectionStatusValueDelegate;

        private static readonly Janus.Debug.Debug DBG = Janus.Debug.Debug.DBG;

        private readonly object _sendLock = new object();
        private TcpClient _client;
        private NetworkStream _stream;
        private ushort _numZones;

        #region Settings
        public string SubnetMask
        {
            get;
            set
            {
                field = value;
                Send("SUBNET " + value);
            }
        }

        public string MACAddress
        {
            get;
            set
            {
                field = value;
                Send("MAC " + value);
            }
        }
        #endregion

        #region Connection
        /// <summary>
        /// Opens the link in the background; once it is up, the state of every zone is asked for.
        /// </summary>
        public void CreateTCPConnection(string address, ushort port, ushort numZones)
        {
            _numZones = numZones;
            _client = new TcpClient();
            new Thread(delegate () { Run(address, port); }) { IsBackground = true }.Start();
        }

        private void Run(string address, ushort port)
        {
            try
            {
                _client.Connect(address, port);
                lock (_sendLock)
                {
                    _stream = _client.GetStream();
                }
                ConnectionStatusValueDelegate?.Invoke(1);
                for (ushort zone = 1; zone <= _numZones; zone++)
                {
                    Send("STATUS " + zone);
                }

                var reader = new StreamReader(_stream, Encoding.ASCII);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Receive(line);
                }
            }
            catch (Exception ex)
            {
                DBG.e(string.Format("CDA link ended : {0}", ex.Message));
            }

            lock (_sendLock)
            {
                _stream = null;
            }
            _client.Close();
            ConnectionStatusValueDelegate?.Invoke(0);
        }

        public void Dispose()
        {
            _client?.Close();
        }
        #endregion

        #region Commands
        public void SetVolume(ushort zone, ushort volume)
        {
            SendZone(zone, string.Format("VOL {0} {1}", zone, volume));
        }

        public void Mute(ushort zone)
        {
            SendZone(zone, "MUTE " + zone);
        }

        public void MuteOn(ushort zone)
        {
            SendZone(zone, "MUTEON " + zone);
        }

        public void MuteOff(ushort zone)
        {
            SendZone(zone, "MUTEOFF " + zone);
        }

        public void PowerOn(ushort zone)
        {
            SendZone(zone, "POWERON " + zone);
        }

        public void PowerOff(ushort zone)
        {
            SendZone(zone, "POWEROFF " + zone);
        }

        private void SendZone(ushort zone, string command)
        {
            if (zone < 1 || zone > _numZones)
            {
                DBG.e(string.Format("CDA has no zone {0} : {1}", zone, command));
                return;
            }
            Send(command);
        }

        private void Send(string command)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(command + "\r\n");
            lock (_sendLock)
            {
                if (_stream == null)
                {
                    DBG.e(string.Format("CDA not connected : {0}", command));
                    return;
                }
                try
                {
                    _stream.Write(bytes, 0, bytes.Length);
                }
                catch (IOException ex)
                {
                    DBG.e(string.Format("CDA could not send {0} : {1}", command, ex.Message));
                }
            }
        }
        #endregion

        #region Feedback
        /// <summary>
        /// Hands a VOL, MUTE or POWER line to its delegate as (zone, value).
        /// </summary>
        private void Receive(string line)
        {
            DBG.v(string.Format("CDA received : {0}", line));
            string[] words = line.Split(' ');
            ushort zone;
            ushort value;
            if (words.Length != 3 || !ushort.TryParse(words[1], out zone) || !ushort.TryParse(words[2], out value) || zone < 1 || zone > _numZones)
            {
                return;
            }

            TwoIntegerDelegate feedback = words[0] == "VOL" ? VolumeDelegate : words[0] == "MUTE" ? MuteDelegate : words[0] == "POWER" ? PowerDelegate : null;
            feedback?.Invoke(zone, value);
        }
        #endregion
    }
}

using System.Globalization;
using System.Text.RegularExpressions;

namespace Janus.Utils
{
    /// <summary>
    /// Rules for the network settings that an installer types.
    /// </summary>
    public class IP
    {
        /// <summary>
        /// Four dotted numbers from 0 to 255 whose one bits all stand left of the zero bits.
        /// </summary>
        public static bool validateNetMask(string mask)
        {
            string[] parts = mask.Split('.');
            if (parts.Length != 4)
            {
                return false;
            }

            uint bits = 0;
            foreach (string part in parts)
            {
                byte value;
                if (!byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                {
                    return false;
                }
                bits = (bits << 8) | value;
            }

            // The zero bits, inverted, must be one run at the right: adding one then clears them all.
            uint zeros = ~bits;
            return (zeros & (zeros + 1)) == 0;
        }

        /// <summary>
        /// Six pairs of hex digits split by one separator, ':' or '-'.
        /// </summary>
        public static bool validateMacAddress(string address)
        {
            return Regex.IsMatch(address, @"\A[0-9A-Fa-f]{2}([:-])[0-9A-Fa-f]{2}(\1[0-9A-Fa-f]{2}){4}\z");
        }
    }
}

using System.Net;

namespace PeekVpn.Common
{
    public static class IpAddressHelper
    {

        public static uint ConvertFromIpAddressToInteger(this IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes); // flip big-endian(network order) to little-endian
            }

            return BitConverter.ToUInt32(bytes, 0);
        }

        public static IPAddress ConvertFromIntegerToIpAddress(this uint ipAddress)
        {
            byte[] bytes = BitConverter.GetBytes(ipAddress);

            if (BitConverter.IsLittleEndian)
            {
                // Reversing puts the most significant byte first, the order the IPAddress
                // constructor expects.
                Array.Reverse(bytes);
            }

            return new IPAddress(bytes);
        }

    }
}

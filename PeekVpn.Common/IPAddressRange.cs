/*
 * Represents an inclusive span of IPv4 addresses and yields every address in it, in order, by
 * turning both ends into 32-bit integers and counting up from one to the other.
 */
using System.Collections;
using System.Net;

namespace PeekVpn.Common
{
    public class IPAddressRange : IEnumerable<IPAddress>
    {

        private IPAddress _from;
        private IPAddress _to;

        public IPAddressRange(IPAddress from, IPAddress to)
        {
            this._from = from;
            this._to = to;
        }

        public IEnumerator<IPAddress> GetEnumerator()
        {
            uint fromIndex = _from.ConvertFromIpAddressToInteger();
            uint toIndex = _to.ConvertFromIpAddressToInteger();
            for (UInt64 i = fromIndex; i <= toIndex; i++)
            {
                yield return ((UInt32)i).ConvertFromIntegerToIpAddress();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return _from.ToString() + "-" + _to.ToString();
        }

    }
}

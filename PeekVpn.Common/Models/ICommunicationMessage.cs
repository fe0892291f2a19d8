/*
 * Empty base class marking the types that StreamMessenger may send and deserialize.
 */
namespace PeekVpn.Common.Models
{
    public class ICommunicationMessage
    {
    }

}

using Newtonsoft.Json;
using PeekVpn.Common.Models;
using Serilog;
using System.Net.Quic;
using System.Text;

namespace PeekVpn.Common
{
    public static class StreamMessenger
    {
        public static async Task SendMessage<T>(this QuicStream stream, T message) where T : ICommunicationMessage
        {

            var messageContainer = new MessageContainer
            {
                Message = JsonConvert.SerializeObject(message),
                Type = typeof(T),
            };

            var containerString = JsonConvert.SerializeObject(messageContainer);

            await stream.WriteAsync(Encoding.UTF8.GetBytes(containerString));
        }

        public static async Task<ICommunicationMessage?> ReadMessage(this QuicStream stream, CancellationToken cancellationToken)
        {
            var buffer = new byte[1024];
            var messageStringBuilder = new StringBuilder();
            while (!cancellationToken.IsCancellationRequested)
            {
                var chars = await stream.ReadAsync(buffer, cancellationToken);
                var receivedString = Encoding.UTF8.GetString(buffer, 0, chars);
                messageStringBuilder.Append(receivedString);
                if (chars < buffer.Length)
                {
                    break;
                }
            }

            var messageString = messageStringBuilder.ToString();
            if (String.IsNullOrEmpty(messageString))
            {
                Log.Logger.Warning("Received empty string instead of message");
                return null;
            }

            MessageContainer messageContainer = null;
            try
            {
                messageContainer = JsonConvert.DeserializeObject<MessageContainer>(messageString);
            }
            catch(Exception e) 
            {
                throw new Exception("Unable do Deserialize Object '" + messageString + "'", e);
            }
        
            try
            {
                if (!typeof(ICommunicationMessage).IsAssignableFrom(messageContainer?.Type))
                {
                    throw new InvalidOperationException("Message type is not a communication message");
                }

                return JsonConvert.DeserializeObject(messageContainer?.Message, messageContainer.Type) as ICommunicationMessage;
            }
            catch (Exception e)
            {
                throw new Exception("Unable do Deserialize Message Object '" + messageContainer?.Message + "'", e);
            }

        }


    }
}

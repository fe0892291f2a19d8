/*
 * Sends and receives typed messages over a QUIC stream as JSON. SendMessage serializes the
 * payload, wraps it in a MessageContainer together with its type, and writes the container as
 * UTF-8. ReadMessage reads until the outer braces balance, parses the container, then deserializes
 * the inner JSON as the recorded type, accepting only ICommunicationMessage subclasses. No length
 * prefix is written, so message boundaries depend only on brace counting.
 */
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

            // The recorded Type is the generic argument, not the runtime type, so a subclass
            // passed as its base type is read back as the base.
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
            // A stateful decoder keeps multi-byte UTF-8 sequences intact when they are split
            // across reads.
            var decoder = Encoding.UTF8.GetDecoder();
            var receivedChars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            var depth = 0;
            var inString = false;
            var escaped = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                var bytesRead = await stream.ReadAsync(buffer, cancellationToken);
                var charCount = decoder.GetChars(buffer, 0, bytesRead, receivedChars, 0);
                messageStringBuilder.Append(receivedChars, 0, charCount);
                var complete = false;
                foreach (var c in receivedChars.AsSpan(0, charCount))
                {
                    // Tracks whether the scan is inside a JSON string, so braces and quotes inside
                    // strings, including escaped quotes, do not change the depth; complete is set
                    // when the outermost object closes.
                    if (escaped) escaped = false;
                    else if (c == '\\') escaped = inString;
                    else if (c == '"') inString = !inString;
                    else if (!inString && c == '{') depth++;
                    else if (!inString && c == '}') complete = --depth == 0;
                }

                // A zero-byte read means the peer has ended the stream.
                if (bytesRead == 0 || complete)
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
                // IsAssignableFrom returns false for a null type, so a null container or a missing
                // type is rejected here.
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

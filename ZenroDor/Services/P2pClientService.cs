/*
 * Runs a QUIC client session to one server over two bidirectional streams. The first stream opened
 * carries length-prefixed data through SendData and ReceiveData. The second carries messages:
 * SendMessage writes them, and a background loop raises the ones it reads through OnMessage.
 * Connect must run before any other member, since it sets the server info, the cancellation source
 * and both streams; Disconnect cancels that source and disposes everything.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Quic;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using ZenroDor.Commons;
using ZenroDor.Models;
using PeekVpn.Common;
using PeekVpn.Common.Models;
using Serilog;

namespace ZenroDor.Services;

internal class P2pClientService
{
    private QuicConnection _connection;
    private QuicStream _transportStream;
    private QuicStream _communicationStream;
    private ServerInfo _serverInfo;
    private CancellationTokenSource _cancellationTokenSource;

    public async Task Connect(ServerInfo serverInfo)
    {
        _serverInfo = serverInfo;
        var options = CreateConnectionOptions();
        _cancellationTokenSource = new();

        try
        {
            _connection = await QuicConnection.ConnectAsync(options);
        }
        catch (AuthenticationException aex)
        {
            throw new UserException("Authentication error");
        }
        catch (Exception ex)
        {
            throw new UserException("Unable to connect to the server");
        }

        _transportStream = await _connection.OpenOutboundStreamAsync(QuicStreamType.Bidirectional,
            _cancellationTokenSource.Token);
        _communicationStream = await _connection.OpenOutboundStreamAsync(QuicStreamType.Bidirectional,
            _cancellationTokenSource.Token);
        // The reader runs on the thread pool and is not awaited, so Connect returns as soon as
        // both streams are open.
        Task.Run(MessageReader);
    }

    private async Task MessageReader()
    {
        while (!_cancellationTokenSource.IsCancellationRequested)
        {
            try
            {
                var message = await _communicationStream.ReadMessage(_cancellationTokenSource.Token);
                // A null message ends the loop, as does any exception; only non-QUIC errors are
                // logged.
                if (message is null) break;
                OnMessage?.Invoke(message);
            }
            catch (QuicException)
            {
                break;
            }
            catch (Exception ex)
            {
                Log.Logger.Warning(ex, "Unable to read a message");
                break;
            }
        }
    }

    /// <summary>
    /// Completes as soon as either direction of either stream closes; it needs Connect to have set
    /// both streams.
    /// </summary>
    public Task WaitConnectionEnd()
    {
        return Task.WhenAny([
            _transportStream.ReadsClosed,
            _transportStream.WritesClosed,
            _communicationStream.ReadsClosed,
            _communicationStream.WritesClosed,
        ]);
    }

    public async Task SendMessage<T>(T message) where T : ICommunicationMessage
    {
        await _communicationStream.SendMessage(message);
    }

    public async Task<int> SendData(byte[] buffer, int count)
    {
        // Frames the payload with a 2-byte big-endian length, so count must fit in 0..65535: for
        // count 1500 the header is 05 DC and 1502 bytes are written. The returned value excludes
        // the header.
        Span<byte> span = new byte[count + 2];
        BinaryPrimitives.WriteUInt16BigEndian(span, (ushort)count);
        buffer.AsSpan(0, count).CopyTo(span.Slice(2));

        await _transportStream.WriteAsync(span.ToArray()).ConfigureAwait(false);
        return count;
    }

    public async Task<byte[]> ReceiveData(byte[] buffer, CancellationToken cancellationToken)
    {
        // No length prefix is parsed here; the bytes come back as read, copied into a new array,
        // which is empty when the read returns 0.
        var count = await _transportStream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
        return buffer[..count];
    }

    public async Task Disconnect()
    {
        // Cancelling first stops the reader loop; the null checks let this run after a failed or
        // absent Connect.
        _cancellationTokenSource?.Cancel();
        if (_connection is not null)
            await _connection.DisposeAsync();
        if (_transportStream is not null)
            await _transportStream.DisposeAsync();
        if (_communicationStream is not null)
            await _communicationStream.DisposeAsync();
    }

    public IPAddress[] GetExcludedIpAddresses()
    {
        return [_serverInfo.EndPoint.Address];
    }

    private QuicClientConnectionOptions CreateConnectionOptions()
    {
        // Idle connections close after 120 seconds; the TLS handshake uses the server's Sni as
        // host name and offers only the h3 protocol.
        return new()
        {
            IdleTimeout = TimeSpan.FromSeconds(120),
            RemoteEndPoint = _serverInfo.EndPoint,
            DefaultStreamErrorCode = 10,
            DefaultCloseErrorCode = 11,
            ClientAuthenticationOptions = new()
            {
                TargetHost = _serverInfo.Sni,
                ApplicationProtocols =
                [
                    new SslApplicationProtocol("h3")
                ],
            }
        };
    }

    private event DataHandler OnRespond = _ => { };
    public event MessageHandler OnMessage = _ => { };
}

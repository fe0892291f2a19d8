/*
 * Runs a VPN session loop that picks a server, connects over the P2P service, obtains a tunnel
 * address, configures a Wintun adapter and system routes, and then pumps IP packets between the
 * adapter and the connection. Start launches the loop in the background, and Stop cancels the
 * shared token and disconnects. Each loop pass has its own linked token, which stops the receiver
 * and sender pumps, and a finally block that restores network settings and ends the adapter
 * session. On errors the loop waits 15 seconds and tries again until it is cancelled. An expired
 * subscription stops the loop for good.
 */
using ZenroDor.Commons;
using ZenroDor.Models;
using PeekVpn.Common.Models;
using Serilog;
using System.Buffers;
using System.Buffers.Binary;
using System.Net;
using System.Net.Quic;
using System.Runtime.InteropServices;

namespace ZenroDor.Services;

internal class VpnClientService
{
    /// <summary>
    /// Starts out holding an empty delegate, so it is never null unless a subscriber removes it.
    /// </summary>
    public event StatusChangeHandler OnStatusChanged = (_, _) => { };

    private readonly P2pClientService _p2pService;
    /// <summary>
    /// The Wintun adapter handle is opened or created once and then reused by later sessions; only
    /// the sessions are ended on each pass.
    /// </summary>
    private nint _adapter = nint.Zero;
    /// <summary>
    /// Filled by StartInternal before any session and read by InstallVpnClient and
    /// UninstallVpnClient; it stays null until the first scan succeeds.
    /// </summary>
    private NetworkConfiguration _defaultNetworkConfig = null!;
    /// <summary>
    /// Shared stop signal checked by the outer loop and by both packet pumps; Stop cancels it.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = null!;
    private RemoteService _remoteClientService = null!;
    private KillSwitchService _killSwitchService = null!;
    private SplitTunnelService _splitTunnelService = null!;

    private DataCounter _statistic;
    private ServerInfo _selectedServer = null!;
    /// <summary>
    /// Holds the running loop, so a later StartInternal can wait for a previous run to finish.
    /// </summary>
    private Task _startTask = null!;


    /// <summary>
    /// 4194304 bytes (4 MiB) serves both as the size of the rented receive buffer and as the Wintun
    /// ring capacity passed to CreateAdapterSession.
    /// </summary>
    const uint DataMessageLimit = 4194304;

    public VpnClientService(
        P2pClientService p2pService,
        RemoteService remoteClientService,
        KillSwitchService killSwitchService,
        SplitTunnelService splitTunnelService)
    {
        _p2pService = p2pService;
        _statistic = new DataCounter();
        _remoteClientService = remoteClientService;
        _killSwitchService = killSwitchService;
        _splitTunnelService = splitTunnelService;
    }

    public DataCounter Statistic => _statistic;

    public ServerInfo SelectedServerInfo => _selectedServer;

    /// <summary>
    /// Returns as soon as StartInternal reaches its first await; the rest of the run continues in
    /// _startTask, and failures are reported through OnStatusChanged.
    /// </summary>
    public async Task Start(string countryIso3Code, string city)
    {
        _startTask = StartInternal(countryIso3Code, city);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Maps the remote response to a ServerInfo: an explicit failure with code "sub-expired"
    /// becomes SubscriptionExpiredException, and any other non-success becomes a UserException that
    /// shows the server's error text.
    /// </summary>
    private async Task<ServerInfo> GetServer(string countryIso3Code, string city, uint iteration)
    {
        var serverResponse = await _remoteClientService.GetServerInfoAsync(countryIso3Code, city);
        if (serverResponse?.Success == false && serverResponse.ErrorCode == "sub-expired")
        {
            throw new SubscriptionExpiredException();
        }
        if (serverResponse?.Success != true)
        {
            throw new UserException("Oops. " + serverResponse!.Error + ". Please try again.");
        }

        return new ServerInfo
        {
            EndPoint = new IPEndPoint(IPAddress.Parse(serverResponse.Server.Ip), Convert.ToInt32(serverResponse.Server.Port)),
            Token = serverResponse.Server.ServerToken,
            CountryName = serverResponse.Server.CountryName,
            Sni =  serverResponse.Server.Sni,
            IsRelay = serverResponse.Server.IsRelay
        };
    }

    private async Task StartInternal(string countryIso3Code, string city)
    {
        OnStatusChanged?.Invoke(VpnClientServiceStatus.Connecting, "Preparing the configuration..");
        // StartInternal runs synchronously up to here before Start reassigns _startTask, so this
        // still sees the previous run and waits for it to end first.
        if (_startTask != null && !_startTask.IsCompleted)
        {
            await _startTask;
        }
        _cancellationTokenSource = new CancellationTokenSource();
        _statistic.Start();

        try
        {
            _defaultNetworkConfig = await NetworkConfigurator.ScanDefaultConfiguration();
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "Unable to detect network configuration");
            OnStatusChanged?.Invoke(VpnClientServiceStatus.Error, "Unable to detect your network configuration");
            return;
        }

        // Validate returns a non-empty message when the scanned configuration cannot be used, and
        // the run then ends without connecting.
        var validationResult = _defaultNetworkConfig.Validate();
        if (!string.IsNullOrEmpty(validationResult))
        {
            OnStatusChanged?.Invoke(VpnClientServiceStatus.Error, "Invalid network configuration: " + validationResult);
            return;
        }
        // Set only after a session has been fully established, so the finally block can wait for
        // both pumps before it ends the session.
        Task? adapterDisposeTask = null;

        var iteration = 0u;
        while (!_cancellationTokenSource.IsCancellationRequested)
        {
            // Stays zero if setup fails early; ReleaseAdapterSession skips a zero handle.
            var session = nint.Zero;
            try
            {
                OnStatusChanged?.Invoke(VpnClientServiceStatus.Connecting, "Looking for a server..");
                _selectedServer = await GetServer(countryIso3Code, city, iteration);

                OnStatusChanged?.Invoke(VpnClientServiceStatus.Connecting, "Connecting..");
                await _p2pService.Connect(_selectedServer);

                // request address allocation
                var assignedAddress = await RequestAddressAllocation(_selectedServer);
                if (assignedAddress is null)
                {
                    throw new UserException("The server refused the connection.");
                }

                OnStatusChanged?.Invoke(VpnClientServiceStatus.Connecting, "Updating settings..");
                session = await InstallVpnClient(IPAddress.Parse(assignedAddress!.Address));
                if (session == nint.Zero)
                {
                    throw new UserException("Unable to create session");
                }

                // Linked to the global token so that either Stop or the end of this one session
                // stops the pumps.
                using var sessionCancellation = CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token);
                var dataSender = await DataSender(session, sessionCancellation.Token);
                var dataReceiver = await DataReceiver(session, sessionCancellation.Token);


                OnStatusChanged?.Invoke(VpnClientServiceStatus.Connected, string.Empty);

                // The session lasts until either pump exits or the P2P connection reports its end,
                // whichever comes first.
                await Task.WhenAny(new[] { dataReceiver, dataSender, _p2pService.WaitConnectionEnd() });
                // Tells the pump that is still running to leave its loop.
                sessionCancellation.Cancel();
                adapterDisposeTask = Task.WhenAll(new[] { dataReceiver, dataSender });
                OnStatusChanged?.Invoke(VpnClientServiceStatus.Stopped, string.Empty);
            }
            catch (SubscriptionExpiredException)
            {
                // Cancelling here makes the while condition fail, so no reconnect is attempted.
                _cancellationTokenSource.Cancel();
                OnStatusChanged?.Invoke(VpnClientServiceStatus.SubscriptionExpired, "Your subscription has expired. Please renew it to continue using the service.");
                return;
            }
            catch (Exception ex)
            {
                // Exceptions thrown while Stop is tearing things down end the loop quietly instead
                // of reporting an error and retrying.
                if (_cancellationTokenSource.IsCancellationRequested) //is stopping
                {
                    return;
                }

                Log.Logger.Warning(ex, "Unexpected error");
                OnStatusChanged?.Invoke(VpnClientServiceStatus.Error, "Unexpected error");
                // Waits 15 seconds before the next pass picks a server again.
                await Task.Delay(1000 * 15);
            }
            finally
            {
                // This order matters: the connection and network settings are restored first, then
                // both pumps are awaited so that neither still touches the session handle when it
                // is ended.
                await _p2pService.Disconnect();
                await UninstallVpnClient();
                if (adapterDisposeTask != null) await adapterDisposeTask; // wait for data sender and receiver to stop
                ReleaseAdapterSession(session);
                adapterDisposeTask = null;
            }
            iteration++;
        }
    }

    /// <summary>
    /// Sends an allocation request with the server token and waits up to 60 seconds for an
    /// AddressAllocatedMessage. It returns null on timeout. The handler removes itself on the first
    /// matching message, and the timeout path removes it too, so no handler is left subscribed
    /// after either outcome.
    /// </summary>
    private async Task<AddressAllocatedMessage?> RequestAddressAllocation(ServerInfo serverInfo)
    {
        var timeout = TimeSpan.FromSeconds(60);
        var tcs = new TaskCompletionSource<AddressAllocatedMessage>();
        MessageHandler? messageHandler = null;
        // Assigned after being declared so the lambda can refer to itself when it unsubscribes.
        messageHandler = message =>
        {
            if (message is AddressAllocatedMessage allocatedMessage)
            {
                _p2pService.OnMessage -= messageHandler;
                tcs.SetResult(allocatedMessage!);
            }
        };
        _p2pService.OnMessage += messageHandler;

        await this.SendMessage(new AddressAllocationRequest
        {
            Token = serverInfo.Token,
            Dummy = "empty"
        });

        if (await Task.WhenAny(tcs.Task, Task.Delay(timeout)) == tcs.Task && tcs.Task.IsCompleted)
        {
            return tcs.Task.Result;
        }
        _p2pService.OnMessage -= messageHandler;
        return null;
    }


    private async Task SendMessage<T>(T message) where T : ICommunicationMessage
    {
        await _p2pService.SendMessage(message);
    }

#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
    /// <summary>
    /// StartNew with an async lambda yields a Task&lt;Task&gt;; awaiting the outer one returns the
    /// inner task, which runs the whole receive loop and is what StartInternal waits on.
    /// </summary>
    private async Task<Task> DataReceiver(nint session, CancellationToken cancellationToken)
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously
    {
        Log.Logger.Information("DataReceiver started");
        return await Task.Factory.StartNew(async () =>
        {
            var outDataPackets = ArrayPool<byte>.Shared.Rent((int)DataMessageLimit);
            try
            {
                // Holds the bytes of a frame that was cut off at the end of the previous read, so
                // they can be put in front of the next read.
                byte[] incompleteData = [];
                while (!_cancellationTokenSource.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        var received = await _p2pService.ReceiveData(outDataPackets, cancellationToken);
                        if (received is null || received.Length == 0) continue;
                        if (incompleteData.Length > 0)
                            received = [.. incompleteData, .. received];

                        var offset = 0;
                        // Each frame is a 2-byte big-endian length followed by that many packet
                        // bytes. Example: 00 03 AA BB CC 00 05 11 yields a 3-byte packet and moves
                        // offset to 5. The remaining 3 bytes claim a length of 5 but carry only 1,
                        // so the loop breaks and those 3 bytes are kept for the next read.
                        for (int messageSize; received.Length - offset >= 2; offset += 2 + messageSize)
                        {
                            messageSize = BinaryPrimitives.ReadUInt16BigEndian(received.AsSpan(offset));
                            if (messageSize > received.Length - offset - 2)
                                break;
                            var packet = received[(offset + 2)..(offset + 2 + messageSize)];

                            // Requests space in the Wintun send ring for the packet that will be
                            // delivered to the local system.
                            var outPacket = WintunWrapper.WintunAllocateSendPacket(session, (uint)packet.Length);
                            if (outPacket == nint.Zero)
                            {
                                if (Marshal.GetLastPInvokeError() == (int)WintunWrapper.WintunErrorCode.WintunRingCapacityExceeded)
                                {
                                    // Handle the exceed capacity event, discarding packets if ring is full. 
                                    // This event is manifested when a connection-oriented protocol application like TCP is trying to send data packets at a rate faster than available throughput. 
                                    // Since no network is properly reliable there is a possibility for packet loss. This is completely normal. 
                                    // The WintunAllocateSendPacket function may return an error indicating the ring is currently capacity exceeded but will not close or terminate the session.

                                    await Task.Delay(25);
                                }
                                else
                                {
                                    _statistic.SetError(1);
                                    Log.Logger.Error("WintunAllocateSendPacket faile empty packet");
                                }

                                // Moves on to the next frame, so the packet that could not be
                                // allocated is dropped.
                                continue;
                            }

                            // Copies the packet byte by byte into unmanaged ring memory before
                            // handing it to Wintun.
                            for (int i = 0; i < packet.Length; i++)
                                Marshal.WriteByte(outPacket, i, packet[i]);

                            _statistic.SetReceived(packet.Length);
                            WintunWrapper.WintunSendPacket(session, outPacket);
                        }
                        // Anything left past the last whole frame, including a lone length byte,
                        // is carried into the next read.
                        incompleteData = received[offset..];
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        _statistic.SetError(1);
                        Log.Logger.Error(ex, "IncomingDataHandler");
                    }
                }
            }
            finally
            {
                // Returns the receive buffer to the pool however the loop ends.
                ArrayPool<byte>.Shared.Return(outDataPackets);
            }
            Log.Logger.Information("DataReceiver stopped");
        }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
    /// <summary>
    /// Reads outgoing packets from the adapter and sends them over the P2P connection. Like
    /// DataReceiver, it returns the inner task of the long-running loop.
    /// </summary>
    private async Task<Task> DataSender(nint session, CancellationToken cancellationToken)
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously
    {
        return await Task.Factory.StartNew(async () =>
        {
            Log.Logger.Information($"DataSender started, session: {session}");

            while (!_cancellationTokenSource.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // A zero handle means no packet is ready, and the loop polls again right away.
                    var packet = WintunWrapper.WintunReceivePacket(session, out uint packetSize);
                    if (packet == nint.Zero)
                        continue;

                    var buffer = ArrayPool<byte>.Shared.Rent((int)packetSize);
                    // The packet is copied into a pooled buffer so that the Wintun packet can be
                    // released before the network send, which may take a while.
                    Marshal.Copy(packet, buffer, 0, (int)packetSize);
                    WintunWrapper.WintunReleaseReceivePacket(session, packet);

                    try
                    {
                        var sendSize = await _p2pService.SendData(buffer, (int)packetSize);
                        _statistic.SetSend(sendSize);
                    }
                    catch (QuicException)
                    {
                        // Rethrown so the outer handler can decide whether the connection is gone;
                        // the finally still returns the buffer.
                        throw;
                    }
                    finally
                    {
                        ArrayPool<byte>.Shared.Return(buffer);
                    }
                }
                catch (QuicException qe)
                {
                    // Only timeout, abort and refusal end the sender, which in turn ends the
                    // session in StartInternal; other QUIC errors are ignored and the loop
                    // continues.
                    if (qe.QuicError == QuicError.ConnectionTimeout || qe.QuicError == QuicError.ConnectionAborted || qe.QuicError == QuicError.ConnectionRefused)
                    {
                        return;
                    }
                }
                catch (TaskCanceledException)
                {
                }
                catch (OperationCanceledException)
                {
                }
                catch (ObjectDisposedException)
                {
                    // A disposed connection or session ends the sender.
                    return;
                }
                catch (Exception ex)
                {
                    _statistic.SetError(1);
                    Log.Logger.Error(ex, "DataSender error");
                }
            }
            Log.Logger.Information("DataSender stopped");
        }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    /// <summary>
    /// Opens the named adapter, or creates it with up to 10 tries spaced 500 ms apart (about 5
    /// seconds of waiting), then starts a session with the given ring capacity. The adapter handle
    /// is cached in _adapter, while the session is new on each call.
    /// </summary>
    private async Task<nint> CreateAdapterSession(string vpnAdapterName, uint capacity)
    {
        var guidExtension = Guid.Empty;
        // Try to open an existing Wintun interface with the name
        if (_adapter == nint.Zero)
            _adapter = WintunWrapper.WintunOpenAdapter(vpnAdapterName);
        if (_adapter == nint.Zero)
        {
            // If the adapter doesn't exist, try to create a new one
            for (var i = 0; i < 10 && _adapter == nint.Zero; ++i)
            {
                _adapter = WintunWrapper.WintunCreateAdapter(vpnAdapterName, vpnAdapterName, ref guidExtension);
                if (_adapter == nint.Zero)
                {
                    await Task.Delay(500);
                }
            }
        }

        if (_adapter == nint.Zero)
        {
            throw new UserException("Failed to create Wintun adapter");
        }

        var session = WintunWrapper.WintunStartSession(_adapter, capacity);
        return session;
    }

    /// <summary>
    /// Collects the addresses that must bypass the tunnel: the P2P endpoints, the IPv4 address of
    /// the API host, and the split-tunnel list, with duplicates removed.
    /// </summary>
    public async Task<IPAddress[]> GetExcludedIpAddresses()
    {
        var splitTunnelList = await _splitTunnelService.GetExcludeList();
        var p2pEndpoints = _p2pService.GetExcludedIpAddresses();
        var apiUri = new Uri(_remoteClientService.BaseUrl);
        var peekApiIp = await DnsHelper.ResolveIpv4(apiUri.DnsSafeHost);
        return p2pEndpoints
                .Concat(new IPAddress[] { peekApiIp })
                .Concat(splitTunnelList)
                .Distinct()
                .ToArray();
    }

    /// <summary>
    /// Creates the session and then reconfigures Windows networking around it. Any failure after
    /// the session exists ends that session before rethrowing, so StartInternal never receives a
    /// half-configured handle.
    /// </summary>
    private async Task<nint> InstallVpnClient(IPAddress clientIpAddress)
    {
        var tunMask = "255.255.255.0";
        var vpnClientAdapterName = "PeekClientAdapter";

        var session = await CreateAdapterSession(vpnClientAdapterName, DataMessageLimit);

        try
        {
            try
            {
                // The address is set on the interface named with a " Tunnel" suffix; a failure
                // here is only logged and setup continues.
                NetworkConfigurator.SetStaticIPv4(vpnClientAdapterName + " Tunnel", clientIpAddress.ToString(), tunMask);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"Unable to set static IP {clientIpAddress}");
            }

            var defaultGateway = IPAddress.Parse(_defaultNetworkConfig.DefaultGateway);
            var defaultInterfaceName = _defaultNetworkConfig.DefaultInterfaceName;
            var defaultInterfaceIndex = _defaultNetworkConfig.DefaultInterfaceIndex;

            // Excluded hosts get a high metric on the physical interface, and the tunnel default
            // route gets a low metric of 5.
            uint defaultInterfaceMetric = 5000;//big number
            uint vpnInterfaceMetric = 5;
            //exclude vpn server ip from routing
            var allExcludedIps = await GetExcludedIpAddresses();
            foreach (var excludedIp in allExcludedIps)
            {
                NetworkConfigurator.AddRoute(
                    excludedIp,
                    IPAddress.Broadcast,
                    defaultGateway,
                    defaultInterfaceIndex,
                    defaultInterfaceMetric);
            }

            var vpnInterfaceIndex = NetworkConfigurator.GetInterfaceIndexByName(vpnClientAdapterName);

            // IPv6 is turned off on the physical interface while connected; UninstallVpnClient
            // turns it back on only if the scanned configuration had it enabled.
            NetworkConfigurator.SetIpv6InterfaceState(defaultInterfaceName, false);

            NetworkConfigurator.AddRoute(
                IPAddress.Any,
                IPAddress.Any,
                NetworkConfigurator.WinTunServerIpv4,
                vpnInterfaceIndex,
                vpnInterfaceMetric);

            // Both DNS servers are set on the tunnel interface and also get host routes through
            // the tunnel.
            NetworkConfigurator.SetDnsClientServerAddress(vpnInterfaceIndex, ["1.1.1.1", "8.8.8.8"]);
            NetworkConfigurator.AddRoute(
                IPAddress.Parse("1.1.1.1"),
                IPAddress.Broadcast,
                NetworkConfigurator.WinTunServerIpv4,
                vpnInterfaceIndex,
                defaultInterfaceMetric);
            NetworkConfigurator.AddRoute(
                IPAddress.Parse("8.8.8.8"),
                IPAddress.Broadcast,
                NetworkConfigurator.WinTunServerIpv4,
                vpnInterfaceIndex,
                defaultInterfaceMetric);

            NetworkConfigurator.SetIpv4InterfaceMtu(vpnInterfaceIndex, 1380);

            // The excluded addresses are passed along so the kill switch can still allow them.
            await _killSwitchService.StartIfEnabled(vpnClientAdapterName, allExcludedIps);

            Log.Logger.Information("Installing VPN Client network params finished.");
            return session;
        }
        catch
        {
            ReleaseAdapterSession(session);
            throw;
        }
    }

    /// <summary>
    /// Ends a session while ignoring a zero handle and any error, so it can be called from cleanup
    /// paths without masking the original exception.
    /// </summary>
    private void ReleaseAdapterSession(nint session)
    {
        try
        {
            if (session != nint.Zero)
            {
                WintunWrapper.WintunEndSession(session);
            }
        }
        catch
        {
            //just ignore
        }
    }

    /// <summary>
    /// Reads the field once into a local so the null check and its later uses see the same object.
    /// It does nothing when no configuration was ever scanned, and errors are logged rather than
    /// thrown so the caller's cleanup can continue.
    /// </summary>
    private async Task UninstallVpnClient()
    {
        var defaultNetworkConfig = _defaultNetworkConfig;
        if (defaultNetworkConfig == null)
        {
            Log.Logger.Warning("Unable to find default network configuration");
            return;
        }

        try
        {
            if (defaultNetworkConfig.IsIpv6Enabled)
            {
                NetworkConfigurator.SetIpv6InterfaceState(defaultNetworkConfig.DefaultInterfaceName, true);
            }
            await _killSwitchService.StopIfEnabled();
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "Unable recover network configuration");
        }
    }

    /// <summary>
    /// Start must have run first so that _cancellationTokenSource exists. Cancelling the token
    /// stops the pumps and the loop, and the disconnect makes WaitConnectionEnd finish so the
    /// current pass leaves its wait.
    /// </summary>
    public async Task Stop()
    {
        OnStatusChanged?.Invoke(VpnClientServiceStatus.Stopping, string.Empty);

        _cancellationTokenSource.Cancel();
        await _p2pService.Disconnect();

        _statistic.Stop();

        OnStatusChanged?.Invoke(VpnClientServiceStatus.Stopped, string.Empty);
    }
}

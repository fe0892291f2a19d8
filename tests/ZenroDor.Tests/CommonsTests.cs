/*
 * Unit tests for DataCounter speed reporting, NetworkConfiguration validation messages, the
 * default-route scan of the machine running the tests, and device id stability.
 */
using ZenroDor.Commons;

namespace ZenroDor.Tests;

public class CommonsTests
{
    [Fact]
    public void DataCounterReportsBytesPerSecondOfItsBusiestTick()
    {
        var counter = new DataCounter();
        counter.Start();

        counter.SetReceived(1000);
        counter.SetSend(300);
        counter.Stop();

        // The expected speeds are five times the byte counts set: 1000 gives 5000 and 300 gives
        // 1500.
        Assert.Equal(5000, counter.GetDownloadSpeed());
        Assert.Equal(1500, counter.GetUploadSpeed());
    }

    [Theory]
    [InlineData(null, "eth0", "Unable to find Default Gateway")]
    [InlineData("not-an-address", "eth0", "Invalid Default Gateway")]
    [InlineData("192.0.2.1", "", "Unable to find Interface Name")]
    [InlineData("192.0.2.1", "eth0", null)]
    public void NetworkConfigurationValidation(string? gateway, string interfaceName, string? expectedError)
    {
        // Each case hits one validation branch in turn: missing gateway, unparsable gateway, empty
        // interface name, and finally a valid pair that gives null.
        var configuration = new NetworkConfiguration { DefaultGateway = gateway, DefaultInterfaceName = interfaceName };

        Assert.Equal(expectedError, configuration.Validate());
    }

    [Fact]
    public async Task ScanDefaultConfigurationFindsThisMachinesDefaultRoute()
    {
        // Depends on the test host having a default route.
        var configuration = await NetworkConfigurator.ScanDefaultConfiguration();

        Assert.Null(configuration.Validate());
        Assert.NotEqual(0u, configuration.DefaultInterfaceIndex);
    }

    [Fact]
    public async Task DeviceIdHas36CharactersAndIsStable()
    {
        var deviceId = await DeviceHelper.GetDeviceId();

        // 36 is the length of a GUID in its hyphenated form.
        Assert.Equal(36, deviceId.Length);
        Assert.Equal(deviceId, await DeviceHelper.GetDeviceId());
    }
}

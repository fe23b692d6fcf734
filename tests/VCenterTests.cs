using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Extractor.Tests
{
    /// <summary>
    /// soldera.Extractor's vCenterESXHostInfo (internal, so reached by reflection) against the vCenter
    /// stand-in stubs/vcenter, started here on a free port.
    /// </summary>
    public class VCenterTests
    {
        const string User = "administrator@vsphere.local";

        /// <summary>
        /// An internal type looked up by full name; it is null if the name changes, which breaks
        /// every call.
        /// </summary>
        static readonly Type HostInfo = typeof(soldera.Extractor.Extractor).Assembly.GetType("vCenterTestConnect.vCenterESXHostInfo");

        static object Call(string method, params object[] args)
        {
            // Only Connect needs an instance; every other method is invoked as static with a null
            // target.
            return HostInfo.GetMethod(method).Invoke(method == "Connect" ? Activator.CreateInstance(HostInfo) : null, args);
        }

        static void WithStandIn(Action<string> body)
        {
            // Port 0 lets the OS choose a free port. The listener is stopped so the Python server
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until the folder holding stubs/vcenter is found.
            while (!File.Exists(Path.Combine(root, "stubs", "vcenter", "vcenter.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            using (var server = Process.Start(new ProcessStartInfo("python3", $"stubs/vcenter/vcenter.py {port}") { WorkingDirectory = root, UseShellExecute = false }))
            {
                try
                {
                    // Tries to connect every 100 ms. After 20 s the when filter lets the
                    // SocketException escape and fail the test.
                    for (var until = DateTime.Now.AddSeconds(20); ; Thread.Sleep(100))
                    {
                        try
                        {
                            new TcpClient("127.0.0.1", port).Close();
                            break;
                        }
                        catch (SocketException) when (DateTime.Now < until)
                        {
                        }
                    }
                    body($"http://127.0.0.1:{port}/sdk");
                }
                finally
                {
                    // In finally, so the server does not outlive a failed test.
                    server.Kill();
                }
            }
        }

        [Fact]
        public void CollectionWritesHostAndVirtualMachineCsvs()
        {
            WithStandIn(url =>
            {
                Assert.True((bool)Call("Connect", url, User, "Stand-in-1"));
                // A second collection in the same window writes the same rows again.
                Call("bw_DoWork", null, null);
                Call("bw_DoWork", null, null);

                var folder = (string)Call("GetOutputRootUri");
                try
                {
                    var system = File.ReadAllLines(Path.Combine(folder, "System.csv"));
                    Assert.Equal("ResourceID,AD_Site,User_Domain,User_Name,Name,Domain,Active,Obsolete", system[0]);
                    // Column 4 is Name. Two hosts plus three virtual machines make five distinct
                    // names, so the second collection added no duplicates.
                    Assert.Equal(new[] { "app01", "db01", "esx01", "esx02", "web01" }, system.Skip(1).Select(line => line.Split(',')[4].Trim('"')).OrderBy(n => n));
                    var vms = File.ReadAllLines(Path.Combine(folder, "GS_VIRTUAL_MACHINE.csv"));
                    // Column 2 is the host: two machines on esx01 and one on esx02.
                    Assert.Equal(new[] { "esx01", "esx01", "esx02" }, vms.Skip(1).Select(line => line.Split(',')[2].Trim('"')).OrderBy(n => n));
                    Assert.Contains(File.ReadAllLines(Path.Combine(folder, "GS_PROCESSOR.csv")), line => line.Contains("Intel(R) Xeon(R) CPU E5-2650 v4"));
                    Assert.Contains(File.ReadAllLines(Path.Combine(folder, "GS_NETWORK_ADAPTER.csv")), line => line.Contains("\"vmnic0\""));
                    Assert.Contains(File.ReadAllLines(Path.Combine(folder, "GS_NETWORK_ADAPTER_CONFIGUR.csv")), line => line.Contains("\"192.0.2.201,192.0.2.202\""));
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            });
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            WithStandIn(url => Assert.False((bool)Call("Connect", url, User, "wrong")));
        }
    }
}

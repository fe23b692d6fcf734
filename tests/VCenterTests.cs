/*
 * Runs the extractor's internal vCenterESXHostInfo type, reached by reflection, against the Python
 * server in stubs/vcenter. WithStandIn starts that server on a free loopback port for each test
 * and kills it afterwards. Call invokes a public method by name: on a new instance for Connect,
 * and with no instance for every other method. A test connects, runs bw_DoWork one or more times,
 * then reads the CSV files in the folder GetOutputRootUri returns and deletes that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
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
        /// GetType returns null when the full name is not found in the extractor's assembly, and
        /// every Call would then throw.
        /// </summary>
        static readonly Type HostInfo = typeof(soldera.Extractor.Extractor).Assembly.GetType("vCenterTestConnect.vCenterESXHostInfo");

        static object Call(string method, params object[] args)
        {
            // GetMethod with a name alone throws if the type declares more than one public method
            // of that name.
            return HostInfo.GetMethod(method).Invoke(method == "Connect" ? Activator.CreateInstance(HostInfo) : null, args);
        }

        static string Root()
        {
            // Walks up from the test binaries' folder until one of them holds
            // stubs/vcenter/vcenter.py. TrimEnd drops a trailing slash, so GetDirectoryName yields
            // the parent rather than the same folder.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "vcenter", "vcenter.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            return root;
        }

        static void WithStandIn(Action<string> body, string inventory = "")
        {
            // Binding to port 0 has the system pick a free port. The port is read and the listener
            // stopped, so the Python server can bind it instead.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The inventory argument, empty by default, follows the port on the server's command
            // line. The process starts from the folder Root finds, so the relative script path
            // resolves.
            using (var server = Process.Start(new ProcessStartInfo("python3", $"stubs/vcenter/vcenter.py {port} {inventory}") { WorkingDirectory = Root(), UseShellExecute = false }))
            {
                try
                {
                    // Polls every 100 ms until a TCP connect succeeds. The filter catches a
                    // refusal only while the 20 seconds have not passed; after that, the
                    // SocketException escapes and the test fails.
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
                    // Killed in finally, so the server does not outlive a test whose body throws.
                    server.Kill();
                }
            }
        }

        [Fact]
        public void CollectionWritesHostAndVirtualMachineCsvs()
        {
            WithStandIn(url =>
            {
                // Connect returns a bool, true for these credentials. WrongPasswordIsRefused
                // checks the false case.
                Assert.True((bool)Call("Connect", url, User, "Stand-in-1"));
                // A second collection in the same window writes the same rows again.
                Call("bw_DoWork", null, null);
                Call("bw_DoWork", null, null);

                // GetOutputRootUri is called with no instance and returns the folder the
                // collection wrote into.
                var folder = (string)Call("GetOutputRootUri");
                try
                {
                    var system = File.ReadAllLines(Path.Combine(folder, "System.csv"));
                    Assert.Equal("ResourceID,AD_Site,User_Domain,User_Name,Name,Domain,Active,Obsolete", system[0]);
                    // Field 4 of each System.csv row is the name: the three VMs and the two hosts.
                    // The list is sorted before comparing.
                    Assert.Equal(new[] { "app01", "db01", "esx01", "esx02", "web01" }, system.Skip(1).Select(line => line.Split(',')[4].Trim('"')).OrderBy(n => n));
                    var vms = File.ReadAllLines(Path.Combine(folder, "GS_VIRTUAL_MACHINE.csv"));
                    // Field 2 of each VM row is its host: esx01 has two VMs and esx02 one. These
                    // are the counts of a single run, though bw_DoWork ran twice.
                    Assert.Equal(new[] { "esx01", "esx01", "esx02" }, vms.Skip(1).Select(line => line.Split(',')[2].Trim('"')).OrderBy(n => n));
                    Assert.Contains(File.ReadAllLines(Path.Combine(folder, "GS_PROCESSOR.csv")), line => line.Contains("Intel(R) Xeon(R) CPU E5-2650 v4"));
                    Assert.Contains(File.ReadAllLines(Path.Combine(folder, "GS_NETWORK_ADAPTER.csv")), line => line.Contains("\"vmnic0\""));
                    Assert.Contains(File.ReadAllLines(Path.Combine(folder, "GS_NETWORK_ADAPTER_CONFIGUR.csv")), line => line.Contains("\"192.0.2.201,192.0.2.202\""));
                }
                finally
                {
                    // Deleted in finally, so a failing assertion still removes the output.
                    Directory.Delete(folder, true);
                }
            });
        }

        // 103 hosts, more than a page of 100 holds; the first has no uuid, as a disconnected host sends it, and is the only one left out.
        [Fact]
        public void CollectionReadsEveryPageOfHostsPastOneWithoutUuid()
        {
            XNamespace vim = "urn:vim25";
            var inventory = XDocument.Load(Path.Combine(Root(), "stubs", "vcenter", "inventory.xml"));
            Func<string, XElement> obj = value => inventory.Root.Elements(vim + "obj").Single(o => (string)o.Attribute("value") == value);
            Func<XElement, string, XElement> prop = (o, name) => o.Elements(vim + "propSet").Single(p => (string)p.Element(vim + "name") == name);
            // i runs from 0 to 100, making 101 copies of host-31, each with its own id and host
            // name.
            for (var i = 0; i <= 100; i++)
            {
                var copy = new XElement(obj("host-31"));
                copy.SetAttributeValue("value", "host-copy" + i);
                // The vm property is removed, so the copies add no VM rows and System.csv gains
                // only host names.
                prop(copy, "vm").Remove();
                prop(copy, "config.network.dnsConfig.hostName").Element(vim + "val").Value = "copy" + i;
                // Copy 0 loses its uuid entirely; every other copy gets a new GUID, so no two
                // copies share one.
                if (i == 0)
                    prop(copy, "hardware.systemInfo.uuid").Remove();
                else
                    prop(copy, "hardware.systemInfo.uuid").Element(vim + "val").Value = Guid.NewGuid().ToString();
                inventory.Root.Add(copy);
                var reference = new XElement(vim + "ManagedObjectReference", new XAttribute("type", "HostSystem"), "host-copy" + i);
                // Copy 0 is placed first in domain-c7's host list, so the host without a uuid
                // comes ahead of the original hosts. The other 100 copies are appended to
                // domain-s30.
                if (i == 0)
                    prop(obj("domain-c7"), "host").Element(vim + "val").AddFirst(reference);
                else
                    prop(obj("domain-s30"), "host").Element(vim + "val").Add(reference);
            }
            // The changed inventory is saved to a temp file, and its path is passed to the server
            // as the inventory argument.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            inventory.Save(file);
            WithStandIn(url =>
            {
                Assert.True((bool)Call("Connect", url, User, "Stand-in-1"));
                Call("bw_DoWork", null, null);

                var folder = (string)Call("GetOutputRootUri");
                var names = File.ReadAllLines(Path.Combine(folder, "System.csv")).Skip(1).Select(line => line.Split(',')[4].Trim('"')).ToList();
                Directory.Delete(folder, true);
                // Expected: the five original names plus copy1 through copy100, with copy0 absent,
                // compared in sorted order.
                Assert.Equal(new[] { "app01", "db01", "esx01", "esx02", "web01" }.Concat(Enumerable.Range(1, 100).Select(i => "copy" + i)).OrderBy(n => n), names.OrderBy(n => n));
            }, file);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // A bad password makes Connect return false instead of throwing.
            WithStandIn(url => Assert.False((bool)Call("Connect", url, User, "wrong")));
        }
    }
}

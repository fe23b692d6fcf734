/*
 * Collects host and virtual machine inventory from vCenter through the Vim25 web-service API and
 * writes it as CSV files, one per category. Connect logs in and stores the client and service
 * content in static fields, so it must succeed before bw_DoWork runs. bw_DoWork resets the shared
 * accumulator and calls getvCenterHostAdvancedInfo. That method renders each host, and each of its
 * VMs, as one-tag-per-line text with numbered tags, then parses the text back with extractValues
 * and extractVMData. extractAndCreateObject turns the text into model objects, loadMainDictionary
 * merges them into allCommonData, and writeCSV writes every category at the end.
 */
using System;
using Vim25Api;
using System.Net;
using System.Net.Security;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using SOLDERALog;
using System.Text.RegularExpressions;
using System.ComponentModel;
using soldera.Extractor;

namespace vCenterTestConnect
{    
    /// <summary>
    /// Keeps nearly all collection state in static fields, so every instance and every call shares
    /// one web-service client, one service content and one accumulator. Connect is the only public
    /// instance method, and it still writes those statics.
    /// </summary>
    class vCenterESXHostInfo
    {        
        public static int errorFlag = 0;
        public static bool testButtonPress = false;
        /// <summary>
        /// These statics are shared across all instances and across runs in one process.
        /// bw_DoWork empties allCommonData and restarts guidCount at each collection.
        /// </summary>
        private static IList<BackgroundWorker> m_WorkersWithData = new List<BackgroundWorker>();
        /// <summary>
        /// Gives each host or VM record that reaches extractAndCreateObject the next number as its
        /// GUID string. With bw_DoWork resetting it to 0, one host with two VMs yields 1 for the
        /// host and 2 and 3 for the VMs, and the next host gets 4.
        /// </summary>
        private static int guidCount = 0;
        /// <summary>
        /// Running adapter index for the current host. It is set to 0 per host and bumped once for
        /// every physical NIC and every virtual NIC, in the order the two properties arrive. If the
        /// physical NICs come first, two of them take 1 and 2 and the first virtual NIC takes 3.
        /// extractAndCreateObject expects these indices to form one sequence 1..n.
        /// </summary>
        static int s = 0;
        /// <summary>
        /// One list per output category, filled across all hosts by loadMainDictionary and written
        /// by writeCSV as one file per key. Its keys must match the keys extractAndCreateObject
        /// adds, because loadMainDictionary indexes this dictionary with them and a missing key
        /// would throw.
        /// </summary>
        private static Dictionary<String, List<object>> allCommonData = new Dictionary<string, List<object>>
        {
            {"System", new List<object>()},
            {"GS_OPERATING_SYSTEM", new List<object>()},
            {"GS_PC_BIOS", new List<object>()},
            {"GS_PROCESSOR", new List<object>()},
            {"GS_COMPUTER_SYSTEM", new List<object>()},
            {"GS_X86_PC_MEMORY", new List<object>()},
            {"GS_LOGICAL_DISK", new List<object>()},
            {"GS_NETWORK_ADAPTER", new List<object>()},
            {"GS_NETWORK_ADAPTER_CONFIGUR", new List<object>()},
            {"GS_VIRTUAL_MACHINE", new List<object>()},
            {"GUID",new List<object>()}
        };
        /// <summary>
        /// SOAP client created by Connect and used by every static collection method. A later
        /// Connect replaces it for all of them.
        /// </summary>
        private static VimService vim_svc;
        /// <summary>
        /// Reference to the ServiceInstance object, built by hand in Connect to fetch the service
        /// content.
        /// </summary>
        protected ManagedObjectReference vim_svc_ref;
        protected ManagedObjectReference _propCol;
        protected ManagedObjectReference _rootFolder;
        /// <summary>
        /// Session returned by Login in Connect.
        /// </summary>
        private UserSession _session;
        /// <summary>
        /// Service content fetched at connect time. Every property query uses its
        /// propertyCollector, and the host walk starts from its rootFolder.
        /// </summary>
        private static ServiceContent vim_svc_content;

        /// <summary>
        /// Certificate callback installed by Connect. It returns true only when the platform
        /// reports SslPolicyErrors.None, so a certificate that fails normal chain or name
        /// validation still fails the TLS handshake.
        /// </summary>
        public static bool TrustAllCertificateCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        //test to check whether the connection to vCenter is successful
        public bool Connect(String url, String username, String password)
        {
            try
            {

                // Removing before adding keeps exactly one registration of the callback even if
                // Connect runs several times. Removing a delegate that is not registered does
                // nothing.
                ServicePointManager.ServerCertificateValidationCallback -= TrustAllCertificateCallback;
                ServicePointManager.ServerCertificateValidationCallback += TrustAllCertificateCallback;
                // A reference whose type and value are both ServiceInstance is the fixed entry
                // point that RetrieveServiceContent needs.
                vim_svc_ref = new ManagedObjectReference();
                vim_svc_ref.type = "ServiceInstance";
                vim_svc_ref.Value = "ServiceInstance";
                vim_svc = new VimService();
                vim_svc.Url = url;
                // Timeout for the shared client. getProperties later overwrites it with a far
                // smaller value, which then holds for every later call on this client until
                // Connect runs again.
                vim_svc.Timeout = 600000000;
                // The cookie container lets the client keep the session cookie that Login sets, so
                // the calls after Login go out in the same logged-in session.
                vim_svc.CookieContainer = new CookieContainer();
                // The service content must be fetched before Login, because it supplies the
                // sessionManager reference that Login is called on.
                vim_svc_content = vim_svc.RetrieveServiceContent(vim_svc_ref);
                // The final argument, the locale, is passed as null.
                _session = vim_svc.Login(vim_svc_content.sessionManager, username, password, null);
                
                Console.WriteLine("Connected");
                SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Connection  to vCenter Successfull"));
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in setting the URL, fetching content or logging in lands here. It is
                // logged as message, stack trace and target site, and the caller only sees false.
                // If the failure came after the client was created, the static client has already
                // been replaced.
                SOLDERALog.SOLDERALogger.DEFAULT.Error(ex.Message, ex);
                SOLDERALog.SOLDERALogger.DEFAULT.Error(ex.StackTrace);
                SOLDERALog.SOLDERALogger.DEFAULT.Error(ex.TargetSite);
                return false;
            }
        }

        private void serviceLoginCompleted(Object sender, LoginCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Creates an ExtractorProgress delegate with an empty body and invokes it once with a new
        /// ExtractorActionEventArgs. The fileName argument is not read.
        /// </summary>
        public static void bw_RunWorkerCompleted(string fileName)
        {
            ExtractorProgress progressFrmObj = e => { };
            progressFrmObj(new ExtractorActionEventArgs());
        }

        /// <summary>
        /// Handler in the BackgroundWorker DoWork shape that runs one full collection: reset the
        /// accumulator, walk all hosts and their VMs, then write the CSV files. It reads the static
        /// client and service content that Connect sets. Exceptions are logged and swallowed, so
        /// the worker finishes normally, and a run that throws before writeCSV writes no files.
        /// </summary>
        public static void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            Console.WriteLine("In main function Connected");
            try
            {
                StringBuilder sb = new StringBuilder();                
                // Emptying the lists rather than replacing them keeps the shared key set intact.
                // Without this step, a second run in the same process would write the first run's
                // rows again.
                foreach (var rows in allCommonData.Values) rows.Clear();
                // Restarting the counter makes GUID values start at 1 in every run.
                guidCount = 0;
                Console.WriteLine("Host Info Collection Starts");
                SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Host Info Collection Starts"));                
                // This one call does all the remote querying and fills allCommonData as a side
                // effect, host by host.
                StringBuilder sbV = getvCenterHostAdvancedInfo();
               
                sb.Append(sbV);
                
                // Closes the vCenterInfo element that getvCenterHostAdvancedInfo opens.
                sb.Append("</vCenterInfo>").Append(Environment.NewLine);

                /*Exporting Common Files to CSV Format */
                writeCSV(allCommonData);
            }
            catch (Exception ex)
            {
                // The error is logged and echoed to the console, including the inner exception,
                // and nothing is rethrown.
                SOLDERALog.SOLDERALogger.DEFAULT.Error(ex.Message, ex);
                SOLDERALog.SOLDERALogger.DEFAULT.Error(ex.StackTrace);
                SOLDERALog.SOLDERALogger.DEFAULT.Error(ex.TargetSite);
                
                Console.WriteLine(ex.StackTrace);
                Console.WriteLine(ex.TargetSite);
                Console.WriteLine(ex.HelpLink);
                Console.WriteLine(ex.InnerException);
            }

            
        }

        /// <summary>
        /// Returns only the opening Host and HostSpecs tags, each followed by a line break.
        /// getvCenterHostAdvancedInfo appends the host properties after them and closes both
        /// elements itself.
        /// </summary>
        private static StringBuilder getvCenterHostBasicInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<Host>").Append(Environment.NewLine).Append("<HostSpecs>").Append(Environment.NewLine);

            return sb;
        }



        /// <summary>
        /// This method returns the data of different properties of hosts in vCenter
        /// </summary>
        /// <returns></returns>
        private static StringBuilder getvCenterHostAdvancedInfo()
        {
            // Walks from the root folder to every HostSystem, fetches two property sets per host
            // in pages, and renders each host as tagged lines inside HostSpecs, with its VMs'
            // blocks inside VirtualMachines. Each host's text is parsed back into model objects
            // and merged into allCommonData at once, and the builder is cleared before the next
            // host.
            SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Advanced Info Collection starts"));

            RetrieveOptions retOptions = new RetrieveOptions();
            // The server returns at most 100 objects per page; the pages after the first are
            // fetched by their token below.
            retOptions.maxObjects = 100;
            // Goes from a Datacenter to its hostFolder, then back into the folder walk through the
            // SelectionSpec named traverseChild, which refers to folderTraversalSpec by name.
            TraversalSpec dcToHostFolder = new TraversalSpec();
            dcToHostFolder.type = "Datacenter";
            dcToHostFolder.path = "hostFolder";
            dcToHostFolder.selectSet = new SelectionSpec[] { new SelectionSpec() };
            dcToHostFolder.selectSet[0].name = "traverseChild";

            // Goes from a ComputeResource to its host list; this is the step that reaches
            // HostSystem objects.
            TraversalSpec hostFolderToHost = new TraversalSpec();
            hostFolderToHost.type = "ComputeResource";
            hostFolderToHost.path = "host";

            // Recursive folder walk: from a Folder's childEntity it applies itself again to nested
            // folders and hands Datacenters and ComputeResources to the two specs above.
            TraversalSpec folderTraversalSpec = new TraversalSpec();
            folderTraversalSpec.type = "Folder";
            folderTraversalSpec.name = "traverseChild";
            folderTraversalSpec.path = "childEntity";
            folderTraversalSpec.selectSet = new SelectionSpec[] { new SelectionSpec(), dcToHostFolder, hostFolderToHost };
            // Giving the first SelectionSpec the folder spec's own name is what lets the walk
            // recurse into subfolders at any depth.
            folderTraversalSpec.selectSet[0].name = folderTraversalSpec.name;

            //ObjectSpec specifies what to traverse for request
            ObjectSpec objectSpec = new ObjectSpec();
            // The walk starts at the root folder from the service content fetched in Connect.
            objectSpec.obj = vim_svc_content.rootFolder;
            objectSpec.selectSet = new SelectionSpec[] { folderTraversalSpec };

            //It defines a property set that needs to be collected.
            PropertySpec propertySpec1 = new PropertySpec();
            //It defines a property set that needs to be collected.
            PropertySpec propertySpec2 = new PropertySpec();

            // Both property specs name HostSystem, so only host properties are requested from the
            // objects the walk reaches.
            propertySpec1.type = "HostSystem";
            propertySpec2.type = "HostSystem";

            // Mostly single values that are rendered into HostSpecs by property name.
            // hardware.cpuPkg is the exception: it arrives as an array and is handled by its type.
            propertySpec1.pathSet = new string[] {
                "hardware.systemInfo.uuid",
                "config.network.dnsConfig.hostName",
                "config.network.dnsConfig.domainName",
                "config.product.fullName",
                "config.product.osType",
                "config.product.vendor",
                "config.product.version",
                "summary.overallStatus",
                "hardware.cpuPkg",                
                "summary.hardware.vendor",
                "summary.hardware.model",
                "summary.hardware.numCpuPkgs",
                "summary.hardware.memorySize",
                "hardware.systemInfo.vendor",
                "hardware.biosInfo.biosVersion"
                };
            // Properties handled below by the runtime type of their value: the NIC lists, the
            // datastore and vm reference lists, and the SCSI LUN list. defaultGateway is a single
            // value and is matched by name.
            propertySpec2.pathSet = new string[] {
                "config.network.pnic",
                "config.network.vnic",
                "config.network.ipRouteConfig.defaultGateway",
                "datastore",
                "config.storageDevice.scsiLun",
                "vm"
                };
            // One filter joins the single object spec with both property specs, so one retrieval
            // asks for all twenty-one paths of every host.
            PropertyFilterSpec[] propertyFilterSpecs = new PropertyFilterSpec[1];
            propertyFilterSpecs[0] = new PropertyFilterSpec();
            ObjectSpec[] objArgs=new ObjectSpec[1];
            objArgs[0] = objectSpec;

            PropertySpec[] propArgs=new PropertySpec[2];
            propArgs[0] = propertySpec1;
            propArgs[1] = propertySpec2;
            propertyFilterSpecs[0].objectSet = objArgs;
            propertyFilterSpecs[0].propSet = propArgs;

            // First page of the host results.
            RetrieveResult rslts = vim_svc.RetrievePropertiesEx(vim_svc_content.propertyCollector, propertyFilterSpecs, retOptions);
            // Keeps requesting while the latest page carries a token, and appends each page to the
            // first result's objects. After the loop, rslts.objects holds every host in arrival
            // order. For example, 250 hosts could arrive as pages of 100, 100 and 50, the last
            // with no token.
            for (RetrieveResult page = rslts; page.token != null; )
            {
                page = vim_svc.ContinueRetrievePropertiesEx(vim_svc_content.propertyCollector, page.token);
                rslts.objects = rslts.objects.Concat(page.objects).ToArray();
            }

            // Copies the gathered hosts into a plain array for the per-host loop.
            ObjectContent[] objContents = new ObjectContent[rslts.objects.Length];
            for (int i = 0; i < rslts.objects.Length; i++)
            {
                objContents[i] = rslts.objects[i];
            }

            //Properties of each host
            StringBuilder sb1 = new StringBuilder();
            // Written once before the loop; the per-host Clear at the end removes it along with
            // the first host's text.
            sb1.Append("<vCenterInfo>").Append(Environment.NewLine);
            // To print all the properties of Host

            if (objContents != null)
            {
                DynamicProperty dynPropObj = null;

                foreach (var objContent in objContents)
                {
                    // Starts this host's Host and HostSpecs elements.
                    sb1.Append(getvCenterHostBasicInfo());
                    // Collects the VM blocks apart from the host lines so they land in
                    // VirtualMachines after HostSpecs is closed. This keeps VM tags out of the
                    // HostSpecs text that is parsed as the host.
                    StringBuilder temp = new StringBuilder();

                    DynamicProperty[] dynProps = null;
                    dynProps = objContent.propSet;
                    // Restarts the shared adapter index for this host.
                    s = 0;

                    for (int l = 0; l < dynProps.Length; l++)
                    {
                        dynPropObj = dynProps[l];
                        //Dynamic property can either be Value, or dyanmic member, whether an array or a complex type. We need to check the type of dynamic property
                        dynPropObj.val.GetType();
                        // Reference arrays come from the datastore and vm properties. Each
                        // reference is handled by its managed type.
                        if (dynPropObj.val.GetType() == typeof(ManagedObjectReference[]))
                        {
                            ManagedObjectReference[] _MoRef = (ManagedObjectReference[])dynPropObj.val;
                            ManagedObjectReference dsRef = null;


                            for (int i = 0; i < _MoRef.Length; i++)
                            {
                                dsRef = _MoRef[i];
                                // Each VM reference costs one more getProperties round trip. Its
                                // rendered tags go into temp, wrapped in a VM element.
                                if (dsRef.type.Equals("VirtualMachine"))
                                {
                                    StringBuilder strSumm = getvCenterVMsData(dsRef);

                                    /*New Data Modelling for VMs*/
                                    temp.Append("<VM>").Append(Environment.NewLine).Append(strSumm).Append("</VM>").Append(Environment.NewLine);

                                }
                                else
                                {
                                    //if connected to a cluster,the summary.capacity and summary.freespace  will give the cumulative data of all the clusters.
                                    object[] summary = getProperties(dsRef, new string[] { "summary.capacity", "summary.freeSpace", "summary.name", "summary.type" });
                                    // j is the 1-based position in the reference array, so the
                                    // first datastore writes tags ending in -1-. The trailing dash
                                    // keeps index 1 from matching index 10 when
                                    // extractAndCreateObject searches for it.
                                    int j = i;
                                    j++;
                                    // summary holds the four requested values in request order, so
                                    // k picks capacity, free space, name and type. A value the
                                    // server did not return is null and renders as empty text.
                                    for (int k = 0; k < summary.Length; k++)
                                        if (k == 0)
                                            sb1.Append("<LogicalDisk-Size-" + j + "->").Append(Convert.ToString(summary[0])).Append("</LogicalDisk-Size-" + j + "->").Append(Environment.NewLine);
                                        else if (k == 1)
                                            sb1.Append("<LogicalDisk-FreeSpace-" + j + "->").Append(Convert.ToString(summary[1])).Append("</LogicalDisk-FreeSpace-" + j + "->").Append(Environment.NewLine);
                                        else if (k == 2)
                                            sb1.Append("<LogicalDisk-Name-" + j + "->").Append((String)summary[2]).Append("</LogicalDisk-Name-" + j + "->").Append(Environment.NewLine);
                                        else if (k == 3)
                                            sb1.Append("<LogicalDisk-FileSystem-" + j + "->").Append((String)summary[3]).Append("</LogicalDisk-FileSystem-" + j + "->").Append(Environment.NewLine);
                                }
                            }

                        }

                        else if (dynPropObj != null && dynPropObj.val.GetType().IsArray)
                        {


                            // Each physical NIC writes three NetworkAdapter lines and three
                            // ConfigureNetworkAdapter lines. The host parser counts physical NICs
                            // by dividing the NetworkAdapter line count by three.
                            if (dynPropObj.val.GetType() == typeof(PhysicalNic[]))
                            {
                                //Physical Network Adaptors
                                PhysicalNic[] pNIC = (PhysicalNic[])dynPropObj.val;

                                foreach (PhysicalNic p in pNIC)
                                {
                                    // Incremented before use, so a host's first adapter gets index
                                    // 1.
                                    s++;
                                    sb1.Append("<NetworkAdapter-MACAddress-" + s + ">").Append(p.mac).Append("</NetworkAdapter-MACAddress-" + s + ">").Append(Environment.NewLine).Append("<NetworkAdapter-Name-" + s + ">").Append(p.device).Append("</NetworkAdapter-Name-" + s + ">").Append(Environment.NewLine).Append("<NetworkAdapter-ServiceName-" + s + ">").Append(p.driver).Append("</NetworkAdapter-ServiceName-" + s + ">").Append(Environment.NewLine).Append("<ConfigureNetworkAdapter-DHCPEnabled-" + s + ">").Append(p.spec.ip.dhcp).Append("</ConfigureNetworkAdapter-DHCPEnabled-" + s + ">").Append(Environment.NewLine).Append("<ConfigureNetworkAdapter-IPAddress-" + s + ">").Append(p.spec.ip.ipAddress).Append("</ConfigureNetworkAdapter-IPAddress-" + s + ">").Append(Environment.NewLine).Append("<ConfigureNetworkAdapter-IPSubnet-" + s + ">").Append(p.spec.ip.subnetMask).Append("</ConfigureNetworkAdapter-IPSubnet-" + s + ">").Append(Environment.NewLine);
                                }


                            }
                            // Each virtual NIC writes two VirtualNetworkAdapter lines and three
                            // VirtualConfigureNetworkAdapter lines, continuing the same index s.
                            // The host parser counts virtual NICs as the VirtualNetworkAdapter
                            // line count divided by two.
                            if (dynPropObj.val.GetType() == typeof(HostVirtualNic[]))
                            {
                                //Virtual Network Adaptors 
                                HostVirtualNic[] vNIC = (HostVirtualNic[])dynPropObj.val;

                                foreach (HostVirtualNic v in vNIC)
                                {
                                    s++;
                                    sb1.Append("<VirtualNetworkAdapter-MACAddress-" + s + ">").Append(v.spec.mac).Append("</VirtualNetworkAdapter-MACAddress-" + s + ">").Append(Environment.NewLine).Append("<VirtualNetworkAdapter-Name-" + s + ">").Append(v.device).Append("</VirtualNetworkAdapter-Name-" + s + ">").Append(Environment.NewLine).Append("<VirtualConfigureNetworkAdapter-DHCPEnabled-" + s + ">").Append(v.spec.ip.dhcp).Append("</VirtualConfigureNetworkAdapter-DHCPEnabled-" + s + ">").Append(Environment.NewLine).Append("<VirtualConfigureNetworkAdapter-IPAddress-" + s + ">").Append(v.spec.ip.ipAddress).Append("</VirtualConfigureNetworkAdapter-IPAddress-" + s + ">").Append(Environment.NewLine).Append("<VirtualConfigureNetworkAdapter-IPSubnet-" + s + ">").Append(v.spec.ip.subnetMask).Append("</VirtualConfigureNetworkAdapter-IPSubnet-" + s + ">").Append(Environment.NewLine);
                                }
                            }                                                        
                            // Each CPU package writes three Processor lines, numbered from 1 with
                            // a local counter. The parser counts packages as that line count
                            // divided by three.
                            if (dynPropObj.val.GetType() == typeof(HostCpuPackage[]))
                            {
                                HostCpuPackage[] sysproc = (HostCpuPackage[])dynPropObj.val;
                                int a = 0;
                                foreach (HostCpuPackage h in sysproc)
                                {
                                    a++;
                                    sb1.Append("<Processor-Name-" + a + ">").Append(h.description).Append("</Processor-Name-" + a + ">").Append(Environment.NewLine).Append("<Processor-MaxClockSpeed-" + a + ">").Append(h.hz).Append("</Processor-MaxClockSpeed-" + a + ">").Append(Environment.NewLine).Append("<Processor-Manufacturer-" + a + ">").Append(h.vendor).Append("</Processor-Manufacturer-" + a + ">").Append(Environment.NewLine);
                                }

                            }
                        }                           
                            else if (dynPropObj.name.Equals("hardware.systemInfo.uuid"))
                                sb1.Append("<System-ResourceID>").Append(objContent.propSet[l].val).Append("</System-ResourceID>").Append(Environment.NewLine);
                            else if (dynPropObj.name.Equals("config.network.dnsConfig.hostName"))
                                sb1.Append("<System-Name>").Append(objContent.propSet[l].val).Append("</System-Name>").Append(Environment.NewLine);
                            else if (dynPropObj.name.Equals("config.network.dnsConfig.domainName"))
                                sb1.Append("<System-DomainName>").Append(objContent.propSet[l].val).Append("</System-DomainName>").Append(Environment.NewLine);
                        else if (dynPropObj.name.Equals("config.product.fullName"))
                            sb1.Append("<OperatingSystem-Caption/Name>").Append(objContent.propSet[l].val).Append("</OperatingSystem-Caption/Name>").Append(Environment.NewLine);
                        else if (dynPropObj.name.Equals("config.product.osType"))
                            sb1.Append("<ComputerSystem-SystemType>").Append(objContent.propSet[l].val).Append("</ComputerSystem-SystemType>").Append(Environment.NewLine);                       

                        else if (dynPropObj.name.Equals("config.product.vendor"))
                                sb1.Append("<OperatingSystem-Manufacturer>").Append(objContent.propSet[l].val).Append("</OperatingSystem-Manufacturer>").Append(Environment.NewLine);
                            else if (dynPropObj.name.Equals("config.product.version"))
                                sb1.Append("<OperatingSystem-Version>").Append(objContent.propSet[l].val).Append("</OperatingSystem-Version>").Append(Environment.NewLine);
                            else if (dynPropObj.name.Equals("summary.overallStatus"))
                                sb1.Append("<System-Active/Obsolete>").Append(objContent.propSet[l].val).Append("</System-Active/Obsolete>").Append(Environment.NewLine);
                            else if (dynPropObj.name.Equals("summary.hardware.vendor"))
                                sb1.Append("<ComputerSystem-Manufacturer>").Append(objContent.propSet[l].val).Append("</ComputerSystem-Manufacturer>").Append(Environment.NewLine);                            

                            else if (dynPropObj.name.Equals("summary.hardware.model"))
                                sb1.Append("<ComputerSystem-Model>").Append(objContent.propSet[l].val).Append("</ComputerSystem-Model>").Append(Environment.NewLine);
                            
                                                   
                            else if (dynPropObj.name.Equals("summary.hardware.numCpuPkgs"))
                                sb1.Append("<ComputerSystem-NumOfProcessor>").Append(objContent.propSet[l].val).Append("</ComputerSystem-NumOfProcessor>").Append(Environment.NewLine);
                            else if (dynPropObj.name.Equals("summary.hardware.memorySize"))
                                sb1.Append("<X86Memory-TotalPhysicalMemory>").Append(objContent.propSet[l].val).Append("</X86Memory-TotalPhysicalMemory>").Append(Environment.NewLine);
                            else if (dynPropObj.name.Equals("hardware.systemInfo.vendor"))
                                sb1.Append("<PCBios-Manufacturer>").Append(objContent.propSet[l].val).Append("</PCBios-Manufacturer>").Append(Environment.NewLine);
                            
                            else if (dynPropObj.name.Equals("hardware.biosInfo.biosVersion"))
                                sb1.Append("<PCBios-SerialNumber>").Append(objContent.propSet[l].val).Append("</PCBios-SerialNumber>").Append(Environment.NewLine);
                            //Default IP Gateway
                            else if (dynPropObj.name.Equals("config.network.ipRouteConfig.defaultGateway"))
                                sb1.Append("<ConfigureNetworkAdapter-DefaultIPGateway>").Append(objContent.propSet[l].val).Append("</ConfigureNetworkAdapter-DefaultIPGateway>").Append(Environment.NewLine);
                        }
                    
                    /*New Data Modelling for Host in XML*/
                    sb1.Append(Environment.NewLine).Append("</HostSpecs>").Append(Environment.NewLine).Append("<VirtualMachines>").Append(Environment.NewLine).Append(temp).Append("</VirtualMachines>").Append(Environment.NewLine).Append("</Host>").Append(Environment.NewLine);
                    

                    /*Extracting Values of host and Generating Objects for the new dictionary*/

                    string  hostSpecString = extractValues(sb1.ToString(), "HostSpecs");
                    // Echoes the extracted HostSpecs text to the console.
                    Console.WriteLine(hostSpecString);
                    // The host's systemInfo uuid becomes its ResourceID and is passed as the
                    // physical host ID to every VM parsed below. extractAndCreateObject tells a
                    // host from a VM by comparing this ID with the record's own ResourceID.
                    string physcial_ID = extractValues(hostSpecString, "System-ResourceID");                    
                    string physcial_Name = extractValues(hostSpecString, "System-Name");
                    Dictionary<String, List<object>> newDictionary = new Dictionary<string, List<object>>();                    

                    // A host whose uuid was not returned is skipped entirely, its VMs included.
                    if (!string.IsNullOrWhiteSpace(physcial_ID))
                    {
                        
                      // Parsing HostSpecs with phyID equal to the block's own ResourceID selects
                      // the host branches inside extractAndCreateObject.
                      newDictionary = extractAndCreateObject(hostSpecString, physcial_ID, physcial_Name);
                        SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Host Data Collected for Host " +physcial_Name));                        
                        // Merging appends the new lists' elements to the main lists, so clearing
                        // newDictionary afterwards does not remove the merged rows.
                        loadMainDictionary(allCommonData, newDictionary); //Integrate with the main data dictionary
                        newDictionary.Clear();                                                                       
                        
                        // Taken from the whole builder, which holds only this host's block because
                        // of the Clear at the end of each pass. This means the VM list cannot pick
                        // up an earlier host's VMs.
                        string virtualMachineText = extractValues(sb1.ToString(), "VirtualMachines");
                        List<string> vmList = new List<string>();
                        // Splits VirtualMachines into one text per VM block.
                        vmList = extractVMData(virtualMachineText, "<VM>", "</VM>");
                        Console.WriteLine(virtualMachineText);
                        SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Total Virtual Machines for Host "+physcial_Name+": "+vmList.Count()));

                        foreach (var vmText in vmList)
                        {
                            // Each VM text is parsed with the host's ID and name. When its own
                            // uuid differs from phyID, the VM branches apply and a
                            // GS_VIRTUAL_MACHINE row links it to this host.
                            newDictionary = extractAndCreateObject(vmText, physcial_ID, physcial_Name);                                                       
                            loadMainDictionary(allCommonData, newDictionary); //Integrate with the main data dictionary                            
                            newDictionary.Clear();                            
                        }
                        SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Virtual Machines Data collected for Host " + physcial_Name));
                    }                    
                    /*Reinitialising the string builder object(to ensure that subsequent host specs dont get appended to top and gives wrong results after extraction*/
                    sb1.Clear();
                }

            }
            return sb1;

        }

        //Method used to fetch the properties of VMs in vCenter
        private static StringBuilder getvCenterVMsData(ManagedObjectReference dsRef)
        {
            // Fetches nine VM properties in one getProperties call and renders them as tagged
            // lines in the same tag names the host uses, so extractAndCreateObject can parse hosts
            // and VMs alike. Guest NICs and guest disks are numbered from 1 within the VM.
            var sb = new StringBuilder();
            object[] summary = getProperties(dsRef, new string[] { "name", "summary.config.guestFullName", "config.version", "guest.guestState", "summary.config.memorySizeMB", "summary.config.numCpu", "summary.config.uuid", "guest.net", "guest.disk" });
            for (int i = 0; i < summary.Length; i++)
            {

                // getProperties returns values in request order, so index i picks the property: 0
                // name, 1 guest OS name, 2 config version, 3 guest state, 4 memory size from
                // summary.config.memorySizeMB, 5 CPU count, 6 config uuid, 7 guest NICs and 8
                // guest disks. Changing the request order means changing these indices too.
                if (i == 0)
                    sb.Append("<System-Name>").Append(Convert.ToString(summary[0])).Append("</System-Name>").Append(Environment.NewLine);
                else if (i == 1)
                    sb.Append("<OperatingSystem-Caption/Name>").Append(Convert.ToString(summary[1])).Append("</OperatingSystem-Caption/Name>").Append(Environment.NewLine);
                else if (i == 2)
                    sb.Append("<OperatingSystem-Version>").Append(Convert.ToString(summary[2])).Append("</OperatingSystem-Version>").Append(Environment.NewLine);
                else if (i == 3)
                    sb.Append("<System-Active/Obsolete>").Append((String)summary[3]).Append("</System-Active/Obsolete>").Append(Environment.NewLine);
                else if (i == 4)
                    sb.Append("<X86Memory-TotalPhysicalMemory>").Append(summary[4]).Append("</X86Memory-TotalPhysicalMemory>").Append(Environment.NewLine);
                else if (i == 5)
                    sb.Append("<ComputerSystem-NumOfProcessor>").Append(summary[5]).Append("</ComputerSystem-NumOfProcessor>").Append(Environment.NewLine);
                else if (i == 6)
                    sb.Append("<System-ResourceID>").Append(summary[6]).Append("</System-ResourceID>").Append(Environment.NewLine);
                else if (i == 7)
                {
                    //Check if GuestNicInfo is Empty or not
                    if (summary[7] != null && summary[7].GetType() == typeof(GuestNicInfo[]))
                    {
                        GuestNicInfo[] netInfo = (GuestNicInfo[])summary[7];
                        if (netInfo != null)
                        {
                            int j = 0;
                            foreach (GuestNicInfo g in netInfo)
                            {
                                j++;
                                // Opens the IP tag before the addresses are examined, so a NIC
                                // with no IPv4 address still gets an empty IPAddress tag. Each
                                // guest NIC writes exactly two ConfigureNetworkAdapter lines,
                                // which is how the VM parser counts them.
                                sb.Append("<ConfigureNetworkAdapter-MACAddress-" + j + ">").Append(g.macAddress).Append("</ConfigureNetworkAdapter-MACAddress-" + j + ">").Append(Environment.NewLine).Append("<ConfigureNetworkAdapter-IPAddress-" + j + ">");

                                String[] ip = g.ipAddress;
                                if (ip != null)
                                {

                                    for (int k = 0; k < ip.Length; k++)
                                    {
                                        IPAddress address;
                                        // Only IPv4 addresses are kept. Several IPv4 addresses on
                                        // one NIC are separated by commas.
                                        if (IPAddress.TryParse(ip[k], out address))
                                        {
                                            switch (address.AddressFamily)
                                            {
                                                // The builder's last character is '>' only right
                                                // after the opening IPAddress tag. So the first IPv4
                                                // address is written bare and later ones are
                                                // preceded by a comma. For example, IPv4 A, then an
                                                // IPv6 address, then IPv4 B yields A,B. Strings that
                                                // do not parse as addresses are skipped.
                                                case System.Net.Sockets.AddressFamily.InterNetwork:
                                                    // we have IPv4
                                                    sb.Append(sb[sb.Length - 1] == '>' ? "" : ",").Append(ip[k]);
                                                    break;
                                                case System.Net.Sockets.AddressFamily.InterNetworkV6:
                                                    // we have IPv6
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }

                                    }
                                }
                                // Closes the IP tag on its own line.
                                sb.Append("</ConfigureNetworkAdapter-IPAddress-" + j + ">").Append(Environment.NewLine);
                            }

                        }
                    }

                }
                else
                {

                    // The type checks guard the casts, so a null or differently typed guest.net or
                    // guest.disk value writes no NIC or disk lines.
                    if (i == 8 && summary[8] != null && summary[8].GetType() == typeof(GuestDiskInfo[]))
                    {
                        GuestDiskInfo[] diskInfo = (GuestDiskInfo[])summary[8];
                        if (diskInfo != null)
                        {
                            int k = 0;
                            foreach (GuestDiskInfo di in diskInfo)
                            {
                                k++;
                                // Each guest disk writes Size, VolumeName and FreeSpace lines with
                                // a dash after the index, the form the disk parser counts from.
                                // VolumeName carries the disk path.
                                sb.Append("<LogicalDisk-Size-" + k + "->").Append(di.capacity).Append("</LogicalDisk-Size-" + k + "->").Append(Environment.NewLine).Append("<LogicalDisk-VolumeName-" + k + "->").Append(di.diskPath).Append("</LogicalDisk-VolumeName-" + k + "->").Append(Environment.NewLine).Append("<LogicalDisk-FreeSpace-" + k + "->").Append(di.freeSpace).Append("</LogicalDisk-FreeSpace-" + k + "->").Append(Environment.NewLine);
                            }

                        }
                    }
                }
            }
            return sb;
        }

        /// <summary>
        /// Reads the named properties of one managed object in a single RetrieveProperties call and
        /// returns an array in the same order as the requested names. Element i holds the value of
        /// properties[i], or null if the server returned nothing for it. For example, asking for
        /// name and summary.config.uuid when only name comes back gives { name value, null }.
        /// </summary>
        public static object[] getProperties(ManagedObjectReference moRef, String[] properties)
        {
            PropertySpec pSpec = new PropertySpec();
            pSpec.type = moRef.type;
            Console.WriteLine(moRef.type);
            pSpec.pathSet = properties;
            ObjectSpec objspec = new ObjectSpec();
            objspec.obj = moRef;
            PropertyFilterSpec pfSpec = new PropertyFilterSpec();
            pfSpec.propSet = new PropertySpec[] { pSpec };
            pfSpec.objectSet = new ObjectSpec[] { objspec };
            // Sets the timeout on the shared client, which affects every later call made through
            // vim_svc, not only this one.
            vim_svc.Timeout = 600000;
            ObjectContent[] ocary = new ObjectContent[20];
            ocary = vim_svc.RetrieveProperties(vim_svc_content.propertyCollector, new PropertyFilterSpec[] { pfSpec });
            Object[] retValue = new Object[properties.Length];
            if (ocary != null)
            {
                for (int oci = 0; oci < ocary.Length; oci++)
                {
                    ObjectContent oc = ocary[oci];
                    DynamicProperty[] dps = oc.propSet;
                    if (dps != null)
                    {
                        for (int dpi = 0; dpi < dps.Length; dpi++)
                        {
                            DynamicProperty dp = dps[dpi];
                            for (int vi = 0; vi < retValue.Length; vi++)
                            {
                                // Matches by the exact path string, so a returned name that was
                                // not requested is ignored.
                                if (properties[vi].Equals(dp.name))
                                {
                                    retValue[vi] = dp.val;
                                }
                            }
                        }

                    }

                }
            }

            return retValue;

        }

        /// <summary>
        /// Returns the text between the first start tag and the first end tag after it. For
        /// example, extractValues("&lt;A&gt;x&lt;/A&gt;&lt;A&gt;y&lt;/A&gt;", "A") returns x. The
        /// lookup is a plain substring search, so tag names containing '/' or '-' work as written.
        /// </summary>
        public static string extractValues(string s, string tag)
        {
            string startTag = "<" + tag + ">";
            int startIndex = s.IndexOf(startTag) + startTag.Length;
            int endIndex = s.IndexOf("</" + tag + ">", startIndex);
            // endIndex is -1 when no closing tag follows the start tag, which fails the last test
            // and yields null.
            if ((startIndex >= 0) && (endIndex != 0) && (endIndex >= startIndex))
            {
                return s.Substring(startIndex, endIndex - startIndex);
            }
            else
            {
                return null;
            }
        }
            
        /// <summary>
        /// Collects the text inside each start/end marker pair from left to right. It takes the
        /// first start and the first end marker in the remaining text, keeps what lies between
        /// them, and continues after that end marker until either marker is missing. For example,
        /// "&lt;VM&gt;a&lt;/VM&gt;&lt;VM&gt;b&lt;/VM&gt;" gives [a, b], and text with no markers
        /// gives an empty list.
        /// </summary>
        public static List<string> extractVMData(string text,string startString,string endString)
            {
            List<string> list = new List<string>();
            int start = 0, end = 0;
            bool stringFound = false;
            String temp = text;
            
            while (!stringFound)
            {
                start = temp.IndexOf(startString); //gives me start position of the String
                end = temp.IndexOf(endString);     //gives me end  position of the string
                
                if (start != -1 && end != -1)
                {
                    list.Add(temp.Substring(start + startString.Length, end - start - startString.Length));

                    // Cutting off the consumed part moves the search on to the next block.
                    temp = temp.Substring(end + endString.Length);
                }
                else
                    stringFound = true;
            }
            return list;
                    
            }

        /// <summary>
        /// Turns one block of tagged lines, for a host or a VM, into model objects grouped by
        /// category key. phyID and phyName belong to the host. When the block's own
        /// System-ResourceID equals phyID the block is treated as the host, otherwise as a VM of
        /// that host. That choice changes the BIOS serial, manufacturer, memory scaling, adapter
        /// counting and disk description. Without a ResourceID the result is empty; otherwise it
        /// holds all eleven keys.
        /// </summary>
        public static Dictionary<String, List<object>> extractAndCreateObject(string input,string phyID, string phyName)
        {
            // Lines are split on Environment.NewLine, used when the text was built.
            string[] splitstr = Regex.Split(input, Environment.NewLine);
            Dictionary<String, List<object>> objectDictionary = new Dictionary<string, List<object>>();
            Dictionary<String, object> dictResourceID = new Dictionary<String, object>();
            // Each category is picked out by line prefix. This works because every tag was written
            // at the start of its own line.
            string[] seg_0 = Array.FindAll(splitstr, s => s.StartsWith("<System", StringComparison.Ordinal)); //Extract the System Details
            List<object> SystemList = new List<object>();
            String SystemResourceID = null, userSite = null, domain = null, userName = null,deviceName = null, domainName = null; 
            // The record counts as active when no status line is present.
            int active = 1, obsolete = 0;

            for (int i = 0; i < seg_0.Length; i++)
            {
                string s_temp = seg_0[i];
                                                                                
                    if (s_temp.Contains("<System-ResourceID>"))
                        SystemResourceID = extractValues(s_temp, "System-ResourceID");

                    else if (s_temp.Contains("<System-Name>"))
                        deviceName = extractValues(s_temp, "System-Name");

                    else if (s_temp.Contains("<System-DomainName>"))
                        domainName = extractValues(s_temp, "System-DomainName");
                                      

                    else if (s_temp.Contains("<System-Active/Obsolete>"))
                    {
                        String activeObsolete = null;
                        activeObsolete = extractValues(s_temp, "System-Active/Obsolete");
                        // Exact, case-sensitive match: a host overallStatus rendered as green or
                        // gray, or a VM guest state of running, counts as active. Any other value,
                        // such as a VM that is not running, marks the record obsolete.
                        if (activeObsolete.Equals("green") || activeObsolete.Equals("running") || activeObsolete.Equals("gray"))
                        {
                            active = 1;
                            obsolete = 0;
                        }
                        else
                        {
                            active = 0;
                            obsolete = 1;
                        }

                    }
                }
            // Everything else depends on a ResourceID, so a block without one, such as a VM
            // without a config uuid, adds no rows at all.
            if (!string.IsNullOrWhiteSpace(SystemResourceID)) {
               // One System row per block. The AD site and user fields stay null because nothing
               // in the parsed text sets them.
               var objSystem =  new Model()
                {
                    ResourceID = SystemResourceID,
                    AD_Site = userSite,
                    User_Domain = domain,
                    User_Name = userName,
                    Name = deviceName,
                    Domain = domainName,
                    Active = active,
                    Obsolete = obsolete
                };
                                
                if (dictResourceID.ContainsKey(SystemResourceID))
                    dictResourceID[SystemResourceID] = objSystem;
                else
                {
                    dictResourceID.Add(SystemResourceID, objSystem);
                    SystemList.Add(objSystem);
                }

                List<object> GS_VIRTUAL_MACHINE = new List<object>();
                // Only VM blocks get a GS_VIRTUAL_MACHINE row, which links the VM's ResourceID to
                // the host's ID and name.
                if(phyID != SystemResourceID)
                {
                    Dictionary<String, object> dict_Virtual_Machine = new Dictionary<string, object>();
                    var physicalResourceID = phyID;
                    var physicalHostName = phyName;
                    var obj = new VirtualMachine()
                    {
                        ResourceID = SystemResourceID,
                        PhysicalResourceID = physicalResourceID,
                        PhysicalHostName = physicalHostName
                    };

                    if (dict_Virtual_Machine.ContainsKey(SystemResourceID))
                        dict_Virtual_Machine[SystemResourceID] = obj;
                    else
                    {
                        dict_Virtual_Machine.Add(SystemResourceID, obj);
                        GS_VIRTUAL_MACHINE.Add(obj);
                    }
                 }

                List<object> GUID = new List<object>();
                // The shared counter is incremented before use, so a run's first record gets 1;
                // guidCount has a worked sequence.
                guidCount++;
                var guidValue = guidCount.ToString();                
                Dictionary<String, object> dict_GUID = new Dictionary<String, object>();
                var guid = new GUIDModel()
                {
                    ResourceID = SystemResourceID,
                    GUID = guidValue
                };

                if (dict_GUID.ContainsKey(SystemResourceID))                
                    dict_GUID[SystemResourceID] = guid;                
                else
                {
                    dict_GUID.Add(SystemResourceID, guid);
                    GUID.Add(guid);
                }

                #region GS_OPERATING_SYSTEM

                string BootDevice0 = null, BuildNumber0 = null, Caption0 = null, CountryCode0 = null, CSDVersion0 = null,
                    InstallDate0 = null, Manufacturer0 = null, Name0 = null, OSLanguage0 = null, SystemDirectory0 = null,
                    TotalVirtualMemorySize0 = null, TotalVisibleMemorySize0 = null, Version0 = null, WindowsDirectory0 = null;

                Dictionary<String, object> dict_OSData = new Dictionary<String, object>();
                List<object> GS_OPERATING_SYSTEM = new List<object>();
                // Only the caption, manufacturer, version and Windows-directory tags are read;
                // every other OS field stays null.
                string[] seg_1 = Array.FindAll(splitstr, s => s.StartsWith("<OperatingSystem", StringComparison.Ordinal));
                for (int j = 0; j < seg_1.Length; j++)
                {
                    string s_temp = seg_1[j];                    
                    
                    if (s_temp.Contains("<OperatingSystem-Caption/Name>"))
                    {
                        Caption0 = extractValues(s_temp, "OperatingSystem-Caption/Name");
                        // The caption also serves as the OS name.
                        Name0 = Caption0;
                    }
                    else if (s_temp.Contains("<OperatingSystem-Manufacturer>"))
                    {
                        Manufacturer0 = extractValues(s_temp, "OperatingSystem-Manufacturer");
                    }
                    else if (s_temp.Contains("<OperatingSystem-Version>"))
                    {
                        Version0 = extractValues(s_temp, "OperatingSystem-Version");
                    }
                    else if (s_temp.Contains("<OperatingSystem-WindowsDirectory>"))
                    {
                        WindowsDirectory0 = extractValues(s_temp, "OperatingSystem-WindowsDirectory");
                    }
                }
                var OSD = new OperatingSystemModel()
                {
                    ResourceID = SystemResourceID,
                    BootDevice0 = BootDevice0,
                    BuildNumber0 = BuildNumber0,
                    Caption0 = Caption0,
                    CountryCode0 = CountryCode0,
                    CSDVersion0 = CSDVersion0,
                    InstallDate0 = InstallDate0,
                    Manufacturer0 = Manufacturer0,
                    Name0 = Name0,
                    OSLanguage0 = OSLanguage0,
                    SystemDirectory0 = SystemDirectory0,
                    TotalVirtualMemorySize0 = TotalVirtualMemorySize0,
                    TotalVisibleMemorySize0 = TotalVisibleMemorySize0,
                    Version0 = Version0,
                    WindowsDirectory0 = WindowsDirectory0
                };

                if (dict_OSData.ContainsKey(SystemResourceID))
                    dict_OSData[SystemResourceID] = OSD;
                else
                {
                    dict_OSData.Add(SystemResourceID, OSD);
                    GS_OPERATING_SYSTEM.Add(OSD);
                }

                #endregion

                #region GS_PC_BIOS

                List<KeyValuePair<String, Object>> dict_PCBIOS_Data = new List<KeyValuePair<String, object>>();
                List<object> GS_PC_BIOS = new List<object>();
                string PCBIOS_Manufacturer0 = null, PCBIOS_SerialNumber0 = null;
                    string[] seg_2 = Array.FindAll(splitstr, s => s.StartsWith("<PCBios", StringComparison.Ordinal));
                    for (int j = 0; j < seg_2.Length; j++)
                    {
                        string s_temp = seg_2[j];

                        if (s_temp.Contains("<PCBios-Manufacturer>"))
                        {
                            PCBIOS_Manufacturer0 = extractValues(s_temp, "PCBios-Manufacturer");
                        }
                    else if (s_temp.Contains("<PCBios-SerialNumber>"))
                        {
                            PCBIOS_SerialNumber0 = extractValues(s_temp, "PCBios-SerialNumber");
                        }
                }
                // A VM writes no PCBios lines, so its serial number is set to its own ResourceID.
                // A host keeps the biosVersion value read above.
                if (phyID != SystemResourceID)
                    PCBIOS_SerialNumber0 = SystemResourceID;

                var BIOS = new BIOSModel
                {
                    ResourceID = SystemResourceID,
                    Manufacturer0 = PCBIOS_Manufacturer0,
                    SerialNumber0 = PCBIOS_SerialNumber0
                };
                PCBIOS_SerialNumber0 = null;

                dict_PCBIOS_Data.Add(new KeyValuePair<String, object>(SystemResourceID, BIOS));
                GS_PC_BIOS.Add(BIOS);

                #endregion                

                #region GS_PROCESSOR

                List<KeyValuePair<String, Object>> dict_ProcessorData = new List<KeyValuePair<String, object>>();
                List<object> GS_PROCESSOR = new List<object>();

                string ProcessorFamily0 = "CPU0", ProcessorDeviceID0 = null, ProcessorManufacturer0 = null, ProcessorMaxClockSpeed0 = null, ProcessorName0 = null, ProcessorSocketDesignation0 = null;
                string[] seg_3 = Array.FindAll(splitstr, s => s.StartsWith("<Processor", StringComparison.Ordinal));
                // There are three Processor lines per package. For example, two packages give six
                // lines and two rows, while a VM has no such lines and gets no processor row.
                int n_processors = seg_3.Length / 3;
                for (int n = 1; n <= n_processors; n++)
                {
                    for (int j = 0; j < seg_3.Length; j++)
                    {
                        string s_temp = seg_3[j];
                        // The closing '>' in the searched tag keeps package 1 from matching the
                        // lines of packages 10 to 19.
                        if (s_temp.Contains("<Processor-Name-" + n + ">"))
                            ProcessorName0 = extractValues(s_temp, "Processor-Name-" + n);
                        else if (s_temp.Contains("<Processor-MaxClockSpeed-" + n + ">"))
                            ProcessorMaxClockSpeed0 = extractValues(s_temp, "Processor-MaxClockSpeed-" + n);
                        else if (s_temp.Contains("<Processor-Manufacturer-" + n + ">"))
                            ProcessorManufacturer0 = extractValues(s_temp, "Processor-Manufacturer-" + n);

                    }

                    string clockvalue = null;
                    Int64 val;
                    if (Int64.TryParse(ProcessorMaxClockSpeed0, out val))
                    {
                        // The hz value is integer-divided by one million before formatting, so
                        // 2600000000 becomes 2600 and prints as 2600.00. A value that does not
                        // parse leaves the clock speed null.
                        var val1 = val / (1000 * 1000);
                        clockvalue = val1.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    
                    // DeviceID0 joins the string with n - 1, so packages 1 and 2 get CPU00 and
                    // CPU01.
                    var pro = new ProcessorModel
                    {
                        ResourceID = SystemResourceID,
                        DeviceID0 = ProcessorFamily0 + (n - 1),
                        Family0 = ProcessorDeviceID0,
                        Manufacturer0 = ProcessorManufacturer0,
                        MaxClockSpeed0 = clockvalue,
                        Name0 = ProcessorName0,
                        SocketDesignation0 = ProcessorSocketDesignation0
                    };
                    
                    dict_ProcessorData.Add(new KeyValuePair<String, object>(SystemResourceID, pro));
                    GS_PROCESSOR.Add(pro);
                }

                #endregion

                #region GS_COMPUTER_SYSTEM                

                List<KeyValuePair<String, Object>> dict_ComputerSystemData = new List<KeyValuePair<String, object>>();
                List<object> GS_COMPUTER_SYSTEM = new List<object>();

                string ComputerSystemManufacturer0 = null, ComputerSystemModel0 = null, ComputerSystemNumberOfProcessors0 = null, ComputerSystemType0 = null;
                string[] seg_4 = Array.FindAll(splitstr, s => s.StartsWith("<Computer", StringComparison.Ordinal));
                for (int j = 0; j < seg_4.Length; j++)
                {
                    string s_temp = seg_4[j];
                    
                    if (s_temp.Contains("<ComputerSystem-Model>"))
                    {
                        ComputerSystemModel0 = extractValues(s_temp, "ComputerSystem-Model");
                    }
                    else if (s_temp.Contains("<ComputerSystem-Manufacturer>"))
                    {
                        ComputerSystemManufacturer0 = extractValues(s_temp, "ComputerSystem-Manufacturer");
                    }
                    else if (s_temp.Contains("<ComputerSystem-SystemType>"))
                    {
                        ComputerSystemType0 = extractValues(s_temp, "ComputerSystem-SystemType");
                        // Keeps the part after the first dash, so a-b-c gives b. A value without a
                        // dash throws IndexOutOfRangeException, which ends the run through
                        // bw_DoWork's catch. Only host blocks write this tag.
                        ComputerSystemType0 =  ComputerSystemType0.Split('-')[1];                        
                    }
                    else if (s_temp.Contains("<ComputerSystem-NumOfProcessor>"))
                    {
                        ComputerSystemNumberOfProcessors0 = extractValues(s_temp, "ComputerSystem-NumOfProcessor");
                    }
                }
                // VM rows get a fixed manufacturer string instead of the host hardware vendor.
                if (phyID != SystemResourceID)
                    ComputerSystemManufacturer0 = "VMWare, Inc";

                var computer = new ComputerSystemModel
                {
                    ResourceID = SystemResourceID,
                    Manufacturer0 = ComputerSystemManufacturer0,
                    Model0 = ComputerSystemModel0,
                    NumberOfProcessors0 = ComputerSystemNumberOfProcessors0,
                    SystemType0 = ComputerSystemType0
                };

                dict_ComputerSystemData.Add(new KeyValuePair<String, object>(SystemResourceID, computer));
                GS_COMPUTER_SYSTEM.Add(computer);

                #endregion

                #region GS_X86_PC_MEMORY

                List<KeyValuePair<String, Object>> dict_PCMemoryData = new List<KeyValuePair<String, object>>();
                List<object> GS_X86_PC_MEMORY = new List<object>();

                string PCMemoryTotalPhysicalMemory0 = null;
                string[] seg_5 = Array.FindAll(splitstr, s => s.StartsWith("<X86Memory", StringComparison.Ordinal));
                for (int j = 0; j < seg_5.Length; j++)
                {
                    string s_temp = seg_5[j];

                    if (s_temp.Contains("<X86Memory-TotalPhysicalMemory>"))
                    {
                        PCMemoryTotalPhysicalMemory0 = extractValues(s_temp, "X86Memory-TotalPhysicalMemory");
                    }
                }
                Int64 val3;

                // Applies only to VMs: their value comes from summary.config.memorySizeMB and is
                // multiplied by 1024 * 1024, so 4096 becomes 4294967296. The host value is kept as
                // read.
                if (phyID != SystemResourceID && Int64.TryParse(PCMemoryTotalPhysicalMemory0, out val3))
                {
                    var val4 = val3*1024*1024;
                    PCMemoryTotalPhysicalMemory0 = val4.ToString();
                }
                var mem = new PCMemoryModel
                {
                    ResourceID = SystemResourceID,
                    TotalPhysicalMemory0 = PCMemoryTotalPhysicalMemory0
                };

                dict_PCMemoryData.Add(new KeyValuePair<String, Object>(SystemResourceID, mem));
                GS_X86_PC_MEMORY.Add(mem);

                #endregion

                #region GS_NETWORK_ADAPTER

                List<KeyValuePair<String, Object>> dict_NetworkAdapterData = new List<KeyValuePair<string, object>>();
                List<KeyValuePair<String, Object>> dict_NetworkAdapterConfigureData = new List<KeyValuePair<string, object>>();
                List<object> GS_NETWORK_ADAPTER = new List<object>();
                List<object> GS_NETWORK_ADAPTER_CONFIGUR = new List<object>();

                //Initialising a variable to Read Virtual Network Adapters
                string[] seg_6 = Array.FindAll(splitstr, s => s.StartsWith("<NetworkAdapter", StringComparison.Ordinal));
                string[] seg_7 = Array.FindAll(splitstr, s => s.StartsWith("<ConfigureNetworkAdapter", StringComparison.Ordinal));
                string[] seg_8 = Array.FindAll(splitstr, s => s.StartsWith("<VirtualNetworkAdapter", StringComparison.Ordinal));
                string[] seg_9 = Array.FindAll(splitstr, s => s.StartsWith("<VirtualConfigureNetworkAdapter", StringComparison.Ordinal));

                //To cater for Virtual Network Adapters
                string NetworkAdapterAdapterType0 = null, NetworkAdapterDescription0 = null, NetworkAdapterMACAddress0 = null, NetworkAdapterManufacturer0 = null,
                    NetworkAdapterName0 = null, NetworkAdapterProductName0 = null, NetworkAdapterServiceName0 = null, NetworkAdapterDefaultIPGateway0 = null, NetworkAdapterDHCPEnabled0=null,
                    NetworkAdapterDHCPServer0=null, NetworkAdapterIPAddress0=null, NetworkAdapterIPEnabled0=null, NetworkAdapterIPSubnet0=null;

                // Adapters are counted differently for hosts and VMs. A host has NetworkAdapter
                // lines / 3 physical NICs plus VirtualNetworkAdapter lines / 2 virtual NICs, so 6
                // and 2 lines give 2 + 1 = 3 adapters. A VM has ConfigureNetworkAdapter lines / 2,
                // since each guest NIC writes a MAC line and an IP line.
                int network_adapters = 0;
                int network_vnics = 0;
                if (SystemResourceID == phyID) {
                    network_adapters = seg_6.Length / 3;
                    network_vnics = seg_8.Length / 2;
                }
                else
                    network_adapters = seg_7.Length/2;

                // Virtual NICs are added to the physical count because s numbered both kinds in
                // one sequence, so one loop over n visits every adapter.
                network_adapters = network_adapters + network_vnics;

                for (int n = 1; n <= network_adapters; n++) {
                    for (int j = 0; j < seg_6.Length; j++)
                    {
                        string s_temp = seg_6[j];
                        // For each index, all four line groups are scanned. Physical and virtual
                        // adapters never share an index, so only one group supplies the name and
                        // MAC for a given n.
                        if (s_temp.Contains("<NetworkAdapter-Name-" + n + ">"))
                        {
                            NetworkAdapterName0 = extractValues(s_temp, "NetworkAdapter-Name-" + n);
                    }
                        else if (s_temp.Contains("<NetworkAdapter-MACAddress-" + n + ">"))
                        {
                            NetworkAdapterMACAddress0 = extractValues(s_temp, "NetworkAdapter-MACAddress-" + n);
                        }
                       
                        else if (s_temp.Contains("<NetworkAdapter-ServiceName-" + n + ">"))
                        {
                            NetworkAdapterServiceName0 = extractValues(s_temp, "NetworkAdapter-ServiceName-" + n);                            
                        }                        

                    }
                    for( int i =0; i < seg_8.Length; i++)
                    {
                        string s_temp = seg_8[i];
                        if (s_temp.Contains("<VirtualNetworkAdapter-Name-" + n + ">"))
                        {
                            NetworkAdapterName0 = extractValues(s_temp, "VirtualNetworkAdapter-Name-"+ n);
                        }
                        else if (s_temp.Contains("<VirtualNetworkAdapter-MACAddress-" + n + ">"))
                        {
                            NetworkAdapterMACAddress0 = extractValues(s_temp, "VirtualNetworkAdapter-MACAddress-" + n);
                        }

                    }
                    // This group holds the host's default gateway, which has no index, so every
                    // host adapter row picks it up. It also holds the VMs' MAC and IP lines.
                    for (int k = 0; k < seg_7.Length; k++)
                    {
                        string s_temp = seg_7[k];
                        if (s_temp.Contains("<ConfigureNetworkAdapter-DefaultIPGateway>"))
                        {
                            NetworkAdapterDefaultIPGateway0 = extractValues(s_temp, "ConfigureNetworkAdapter-DefaultIPGateway");
                        }
                        
                        else if (s_temp.Contains("<ConfigureNetworkAdapter-IPAddress-" + n + ">"))
                        {
                            NetworkAdapterIPAddress0 = extractValues(s_temp, "ConfigureNetworkAdapter-IPAddress-" + n);
                        }
                        else if (s_temp.Contains("<ConfigureNetworkAdapter-IPSubnet-" + n + ">"))
                        {
                            NetworkAdapterIPSubnet0 = extractValues(s_temp, "ConfigureNetworkAdapter-IPSubnet-" + n);
                        }
                        else if(s_temp.Contains("<ConfigureNetworkAdapter-MACAddress-" + n + ">"))
                        {
                            NetworkAdapterMACAddress0 = extractValues(s_temp, "ConfigureNetworkAdapter-MACAddress-" + n);
                        }                        
                        else if (s_temp.Contains("<ConfigureNetworkAdapter-DHCPEnabled-" + n + ">"))
                        {
                            String tempValue = extractValues(s_temp, "ConfigureNetworkAdapter-DHCPEnabled-" + n);
                            // The value was written from a boolean, so the text is True or False;
                            // False maps to 0 and anything else to 1.
                            if (tempValue.Equals("False"))
                                NetworkAdapterDHCPEnabled0 = "0";
                            else
                                NetworkAdapterDHCPEnabled0 = "1";

                        }

                    }

                    for (int m = 0; m < seg_9.Length; m++)
                    {
                        string s_temp = seg_9[m];
                        if (s_temp.Contains("<VirtualConfigureNetworkAdapter-IPAddress-" + n + ">"))
                        {
                            NetworkAdapterIPAddress0 = extractValues(s_temp, "VirtualConfigureNetworkAdapter-IPAddress-" + n);
                        }                        
                        else if (s_temp.Contains("<VirtualConfigureNetworkAdapter-IPSubnet-" + n + ">"))
                        {
                            NetworkAdapterIPSubnet0 = extractValues(s_temp, "VirtualConfigureNetworkAdapter-IPSubnet-" + n);
                        }
                        else if (s_temp.Contains("<VirtualConfigureNetworkAdapter-DHCPEnabled-" + n + ">"))
                        {
                            String tempValue = extractValues(s_temp, "VirtualConfigureNetworkAdapter-DHCPEnabled-" + n);
                            if (tempValue.Equals("False"))
                                NetworkAdapterDHCPEnabled0 = "0";
                            else
                                NetworkAdapterDHCPEnabled0 = "1";

                        }

                    }

                // Description and service name fall back to Default. Virtual NICs and VM NICs
                // never write a service name, so theirs is always Default.
                if(string.IsNullOrEmpty(NetworkAdapterDescription0))
                        NetworkAdapterDescription0 = "Default";
                if (string.IsNullOrEmpty(NetworkAdapterServiceName0))
                    NetworkAdapterServiceName0 = "Default";

                    var NetAdapterConfigure = new NetworkAdapterConfigureModel()
                    {
                        ResourceID = SystemResourceID,
                        DefaultIPGateway0 = NetworkAdapterDefaultIPGateway0,
                        DHCPEnabled0 = NetworkAdapterDHCPEnabled0,
                        DHCPServer0 = NetworkAdapterDHCPServer0,
                        IPAddress0 = NetworkAdapterIPAddress0,
                        IPEnabled0 = NetworkAdapterIPEnabled0,
                        IPSubnet0 = NetworkAdapterIPSubnet0,
                        MACAddress0 = NetworkAdapterMACAddress0,
                        ServiceName0 = NetworkAdapterServiceName0
                    };

                    // ProductName0 repeats the adapter name.
                    var NetworkAdapter = new NetworkAdapterModel
                    {
                        ResourceID = SystemResourceID,
                        AdapterType0 = NetworkAdapterAdapterType0,
                        Description0 = NetworkAdapterDescription0,
                        MACAddress0 = NetworkAdapterMACAddress0,
                        Manufacturer0 = NetworkAdapterManufacturer0,
                        Name0 = NetworkAdapterName0,
                        ProductName0 = NetworkAdapterName0,
                        ServiceName0 = NetworkAdapterServiceName0
                    };

                    // Resetting every field keeps one adapter's values from carrying over into the
                    // next index.
                    NetworkAdapterName0 = null;                    
                    NetworkAdapterAdapterType0 = null; NetworkAdapterDescription0 = null; NetworkAdapterMACAddress0 = null; NetworkAdapterManufacturer0 = null;
                    NetworkAdapterProductName0 = null; NetworkAdapterServiceName0 = null; NetworkAdapterDefaultIPGateway0 = null; NetworkAdapterIPAddress0 = null; 
                    NetworkAdapterIPEnabled0 = null; NetworkAdapterDHCPServer0 = null;NetworkAdapterIPSubnet0 = null;
                    NetworkAdapterDHCPEnabled0 = null;
                    dict_NetworkAdapterData.Add(new KeyValuePair<String, Object>(SystemResourceID, NetworkAdapter));
                    dict_NetworkAdapterConfigureData.Add(new KeyValuePair<String, Object>(SystemResourceID, NetAdapterConfigure));

                    GS_NETWORK_ADAPTER.Add(NetworkAdapter);
                    GS_NETWORK_ADAPTER_CONFIGUR.Add(NetAdapterConfigure);
           
                }            

                #endregion

                #region GS_LOGICAL_DISK
                List<KeyValuePair<String, Object>> dict_LogicalDiskData = new List<KeyValuePair<String, object>>();
                List<object> GS_LOGICAL_DISK = new List<object>();

                string LogicalDiskDescription0 = null, LogicalDiskFileSystem0 = null, LogicalDiskFreeSpace0 = null, LogicalDiskName0 = null, LogicalDiskSize0 = null,
                    LogicalDiskVolumeName0 = null, LogicalDiskVolumeSerialNumber0 = null;
                string[] seg_10 = Array.FindAll(splitstr, s => s.StartsWith("<LogicalDisk", StringComparison.Ordinal));
                int n_disks = 0;
                if(seg_10.Length != 0)
                {
                    // The disk count comes from the index in the last LogicalDisk line, since
                    // disks are written in index order. For example,
                    // <LogicalDisk-FileSystem-3->x</LogicalDisk-FileSystem-3-> splits on '-' into
                    // <LogicalDisk, FileSystem, 3 and so on, so element 2 gives 3 disks.
                    string sVal = seg_10[(seg_10.Length)-1];
                    var sValues = sVal.Split('-').Select(sValue => sValue.Trim()).ToArray();
                    int diskCount;
                    // If element 2 is not a number, the count stays 0 and no disk rows are made.
                    if (Int32.TryParse(sValues[2], out diskCount))
                        n_disks = diskCount;
                }

                for (int n = 1; n <= n_disks; n++)
                {
                    for (int j = 0; j < seg_10.Length; j++)
                    {
                        string s_temp = seg_10[j];                        
                        // The trailing dash in the searched tag keeps disk 1 from matching disk 10
                        // and above. For VMs, the VolumeName line holds the guest disk path and
                        // fills the Name field.
                        if (s_temp.Contains("<LogicalDisk-Size-" + n + "->"))
                        {
                            LogicalDiskSize0 = extractValues(s_temp, "LogicalDisk-Size-" + n + "-");
                        }
                        else if (s_temp.Contains("<LogicalDisk-VolumeName-" + n + "->"))
                        {
                            LogicalDiskName0 = extractValues(s_temp, "LogicalDisk-VolumeName-" + n + "-");
                        }
                        else if (s_temp.Contains("<LogicalDisk-FileSystem-" + n + "->"))
                        {
                            LogicalDiskFileSystem0 = extractValues(s_temp, "LogicalDisk-FileSystem-" + n + "-");
                        }
                        else if (s_temp.Contains("<LogicalDisk-FreeSpace-" + n + "->"))
                        {
                            LogicalDiskFreeSpace0 = extractValues(s_temp, "LogicalDisk-FreeSpace-" + n + "-");
                        }
                        else if (s_temp.Contains("<LogicalDisk-Description-" + n + "->"))
                        {
                            LogicalDiskDescription0 = extractValues(s_temp, "LogicalDisk-Description-" + n + "-");
                        }
                        else if (s_temp.Contains("<LogicalDisk-Name-" + n + "->"))
                        {
                            LogicalDiskName0 = extractValues(s_temp, "LogicalDisk-Name-" + n + "-");
                        }
                        else if (s_temp.Contains("<LogicalDisk-VolumeSerialNumber-" + n + "->"))
                        {
                            LogicalDiskVolumeSerialNumber0 = extractValues(s_temp, "LogicalDisk-VolumeSerialNumber-" + n + "-");
                        }
                        else if (s_temp.Contains("<LogicalDisk-NumOfBlock-" + n + "->"))
                        {
                            extractValues(s_temp, "LogicalDisk-NumOfBlock-" + n + "-");
                        }
                        else if (s_temp.Contains("<LogicalDisk-BlockSize-" + n + "->"))
                        {
                            extractValues(s_temp, "LogicalDisk-BlockSize-" + n + "-");
                        }
                    }
                    // A missing description or name falls back to Local Fixed Disk.
                    if (string.IsNullOrEmpty(LogicalDiskDescription0))
                        LogicalDiskDescription0 = "Local Fixed Disk";
                    if (string.IsNullOrEmpty(LogicalDiskName0))
                        LogicalDiskName0 = "Local Fixed Disk";
                    if (!string.IsNullOrEmpty(LogicalDiskVolumeSerialNumber0))
                    {
                        // The literal text unavailable is treated as no serial number.
                        if (LogicalDiskVolumeSerialNumber0.Equals("unavailable"))
                            LogicalDiskVolumeSerialNumber0 = null;
                    }
                      String gDiskSize = null, gFreeSpace = null;
                      // Sizes are converted only when both size and free space were found. Each is
                      // integer-divided by 1024 twice, so 10737418240 becomes 10240, and a value
                      // that does not parse stays null.
                      if (LogicalDiskSize0 != null && LogicalDiskFreeSpace0 != null)
                      {
                       Int64 val, val1; 
                       if (Int64.TryParse(LogicalDiskSize0, out val))
                       {
                        var size = val;
                        var size1 = size / 1024/1024;
                             gDiskSize = size1.ToString();
                             
                       }
                      
                if (Int64.TryParse(LogicalDiskFreeSpace0, out val1))
                {
                    var size = val1;
                    var size1 = size / 1024/1024;
                    gFreeSpace = size1.ToString();
                }
                  }
                // For the host, the description becomes the datastore name.
                if (SystemResourceID == phyID)
                    LogicalDiskDescription0 = LogicalDiskName0;
                var LogicalDisk = new LogicalDiskModel
                {
                    ResourceID = SystemResourceID,
                    Description0 = LogicalDiskDescription0,
                    FileSystem0 = LogicalDiskFileSystem0,
                    FreeSpace0 = gFreeSpace,
                    Name0 = LogicalDiskName0,
                    Size0 = gDiskSize,
                    VolumeName0 = LogicalDiskVolumeName0,
                    VolumeSerialNumber0 = LogicalDiskVolumeSerialNumber0
                };
                gDiskSize = null;
                LogicalDiskFileSystem0 = null;
                dict_LogicalDiskData.Add(new KeyValuePair<String, Object>(SystemResourceID, LogicalDisk));
                GS_LOGICAL_DISK.Add(LogicalDisk);
            }
                #endregion

                // All eleven keys are added for every block with a ResourceID, matching
                // allCommonData's key set, so loadMainDictionary can index it without a missing
                // key.
                objectDictionary.Add("System", SystemList);
                objectDictionary.Add("GS_OPERATING_SYSTEM", GS_OPERATING_SYSTEM);
                objectDictionary.Add("GS_PROCESSOR", GS_PROCESSOR);
                objectDictionary.Add("GS_COMPUTER_SYSTEM", GS_COMPUTER_SYSTEM);
                objectDictionary.Add("GS_X86_PC_MEMORY", GS_X86_PC_MEMORY);
                objectDictionary.Add("GS_PC_BIOS", GS_PC_BIOS);
                objectDictionary.Add("GS_LOGICAL_DISK", GS_LOGICAL_DISK);
                objectDictionary.Add("GS_NETWORK_ADAPTER", GS_NETWORK_ADAPTER);
                objectDictionary.Add("GS_NETWORK_ADAPTER_CONFIGUR", GS_NETWORK_ADAPTER_CONFIGUR);
                objectDictionary.Add("GS_VIRTUAL_MACHINE", GS_VIRTUAL_MACHINE);
                objectDictionary.Add("GUID", GUID);
                          
            }

            // The dictionary is empty when the block had no ResourceID.
            return objectDictionary;
        }

        /// <summary>
        /// Appends each partial list's items to the list under the same key in completeDict. Every
        /// key of partialDict must already exist in completeDict, or the indexer throws
        /// KeyNotFoundException. An empty partialDict changes nothing.
        /// </summary>
        public static void loadMainDictionary(Dictionary<String, List<object>> completeDict, Dictionary<String, List<object>> partialDict)
        {
            List<object> ls1 = new List<object>();
            
            foreach (var pair in partialDict)
            {
                ls1 = completeDict[pair.Key];
                ls1.AddRange(partialDict[pair.Key]);
                completeDict[pair.Key] = ls1;
            }
        }

        /**Method to Write final collected data into CSV Files*/
        public static void writeCSV(Dictionary<String, List<object>> csvToWrite)
        {
            // Writes one file per key, named after the key, into the output directory. Each file
            // has a header line built from the first item's properties and then one line per item,
            // each followed by a line break. A key with an empty list gets a file holding only a
            // line break.
            String output, outputCSVRows;
            string baseDirectory, fileName;
            List<object> ls = new List<object>();
            
            
            foreach (var key in csvToWrite.Keys)
            {
                    var ob = new StringBuilder();
                    // Called once per key; it creates the directory if needed and returns its
                    // path.
                    baseDirectory = GetOutputRootUri();
                    fileName = baseDirectory + "\\" + key + ".csv";

                    ls = new List<object>();
                    ls = csvToWrite[key];

                    // The header comes from the first item only, so all items under one key should
                    // share its type for the columns to line up.
                    output = writeCSVHeader(ls);
                    output += Environment.NewLine;
                    ob.Append(output);
                    Console.WriteLine(output);

                    ls.ForEach(obj =>
                    {
                        outputCSVRows = writeCSVRows(obj);
                        ob.Append(outputCSVRows);
                        Console.WriteLine(outputCSVRows);
                        output = Environment.NewLine;
                        ob.Append(output);

                    });
                    // WriteAllText replaces any file of the same name from an earlier run.
                    File.WriteAllText(fileName, ob.ToString());
              
            }
        }
        /// <summary>
        /// Joins the public property names of the first item's runtime type with commas and removes
        /// the trailing comma; empty input gives an empty string. For example, a type with
        /// ResourceID and GUID gives ResourceID,GUID.
        /// </summary>
        public static string writeCSVHeader<T>(IEnumerable<T> items)
        {
            var item = items.FirstOrDefault();
            if (item == null)
            {
                return string.Empty;
            }
            Type type = item.GetType();
            PropertyInfo[] props = item.GetType().GetProperties();
            var result = string.Empty;
            Array.ForEach(props, delegate (PropertyInfo prop) { result += prop.Name + ","; });
            // For a type named PassThroughModel, ResourceID in the first column is replaced by
            // Key-ResourceID:ResourceID.
            if (type.Name.Equals("PassThroughModel"))
            {
                string[] arr = result.Split(',');
                arr[0] = arr[0].Replace("ResourceID", "Key-ResourceID:ResourceID");
                result = string.Join(",", arr);

            }

            if (string.IsNullOrEmpty(result))
            {
                return result;
            }
            return result.Substring(0, result.Length - 1);
        }
        /// <summary>
        /// Builds one CSV line from the object's public property values in reflection order, the
        /// same order the header uses. String properties are wrapped in double quotes, so a null
        /// string becomes an empty quoted pair; other values use their default text, and null gives
        /// nothing. For example, ResourceID x and Active 1 give "x",1.
        /// </summary>
        public static string writeCSVRows(Object obj)
        {
            Type type = obj.GetType();
            PropertyInfo[] props = type.GetProperties();
            var result = string.Empty;
            Array.ForEach(props, delegate (PropertyInfo prop)
            {


                object value = prop.GetValue(obj, null);
                String ptype = prop.PropertyType.FullName;
                if (ptype == "System.String")
                {
                    value = "\"" + value + "\"";
                }
                result = result + value + ",";
            });
            if (string.IsNullOrEmpty(result))
            {
                return result;
            }
            return result.Substring(0, result.Length - 1);

        }




        /// <summary>
        /// Creates a fixed subdirectory next to the executing assembly if it is missing, and
        /// returns its path; DirectoryInfo.ToString returns the path it was built from.
        /// </summary>
        public static string GetOutputRootUri()
        {
            var assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string temp = Directory.CreateDirectory(assemblyDir +  @"\SOLDERA_").ToString();
            return temp;
        }

        /// <summary>
        /// Builds a recursive walk that reaches clusters. The Folder spec named VisitFolders
        /// recurses into nested folders by name, enters a Datacenter's hostFolder, and follows host
        /// from a ClusterComputeResource. Only the top Folder spec is returned; the others are
        /// reached through its selectSet.
        /// </summary>
        public static TraversalSpec getClusterTraversalSpec()
        {
            TraversalSpec dcToHostFolder = new TraversalSpec();
            dcToHostFolder.name = "DataCenterToHostFolder";
            dcToHostFolder.type = "Datacenter";
            dcToHostFolder.path = "hostFolder";
            dcToHostFolder.skip = false;
            var spec = new SelectionSpec()
            {
                name = "VisitFolders"
            };
            // The datacenter step hands its hostFolder back to the folder walk by naming
            // VisitFolders.
            SelectionSpec[] specs = new[] { spec };
            dcToHostFolder.selectSet = specs;
            // Datacenter --> hostFolder --> visitFolders (ld == dc) --> hostFolder --> childEntity  -->  clustercomputeresource (ld !=dc)
            // Datacenter --> hostFolder --> childEntity  -->  computeresource (ld != dc) -- standalone host example

            TraversalSpec hostFolderToCluster = new TraversalSpec();
            // This step has no name, so it is reached only through the folder spec's selectSet.
            hostFolderToCluster.type = "ClusterComputeResource";
            hostFolderToCluster.path = "host";

                TraversalSpec folderTraversalSpec = new TraversalSpec();
            folderTraversalSpec.type = "Folder";
            folderTraversalSpec.name = "VisitFolders";
            folderTraversalSpec.path = "childEntity";
            var spec3 = new SelectionSpec()
            {
                name = "VisitFolders"
            };
            // The first entry names the folder spec itself, which makes the walk recurse into
            // nested folders.
            SelectionSpec[] specs2 = new[] { spec3, dcToHostFolder, hostFolderToCluster};
            folderTraversalSpec.selectSet = specs2;

         return folderTraversalSpec;
        }
    }
   
}

/*
 * Holds a sample XML scan inventory as a compile-time string and declares the static configuration
 * fields of XmlTetrisUnitTest1, typed FieldMapConfig, TableMapConfig, ShapeDirector and
 * RowDirector from the imported namespaces. System supplies Func. Several configurations appear
 * twice: once as a stored instance and once as a Func delegate that produces one when invoked.
 * Sets of configurations are kept as TableMapConfig arrays. Every readonly field can be assigned
 * only during type initialization, and those values are then shared by all callers. Reading the
 * constant never triggers that initialization, because the compiler copies its text into each
 * place that uses it.
 */
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox;
using System;

namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    public static partial class XmlTetris
    {
        public static partial class XmlTetrisUnitTest1
        {
            /// <summary>
            /// This is a verbatim literal, so doubled quotes become single quotes and the line
            /// breaks are kept. The XML declaration must stay at character zero, because parsers
            /// reject whitespace before it. Grouping elements are marked type shell, repeated items
            /// are wrapped in shell_value, and leaves are marked attrib, some with a numeric value
            /// attribute beside their text. Edge cases present: empty leaves, a self-closing empty
            /// shell_value, two sibling DNS server items, shells nested inside shell_value items,
            /// data held only in attributes under applicationdata and filedata, multi-line text in
            /// contents and cfgOverrideIni, and repeated leaves with no shell_value wrapper.
            /// </summary>
            public const string XSFxmlSample01 = @"<?xml version=""1.0"" encoding=""UTF-8"" ?>

<inventory codepage=""65001"" fsfmajorver=""7"" fsfminorver=""6"" enricherver=""10.01.000.242"">
  <hardwaredata>
    <hwAssetData type=""shell"">
      <hwAssetTag type=""attrib"">scanhost01-00163E7E060E</hwAssetTag>
      <hwAssetMachineMake type=""attrib""></hwAssetMachineMake>
      <hwAssetMachineModel type=""attrib""></hwAssetMachineModel>
      <hwAssetUserField1 type=""attrib""></hwAssetUserField1>
      <hwAssetUserField2 type=""attrib""></hwAssetUserField2>
      <hwAssetUserField3 type=""attrib"">374517</hwAssetUserField3>
      <hwAssetUserField4 type=""attrib""></hwAssetUserField4>
      <hwAssetUserField5 type=""attrib""></hwAssetUserField5>
      <hwAssetUserField6 type=""attrib""></hwAssetUserField6>
      <hwAssetUserField7 type=""attrib""></hwAssetUserField7>
      <hwAssetUserField8 type=""attrib""></hwAssetUserField8>
      <hwAssetUserField9 type=""attrib""></hwAssetUserField9>
      <hwAssetUserField10 type=""attrib""></hwAssetUserField10>
      <hwAssetDeviceType type=""attrib""></hwAssetDeviceType>
      <hwAssetUserFullName type=""attrib"">scanhost01</hwAssetUserFullName>
      <hwAssetUserField11 type=""attrib""></hwAssetUserField11>
      <hwAssetUserField12 type=""attrib""></hwAssetUserField12>
      <hwAssetUserField13 type=""attrib""></hwAssetUserField13>
      <hwAssetUserField21 type=""attrib"">scanhost01</hwAssetUserField21>
      <hwAssetUserField22 type=""attrib""></hwAssetUserField22>
      <hwAssetUserField23 type=""attrib"">121974</hwAssetUserField23>
      <hwAssetUserField24 type=""attrib"">0</hwAssetUserField24>
      <hwAssetUserField25 type=""attrib"">17214</hwAssetUserField25>
      <hwAssetCustomData type=""shell"">
        <hwAssetCustomData_value type=""shell_value"">
          <hwAssetCustomDataName type=""attrib"">Solaris Node Type</hwAssetCustomDataName>
          <hwAssetCustomDataValue type=""attrib""></hwAssetCustomDataValue>
        </hwAssetCustomData_value>
      </hwAssetCustomData>
    </hwAssetData>
    <hwCPUData type=""shell"">
      <hwCPUs type=""shell"">
        <hwCPUs_value type=""shell_value"">
          <hwCPUType type=""attrib"" value=""104"">Xeon</hwCPUType>
          <hwCPUSpeedMeasured type=""attrib"">2266</hwCPUSpeedMeasured>
          <hwCPUVendor type=""attrib"">GenuineIntel</hwCPUVendor>
          <hwCPUModel type=""attrib"">26</hwCPUModel>
          <hwCPUFamily type=""attrib"">6</hwCPUFamily>
          <hwCPUStepping type=""attrib"">5</hwCPUStepping>
          <hwCPUIntelFeatures type=""attrib"" value=""4676648960"">ACPI,MMX,SSIMD,SSE2,Hyper-Threading,AMD64/EM64T</hwCPUIntelFeatures>
          <hwCPUSpeed type=""attrib"">2266</hwCPUSpeed>
          <hwCPU type=""attrib"">Xeon 2266 MHz (GenuineIntel)</hwCPU>
          <hwCPUCacheInformation type=""shell"">
            <hwCPUCacheInformation_value type=""shell_value"">
              <hwCPUCacheDescription type=""attrib"" value=""3"">Data TLB: 4K-Byte Pages; 4-way set associative; 64 entries</hwCPUCacheDescription>
              <hwCPUCacheAssociativity type=""attrib"" value=""1"">4-way set</hwCPUCacheAssociativity>
              <hwCPUCacheEntries type=""attrib"" value=""6"">64</hwCPUCacheEntries>
            </hwCPUCacheInformation_value>
          </hwCPUCacheInformation>
          <hwCPUDescription type=""attrib"">Intel(R) Xeon(R) CPU           L5520  @ 2.27GHz</hwCPUDescription>
          <hwCPUIntelExtendedFeatures type=""attrib"" value=""384"">Enhanced SpeedStep Technology,Thermal Monitor 2</hwCPUIntelExtendedFeatures>
          <hwCPUPhysicalId type=""attrib"">0</hwCPUPhysicalId>
        </hwCPUs_value>
      </hwCPUs>
      <hwLegacyFPUData type=""shell"">
        <hwLegacyFPUType type=""attrib"" value=""3"">Built in</hwLegacyFPUType>
      </hwLegacyFPUData>
      <hwCPUCount type=""attrib"">8</hwCPUCount>
      <hwPhysicalCPUCount type=""attrib"">1</hwPhysicalCPUCount>
      <hwCPUCoreCount type=""attrib"">3</hwCPUCoreCount>
    </hwCPUData>
    <hwBusData type=""shell"">
      <hwBusesSupported type=""shell"">
        <hwBusesSupported_value type=""shell_value"">
          <hwBusName type=""attrib"" value=""2"">PCI</hwBusName>
        </hwBusesSupported_value>
      </hwBusesSupported>
    </hwBusData>
    <hwMemoryData type=""shell"">
      <hwMemTotalMB type=""attrib"">11776</hwMemTotalMB>
      <hwSwapFiles type=""shell"">
        <hwSwapFiles_value type=""shell_value"">
          <hwMemSwapFileName type=""attrib"">/dev/xvda3</hwMemSwapFileName>
          <hwMemSwapFileSize type=""attrib"">4102</hwMemSwapFileSize>
        </hwSwapFiles_value>
      </hwSwapFiles>
    </hwMemoryData>
    <hwOsData type=""shell"">
      <hwHostOS type=""attrib"">Linux Oracle Enterprise Server 5.6</hwHostOS>
      <hwOSBaseDir type=""attrib"">/boot</hwOSBaseDir>
      <hwOSHostOsCategory type=""attrib"" value=""3"">Unix</hwOSHostOsCategory>
      <hwOSHostUnixType type=""attrib"" value=""1"">Linux</hwOSHostUnixType>
      <hwOSHostVersion type=""attrib"">5.6</hwOSHostVersion>
      <hwOSLocaleData type=""shell"">
        <hwLocaleCodePage type=""attrib"">65001</hwLocaleCodePage>
        <hwPOSIXLocale type=""attrib"">en_US.UTF-8</hwPOSIXLocale>
        <hwLocaleCodeSet type=""attrib"">UTF-8</hwLocaleCodeSet>
      </hwOSLocaleData>
      <hwOSEnvironment type=""shell"">
        <hwOSEnvironment_value type=""shell_value"">
          <hwOSEnvironmentName type=""attrib"">CONSOLE</hwOSEnvironmentName>
          <hwOSEnvironmentValue type=""attrib"">/dev/console</hwOSEnvironmentValue>
        </hwOSEnvironment_value>
      </hwOSEnvironment>
      <hwOSInstalledApps type=""shell"">
        <hwOSInstalledApps_value type=""shell_value"">
          <hwOSInstalledAppPublisher type=""attrib"">Oracle USA</hwOSInstalledAppPublisher>
          <hwOSInstalledAppInstallDir type=""attrib"">/usr/share/doc</hwOSInstalledAppInstallDir>
          <hwOSInstalledAppVersion type=""attrib"">1.10</hwOSInstalledAppVersion>
          <hwOSInstalledAppName type=""attrib"">bitstream-vera-fonts</hwOSInstalledAppName>
          <hwOSInstalledAppDescription type=""attrib"">Bitstream Vera Fonts</hwOSInstalledAppDescription>
          <hwOSInstalledAppSize type=""attrib"">592758</hwOSInstalledAppSize>
          <hwOSInstalledAppPackageType type=""attrib"" value=""1"">RPM</hwOSInstalledAppPackageType>
          <hwOSInstalledAppRelease type=""attrib"">7</hwOSInstalledAppRelease>
        </hwOSInstalledApps_value>
      </hwOSInstalledApps>
      <hwPlatform type=""attrib"">x86_64</hwPlatform>
      <hwUnixSystemConf type=""shell"">
        <hwSC2CBind type=""attrib"" value=""1"">Yes</hwSC2CBind>
        <hwSC2CDev type=""attrib"" value=""1"">Yes</hwSC2CDev>
        <hwSC2FortDev type=""attrib"" value=""0"">No</hwSC2FortDev>
        <hwSC2FortRun type=""attrib"" value=""0"">No</hwSC2FortRun>
        <hwSC2Localedef type=""attrib"" value=""1"">Yes</hwSC2Localedef>
        <hwSC2SwDev type=""attrib"" value=""1"">Yes</hwSC2SwDev>
        <hwSC2Upe type=""attrib"" value=""0"">No</hwSC2Upe>
        <hwSCAsynchronousIO type=""attrib"" value=""1"">Yes</hwSCAsynchronousIO>
        <hwSCFSync type=""attrib"" value=""1"">Yes</hwSCFSync>
        <hwSCJobControl type=""attrib"" value=""1"">Yes</hwSCJobControl>
        <hwSCMappedFiles type=""attrib"" value=""1"">Yes</hwSCMappedFiles>
        <hwSCMemLock type=""attrib"" value=""1"">Yes</hwSCMemLock>
        <hwSCMemLockRange type=""attrib"" value=""1"">Yes</hwSCMemLockRange>
        <hwSCMemProtection type=""attrib"" value=""1"">Yes</hwSCMemProtection>
        <hwSCMessagePassing type=""attrib"" value=""1"">Yes</hwSCMessagePassing>
        <hwSCPrioritizedIO type=""attrib"" value=""1"">Yes</hwSCPrioritizedIO>
        <hwSCPrioritySchedul type=""attrib"" value=""1"">Yes</hwSCPrioritySchedul>
        <hwSCRealtimeSignals type=""attrib"" value=""1"">Yes</hwSCRealtimeSignals>
        <hwSCSemaphores type=""attrib"" value=""1"">Yes</hwSCSemaphores>
        <hwSCAIOPrioDelta type=""attrib"">20</hwSCAIOPrioDelta>
        <hwSCArgMax type=""attrib"">131072</hwSCArgMax>
        <hwSCAvphysPages type=""attrib"">221780</hwSCAvphysPages>
        <hwSCBcBaseMax type=""attrib"">99</hwSCBcBaseMax>
        <hwSCBcDimMAx type=""attrib"">2048</hwSCBcDimMAx>
        <hwSCBcScaleMax type=""attrib"">99</hwSCBcScaleMax>
        <hwSCBcStringMax type=""attrib"">1000</hwSCBcStringMax>
        <hwSCChildMax type=""attrib"">999</hwSCChildMax>
        <hwSCCollWeightsMax type=""attrib"">255</hwSCCollWeightsMax>
        <hwSCDelayTimerMax type=""attrib"">2147483647</hwSCDelayTimerMax>
        <hwSCExprNestMax type=""attrib"">32</hwSCExprNestMax>
        <hwSCGetGrRSizeMax type=""attrib"">1024</hwSCGetGrRSizeMax>
        <hwSCGetPwRSizeMax type=""attrib"">1024</hwSCGetPwRSizeMax>
        <hwSCLineMax type=""attrib"">2048</hwSCLineMax>
        <hwLoginNameMax type=""attrib"">256</hwLoginNameMax>
        <hwSCMqPrioMax type=""attrib"">32768</hwSCMqPrioMax>
        <hwSCNProcessesConf type=""attrib"">8</hwSCNProcessesConf>
        <hwSCNProcessorsOnln type=""attrib"">8</hwSCNProcessorsOnln>
        <hwSCOpenMax type=""attrib"">1024</hwSCOpenMax>
        <hwSCPageSize type=""attrib"">4096</hwSCPageSize>
        <hwSCPhysPages type=""attrib"">3014656</hwSCPhysPages>
        <hwSCReDupMax type=""attrib"">32767</hwSCReDupMax>
        <hwSCRTSigMax type=""attrib"">32</hwSCRTSigMax>
        <hwSCStreamMAx type=""attrib"">16</hwSCStreamMAx>
        <hwSCThreadDestruct type=""attrib"">4</hwSCThreadDestruct>
        <hwSCThreadKeysMax type=""attrib"">1024</hwSCThreadKeysMax>
        <hwSCThreadStackMin type=""attrib"">16384</hwSCThreadStackMin>
        <hwSCTtyNameMax type=""attrib"">32</hwSCTtyNameMax>
        <hwSCTZNameMax type=""attrib"">6</hwSCTZNameMax>
        <hwSCXopenVersion type=""attrib"">600</hwSCXopenVersion>
        <hwSCXOpenXcuVer type=""attrib"">4</hwSCXOpenXcuVer>
        <hwSCSharedMemObj type=""attrib"" value=""1"">Yes</hwSCSharedMemObj>
        <hwSCSynchronizedIO type=""attrib"" value=""1"">Yes</hwSCSynchronizedIO>
        <hwSCThrAttrStackAddr type=""attrib"" value=""1"">Yes</hwSCThrAttrStackAddr>
        <hwSCThrAttrStackSize type=""attrib"" value=""1"">Yes</hwSCThrAttrStackSize>
        <hwSCThrPrioSchedul type=""attrib"" value=""1"">Yes</hwSCThrPrioSchedul>
        <hwSCThrProcShared type=""attrib"" value=""1"">Yes</hwSCThrProcShared>
        <hwSCThrSafeFunc type=""attrib"" value=""1"">Yes</hwSCThrSafeFunc>
        <hwSCThreads type=""attrib"" value=""1"">Yes</hwSCThreads>
        <hwSCXOpenCrypt type=""attrib"" value=""1"">Yes</hwSCXOpenCrypt>
        <hwSCXOpenEnhI18n type=""attrib"" value=""1"">Yes</hwSCXOpenEnhI18n>
        <hwSCXOpenShm type=""attrib"" value=""1"">Yes</hwSCXOpenShm>
      </hwUnixSystemConf>
      <hwOSInternalVersion type=""attrib"">2.6.18-238.9.1.0.1.el5xen</hwOSInternalVersion>
      <hwOSTimeZone type=""attrib"">EST5EDT</hwOSTimeZone>
      <hwOSTimeZoneBias type=""attrib"">300</hwOSTimeZoneBias>
      <hwOSDaylightSavings type=""attrib"" value=""0"">No</hwOSDaylightSavings>
      <hwOSHostLinuxType type=""attrib"" value=""12"">Oracle Enterprise Server</hwOSHostLinuxType>
      <hwOSSoftwareIdTags type=""shell"">
        <hwOSSoftwareIdTags_value type=""shell_value"">
          <hwOSSoftwareIdTagEntitlementRequiredIndicator type=""attrib"">true</hwOSSoftwareIdTagEntitlementRequiredIndicator>
          <hwOSSoftwareIdTagProductTitle type=""attrib"">Universal Discovery Agent (Complete)</hwOSSoftwareIdTagProductTitle>
          <hwOSSoftwareIdTagProductVersionName type=""attrib"">10.01</hwOSSoftwareIdTagProductVersionName>
          <hwOSSoftwareIdTagProductVersionNumber type=""attrib"">10.01.223.0</hwOSSoftwareIdTagProductVersionNumber>
          <hwOSSoftwareIdTagSoftwareCreatorName type=""attrib"">Hewlett-Packard Development Company, L.P.</hwOSSoftwareIdTagSoftwareCreatorName>
          <hwOSSoftwareIdTagSoftwareCreatorRegid type=""attrib"">regid.1986-04.com.hp</hwOSSoftwareIdTagSoftwareCreatorRegid>
          <hwOSSoftwareIdTagSoftwareLicensorName type=""attrib"">Hewlett-Packard Development Company, L.P.</hwOSSoftwareIdTagSoftwareLicensorName>
          <hwOSSoftwareIdTagSoftwareLicensorDomain type=""attrib"">regid.1986-04.com.hp</hwOSSoftwareIdTagSoftwareLicensorDomain>
          <hwOSSoftwareIdTagSoftwareIdCreatorDomain type=""attrib"">regid.1986-04.com.hp</hwOSSoftwareIdTagSoftwareIdCreatorDomain>
          <hwOSSoftwareIdTagSoftwareUniqueId type=""attrib"">UD-AgentComplete-10.01</hwOSSoftwareIdTagSoftwareUniqueId>
          <hwOSSoftwareIdTagTagCreatorName type=""attrib"">Hewlett-Packard Development Company, L.P.</hwOSSoftwareIdTagTagCreatorName>
          <hwOSSoftwareIdTagTagCreatorDomain type=""attrib"">regid.1986-04.com.hp</hwOSSoftwareIdTagTagCreatorDomain>
          <hwOSSoftwareIdTagTagFilePath type=""attrib"">/usr/share/regid.1986-04.com.hp/regid.1986-04.com.hp_UD-AgentComplete-10.01.swidtag</hwOSSoftwareIdTagTagFilePath>
          <hwOSSoftwareIdTagTagFileLocationType type=""attrib"" value=""2"">Global</hwOSSoftwareIdTagTagFileLocationType>
        </hwOSSoftwareIdTags_value>
      </hwOSSoftwareIdTags>
    </hwOsData>
    <hwVideoData type=""shell"">
      <hwDisplayGraphicsAdapters type=""shell"">
        <hwDisplayGraphicsAdapters_value type=""shell_value"">
          <hwDisplayGraphicsAdapterName type=""attrib"">Videocard0</hwDisplayGraphicsAdapterName>
        </hwDisplayGraphicsAdapters_value>
      </hwDisplayGraphicsAdapters>
      <hwDisplayWindowsVistaReadiness type=""attrib"" value=""7"">32-bit colour depth is not available,DirectX 9 is not available,Pixel Shader 2.0 is not supported in hardware</hwDisplayWindowsVistaReadiness>
    </hwVideoData>
    <hwNetworkData type=""shell"">
      <hwNetworkNames type=""shell"">
        <hwNetworkLogonName type=""attrib"">root</hwNetworkLogonName>
        <hwLocalMachineID type=""attrib"">scanhost01</hwLocalMachineID>
      </hwNetworkNames>
      <hwNetworkTcpip type=""shell"">
        <hwTCPIPInstalled type=""attrib"" value=""1"">Yes</hwTCPIPInstalled>
        <hwIPHostName type=""attrib"">scanhost01</hwIPHostName>
        <hwIPDomain type=""attrib"">corp.example</hwIPDomain>
        <hwIPRoutingEnabled type=""attrib"" value=""0"">No</hwIPRoutingEnabled>
        <hwNetworkResolutionPriority type=""attrib"">files dns</hwNetworkResolutionPriority>
      </hwNetworkTcpip>
      <hwNetworkCards type=""shell"">
        <hwNetworkCards_value type=""shell_value"">
          <hwNICType type=""attrib"">Local Loopback</hwNICType>
          <hwNICIPAddresses type=""shell"">
            <hwNICIPAddresses_value type=""shell_value"">
              <hwNICIPAddress type=""attrib"">127.0.0.1</hwNICIPAddress>
              <hwNICSubnetMask type=""attrib"">255.0.0.0</hwNICSubnetMask>
              <hwNICIPBroadcastAddress type=""attrib"">0.0.0.0</hwNICIPBroadcastAddress>
              <hwNICIPAddressType type=""attrib"" value=""1"">IPv4</hwNICIPAddressType>
              <hwNICIPAddressDNSNames type=""attrib"">localhost</hwNICIPAddressDNSNames>
            </hwNICIPAddresses_value>
          </hwNICIPAddresses>
          <hwNetworkCardMaxFrame type=""attrib"">16436</hwNetworkCardMaxFrame>
          <hwNICGateways type=""shell"">
            <hwNICGateways_value type=""shell_value""/>
          </hwNICGateways>
          <hwNICDNSName type=""attrib"">localhost</hwNICDNSName>
          <hwNICFeatures type=""attrib"" value=""73"">Up,Loopback,Running</hwNICFeatures>
          <hwNICInterfaceName type=""attrib"">lo</hwNICInterfaceName>
        </hwNetworkCards_value>
      </hwNetworkCards>
      <hwNetworkDNSServers type=""shell"">
        <hwNetworkDNSServers_value type=""shell_value"">
          <hwNetworkDNSServer type=""attrib"">203.0.113.53</hwNetworkDNSServer>
        </hwNetworkDNSServers_value>
        <hwNetworkDNSServers_value type=""shell_value"">
          <hwNetworkDNSServer type=""attrib"">203.0.113.15</hwNetworkDNSServer>
        </hwNetworkDNSServers_value>
      </hwNetworkDNSServers>
    </hwNetworkData>
    <hwDiskData type=""shell"">
      <hwMountPoints type=""shell"">
        <hwMountPoints_value type=""shell_value"">
          <hwMountPointVolumeName type=""attrib"">/dev/xvda2</hwMountPointVolumeName>
          <hwMountPointVolumeDevice type=""attrib"">/dev/xvda2</hwMountPointVolumeDevice>
          <hwMountPointVolumeType type=""attrib"" value=""28"">ext3</hwMountPointVolumeType>
          <hwMountPointVolumeMedia type=""attrib"" value=""1"">Local hard disk</hwMountPointVolumeMedia>
          <hwMountPointVolumeTotalSize type=""attrib"">12301</hwMountPointVolumeTotalSize>
          <hwMountPointVolumeFreeSpace type=""attrib"">4809</hwMountPointVolumeFreeSpace>
          <hwMountPointMountedTo type=""attrib"">/</hwMountPointMountedTo>
          <hwMountPointScanned type=""attrib"" value=""1"">Yes</hwMountPointScanned>
          <hwMountPointScanData type=""shell"">
            <hwMountPointScannedFiles type=""attrib"">549321</hwMountPointScannedFiles>
            <hwMountPointScannedDirectories type=""attrib"">52612</hwMountPointScannedDirectories>
            <hwMountPointScannedArchives type=""attrib"">912</hwMountPointScannedArchives>
            <hwMountPointMBScanned type=""attrib"">52974</hwMountPointMBScanned>
          </hwMountPointScanData>
        </hwMountPoints_value>
      </hwMountPoints>
      <hwSummaryMountPoints type=""attrib"">27</hwSummaryMountPoints>
      <hwDiskTotalSizeMB type=""attrib"">18280</hwDiskTotalSizeMB>
      <hwDiskTotalFreeMB type=""attrib"">10768</hwDiskTotalFreeMB>
    </hwDiskData>
    <hwSystemData type=""shell"">
      <hwScanCmdLine type=""attrib"">-cfg:scan.cxz -l:local.xsf -appliance -scripts:. -scriptstimeout:5</hwScanCmdLine>
      <hwCreationMethod type=""attrib"" value=""10"">Linux (x86) Scanner</hwCreationMethod>
      <hwScannerDescription type=""attrib"">unix scan  excludes for large servers half speed dalradex sept 30 2011 text file extract </hwScannerDescription>
      <hwScanDate type=""attrib"">2014-01-29 20:50:11</hwScanDate>
      <hwScannerVersionMajor type=""attrib"">10</hwScannerVersionMajor>
      <hwScannerVersionMinor type=""attrib"">0</hwScannerVersionMinor>
      <hwScannerBuild type=""attrib"">221</hwScannerBuild>
      <hwFSFVersionMajor type=""attrib"">7</hwFSFVersionMajor>
      <hwFSFVersionMinor type=""attrib"">6</hwFSFVersionMinor>
      <hwFSFRevision type=""attrib"">0</hwFSFRevision>
      <hwMemUsage type=""attrib"">131627</hwMemUsage>
      <hwScannerVersion type=""attrib"">10.01.000 build 221</hwScannerVersion>
      <hwFSFVersion type=""attrib"">7.6 rev. 0</hwFSFVersion>
      <hwApplianceInfo type=""shell"">
        <hwApplianceInfo_value type=""shell_value"">
          <hwNMID type=""attrib"">374517</hwNMID>
          <hwApplianceMAC type=""attrib"">002481E06BB0</hwApplianceMAC>
          <hwApplianceCreateTime type=""attrib"">1388786708</hwApplianceCreateTime>
          <hwApplianceUpdateTime type=""attrib"">1390947268</hwApplianceUpdateTime>
        </hwApplianceInfo_value>
      </hwApplianceInfo>
      <hwMetaDataVersion type=""attrib"">112</hwMetaDataVersion>
      <hwRecognitionInfo type=""shell"">
        <hwFilesTotal type=""attrib"">43239</hwFilesTotal>
        <hwFilesProcessed type=""attrib"">25729</hwFilesProcessed>
        <hwFilesRecognised type=""attrib"">11737</hwFilesRecognised>
        <hwFilesUnrecognised type=""attrib"">13992</hwFilesUnrecognised>
        <hwFilesRecognisedPercent type=""attrib"">45</hwFilesRecognisedPercent>
        <hwRecognitionMethod type=""attrib"" value=""2"">Software Application Index</hwRecognitionMethod>
      </hwRecognitionInfo>
      <hwScannerVersionRelease type=""attrib"">1</hwScannerVersionRelease>
      <hwAutoSequenceNumber type=""attrib"">104117</hwAutoSequenceNumber>
      <hwScannerVersionPatch type=""attrib"">0</hwScannerVersionPatch>
      <hwScanDuration type=""attrib"">430</hwScanDuration>
      <hwDateProcessed type=""attrib"">2014-01-30 04:06:50</hwDateProcessed>
    </hwSystemData>
  </hardwaredata>
  <applicationdata>
    <recogconfig>
      <sai name=""D:\hp\UCMDB\DataFlowProbe\runtime\probeManager\discoverySaiResources\saiRuntime\BaseUnixOS.zsai"" desc=""December Master SAI - 2/12/13"" date=""12/3/2013"" type=""Master""/>
    </recogconfig>
    <partialapp version=""2.11"" verdesc=""Legacy"" commercial=""Commercial"" release=""2"" name=""OS/2 Corrective Service"" publisher=""IBM"" language=""English"" os=""&lt;generic&gt;"" type=""Operating system software"" typeid=""104946"" maindir=""/usr/sap/PS5/JC00/j2ee/admin/logviewer-standalone"" lastUsed=""2014-01-28 16:39:58"" versionid=""5379"" releaseid=""1542""/>
    <application version=""1.5.0_11-b03"" commercial=""Unknown"" release=""5 SE"" name=""Java 2 Runtime Environment"" publisher=""Oracle (Sun Microsystems)"" language=""English"" os=""Linux 2.4/2.6"" type=""Development environment software"" typeid=""117540"" maindir=""/apps/opt/best1/Patrol3/BMCBPAInstallJVM/bin"" lastUsed=""2013-02-15 06:06:58"" versionid=""27087"" releaseid=""7075"" licencedby=""28326"" licencedbyrelease=""9207""/>
  </applicationdata>
  <filedata>
    <dir name=""/.discagnt"" attr=""XA"" date=""2014-01-29 15:50:12"">
      <file name=""prescan.sh"" size=""5851"" accessed=""2014-01-29 15:48:32"" modified=""2014-01-29 15:48:30"" attr=""X"" exetype=""Script"" signature=""C657-E45D""/>
      <file versionid=""39710"" flag=""Y"" name=""scan"" size=""3130694"" accessed=""2014-01-29 15:48:30"" modified=""2014-01-29 15:48:30"" attr=""Xx"" exetype=""Linux x86 ELF"" signature=""5106-5559""/>
    </dir>
  </filedata>
  <storedfiles>
    <storedfile type=""scanlogfile"" name=""Log file"" size=""2740"" istext=""1"" istruncated=""0"" dir="""">
      <contents encoding=""text"">[2014-01-29 15:48:31] Logging started
[2014-01-29 15:48:31]   --
[2014-01-29 15:48:31]   HP Universal Discovery v10.01.000 Build 221 linux-x86
[2014-01-29 15:48:31]   (C) Copyright 1993-2012 Hewlett-Packard Development Company, L.P.
[2014-01-29 15:48:31]   Includes GNU ISO C++ Library, GNU GCC Shared Support Library and GNU C Library, Copyright (C) 1987-2008 Free Software Foundation, Inc. released under LGPL, see the file COPYING.LIB for license details.
[2014-01-29 15:48:31]   --
[2014-01-29 15:48:31]  + reading scanner parameters
[2014-01-29 15:48:33] Log file created: /.discagnt/local.log
[2014-01-29 15:48:33]  + running pre-scan scripts
[2014-01-29 15:48:33]  + hardware detection
[2014-01-29 15:48:33]    detecting BIOS Data
[2014-01-29 15:48:33]    - Get BIOS info - failed
[2014-01-29 15:48:33]    detecting Video data
[2014-01-29 15:48:33]    - Get Graphics card
[2014-01-29 15:48:33]    detecting Port data
[2014-01-29 15:48:33]    detecting Mouse data
[2014-01-29 15:48:33]    detecting Disk data
[2014-01-29 15:48:33]    - Hard Disk - failed
[2014-01-29 15:48:33]    detecting Memory Data
[2014-01-29 15:48:33]    detecting CPU Data
[2014-01-29 15:48:33]    detecting Operating System Data
[2014-01-29 15:48:33]    - OS version
[2014-01-29 15:48:33]    - User profiles
[2014-01-29 15:48:33]    - Installed packages
[2014-01-29 15:50:05]    - Software Identification Tags
[2014-01-29 15:50:08]    detecting Network data
[2014-01-29 15:50:10]    - Domain name
[2014-01-29 15:50:10]    - Host ID
[2014-01-29 15:50:10]    - Logon ID
[2014-01-29 15:50:10]    - DNS information
[2014-01-29 15:50:11]    - TCP/IP info
[2014-01-29 15:50:11]    detecting Storage Data
[2014-01-29 15:50:11]    detecting Bus Data
[2014-01-29 15:50:11]    - PCI
[2014-01-29 15:50:11]    detecting Peripherals
[2014-01-29 15:50:11]    detecting Unix System Configuration Data
[2014-01-29 15:50:11]  + computer name: scanhost01
[2014-01-29 15:50:12]  + scanning software
[2014-01-29 15:50:12] Scanning these volumes ( Classic ):
[2014-01-29 15:50:12]   /
[2014-01-29 22:58:18]    total scanned files: 549321
[2014-01-29 22:58:18]    total scanned archives: 912
[2014-01-29 22:58:18]    total scanned directories: 52612
[2014-01-29 22:58:18]    total filtered files: 506082
[2014-01-29 22:58:18]    total filtered directories: 43234
[2014-01-29 22:58:18]  - software scan complete
[2014-01-29 22:58:18]  + running post-scan scripts
[2014-01-29 22:58:18] total scan time: 25787
[2014-01-29 22:58:18]  + saving...
[2014-01-29 22:58:18] saving local scan file
[2014-01-29 22:58:18] saving local scan file to /.discagnt/local.xsf
[2014-01-29 22:58:18] saving machine data
[2014-01-29 22:58:20] saving directory Data
[2014-01-29 22:58:25] saving file data
</contents>
    </storedfile>
  </storedfiles>
  <configurationdata type=""shell"">
    <cfgMajorVersion type=""int32"">7</cfgMajorVersion>
    <cfgMinorVersion type=""int32"">6</cfgMinorVersion>
    <cfgRevision type=""int32"">0</cfgRevision>
    <cfgProductMajorVersion type=""int32"">10</cfgProductMajorVersion>
    <cfgProductMinorVersion type=""int32"">0</cfgProductMinorVersion>
    <cfgProductRevision type=""int32"">1</cfgProductRevision>
    <cfgProductDate type=""string"">16 Aug 2007</cfgProductDate>
    <cfgdDescription type=""string"">unix scan  excludes for large servers half speed dalradex sept 30 2011 text file extract </cfgdDescription>
    <cfgDate type=""string"">2007-08-16 15:56:52</cfgDate>
    <cfgCreationMethod type=""enum"" value=""10"" enumlist=""0xC00012"">Linux (x86) Scanner</cfgCreationMethod>
    <cfgCollectData type=""set"" value=""0x07"" enumlist=""0xC00102"">Software,Hardware,Asset Data</cfgCollectData>
    <cfgFlags type=""set"" value=""0xE9610105"" enumlist=""0xC00104"">ELF Prelinking,Save Local,Collect Signatures,Process Software Id Tags,Process Archives,Identify Executables,Always Create Log,Collect Exe Version,Preserve Last Access Date,No Empty Directories,Process GZIP</cfgFlags>
    <cfgHwExclude type=""set"" value=""0x0000008200280400"" enumlist=""0xC00105"">IPX,Compaq Asset Tag,Device Drivers,Services,Installed Applications (WMI)</cfgHwExclude>
    <cfgStoredFileMaxSize type=""int32"">102400</cfgStoredFileMaxSize>
    <cfgAllowCmdLineOverride type=""enum"" value=""1"" enumlist=""0xC00001"">Yes</cfgAllowCmdLineOverride>
    <cfgDriveSelection type=""enum"" value=""0"" enumlist=""0xC00101"">Default</cfgDriveSelection>
    <cfgDriveMedia type=""set"" value=""0x3201"" enumlist=""0xC00014"">Local hard disk,Network,File,Unknown</cfgDriveMedia>
    <cfgDriveTypes type=""set"" value=""0x5208F615"" enumlist=""0xC00013"">FAT,Device Driven,HPFS,NTFS,ext,ext2,ufs,tmpfs,vxfs,hfs,hfs Extended,jfs,ext3,DVD-ROM</cfgDriveTypes>
    <cfgDefaultScanFileName type=""string"">DEFAULT</cfgDefaultScanFileName>
    <cfgPCSavePath type=""string"">\\filesrv01.example\Incoming</cfgPCSavePath>
    <cfgUnixSavePath type=""string"">/tmp</cfgUnixSavePath>
    <cfgWinOriginalPath type=""string""></cfgWinOriginalPath>
    <cfgUnixOriginalPath type=""string""></cfgUnixOriginalPath>
    <cfgPCSaveUserName type=""string""></cfgPCSaveUserName>
    <cfgPCSavePassword type=""string""></cfgPCSavePassword>
    <cfgUnixSaveUserName type=""string""></cfgUnixSaveUserName>
    <cfgUnixSavePassword type=""string""></cfgUnixSavePassword>
    <cfgWinOriginalUserName type=""string""></cfgWinOriginalUserName>
    <cfgWinOriginalPassword type=""string""></cfgWinOriginalPassword>
    <cfgUnixOriginalUserName type=""string""></cfgUnixOriginalUserName>
    <cfgUnixOriginalPassword type=""string""></cfgUnixOriginalPassword>
    <cfgMaxDelaySecs type=""int32"">0</cfgMaxDelaySecs>
    <cfgAssetNumberSource type=""enum"" value=""0"" enumlist=""0xC00107"">Field</cfgAssetNumberSource>
    <cfgScanPriority type=""enum"" value=""3"" enumlist=""0xC00108"">Low 3</cfgScanPriority>
    <cfgScanOffsiteSaveRetryCount type=""int32"">0</cfgScanOffsiteSaveRetryCount>
    <cfgScanOffsiteSaveRetryDelay type=""int32"">0</cfgScanOffsiteSaveRetryDelay>
    <cfgStoreByDefault type=""enum"" value=""0"" enumlist=""0xC00001"">No</cfgStoreByDefault>
    <cfgScanByShortcuts type=""enum"" value=""0"" enumlist=""0xC00001"">No</cfgScanByShortcuts>
    <cfgScanByEnvironment type=""enum"" value=""1"" enumlist=""0xC00001"">Yes</cfgScanByEnvironment>
    <cfgLimitByExtensions type=""enum"" value=""1"" enumlist=""0xC00001"">Yes</cfgLimitByExtensions>
    <cfgShortcutLocation type=""set"" value=""0x0300"" enumlist=""0xC0010C"">Start Menu,Desktop</cfgShortcutLocation>
    <cfgShortcutProfile type=""set"" value=""0x03"" enumlist=""0xC0010D"">All Users,Current User</cfgShortcutProfile>
    <cfgShortcutOptions type=""set"" value=""0x05"" enumlist=""0xC0010E"">Scan subdirectories,Classic drive scan</cfgShortcutOptions>
    <cfgShortcutExtensions type=""string"">exe;com;bat;cmd;ocx;dll</cfgShortcutExtensions>
    <cfgEnvironmentVariables type=""string"">PATH;LIBPATH</cfgEnvironmentVariables>
    <cfgActionWithNoLoggedUser type=""enum"" value=""0"" enumlist=""0xC0010F"">Scan</cfgActionWithNoLoggedUser>
    <cfgScanByServices type=""enum"" value=""0"" enumlist=""0xC00001"">No</cfgScanByServices>
    <cfgScanByFileAssociations type=""enum"" value=""1"" enumlist=""0xC00001"">Yes</cfgScanByFileAssociations>
    <cfgScanByUsage type=""enum"" value=""1"" enumlist=""0xC00001"">Yes</cfgScanByUsage>
    <cfgExitScannerVMs type=""set"" value=""0x0000"" enumlist=""0xC00015""></cfgExitScannerVMs>
    <cfgScannerCmdLine type=""string""></cfgScannerCmdLine>
    <cfgOverrideIni type=""string"">[include]
dir=/apps
dir=/opt
dir=/vol
fs=lofs
fs=nfs
fs=nfs3
[exclude]
dir=/tmp
dir=/var
dir=/stand
dir=/swdepot
dir=/sasdepot
dir=/patch
dir=/devel
dir=/prod
dir=/dev/shm 
dir=/dev/pts 
dir=/var/crash
dir=/ipts
dir=/safe
dir=/media/cdrom 
dir=/media/floppy 
dir=/dev/vgroot/lvswap?
dir=/usr/local/bin/mozilla-1.9.1/layout/reftests
fs=autofs
fs=cachefs
fs=cdrfs
fs=ctfs
fs=devfs
fs=fd
fs=hsfs
fs=mntfs
fs=mntv1    
fs=mntv3       
fs=nfs2    
fs=nfsv4    
fs=nlmv4    
fs=nsmv1    
fs=objfs
fs=pcfs
fs=proc
fs=procfs
fs=samfs
fs=swapfs
fs=tmpfs
fs=udfs
fs=sunrpc 
fs=devpts
fs=ocfs2_dlmfs 
fs=oracleasmfs
fs=gfs
fs=gfs2</cfgOverrideIni>
    <cfgStoredFiles type=""shell"">
      <cfgStoredFile type=""shell"">
        <cfgStoredFileName type=""string"">fstab</cfgStoredFileName>
        <cfgStoredFileLocation type=""enum"" value=""5"" enumlist=""0xC00110"">etc</cfgStoredFileLocation>
      </cfgStoredFile>
    </cfgStoredFiles>
    <cfgFileCriteria type=""shell"">
      <cfgFileCriterion type=""shell"">
        <cfgFileCriteriaMinSize type=""int64"">0</cfgFileCriteriaMinSize>
        <cfgFileCriteriaMaxSize type=""int64"">0</cfgFileCriteriaMaxSize>
        <cfgFileCriteriaFlags type=""set"" value=""0x3900"" enumlist=""0xC00111"">Enabled,ReadOnly,Hidden,System</cfgFileCriteriaFlags>
        <cfgFileCriteriaWildCard type=""string"">*.*</cfgFileCriteriaWildCard>
      </cfgFileCriterion>
    </cfgFileCriteria>
    <cfgStoreCriteria type=""shell"">
      <cfgStoreCriterion type=""shell"">
        <cfgStoreCriteriaStore type=""enum"" value=""0"" enumlist=""0xC00001"">No</cfgStoreCriteriaStore>
        <cfgStoreCriteriaFile type=""enum"" value=""0"" enumlist=""0xC00001"">No</cfgStoreCriteriaFile>
        <cfgStoreCriteriaFlags type=""set"" value=""0x8001"" enumlist=""0xC00112"">Directory Name Contains,Subdirectories</cfgStoreCriteriaFlags>
        <cfgStoreCriteriaDirName type=""string"">/data_store</cfgStoreCriteriaDirName>
        <cfgStoreCriteriaFileName type=""string""></cfgStoreCriteriaFileName>
      </cfgStoreCriterion>
    </cfgStoreCriteria>
    <cfgAssetConfiguration type=""shell"">
      <cfgAssetFileExtract type=""shell"">
        <cfgAssetFieldCaption type=""string"">Machine Model</cfgAssetFieldCaption>
        <cfgAssetFieldState type=""set"" value=""0x00"" enumlist=""0xC00113""></cfgAssetFieldState>
        <cfgAssetFieldMaxWidth type=""int32"">30</cfgAssetFieldMaxWidth>
        <cfgAssetFieldExtractFlag type=""set"" value=""0x01"" enumlist=""0xC00114"">Force to Upper Case</cfgAssetFieldExtractFlag>
        <cfgAssetFieldExtractReplaceChar type=""string""></cfgAssetFieldExtractReplaceChar>
        <cfgAssetFieldExtractSkip type=""int32"">0</cfgAssetFieldExtractSkip>
        <cfgAssetFieldExtractDefault type=""string""></cfgAssetFieldExtractDefault>
        <cfgAssetFieldStdId type=""int32"">5647</cfgAssetFieldStdId>
        <cfgAssetFieldFileExtrFileName type=""string"">sysid.txt</cfgAssetFieldFileExtrFileName>
        <cfgAssetFieldFileExtrSearch type=""string"">serial=</cfgAssetFieldFileExtrSearch>
      </cfgAssetFileExtract>
      <cfgAssetCombined type=""shell"">
        <cfgAssetFieldCaption type=""string"">Asset Tag</cfgAssetFieldCaption>
        <cfgAssetFieldState type=""set"" value=""0x00"" enumlist=""0xC00113""></cfgAssetFieldState>
        <cfgAssetFieldMaxWidth type=""int32"">32</cfgAssetFieldMaxWidth>
        <cfgAssetFieldExtractFlag type=""set"" value=""0x00"" enumlist=""0xC00114""></cfgAssetFieldExtractFlag>
        <cfgAssetFieldExtractReplaceChar type=""string"">_</cfgAssetFieldExtractReplaceChar>
        <cfgAssetFieldExtractSkip type=""int32"">0</cfgAssetFieldExtractSkip>
        <cfgAssetFieldExtractDefault type=""string""></cfgAssetFieldExtractDefault>
        <cfgAssetFieldStdId type=""int32"">5627</cfgAssetFieldStdId>
        <cfgAssetFieldCombinationSubst type=""string"">%1-%2</cfgAssetFieldCombinationSubst>
        <cfgAssetFieldCombinationHwIds type=""shell"">
          <cfgAssetFieldCombinationHwId type=""int32"">4262</cfgAssetFieldCombinationHwId>
          <cfgAssetFieldCombinationHwId type=""int32"">4474</cfgAssetFieldCombinationHwId>
          <cfgAssetFieldCombinationHwId type=""int32"">0</cfgAssetFieldCombinationHwId>
          <cfgAssetFieldCombinationHwId type=""int32"">0</cfgAssetFieldCombinationHwId>
          <cfgAssetFieldCombinationHwId type=""int32"">0</cfgAssetFieldCombinationHwId>
        </cfgAssetFieldCombinationHwIds>
      </cfgAssetCombined>
      <cfgAssetSequence type=""shell"">
        <cfgAssetFieldCaption type=""string"">Serial Number</cfgAssetFieldCaption>
        <cfgAssetFieldState type=""set"" value=""0x00"" enumlist=""0xC00113""></cfgAssetFieldState>
        <cfgAssetFieldMaxWidth type=""int32"">100</cfgAssetFieldMaxWidth>
        <cfgAssetFieldExtractFlag type=""set"" value=""0x05"" enumlist=""0xC00114"">Force to Upper Case,Delete Invalid</cfgAssetFieldExtractFlag>
        <cfgAssetFieldExtractReplaceChar type=""string""></cfgAssetFieldExtractReplaceChar>
        <cfgAssetFieldExtractSkip type=""int32"">0</cfgAssetFieldExtractSkip>
        <cfgAssetFieldExtractDefault type=""string""></cfgAssetFieldExtractDefault>
        <cfgAssetFieldStdId type=""int32"">5650</cfgAssetFieldStdId>
        <cfgAssetFieldSequenceMinLen type=""int32"">1</cfgAssetFieldSequenceMinLen>
        <cfgAssetFieldSequenceIgnore type=""string""></cfgAssetFieldSequenceIgnore>
        <cfgAssetFieldSequenceHwIds type=""shell"">
          <cfgAssetFieldSequenceHwId type=""int32"">5229</cfgAssetFieldSequenceHwId>
          <cfgAssetFieldSequenceHwId type=""int32"">5935</cfgAssetFieldSequenceHwId>
          <cfgAssetFieldSequenceHwId type=""int32"">5241</cfgAssetFieldSequenceHwId>
          <cfgAssetFieldSequenceHwId type=""int32"">4464</cfgAssetFieldSequenceHwId>
          <cfgAssetFieldSequenceHwId type=""int32"">4101</cfgAssetFieldSequenceHwId>
          <cfgAssetFieldSequenceHwId type=""int32"">5832</cfgAssetFieldSequenceHwId>
        </cfgAssetFieldSequenceHwIds>
      </cfgAssetSequence>
    </cfgAssetConfiguration>
  </configurationdata>
  <probe>
    <processedscanfile>D:\hp\UCMDB\DataFlowProbe\runtime\xmlenricher\Scans\processed\scanhost01-00163E7E060E.xsf</processedscanfile>
  </probe>
</inventory>
";

            /// <summary>
            /// Private array of FieldMapConfig entries, so only members of XmlTetrisUnitTest1 and
            /// types nested in it can read it. readonly fixes which array the field points to once
            /// type initialization ends. Individual slots can still be reassigned from inside the
            /// class, and since the field is static, every reader shares that same array.
            /// </summary>
            private static readonly FieldMapConfig[] LargeFieldSet01;
            /// <summary>
            /// Public ShapeDirector, reached from outside as
            /// XmlTetris.XmlTetrisUnitTest1.Test_ShapeDirector_ProductFileInfo_EXE. The reference
            /// cannot be swapped after type initialization, but it points to one shared object, so
            /// any state one caller changes on it is seen by every later caller in the process.
            /// </summary>
            public static readonly ShapeDirector Test_ShapeDirector_ProductFileInfo_EXE;
            /// <summary>
            /// Separate ShapeDirector from the _EXE field above. The two are independent
            /// references, and nothing in these declarations ties their contents together, so
            /// assigning one during type initialization has no effect on the other.
            /// </summary>
            public static readonly ShapeDirector Test_ShapeDirector_ProductFileInfo_Ver;
            /// <summary>
            /// Public RowDirector, a different type from the ShapeDirector fields around it, so the
            /// compiler checks which kind of director a caller receives. As with every static field
            /// here, reading it guarantees the class's type initialization has completed before the
            /// value is returned.
            /// </summary>
            public static readonly RowDirector Test_RowDirector_ProductFileInfo_FileId;
            /// <summary>
            /// ShapeDirector named for GS_COMPUTER_SYSTEM and hwOS. The sample's hwOsData section
            /// holds many leaves with the hwOS prefix, such as hwOSBaseDir and hwOSHostVersion,
            /// alongside hwHostOS and hwPlatform, which do not share it. XML names are
            /// case-sensitive, so hwOsData and hwOS differ.
            /// </summary>
            public static readonly ShapeDirector Test_ShapeDirector_GS_COMPUTER_SYSTEM_hwOS;
            /// <summary>
            /// Fourth ShapeDirector bearing the ProductFileInfo prefix. Because these are fields
            /// rather than properties, a read returns the stored reference directly with no
            /// accessor code in between, so whatever object type initialization places here is
            /// exactly what every caller gets.
            /// </summary>
            public static readonly ShapeDirector Test_ShapeDirector_ProductFileInfo_FilterModule;
            /// <summary>
            /// Public ShapeDirector with the bare ProductFileInfo name, distinct from the _EXE,
            /// _Ver and _FilterModule variants. With several directors under one name prefix, a
            /// caller must pick the variant explicitly, because nothing in these declarations marks
            /// one as the default.
            /// </summary>
            public static readonly ShapeDirector Test_ShapeDirector_ProductFileInfo;
            /// <summary>
            /// RowDirector with the bare ProductFileInfo name, beside the ShapeDirector of the same
            /// name. Both enclosing classes are public, so any assembly referencing this one can
            /// read the field, and its reference stays fixed after type initialization.
            /// </summary>
            public static readonly RowDirector Test_RowDirector_ProductFileInfo;
            /// <summary>
            /// ShapeDirector carrying the TORLENOExtractor_Full prefix and GS_COMPUTER_SYSTEM.
            /// Besides the hwOS variant, it is the only ShapeDirector here for GS_COMPUTER_SYSTEM,
            /// while the four RowDirectors that follow carry that table name with different
            /// suffixes.
            /// </summary>
            public static readonly ShapeDirector Test_TORLENOExtractor_Full_ShapeDirector_GS_COMPUTER_SYSTEM;
            /// <summary>
            /// First of four RowDirectors sharing the GS_COMPUTER_SYSTEM prefix: Model0,
            /// SystemType0, Config01 and Config02. Each is its own field, so they may point to
            /// different objects or to one shared object. The declarations alone do not say which,
            /// so callers should not assume they are distinct.
            /// </summary>
            public static readonly RowDirector Test_RowDirector_GS_COMPUTER_SYSTEM_Model0;
            /// <summary>
            /// RowDirector with suffix SystemType0. No caller can read it before the type is
            /// initialized: the runtime finishes initialization once, even when several threads
            /// touch the class at the same moment, before handing out any static field value.
            /// </summary>
            public static readonly RowDirector Test_RowDirector_GS_COMPUTER_SYSTEM_SystemType0;
            /// <summary>
            /// RowDirector with suffix Config01. Its number matches
            /// Test_GS_COMPUTER_SYSTEM_MapConfig01 declared below, though the declarations
            /// themselves do not connect the two fields.
            /// </summary>
            public static readonly RowDirector Test_RowDirector_GS_COMPUTER_SYSTEM_Config01;
            /// <summary>
            /// RowDirector with suffix Config02, matching the MapConfig02 pair below by number. As
            /// with Config01, the link exists in the names only, so changing one field does not
            /// change the other.
            /// </summary>
            public static readonly RowDirector Test_RowDirector_GS_COMPUTER_SYSTEM_Config02;
            /// <summary>
            /// Only RowDirector here that carries GS_PROCESSOR, while two GS_PROCESSOR
            /// TableMapConfig pairs, 01 and 02, follow below. In the sample, hwCPUs holds one
            /// hwCPUs_value item, which itself contains a nested hwCPUCacheInformation shell with
            /// its own shell_value item.
            /// </summary>
            public static readonly RowDirector Test_TORLENOExtractor_Full_RowDirector_GS_PROCESSOR;
            /// <summary>
            /// ShapeDirector for SystemSoftwareFile under the TORLENOExtractor_Full prefix. The
            /// sample's filedata section has one dir element holding two file elements whose data
            /// live only in attributes. Only one of them carries versionid and flag, so the two
            /// files do not have the same attribute set.
            /// </summary>
            public static readonly ShapeDirector Test_TORLENOExtractor_Full_ShapeDirector_SystemSoftwareFile;
            /// <summary>
            /// RowDirector paired by name with the ShapeDirector above. In the sample, the two file
            /// elements differ in attribute order as well as in which attributes they have. XML
            /// attribute order carries no meaning, so lookups by attribute name see the same fields
            /// whatever the order.
            /// </summary>
            public static readonly RowDirector Test_TORLENOExtractor_Full_RowDirector_SystemSoftwareFile;
            /// <summary>
            /// Private factory delegate typed Func&lt;TableMapConfig&gt;. Each invocation runs the
            /// delegate body again, whereas the stored instance on the next line stays fixed once
            /// type initialization ends. Invoking this field while it holds null throws
            /// NullReferenceException.
            /// </summary>
            private static readonly Func<TableMapConfig> Test_FactorGS_COMPUTER_SYSTEM_MapConfig01;
            /// <summary>
            /// Private stored TableMapConfig, named like the factory above without Factor. It keeps
            /// one reference for the life of the process, so class members that read it share one
            /// object, whereas the factory returns whatever its body produces on each call.
            /// </summary>
            private static readonly TableMapConfig Test_GS_COMPUTER_SYSTEM_MapConfig01;
            /// <summary>
            /// Second private factory for GS_COMPUTER_SYSTEM, with suffix 02. Because it is
            /// private, only code inside XmlTetrisUnitTest1 or its nested types can call it, and
            /// outside callers cannot obtain a config through it.
            /// </summary>
            private static readonly Func<TableMapConfig> Test_FactorGS_COMPUTER_SYSTEM_MapConfig02;
            /// <summary>
            /// Stored TableMapConfig with suffix 02, private like its factory. Keeping 01 and 02 as
            /// separate fields lets each hold a different configuration under the same table name,
            /// and neither is replaced when the other changes.
            /// </summary>
            private static readonly TableMapConfig Test_GS_COMPUTER_SYSTEM_MapConfig02;
            /// <summary>
            /// Public factory for the SystemSoftwareFile config, while the matching instance on the
            /// next line is private. Outside the class, this delegate is therefore the only way
            /// through these fields to reach a SystemSoftwareFile TableMapConfig.
            /// </summary>
            public static readonly Func<TableMapConfig> Factor_Test_SystemSoftwareFile_MapConfig;
            /// <summary>
            /// Private stored SystemSoftwareFile config. readonly stops the field from being
            /// pointed at another object after type initialization, but if TableMapConfig has
            /// settable members, code inside this class can still change the object in place.
            /// </summary>
            private static readonly TableMapConfig Test_SystemSoftwareFile_MapConfig;
            /// <summary>
            /// Public factory for ProductFileInfo, with the same visibility split as the
            /// SystemSoftwareFile pair. Outside callers must invoke this delegate, because the
            /// stored instance below is private.
            /// </summary>
            public static readonly Func<TableMapConfig> Factor_Test_ProductFileInfo_MapConfig;
            /// <summary>
            /// Private stored ProductFileInfo config. Outside callers cannot reach it directly,
            /// unlike the public ShapeDirector and RowDirector fields that share the
            /// ProductFileInfo name.
            /// </summary>
            private static readonly TableMapConfig Test_ProductFileInfo_MapConfig;
            /// <summary>
            /// Public factory for the first GS_PROCESSOR config. Both this delegate and the
            /// instance on the next line are public, so outside callers can choose between invoking
            /// it for a result and reading the fixed stored object.
            /// </summary>
            public static readonly Func<TableMapConfig> Test_FactorTORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR01;
            /// <summary>
            /// Public stored GS_PROCESSOR config 01. Every reader receives the same object, so a
            /// reader that changes it in place changes it for all. A reader needing its own object
            /// must obtain one another way, such as by calling the factory, if its body builds a
            /// new one.
            /// </summary>
            public static readonly TableMapConfig Test_TORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR01;
            /// <summary>
            /// Public factory for GS_PROCESSOR config 02, declared with the same type as the 01
            /// factory. The 01 and 02 delegates are separate references and may run different
            /// bodies.
            /// </summary>
            public static readonly Func<TableMapConfig> Test_FactorTORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR02;
            /// <summary>
            /// Public stored GS_PROCESSOR config 02. The sample reports hwCPUCount,
            /// hwPhysicalCPUCount and hwCPUCoreCount as sibling attrib leaves directly under
            /// hwCPUData, outside the repeated hwCPUs item, so system-wide counts and per-item CPU
            /// details sit at different nesting depths.
            /// </summary>
            public static readonly TableMapConfig Test_TORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR02;
            /// <summary>
            /// Public factory that returns a whole TableMapConfig array rather than one config.
            /// Each call hands back whatever array the body yields. If it yields the same array
            /// every time, one caller's changes to its slots show up for all the others.
            /// </summary>
            public static readonly Func<TableMapConfig[]> Test_FactorTORLENOExtractor_AddRemove_TableMapConfigs;
            /// <summary>
            /// Public readonly array of TableMapConfig for the AddRemove set. readonly guards only
            /// the field reference, so any caller can assign into its slots. A caller that needs to
            /// alter the list should copy it first, for example with ToArray or Clone.
            /// </summary>
            public static readonly TableMapConfig[] Test_TORLENOExtractor_AddRemove_TableMapConfigs;
            /// <summary>
            /// Unlike the other factory and config fields, this one is not readonly. Any code that
            /// can see the class may assign a different delegate at run time, and every later read
            /// returns the replacement. Until something assigns it, a read yields null.
            /// </summary>
            public static Func<TableMapConfig[]> Test_FactorTORLENOExtractor_Full_TableMapConfigs;
            /// <summary>
            /// Public readonly array for the Full set, the stored counterpart of the assignable
            /// factory above. Replacing that delegate does not touch this array, which keeps the
            /// reference fixed during type initialization.
            /// </summary>
            public static readonly TableMapConfig[] Test_TORLENOExtractor_Full_TableMapConfigs;
            /// <summary>
            /// Private TableMapConfig array named as a field-set group, able to hold several table
            /// mappings at once. An array's Length is fixed when it is created, so adding an entry
            /// means building a new array, and this readonly field can point to it only during type
            /// initialization.
            /// </summary>
            private static readonly TableMapConfig[] Test_FieldSetGroup_TORLENOExtractor_Full_General;
            /// <summary>
            /// Private stored TableMapConfig with no factory beside it, so within these
            /// declarations only code inside the class can reach this configuration. In the sample,
            /// filedata and applicationdata hold their data in attributes, whereas hardwaredata
            /// holds it in element text.
            /// </summary>
            private static readonly TableMapConfig Test_UD_Fileinfo_MapConfig;
            /// <summary>
            /// Private TableMapConfig array, the last field of the class. The sample's
            /// configurationdata section tags each leaf with a type such as int32, int64, string,
            /// enum or set. Its enum and set leaves also carry value and enumlist attributes beside
            /// their text, unlike the attrib leaves of hardwaredata.
            /// </summary>
            private static readonly TableMapConfig[] Test_SCANFILE2DB_TableMapConfigs;
        }
    }
}

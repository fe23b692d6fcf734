/*
 * Plain data holders, all internal to the assembly, for inventory records: machine names and
 * users, virtual-to-physical host links, GUIDs, operating system, BIOS, processor, memory, disks,
 * CD drives, video, monitors, network adapters and installed or recently used applications. Each
 * class has a parameterless constructor that leaves every property at its default. Each also has
 * one constructor that copies its arguments straight into the properties in declaration order.
 * Most classes carry ResourceID. AddRemove_AH and AddRemove_AU share ADDREMOVE_KEY, and the two
 * recently-used-app classes share GR_KEY. Nothing here validates, parses or converts a value, so
 * numeric and date-looking fields stay strings.
 */
using System;
namespace vCenterTestConnect
{
    /// <summary>
    /// Only Active and Obsolete are ints. After the parameterless constructor they are 0, while
    /// every string property is null.
    /// </summary>
    internal class Model
    {
        public string ResourceID { get; set; }
        public string AD_Site { get; set; }
        public string User_Domain { get; set; }
        public string User_Name { get; set; }
        public string Name { get; set; }
        public string Domain { get; set; }
        public int Active { get; set; }
        public int Obsolete { get; set; }
        public Model()
        {
        }
        /// <summary>
        /// Parameters map by position: adSite goes to AD_Site, and userdomain and username go to
        /// User_Domain and User_Name. Nothing is trimmed or checked, so null strings stay null.
        /// </summary>
        public Model(string resourceID, string adSite, string userdomain, string username, string name, string domain, int active, int obsolete)
        {
            ResourceID = resourceID;
            AD_Site = adSite;
            User_Domain = userdomain;
            User_Name = username;
            Name = name;
            Domain = domain;
            Active = active;
            Obsolete = obsolete;
        }
    }
    /// <summary>
    /// Pairs a ResourceID with a PhysicalResourceID and a PhysicalHostName. The class holds no rule
    /// tying the three together.
    /// </summary>
    internal class VirtualMachine
    {
        public string ResourceID { get; set; }
        public string PhysicalResourceID { get; set; }
        public string PhysicalHostName { get; set; }
        public VirtualMachine()
        {
        }
        /// <summary>
        /// Arguments are stored as given, so a VirtualMachine can be built with any of the three
        /// left null.
        /// </summary>
        public VirtualMachine(string resourceID, string physicalResourceID, string physicalHostName)
        {
            ResourceID = resourceID;
            PhysicalResourceID = physicalResourceID;
            PhysicalHostName = physicalHostName;
        }
    }
    /// <summary>
    /// GUID is kept as text rather than System.Guid, so its format is never checked here.
    /// </summary>
    internal class GUIDModel
    {
        public string ResourceID { get; set; }
        public string GUID { get; set; }
        public GUIDModel()
        {
        }
        public GUIDModel(string resourceID, string guid)
        {
            ResourceID = resourceID;
            GUID = guid;
        }
    }
    /// <summary>
    /// All fifteen properties are strings, including the memory sizes and InstallDate0, so any
    /// arithmetic or date handling needs parsing by the caller.
    /// </summary>
    internal class OperatingSystemModel
    {
        public string ResourceID { get; set; }
        public string BootDevice0 { get; set; }
        public string BuildNumber0 { get; set; }
        public string Caption0 { get; set; }
        public string CountryCode0 { get; set; }
        public string CSDVersion0 { get; set; }
        public string InstallDate0 { get; set; }
        public string Manufacturer0 { get; set; }
        public string Name0 { get; set; }
        public string OSLanguage0 { get; set; }
        public string SystemDirectory0 { get; set; }
        public string TotalVirtualMemorySize0 { get; set; }
        public string TotalVisibleMemorySize0 { get; set; }
        public string Version0 { get; set; }
        public string WindowsDirectory0 { get; set; }
        public OperatingSystemModel()
        {
        }
        /// <summary>
        /// Takes fifteen positional strings of the same type, so two swapped arguments still
        /// compile. The order follows the property list, with resourceID first and
        /// windowsDirectory0 last.
        /// </summary>
        public OperatingSystemModel(string resourceID, string bootDevice0, string buildNumber0, string caption0, string countryCode0, string csdVersion0, string installDate0, string manufacturer0, string name0, string osLanguage0, string systemDirectory0, string totalVirtualMemorySize0, string totalVisibleMemorySize0, string version0, string windowsDirectory0)
        {
            ResourceID = resourceID;
            BootDevice0 = bootDevice0;
            BuildNumber0 = buildNumber0;
            Caption0 = caption0;
            CountryCode0 = countryCode0;
            CSDVersion0 = csdVersion0;
            InstallDate0 = installDate0;
            Manufacturer0 = manufacturer0;
            Name0 = name0;
            OSLanguage0 = osLanguage0;
            SystemDirectory0 = systemDirectory0;
            TotalVirtualMemorySize0 = totalVirtualMemorySize0;
            TotalVisibleMemorySize0 = totalVisibleMemorySize0;
            Version0 = version0;
            WindowsDirectory0 = windowsDirectory0;
        }
    }
    /// <summary>
    /// Ties a ResourceID to an ADDREMOVE_KEY, the same property name AddRemove_AU carries, along
    /// with ProdID and InstallDate.
    /// </summary>
    internal class AddRemove_AH
    {
        public string ResourceID { get; set; }
        public string ProdID { get; set; }
        public string ADDREMOVE_KEY { get; set; }
        public string InstallDate { get; set; }
        public AddRemove_AH()
        {
        }
        /// <summary>
        /// The parameters prodID0 and installDate0 fill ProdID and InstallDate, which have no 0
        /// suffix.
        /// </summary>
        public AddRemove_AH(string resourceID, string prodID0, string aDDREMOVE_KEY, string installDate0)
        {
            ResourceID = resourceID;
            ProdID = prodID0;
            ADDREMOVE_KEY = aDDREMOVE_KEY;
            InstallDate = installDate0;
        }
    }
    /// <summary>
    /// Has no ResourceID; DisplayName, Publisher and Version are held under an ADDREMOVE_KEY.
    /// </summary>
    internal class AddRemove_AU
    {
        public string DisplayName { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string ADDREMOVE_KEY { get; set; }
        public AddRemove_AU()
        {
        }
        /// <summary>
        /// Arguments map in property order, with aDDREMOVE_KEY last.
        /// </summary>
        public AddRemove_AU(string displayName, string publisher, string version, string aDDREMOVE_KEY)
        {
            DisplayName = displayName;
            Publisher = publisher;
            Version = version;
            ADDREMOVE_KEY = aDDREMOVE_KEY;
        }
    }
    /// <summary>
    /// SerialNumber0 is a string, so leading zeros or letters are kept exactly as given.
    /// </summary>
    internal class BIOSModel
    {
        public string ResourceID { get; set; }
        public string Manufacturer0 { get; set; }
        public string SerialNumber0 { get; set; }
        public BIOSModel()
        {
        }
        /// <summary>
        /// manufacturer and serialNumber fill Manufacturer0 and SerialNumber0.
        /// </summary>
        public BIOSModel(string resourceID, string manufacturer, string serialNumber)
        {
            ResourceID = resourceID;
            Manufacturer0 = manufacturer;
            SerialNumber0 = serialNumber;
        }
    }
    /// <summary>
    /// Family0 and MaxClockSpeed0 are strings like every other field, so no unit or numeric range
    /// applies here.
    /// </summary>
    internal class ProcessorModel
    {
        public string ResourceID { get; set; }
        public string DeviceID0 { get; set; }
        public string Family0 { get; set; }
        public string Manufacturer0 { get; set; }
        public string MaxClockSpeed0 { get; set; }
        public string Name0 { get; set; }
        public string SocketDesignation0 { get; set; }
        public ProcessorModel()
        {
        }
        /// <summary>
        /// Takes seven arguments in property order, with resourceID first and socketDesignation
        /// last.
        /// </summary>
        public ProcessorModel(string resourceID, string deviceID, string family, string manufacturer, string maxClockSpeed, string name, string socketDesignation)
        {
            ResourceID = resourceID;
            DeviceID0 = deviceID;
            Family0 = family;
            Manufacturer0 = manufacturer;
            MaxClockSpeed0 = maxClockSpeed;
            Name0 = name;
            SocketDesignation0 = socketDesignation;
        }
    }
    /// <summary>
    /// NumberOfProcessors0 is a string, not a count, so zero, empty or non-numeric text is all
    /// accepted.
    /// </summary>
    internal class ComputerSystemModel
    {
        public string ResourceID { get; set; }
        public string Manufacturer0 { get; set; }
        public string Model0 { get; set; }
        public string NumberOfProcessors0 { get; set; }
        public string SystemType0 { get; set; }
        public ComputerSystemModel()
        {
        }
        /// <summary>
        /// numOfProcessor fills NumberOfProcessors0; each other argument maps to the property with
        /// the same stem.
        /// </summary>
        public ComputerSystemModel(string resourceID, string manufacturer, string model, string numOfProcessor, string systemType)
        {
            ResourceID = resourceID;
            Manufacturer0 = manufacturer;
            Model0 = model;
            NumberOfProcessors0 = numOfProcessor;
            SystemType0 = systemType;
        }
    }
    /// <summary>
    /// Holds one TotalPhysicalMemory0 string per ResourceID, with no unit attached.
    /// </summary>
    internal class PCMemoryModel
    {
        public string ResourceID { get; set; }
        public string TotalPhysicalMemory0 { get; set; }
        public PCMemoryModel()
        {
        }
        /// <summary>
        /// totalPhysicalMemory is stored unchanged in TotalPhysicalMemory0.
        /// </summary>
        public PCMemoryModel(string resourceID, string totalPhysicalMemory)
        {
            ResourceID = resourceID;
            TotalPhysicalMemory0 = totalPhysicalMemory;
        }
    }
    /// <summary>
    /// Size0 and FreeSpace0 are strings, so comparing them as text puts "9" after "10"; parse them
    /// before comparing.
    /// </summary>
    internal class LogicalDiskModel
    {
        public string ResourceID { get; set; }
        public string Description0 { get; set; }
        public string FileSystem0 { get; set; }
        public string FreeSpace0 { get; set; }
        public string Name0 { get; set; }
        public string Size0 { get; set; }
        public string VolumeName0 { get; set; }
        public string VolumeSerialNumber0 { get; set; }
        public LogicalDiskModel()
        {
        }
        /// <summary>
        /// Takes eight arguments in property order; volumeSerialNumber goes to VolumeSerialNumber0.
        /// </summary>
        public LogicalDiskModel(string resourceID, string description, string fileSystem, string freeSpace, string name, string size, string volumeName, string volumeSerialNumber)
        {
            ResourceID = resourceID;
            Description0 = description;
            FileSystem0 = fileSystem;
            FreeSpace0 = freeSpace;
            Name0 = name;
            Size0 = size;
            VolumeName0 = volumeName;
            VolumeSerialNumber0 = volumeSerialNumber;
        }
    }
    /// <summary>
    /// Has no ResourceID. GR_KEY is the property it shares with RecentlyUsedAppsHostModel, and
    /// FileSize is text rather than a number.
    /// </summary>
    internal class RecentlyUsedAppsModel
    {
        public string ProdID { get; set; }
        public string DisplayName { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string FileName { get; set; }
        public string FileDescription { get; set; }
        public string FileVersion { get; set; }
        public string FileSize { get; set; }
        public string CompanyName { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string ProductLanguage { get; set; }
        public string GR_KEY { get; set; }
        public RecentlyUsedAppsModel()
        {
        }
        /// <summary>
        /// prodfileName fills FileName and grkey fills GR_KEY. All thirteen arguments are strings
        /// in property order.
        /// </summary>
        public RecentlyUsedAppsModel(string prodID, string displayName, string publisher, string version, string prodfileName, string fileDescription, string fileVersion, string filesize, string companyName, string productName, string productVersion, string productLanguage, string grkey)
        {
            ProdID = prodID;
            DisplayName = displayName;
            Publisher = publisher;
            Version = version;
            FileName = prodfileName;
            FileDescription = fileDescription;
            FileVersion = fileVersion;
            FileSize = filesize;
            CompanyName = companyName;
            ProductName = productName;
            ProductVersion = productVersion;
            ProductLanguage = productLanguage;
            GR_KEY = grkey;
        }
    }
    /// <summary>
    /// Carries ResourceID and GR_KEY together. LaunchCount and LastUsedTime0 are strings, so
    /// counting or time ordering needs parsing first.
    /// </summary>
    internal class RecentlyUsedAppsHostModel
    {
        public string ResourceID { get; set; }
        public string LaunchCount { get; set; }
        public string LastUserName0 { get; set; }
        public string LastUsedTime0 { get; set; }
        public string FolderPath { get; set; }
        public string GR_KEY { get; set; }
        public RecentlyUsedAppsHostModel()
        {
        }
        /// <summary>
        /// lastUserName and lastUsedTime fill LastUserName0 and LastUsedTime0; folderPath and grkey
        /// map to FolderPath and GR_KEY.
        /// </summary>
        public RecentlyUsedAppsHostModel(string resourceID, string launchCount, string lastUserName, string lastUsedTime, string folderPath, string grkey)
        {
            ResourceID = resourceID;
            LaunchCount = launchCount;
            LastUserName0 = lastUserName;
            LastUsedTime0 = lastUsedTime;
            FolderPath = folderPath;
            GR_KEY = grkey;
        }
    }
    /// <summary>
    /// Has six string properties; Drive0 and MediaType0 are stored as given.
    /// </summary>
    internal class CDROMModel
    {
        public string ResourceID { get; set; }
        public string Description0 { get; set; }
        public string DeviceID0 { get; set; }
        public string Drive0 { get; set; }
        public string Manufacturer0 { get; set; }
        public string MediaType0 { get; set; }
        public CDROMModel()
        {
        }
        /// <summary>
        /// Arguments follow property order, from resourceID to mediaType.
        /// </summary>
        public CDROMModel(string resourceID, string description, string deviceID, string drive, string manufacturer, string mediaType)
        {
            ResourceID = resourceID;
            Description0 = description;
            DeviceID0 = deviceID;
            Drive0 = drive;
            Manufacturer0 = manufacturer;
            MediaType0 = mediaType;
        }
    }
    /// <summary>
    /// LastHWScan has no 0 suffix, unlike most properties in the neighbouring classes, and no date
    /// parsing is done.
    /// </summary>
    internal class WorkStationStatusModel
    {
        public string ResourceID { get; set; }
        public string LastHWScan { get; set; }
        public WorkStationStatusModel()
        {
        }
        /// <summary>
        /// lasthwscan fills LastHWScan.
        /// </summary>
        public WorkStationStatusModel(string resourceID, string lasthwscan)
        {
            ResourceID = resourceID;
            LastHWScan = lasthwscan;
        }
    }
    /// <summary>
    /// Has fourteen string properties; AdapterRAM0, CurrentRefreshRate0 and DriverDate0 stay text.
    /// </summary>
    internal class VideoControllerModel
    {
        public string ResourceID { get; set; }
        public string AdapterCompatibility0 { get; set; }
        public string AdapterDACType0 { get; set; }
        public string AdapterRAM0 { get; set; }
        public string CurrentRefreshRate0 { get; set; }
        public string CurrentVerticalResolution0 { get; set; }
        public string Description0 { get; set; }
        public string DeviceID0 { get; set; }
        public string DriverDate0 { get; set; }
        public string DriverVersion0 { get; set; }
        public string InstalledDisplayDrivers0 { get; set; }
        public string Name0 { get; set; }
        public string VideoModeDescription0 { get; set; }
        public string VideoProcessor0 { get; set; }
        public VideoControllerModel()
        {
        }
        /// <summary>
        /// The fourteen same-typed arguments must be passed in the property order, since nothing
        /// else tells them apart.
        /// </summary>
        public VideoControllerModel(string resourceID, string adapterCompatibility, string adapterDACType, string adapterRAM, string currentRefreshRate, string currentVerticalResolution, string description, string deviceID, string driverDate, string driverVersion, string installedDisplayDrivers, string name, string videoModeDescription, string videoProcessor)
        {
            ResourceID = resourceID;
            AdapterCompatibility0 = adapterCompatibility;
            AdapterDACType0 = adapterDACType;
            AdapterRAM0 = adapterRAM;
            CurrentRefreshRate0 = currentRefreshRate;
            CurrentVerticalResolution0 = currentVerticalResolution;
            Description0 = description;
            DeviceID0 = deviceID;
            DriverDate0 = driverDate;
            DriverVersion0 = driverVersion;
            InstalledDisplayDrivers0 = installedDisplayDrivers;
            Name0 = name;
            VideoModeDescription0 = videoModeDescription;
            VideoProcessor0 = videoProcessor;
        }
    }
    /// <summary>
    /// ScreenHeight0 and ScreenWidth0 are strings. A screen 1080 high and 1920 wide is stored as
    /// "1080" and "1920", with height first in the constructor.
    /// </summary>
    internal class DesktopMonitorModel
    {
        public string ResourceID { get; set; }
        public string DeviceID0 { get; set; }
        public string MonitorManufacturer0 { get; set; }
        public string Name0 { get; set; }
        public string ScreenHeight0 { get; set; }
        public string ScreenWidth0 { get; set; }
        public DesktopMonitorModel()
        {
        }
        /// <summary>
        /// Takes six arguments in property order, with screenWidth last.
        /// </summary>
        public DesktopMonitorModel(string resourceID, string deviceID, string monitorManufacturer, string name, string screenHeight, string screenWidth)
        {
            ResourceID = resourceID;
            DeviceID0 = deviceID;
            MonitorManufacturer0 = monitorManufacturer;
            Name0 = name;
            ScreenHeight0 = screenHeight;
            ScreenWidth0 = screenWidth;
        }
    }
    /// <summary>
    /// MACAddress0 is stored as given, with no format check; NetworkAdapterConfigureModel has a
    /// property of the same name.
    /// </summary>
    internal class NetworkAdapterModel
    {
        public string ResourceID { get; set; }
        public string AdapterType0 { get; set; }
        public string Description0 { get; set; }
        public string MACAddress0 { get; set; }
        public string Manufacturer0 { get; set; }
        public string Name0 { get; set; }
        public string ProductName0 { get; set; }
        public string ServiceName0 { get; set; }
        public NetworkAdapterModel()
        {
        }
        /// <summary>
        /// Takes eight arguments in property order, with serviceName last.
        /// </summary>
        public NetworkAdapterModel(string resourceID, string adapterType, string description, string macAddress, string manufacturer, string name, string productName, string serviceName)
        {
            ResourceID = resourceID;
            AdapterType0 = adapterType;
            Description0 = description;
            MACAddress0 = macAddress;
            Manufacturer0 = manufacturer;
            Name0 = name;
            ProductName0 = productName;
            ServiceName0 = serviceName;
        }
    }
    /// <summary>
    /// Every setting, including DHCPEnabled0 and IPEnabled0, is a single string, so the flags are
    /// text, not booleans.
    /// </summary>
    internal class NetworkAdapterConfigureModel
    {
        public string ResourceID { get; set; }
        public string DefaultIPGateway0 { get; set; }
        public string DHCPEnabled0 { get; set; }
        public string DHCPServer0 { get; set; }
        public string IPAddress0 { get; set; }
        public string IPEnabled0 { get; set; }
        public string IPSubnet0 { get; set; }
        public string MACAddress0 { get; set; }
        public string ServiceName0 { get; set; }
        public NetworkAdapterConfigureModel()
        {
        }
        /// <summary>
        /// dhcpEnabled and ipEnabled fill DHCPEnabled0 and IPEnabled0 unchanged; macAddress and
        /// serviceName come last.
        /// </summary>
        public NetworkAdapterConfigureModel(string resourceID, string defaultIPGateway, string dhcpEnabled, string dhcpServer, string ipAddress, string ipEnabled, string ipSubnet, string macAddress, string serviceName)
        {
            ResourceID = resourceID;
            DefaultIPGateway0 = defaultIPGateway;
            DHCPEnabled0 = dhcpEnabled;
            DHCPServer0 = dhcpServer;
            IPAddress0 = ipAddress;
            IPEnabled0 = ipEnabled;
            IPSubnet0 = ipSubnet;
            MACAddress0 = macAddress;
            ServiceName0 = serviceName;
        }
    }
}

/*
 * Plain property holders for per-host hardware and software inventory records. Each one is built
 * either empty and then filled property by property, or through a constructor that copies every
 * argument into one property. Most classes carry a ResourceID that ties a row to a host.
 * AddRemove_AU and RecentlyUsedAppsModel have no ResourceID and share only a key string
 * (ADDREMOVE_KEY or GR_KEY) with AddRemove_AH and RecentlyUsedAppsHostModel. Five classes override
 * Equals and GetHashCode on a subset of their fields, so rows with matching key fields count as
 * one in a HashSet or Dictionary; the others keep reference equality. Nearly every value is held
 * as a string; only SystemModel.Active, SystemModel.Obsolete and
 * NetworkAdapterConfigureModel.DHCPEnabled0 are int.
 */
namespace soldera.Extractor.Tanium
{
    /// <summary>
    /// System record of a host.
    /// </summary>
    internal class SystemModel
    {
        /// <summary>
        /// The empty constructor leaves every string property null and both int properties at 0
        /// until they are assigned.
        /// </summary>
        public SystemModel()
        {
        }

        /// <summary>
        /// Arguments are copied positionally. Several lowercase parameters map to underscored
        /// properties, for example adSite to AD_Site and userdomain to User_Domain, so keep the
        /// argument order in step with this mapping.
        /// </summary>
        public SystemModel(string resourceID, string adSite, string userdomain, string username, string name, string domain, int active, int obsolete)
        {
            this.ResourceID = resourceID;
            this.AD_Site = adSite;
            this.User_Domain = userdomain;
            this.User_Name = username;
            this.Name = name;
            this.Domain = domain;
            this.Active = active;
            this.Obsolete = obsolete;
        }

        public string ResourceID { get; set; }

        public string AD_Site { get; set; }

        public string User_Domain { get; set; }

        public string User_Name { get; set; }

        public string Name { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// Active and Obsolete are the only int properties in this class, so an unset value reads
        /// as 0 rather than null.
        /// </summary>
        public int Active { get; set; }

        public int Obsolete { get; set; }
    }

    /// <summary>
    /// Operating system record of a host.
    /// </summary>
    internal class OperatingSystemModel
    {
        /// <summary>
        /// Lets callers fill the fifteen string properties one at a time; all of them start as
        /// null.
        /// </summary>
        public OperatingSystemModel()
        {
        }

        /// <summary>
        /// Fifteen positional string arguments map one to one onto the properties in declaration
        /// order. Because they all share one type, swapping two arguments still compiles and stores
        /// values under the wrong property.
        /// </summary>
        public OperatingSystemModel(string resourceID, string bootDevice0, string buildNumber0, string caption0, string countryCode0, string csdVersion0, string installDate0, string manufacturer0, string name0, string osLanguage0, string systemDirectory0, string totalVirtualMemorySize0, string totalVisibleMemorySize0, string version0, string windowsDirectory0)
        {
            this.ResourceID = resourceID;
            this.BootDevice0 = bootDevice0;
            this.BuildNumber0 = buildNumber0;
            this.Caption0 = caption0;
            this.CountryCode0 = countryCode0;
            this.CSDVersion0 = csdVersion0;
            this.InstallDate0 = installDate0;
            this.Manufacturer0 = manufacturer0;
            this.Name0 = name0;
            this.OSLanguage0 = osLanguage0;
            this.SystemDirectory0 = systemDirectory0;
            this.TotalVirtualMemorySize0 = totalVirtualMemorySize0;
            this.TotalVisibleMemorySize0 = totalVisibleMemorySize0;
            this.Version0 = version0;
            this.WindowsDirectory0 = windowsDirectory0;
        }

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

        /// <summary>
        /// Memory sizes are strings here, so any numeric comparison or arithmetic needs parsing
        /// first.
        /// </summary>
        public string TotalVirtualMemorySize0 { get; set; }

        public string TotalVisibleMemorySize0 { get; set; }

        public string Version0 { get; set; }

        public string WindowsDirectory0 { get; set; }
    }

    /// <summary>
    /// Add/remove program entry installed on a host.
    /// </summary>
    internal class AddRemove_AH
    {
        /// <summary>
        /// Leaves all four properties null for object-initializer style construction.
        /// </summary>
        public AddRemove_AH()
        {
        }

        /// <summary>
        /// The parameters prodID0 and installDate0 are stored in ProdID and InstallDate, which drop
        /// the trailing 0 that many other models keep in their property names.
        /// </summary>
        public AddRemove_AH(string resourceID, string prodID0, string aDDREMOVE_KEY, string installDate0)
        {
            this.ResourceID = resourceID;
            this.ProdID = prodID0;
            this.ADDREMOVE_KEY = aDDREMOVE_KEY;
            this.InstallDate = installDate0;
        }

        public string ResourceID { get; set; }

        public string ProdID { get; set; }

        /// <summary>
        /// ADDREMOVE_KEY is the only property AddRemove_AH has in common with AddRemove_AU, so it
        /// is the only field by which an entry on a host can be paired with its description row.
        /// </summary>
        public string ADDREMOVE_KEY { get; set; }

        public string InstallDate { get; set; }
    }

    /// <summary>
    /// Add/remove program description.
    /// </summary>
    internal class AddRemove_AU
    {
        public AddRemove_AU()
        {
        }

        /// <summary>
        /// Takes no ResourceID, so nothing in this record names a host; it carries only descriptive
        /// text plus the shared ADDREMOVE_KEY.
        /// </summary>
        public AddRemove_AU(string displayName, string publisher, string version, string aDDREMOVE_KEY)
        {
            this.DisplayName = displayName;
            this.Publisher = publisher;
            this.Version = version;
            this.ADDREMOVE_KEY = aDDREMOVE_KEY;
        }

        public string DisplayName { get; set; }

        public string Publisher { get; set; }

        public string Version { get; set; }

        public string ADDREMOVE_KEY { get; set; }
    }

    /// <summary>
    /// BIOS record of a host.
    /// </summary>
    internal class BIOSModel
    {
        public BIOSModel()
        {
        }

        /// <summary>
        /// The parameters manufacturer and serialNumber are stored under the 0-suffixed names
        /// Manufacturer0 and SerialNumber0.
        /// </summary>
        public BIOSModel(string resourceID, string manufacturer, string serialNumber)
        {
            this.ResourceID = resourceID;
            this.Manufacturer0 = manufacturer;
            this.SerialNumber0 = serialNumber;
        }

        public string ResourceID { get; set; }

        public string Manufacturer0 { get; set; }

        public string SerialNumber0 { get; set; }
    }

    /// <summary>
    /// Processor record of a host.
    /// </summary>
    internal class ProcessorModel
    {
        public ProcessorModel()
        {
        }

        /// <summary>
        /// All seven arguments are strings, maxClockSpeed included, so the clock speed is stored
        /// unparsed.
        /// </summary>
        public ProcessorModel(string resourceID, string deviceID, string family, string manufacturer, string maxClockSpeed, string name, string socketDesignation)
        {
            this.ResourceID = resourceID;
            this.DeviceID0 = deviceID;
            this.Family0 = family;
            this.Manufacturer0 = manufacturer;
            this.MaxClockSpeed0 = maxClockSpeed;
            this.Name0 = name;
            this.SocketDesignation0 = socketDesignation;
        }

        public string ResourceID { get; set; }

        public string DeviceID0 { get; set; }

        public string Family0 { get; set; }

        public string Manufacturer0 { get; set; }

        public string MaxClockSpeed0 { get; set; }

        public string Name0 { get; set; }

        public string SocketDesignation0 { get; set; }
    }

    /// <summary>
    /// Computer system record of a host.
    /// </summary>
    internal class ComputerSystemModel
    {
        public ComputerSystemModel()
        {
        }

        /// <summary>
        /// numOfProcessor is stored as NumberOfProcessors0 and stays a string.
        /// </summary>
        public ComputerSystemModel(string resourceID, string manufacturer, string model, string numOfProcessor, string systemType)
        {
            this.ResourceID = resourceID;
            this.Manufacturer0 = manufacturer;
            this.Model0 = model;
            this.NumberOfProcessors0 = numOfProcessor;
            this.SystemType0 = systemType;
        }

        public string ResourceID { get; set; }

        public string Manufacturer0 { get; set; }

        public string Model0 { get; set; }

        public string NumberOfProcessors0 { get; set; }

        public string SystemType0 { get; set; }
    }

    /// <summary>
    /// Physical memory record of a host.
    /// </summary>
    internal class PCMemoryModel
    {
        public PCMemoryModel()
        {
        }

        /// <summary>
        /// totalPhysicalMemory is kept as a string in TotalPhysicalMemory0.
        /// </summary>
        public PCMemoryModel(string resourceID, string totalPhysicalMemory)
        {
            this.ResourceID = resourceID;
            this.TotalPhysicalMemory0 = totalPhysicalMemory;
        }

        public string ResourceID { get; set; }

        public string TotalPhysicalMemory0 { get; set; }
    }

    /// <summary>
    /// Logical disk record of a host.
    /// </summary>
    internal class LogicalDiskModel
    {
        public LogicalDiskModel()
        {
        }

        /// <summary>
        /// Eight string arguments are copied straight across; FreeSpace0 and Size0 remain strings.
        /// </summary>
        public LogicalDiskModel(string resourceID, string description, string fileSystem, string freeSpace, string name, string size, string volumeName, string volumeSerialNumber)
        {
            this.ResourceID = resourceID;
            this.Description0 = description;
            this.FileSystem0 = fileSystem;
            this.FreeSpace0 = freeSpace;
            this.Name0 = name;
            this.Size0 = size;
            this.VolumeName0 = volumeName;
            this.VolumeSerialNumber0 = volumeSerialNumber;
        }

        public string ResourceID { get; set; }

        public string Description0 { get; set; }

        public string FileSystem0 { get; set; }

        public string FreeSpace0 { get; set; }

        public string Name0 { get; set; }

        public string Size0 { get; set; }

        public string VolumeName0 { get; set; }

        public string VolumeSerialNumber0 { get; set; }

        /// <summary>
        /// Two disks are equal when ResourceID, Name0, Description0 and VolumeSerialNumber0 all
        /// match by string ==, so FileSystem0, FreeSpace0, Size0 and VolumeName0 may differ between
        /// equal rows. The exact GetType check rejects derived types, which also keeps the as-cast
        /// below from producing null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as LogicalDiskModel;
            return other.ResourceID == this.ResourceID
                && other.Name0 == this.Name0
                && other.Description0 == this.Description0
                && other.VolumeSerialNumber0 == this.VolumeSerialNumber0;
        }

        /// <summary>
        /// Only the four fields that Equals compares feed the hash, so equal disks hash alike.
        /// Description0 is folded into nameHash and counts only when Name0 is non-null: with Name0
        /// null and Description0 "C:", nameHash is 0 and the description adds nothing. ResourceID
        /// is dereferenced without a null check, so it must be set before the object enters a
        /// hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            var descriptionHash = this.Description0 == null ? 0 : this.Description0.GetHashCode();
            var nameHash = this.Name0 == null ? 0 : this.Name0.GetHashCode() + descriptionHash;
            var serialHash = this.VolumeSerialNumber0 == null ? 0 : this.VolumeSerialNumber0.GetHashCode();
            // Example: if the hashes are ResourceID 10, serial 3, name 5 and description 2, the
            // result is 10*17 + 3 + (5 + 2) = 180. Large hashes wrap around int in an unchecked
            // context.
            return (this.ResourceID.GetHashCode() * 17) + serialHash + nameHash;
        }
    }

    /// <summary>
    /// Recently used application description.
    /// </summary>
    internal class RecentlyUsedAppsModel
    {
        /// <summary>
        /// Leaves all thirteen string properties null.
        /// </summary>
        public RecentlyUsedAppsModel()
        {
        }

        /// <summary>
        /// prodfileName is stored in FileName and grkey in GR_KEY. No ResourceID is taken, so this
        /// record describes an application without naming a host.
        /// </summary>
        public RecentlyUsedAppsModel(string prodID, string displayName, string publisher, string version, string prodfileName, string fileDescription, string fileVersion, string filesize, string companyName, string productName, string productVersion, string productLanguage, string grkey)
        {
            this.ProdID = prodID;
            this.DisplayName = displayName;
            this.Publisher = publisher;
            this.Version = version;
            this.FileName = prodfileName;
            this.FileDescription = fileDescription;
            this.FileVersion = fileVersion;
            this.FileSize = filesize;
            this.CompanyName = companyName;
            this.ProductName = productName;
            this.ProductVersion = productVersion;
            this.ProductLanguage = productLanguage;
            this.GR_KEY = grkey;
        }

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

        /// <summary>
        /// GR_KEY is the only field shared with RecentlyUsedAppsHostModel, and so the only way to
        /// pair a usage row with this description.
        /// </summary>
        public string GR_KEY { get; set; }
    }

    /// <summary>
    /// Recently used application usage on a host.
    /// </summary>
    internal class RecentlyUsedAppsHostModel
    {
        /// <summary>
        /// Leaves every property null, including ResourceID, which must be set before GetHashCode
        /// is called.
        /// </summary>
        public RecentlyUsedAppsHostModel()
        {
        }

        /// <summary>
        /// launchCount is stored as a string, so counts are not summed or compared numerically in
        /// this class.
        /// </summary>
        public RecentlyUsedAppsHostModel(string resourceID, string launchCount, string lastUserName, string lastUsedTime, string folderPath, string grkey)
        {
            this.ResourceID = resourceID;
            this.LaunchCount = launchCount;
            this.LastUserName0 = lastUserName;
            this.LastUsedTime0 = lastUsedTime;
            this.FolderPath = folderPath;
            this.GR_KEY = grkey;
        }

        public string ResourceID { get; set; }

        public string LaunchCount { get; set; }

        public string LastUserName0 { get; set; }

        public string LastUsedTime0 { get; set; }

        public string FolderPath { get; set; }

        public string GR_KEY { get; set; }

        /// <summary>
        /// Equality looks at ResourceID and GR_KEY, so two usage rows for different hosts with the
        /// same key compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as RecentlyUsedAppsHostModel;
            return other.ResourceID == this.ResourceID && other.GR_KEY == this.GR_KEY;
        }

        /// <summary>
        /// The hash adds ResourceID to GR_KEY, the same fields that Equals compares, so rows that
        /// Equals treats as the same always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // ResourceID is dereferenced without a null check, while a null GR_KEY contributes 0.
            // For example, ResourceID hash 2 and GR_KEY hash 5 give 2*17 + 5 = 39.
            return (this.ResourceID.GetHashCode() * 17) + (this.GR_KEY == null ? 0 : this.GR_KEY.GetHashCode());
        }
    }

    /// <summary>
    /// CD-ROM drive record of a host.
    /// </summary>
    internal class CDROMModel
    {
        public CDROMModel()
        {
        }

        /// <summary>
        /// Six string arguments are copied in declaration order; this class keeps reference
        /// equality, so duplicate drives are not merged by sets.
        /// </summary>
        public CDROMModel(string resourceID, string description, string deviceID, string drive, string manufacturer, string mediaType)
        {
            this.ResourceID = resourceID;
            this.Description0 = description;
            this.DeviceID0 = deviceID;
            this.Drive0 = drive;
            this.Manufacturer0 = manufacturer;
            this.MediaType0 = mediaType;
        }

        public string ResourceID { get; set; }

        public string Description0 { get; set; }

        public string DeviceID0 { get; set; }

        public string Drive0 { get; set; }

        public string Manufacturer0 { get; set; }

        public string MediaType0 { get; set; }
    }

    /// <summary>
    /// Workstation scan status of a host.
    /// </summary>
    internal class WorkStationStatusModel
    {
        public WorkStationStatusModel()
        {
        }

        /// <summary>
        /// lasthwscan is kept as text in LastHWScan; no date parsing happens here.
        /// </summary>
        public WorkStationStatusModel(string resourceID, string lasthwscan)
        {
            this.ResourceID = resourceID;
            this.LastHWScan = lasthwscan;
        }

        public string ResourceID { get; set; }

        public string LastHWScan { get; set; }
    }

    /// <summary>
    /// Video controller record of a host.
    /// </summary>
    internal class VideoControllerModel
    {
        public VideoControllerModel()
        {
        }

        /// <summary>
        /// Fourteen string arguments are copied in declaration order, so DriverDate0 and numeric
        /// values such as AdapterRAM0 and CurrentRefreshRate0 remain strings.
        /// </summary>
        public VideoControllerModel(string resourceID, string adapterCompatibility, string adapterDACType, string adapterRAM, string currentRefreshRate, string currentVerticalResolution, string description, string deviceID, string driverDate, string driverVersion, string installedDisplayDrivers, string name, string videoModeDescription, string videoProcessor)
        {
            this.ResourceID = resourceID;
            this.AdapterCompatibility0 = adapterCompatibility;
            this.AdapterDACType0 = adapterDACType;
            this.AdapterRAM0 = adapterRAM;
            this.CurrentRefreshRate0 = currentRefreshRate;
            this.CurrentVerticalResolution0 = currentVerticalResolution;
            this.Description0 = description;
            this.DeviceID0 = deviceID;
            this.DriverDate0 = driverDate;
            this.DriverVersion0 = driverVersion;
            this.InstalledDisplayDrivers0 = installedDisplayDrivers;
            this.Name0 = name;
            this.VideoModeDescription0 = videoModeDescription;
            this.VideoProcessor0 = videoProcessor;
        }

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
    }

    /// <summary>
    /// Desktop monitor record of a host.
    /// </summary>
    internal class DesktopMonitorModel
    {
        public DesktopMonitorModel()
        {
        }

        /// <summary>
        /// Screen height and width are stored as strings and take no part in equality.
        /// </summary>
        public DesktopMonitorModel(string resourceID, string deviceID, string monitorManufacturer, string name, string screenHeight, string screenWidth)
        {
            this.ResourceID = resourceID;
            this.DeviceID0 = deviceID;
            this.MonitorManufacturer0 = monitorManufacturer;
            this.Name0 = name;
            this.ScreenHeight0 = screenHeight;
            this.ScreenWidth0 = screenWidth;
        }

        public string ResourceID { get; set; }

        public string DeviceID0 { get; set; }

        public string MonitorManufacturer0 { get; set; }

        public string Name0 { get; set; }

        public string ScreenHeight0 { get; set; }

        public string ScreenWidth0 { get; set; }

        /// <summary>
        /// Monitors on one host are equal when Name0 matches. DeviceID0, the manufacturer and the
        /// screen dimensions are ignored, so two monitors that share a name on the same host count
        /// as one in a set.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as DesktopMonitorModel;
            return other.ResourceID == this.ResourceID && other.Name0 == this.Name0;
        }

        public override int GetHashCode()
        {
            // Hashes ResourceID times 17 plus the hash of Name0 (0 when null), the same two fields
            // that Equals uses. ResourceID must be non-null here.
            return (this.ResourceID.GetHashCode() * 17) + (this.Name0 == null ? 0 : this.Name0.GetHashCode());
        }
    }

    /// <summary>
    /// Pass-through attributes of a host.
    /// </summary>
    internal class PassThroughModel
    {
        public PassThroughModel()
        {
        }

        /// <summary>
        /// Nineteen string arguments are copied in order. numCores, ramMax, primaryWINS and uuid
        /// are stored under the longer names NumProcessorCores, RAMMaxCapacity, PrimaryWINSServer
        /// and SystemUUID.
        /// </summary>
        public PassThroughModel(string resourceID, string ipRoutesDestination, string ipRoutesGateway, string ipRoutesSubnetMask, string biosReleaseDate, string resolution, string colorMode, string refreshRate, string numCores, string ram, string ramMax, string totalSwap, string soundCard, string virtualPlatform, string diskType, string dnsServer, string primaryWINS, string networkAdapterType, string uuid)
        {
            this.ResourceID = resourceID;
            this.IPRoutesDestination = ipRoutesDestination;
            this.IPRoutesGateway = ipRoutesGateway;
            this.IPRoutesSubNetMask = ipRoutesSubnetMask;
            this.BIOSReleaseDate = biosReleaseDate;
            this.Resolution = resolution;
            this.ColorMode = colorMode;
            this.RefreshRate = refreshRate;
            this.NumProcessorCores = numCores;
            this.RAM = ram;
            this.RAMMaxCapacity = ramMax;
            this.TotalSwap = totalSwap;
            this.SoundCard = soundCard;
            this.VirtualPlatform = virtualPlatform;
            this.DiskType = diskType;
            this.DNSServer = dnsServer;
            this.PrimaryWINSServer = primaryWINS;
            this.NetworkAdapterType = networkAdapterType;
            this.SystemUUID = uuid;
        }

        public string ResourceID { get; set; }

        public string IPRoutesDestination { get; set; }

        public string IPRoutesGateway { get; set; }

        public string IPRoutesSubNetMask { get; set; }

        public string BIOSReleaseDate { get; set; }

        public string Resolution { get; set; }

        public string ColorMode { get; set; }

        public string RefreshRate { get; set; }

        public string NumProcessorCores { get; set; }

        public string RAM { get; set; }

        public string RAMMaxCapacity { get; set; }

        public string TotalSwap { get; set; }

        public string SoundCard { get; set; }

        public string VirtualPlatform { get; set; }

        public string DiskType { get; set; }

        public string DNSServer { get; set; }

        public string PrimaryWINSServer { get; set; }

        public string NetworkAdapterType { get; set; }

        public string SystemUUID { get; set; }

        /// <summary>
        /// Equality compares eighteen of the nineteen properties. Resolution is the one left out,
        /// so rows that differ only in resolution count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as PassThroughModel;
            return other.ResourceID == this.ResourceID
                && other.IPRoutesDestination == this.IPRoutesDestination
                && other.IPRoutesGateway == this.IPRoutesGateway
                && other.IPRoutesSubNetMask == this.IPRoutesSubNetMask
                && other.BIOSReleaseDate == this.BIOSReleaseDate
                && other.ColorMode == this.ColorMode
                && other.RefreshRate == this.RefreshRate
                && other.NumProcessorCores == this.NumProcessorCores
                && other.RAM == this.RAM
                && other.RAMMaxCapacity == this.RAMMaxCapacity
                && other.TotalSwap == this.TotalSwap
                && other.SoundCard == this.SoundCard
                && other.VirtualPlatform == this.VirtualPlatform
                && other.DiskType == this.DiskType
                && other.DNSServer == this.DNSServer
                && other.PrimaryWINSServer == this.PrimaryWINSServer
                && other.NetworkAdapterType == this.NetworkAdapterType
                && other.SystemUUID == this.SystemUUID;
        }

        public override int GetHashCode()
        {
            // Only ResourceID and the eight fields from IPRoutesDestination through RAM feed the
            // hash. Because they are a subset of what Equals compares, equal rows still hash
            // alike; rows that differ only in TotalSwap or later fields share a hash and are told
            // apart by Equals.
            var fieldsHash = (this.IPRoutesDestination == null ? 0 : this.IPRoutesDestination.GetHashCode())
                + (this.IPRoutesGateway == null ? 0 : this.IPRoutesGateway.GetHashCode())
                + (this.IPRoutesSubNetMask == null ? 0 : this.IPRoutesSubNetMask.GetHashCode())
                + (this.BIOSReleaseDate == null ? 0 : this.BIOSReleaseDate.GetHashCode())
                + (this.ColorMode == null ? 0 : this.ColorMode.GetHashCode())
                + (this.RefreshRate == null ? 0 : this.RefreshRate.GetHashCode())
                + (this.NumProcessorCores == null ? 0 : this.NumProcessorCores.GetHashCode())
                + (this.RAM == null ? 0 : this.RAM.GetHashCode());
            // Example: a ResourceID hash of 4 and a fieldsHash of 9 give 4*17 + 9 = 77.
            return (this.ResourceID.GetHashCode() * 17) + fieldsHash;
        }
    }

    /// <summary>
    /// Network adapter record of a host.
    /// </summary>
    internal class NetworkAdapterModel
    {
        public NetworkAdapterModel()
        {
        }

        /// <summary>
        /// macAddress is stored in MACAddress0 but does not take part in equality.
        /// </summary>
        public NetworkAdapterModel(string resourceID, string adapterType, string description, string macAddress, string manufacturer, string name, string productName, string serviceName)
        {
            this.ResourceID = resourceID;
            this.AdapterType0 = adapterType;
            this.Description0 = description;
            this.MACAddress0 = macAddress;
            this.Manufacturer0 = manufacturer;
            this.Name0 = name;
            this.ProductName0 = productName;
            this.ServiceName0 = serviceName;
        }

        public string ResourceID { get; set; }

        public string AdapterType0 { get; set; }

        public string Description0 { get; set; }

        public string MACAddress0 { get; set; }

        public string Manufacturer0 { get; set; }

        public string Name0 { get; set; }

        public string ProductName0 { get; set; }

        public string ServiceName0 { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as NetworkAdapterModel;
            // Adapters match on ResourceID and Name0 only. MACAddress0 is ignored, so two adapters
            // with the same name on one host are one entry in a set even when their MAC addresses
            // differ.
            return other.ResourceID == this.ResourceID && other.Name0 == this.Name0;
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, with a null Name0 contributing 0; ResourceID
            // must be non-null.
            return (this.ResourceID.GetHashCode() * 17) + (this.Name0 == null ? 0 : this.Name0.GetHashCode());
        }
    }

    /// <summary>
    /// Network adapter configuration record of a host.
    /// </summary>
    internal class NetworkAdapterConfigureModel
    {
        /// <summary>
        /// Leaves every string null and DHCPEnabled0 at 0.
        /// </summary>
        public NetworkAdapterConfigureModel()
        {
        }

        /// <summary>
        /// dhcpEnabled is the only int parameter, while the similar flag ipEnabled stays a string,
        /// so the two flags need different handling by callers.
        /// </summary>
        public NetworkAdapterConfigureModel(string resourceID, string defaultIPGateway, int dhcpEnabled, string dhcpServer, string ipAddress, string ipEnabled, string ipSubnet, string macAddress, string serviceName)
        {
            this.ResourceID = resourceID;
            this.DefaultIPGateway0 = defaultIPGateway;
            this.DHCPEnabled0 = dhcpEnabled;
            this.DHCPServer0 = dhcpServer;
            this.IPAddress0 = ipAddress;
            this.IPEnabled0 = ipEnabled;
            this.IPSubnet0 = ipSubnet;
            this.MACAddress0 = macAddress;
            this.ServiceName0 = serviceName;
        }

        public string ResourceID { get; set; }

        public string DefaultIPGateway0 { get; set; }

        /// <summary>
        /// Reads 0 when the record was built with the empty constructor and never assigned.
        /// </summary>
        public int DHCPEnabled0 { get; set; }

        public string DHCPServer0 { get; set; }

        public string IPAddress0 { get; set; }

        public string IPEnabled0 { get; set; }

        public string IPSubnet0 { get; set; }

        public string MACAddress0 { get; set; }

        public string ServiceName0 { get; set; }
    }
}

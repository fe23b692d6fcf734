/*
 * Fills a set of static fields with field maps, shape directors, row directors and table map
 * configurations that turn scan shapes such as file@name, verinfo@value or hwCPUCount into named
 * output columns. Shape directors are built by CrossFireTetris factory methods or composed from
 * other directors in lambdas. Row directors read a row's ShapeValueMap and write derived values
 * such as @Model0 or @SocketDesignation0 back into the row. Table configurations pair a name and a
 * field list with those directors, and factory lambdas can rebuild fresh configuration objects on
 * demand. Everything is assigned in one static constructor, in an order where each step reads only
 * fields that earlier steps already set.
 */
using SOLDERA.API.TORLENO.AbstractCollider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    public static partial class XmlTetris
    {
        public static partial class XmlTetrisUnitTest1
        {
            /// <summary>
            /// Runs once, before the first use of any static member of this class, and assigns
            /// every field in order. Lambdas read the static fields they name only when they are
            /// invoked, but lines that copy a delegate or call a factory right away read the field
            /// at that moment. Moving an assignment below the line that reads it would leave that
            /// reader with null.
            /// </summary>
            static XmlTetrisUnitTest1()
            {
                


                #region field map
                // Each entry pairs a scan shape name (Source) with an output column name (Desire).
                // Desire is mostly the Source with the leading hw removed. Attribute paths such as
                // hwCPUType@value and dir@name map to plain names.
                LargeFieldSet01 = new FieldMapConfig[] {
                    new FieldMapConfig(){Source = "hwCPUStepping", Desire = "CPUStepping"},
                    new FieldMapConfig(){Source = "hwCPUCacheDescription", Desire = "CPUCacheDescripe"},
                    new FieldMapConfig(){Source = "hwCPUPhysicalId", Desire = "CPUPhysicalId"},
                    new FieldMapConfig(){Source = "hwCPUType@value", Desire = "CPUType"},
                    new FieldMapConfig(){Source = "hwAssetUserFullName", Desire = "AssetUserFullName"},
                    new FieldMapConfig(){Source = "hwOSLocaleData", Desire = "OSLocaleData"},
                    new FieldMapConfig(){Source = "hwOSEnvironmentValue", Desire = "OSEnvironmentValue"},
                    new FieldMapConfig(){Source = "hwOSInstalledAppVersion", Desire = "OSInstalledAppVersion"},
                    new FieldMapConfig(){Source = "hwOSInstalledAppName", Desire = "OSInstalledAppName"},
                    new FieldMapConfig(){Source = "hwSCDelayTimerMax", Desire = "SCDelayTimerMax"},
                    new FieldMapConfig(){Source = "hwSCThrPrioSchedul", Desire = "SCThrPrioSchedul"},
                    new FieldMapConfig(){Source = "hwOSSoftwareIdTagSoftwareLicensorName", Desire = "OSSoftwareIdTagSoftwareLicensorName"},
                    new FieldMapConfig(){Source = "hwIPHostName", Desire = "IPHostName"},
                    new FieldMapConfig(){Source = "hwNICSubnetMask", Desire = "NICSubnetMask"},
                    new FieldMapConfig(){Source = "hwNICDNSName", Desire = "NICDNSName"},
                    new FieldMapConfig(){Source = "hwMountPointMountedTo", Desire = "MountPointMountedTo"},
                    new FieldMapConfig(){Source = "dir@name", Desire = "dir"}
                };
                #endregion

                #region ShapeDirector
                // Shape filter for executables. A value passes only when the shape is exactly
                // "file@name" and the value is non-empty and ends with ".exe" in any case, so
                // "SETUP.EXE" passes too.
                Test_ShapeDirector_ProductFileInfo_EXE = CrossFireTetris.FactorShapeDirectorByShapeFilter(
                    shape => { return "file@name" == shape; },
                    value => { return string.IsNullOrEmpty(value) == false && value.EndsWith(".exe", StringComparison.OrdinalIgnoreCase); }
                    );
                // The director is built from the shape that carries a name, the shape that carries
                // the value, and a format pattern with one {0} slot. Field sources later in this
                // constructor, such as verinfo@value[@name="File Version"], have the same form as
                // this pattern with a name in the slot.
                Test_ShapeDirector_ProductFileInfo_Ver = CrossFireTetris.FactorShapeDirectorByKeyValue(
                    "verinfo@name", "verinfo@value", "verinfo@value[@name=\"{0}\"]");
            #endregion

            #region RowDirector Product*
            // The filter passes shapes that start with "file@" or "verinfo@value[". So file@size
            // and verinfo@value[@name="Company Name"] pass, but verinfo@name and the bare
            // verinfo@value do not, because the bare form lacks the opening bracket. The merge
            // lambda returns clusterStatus unchanged and ignores sourceStatus. @FileId, the key
            // name given here, appears as a field Source in the ProductFileInfo and
            // SystemSoftwareFile configurations.
            Test_RowDirector_ProductFileInfo_FileId = CrossFireTetris.FactorRowDirectorByCountCombine(
                shapeFilter: shape => { return shape.StartsWith("file@") || shape.StartsWith("verinfo@value["); },
                 directorKeyName: "@FileId",
                 mapFlagName: "@ProductFileInfo_FileIdMap",
                 clusterStatusMerge: (clusterStatus, sourceStatus) => { return clusterStatus; }
                 );
            #endregion

            #region RowDirector GS_COMPUTER_SYSTEM
            // Uses the same key/value factory as the verinfo director, applied to OS environment
            // entries. The PROCESSOR_ARCHITECTURE instance of this pattern is the shape that the
            // SystemType0 row director reads and that the GS_COMPUTER_SYSTEM configurations map to
            // SystemType0.
            Test_ShapeDirector_GS_COMPUTER_SYSTEM_hwOS = CrossFireTetris.FactorShapeDirectorByKeyValue(
                 "hwOSEnvironmentName", "hwOSEnvironmentValue", "hwOSEnvi@value[@name=\"{0}\"]");
            #endregion

            #region TORLENO extract mode full rows
            // Combines the .exe filter with the verinfo key/value director. A shape goes forward
            // only if the .exe filter allows it and the verinfo director does not skip it.
            Test_ShapeDirector_ProductFileInfo_FilterModule = (box, clusterStatus, sourceStatus, falloutRow,
                commitShape, completeRow, covariant, shape, value) =>
            {
                // The .exe filter decides first, and its result is what this lambda returns unless
                // the check below overrides it.
                var routing = Test_ShapeDirector_ProductFileInfo_EXE(box, clusterStatus, sourceStatus, falloutRow,
                    commitShape, completeRow, covariant, shape, value);
                // Because && short-circuits, the verinfo director runs only when the .exe filter
                // returned AllowShape. Any other routing from the .exe filter is returned as is,
                // and the verinfo director never sees that shape.
                if (routing == PuzzleBox.ShapeRouting.AllowShape &&
                    Test_ShapeDirector_ProductFileInfo_Ver(box, clusterStatus, sourceStatus, falloutRow,
                    commitShape, completeRow, covariant, shape, value) == PuzzleBox.ShapeRouting.SkipShape)
                    return PuzzleBox.ShapeRouting.SkipShape;
                // Reached when the .exe filter did not allow the shape, or when the verinfo
                // director did not return SkipShape.
                return routing;
            };
            // Copies the delegate value held at this moment. Reassigning the FilterModule field
            // later would not change the ProductFileInfo director.
            Test_ShapeDirector_ProductFileInfo = Test_ShapeDirector_ProductFileInfo_FilterModule;
            // Also a copy of the delegate value. The ProductFileInfo row director is therefore the
            // count-combine director built above.
            Test_RowDirector_ProductFileInfo = Test_RowDirector_ProductFileInfo_FileId;


            // A wrapper rather than a copy, so it reads Test_ShapeDirector_GS_COMPUTER_SYSTEM_hwOS
            // each time it is called. A later reassignment of that field would change what this
            // director does.
            Test_TORLENOExtractor_Full_ShapeDirector_GS_COMPUTER_SYSTEM = (box, clusterStatus, sourceStatus, falloutRow,
                commitShape, completeRow, covariant, shape, value) =>
            {
                return Test_ShapeDirector_GS_COMPUTER_SYSTEM_hwOS(box, clusterStatus, sourceStatus, falloutRow,
                commitShape, completeRow, covariant, shape, value);
            };


            // Writes @Model0 into the row, which the second GS_COMPUTER_SYSTEM configuration maps
            // to its Model0 column. Returns a one-element array that holds the same row it was
            // given.
            Test_RowDirector_GS_COMPUTER_SYSTEM_Model0 = (row, box, clusterStatus, sourceStatus, falloutRow) =>
            {
                var shapeValueMap = row.ShapeValueMap;
                // Null or empty parts are dropped before joining with a space. Product name "X1"
                // with SKU "20ABC" gives "X1 20ABC". "X1" with an empty SKU gives "X1", and both
                // empty gives an empty string.
                row.WriteValue("@Model0", string.Join(" ", new string[] {
                    shapeValueMap["hwsmbiosProductName"],
                    shapeValueMap["hwsmbiosSystemSKUNumber"]
                }.Where(item => !string.IsNullOrEmpty(item))));
                return new PuzzleBoxRow[] { row };
            };
            // Keeps the PROCESSOR_ARCHITECTURE value only when it equals x64 or x86, ignoring
            // case. Any other non-null value, such as "AMD64" or an empty string, is overwritten
            // with null. "X86" is kept as written, and a null value is left as is.
            Test_RowDirector_GS_COMPUTER_SYSTEM_SystemType0 = (row, box, clusterStatus, sourceStatus, falloutRow) =>
            {
                var shapeValueMap = row.ShapeValueMap;
                var standardSystemType = new string[] { "x64", "x86" };
                var oldSystemType = shapeValueMap["hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]"];
                // The null check makes a missing value stay null without a write. The Any test
                // compares the value to each allowed name with OrdinalIgnoreCase.
                if (oldSystemType != null &&
                    standardSystemType.Any(s => string.Equals(s, oldSystemType, StringComparison.OrdinalIgnoreCase)) == false
                    )
                    row.WriteValue("hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]", null);
                return new PuzzleBoxRow[] { row };
            };

            // Used by the first GS_COMPUTER_SYSTEM configuration, which takes Model0 straight from
            // hwBiosMachineModel. That configuration therefore needs only the system type cleanup.
            Test_RowDirector_GS_COMPUTER_SYSTEM_Config01 = (row, box, clusterStatus, sourceStatus, falloutRow) =>
            {
                return Test_RowDirector_GS_COMPUTER_SYSTEM_SystemType0(
                    row, box, clusterStatus, sourceStatus, falloutRow);
            };

            // Used by the second GS_COMPUTER_SYSTEM configuration, which builds Model0 from SMBIOS
            // fields.
            Test_RowDirector_GS_COMPUTER_SYSTEM_Config02 = (row, box, clusterStatus, sourceStatus, falloutRow) =>
            {
                // The returned array is discarded. Model0 returns the same row instance it was
                // passed, so its @Model0 write is still on the row that SystemType0 receives next.
                Test_RowDirector_GS_COMPUTER_SYSTEM_Model0(
                    row, box, clusterStatus, sourceStatus, falloutRow);
                return Test_RowDirector_GS_COMPUTER_SYSTEM_SystemType0(
                    row, box, clusterStatus, sourceStatus, falloutRow);
            };


            // Derives @DeviceID0 and @SocketDesignation0 for GS_PROCESSOR rows. It keeps a counter
            // map in sourceStatus, so the socket numbering carries over between rows that share
            // the same sourceStatus.
            Test_TORLENOExtractor_Full_RowDirector_GS_PROCESSOR = (row, box, clusterStatus, sourceStatus, falloutRow) =>
            {
                var shapeValueMap = row.ShapeValueMap;
                // Prefixes the physical id with "CPU". Physical id "1" gives "CPU1", and a null id
                // gives just "CPU" under string concatenation.
                row.WriteValue("@DeviceID0",
                                "CPU" + shapeValueMap["hwCPUPhysicalId"]);

                // The map is created on the first row that lacks it. Later rows find it under the
                // same key and keep adding to it.
                if (!sourceStatus.ContainsKey("@GS_PROCESSOR_SD_CounterMap"))
                {
                    sourceStatus.Add("@GS_PROCESSOR_SD_CounterMap",
                        new Dictionary<int, int>());
                }
                var counterMap = (IDictionary<int, int>)sourceStatus["@GS_PROCESSOR_SD_CounterMap"];
                int logicsPerSocket = 0;
                try
                {
                    // Integer division of logical CPU count by physical CPU count. For example, 8
                    // and 2 give 4, and 6 and 4 give 1. A parse failure or a zero physical count
                    // throws before the assignment, the empty catch swallows it, and
                    // logicsPerSocket stays 0.
                    logicsPerSocket = int.Parse(shapeValueMap["hwCPUCount"]) / int.Parse(shapeValueMap["hwPhysicalCPUCount"]);
                }
                catch { }
                // Each distinct per-socket count gets a 1-based number in order of first
                // appearance, because Count + 1 is taken before the Add. Counts 4, 8, 4 seen in
                // that order map to 1, 2 and 1, and writing "Socket" plus that number gives
                // Socket1, Socket2, Socket1. Failed parses share the key 0.
                if (!counterMap.ContainsKey(logicsPerSocket))
                    counterMap.Add(logicsPerSocket, counterMap.Count + 1);
                row.WriteValue("@SocketDesignation0", "Socket" + counterMap[logicsPerSocket]);

                return new PuzzleBoxRow[] { row };
            };

            // Copies the delegate values, so the SystemSoftwareFile table filters and groups
            // shapes exactly like ProductFileInfo.
            Test_TORLENOExtractor_Full_ShapeDirector_SystemSoftwareFile = Test_ShapeDirector_ProductFileInfo;
            Test_TORLENOExtractor_Full_RowDirector_SystemSoftwareFile = Test_RowDirector_ProductFileInfo;
            #endregion

            // Returns a new TableMapConfig on each call, so callers can change one instance
            // without affecting others. The OS environment name and value fields are marked
            // IsShapeInvisibleInRow, while the key/value director turns them into the
            // PROCESSOR_ARCHITECTURE shape that is mapped. Manufacturer and model share one
            // ClusterShapeMutexName.
            Test_FactorGS_COMPUTER_SYSTEM_MapConfig01 = () =>
            {
                return new TableMapConfig()
                {
                    Name = "GS_COMPUTER_SYSTEM",
                    ShapeDirector = Test_TORLENOExtractor_Full_ShapeDirector_GS_COMPUTER_SYSTEM,
                    RowDirector = Test_RowDirector_GS_COMPUTER_SYSTEM_Config01,
                    Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "processedscanfile", Desire = ""},
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID"},
                            new FieldMapConfig() {Source = "hwOSEnvironmentName", Desire = "", IsShapeInvisibleInRow=true},
                            new FieldMapConfig() {Source = "hwOSEnvironmentValue", Desire = "", IsShapeInvisibleInRow=true},
                            new FieldMapConfig() {Source = "hwBiosManufacturer", Desire = "Manufacturer0", ClusterShapeMutexName = "GS_COMPUTER_SYSTEM_ManuModel"},
                            new FieldMapConfig() {Source = "hwBiosMachineModel", Desire = "Model0", ClusterShapeMutexName = "GS_COMPUTER_SYSTEM_ManuModel"},
                            new FieldMapConfig() {Source = "hwCPUCount", Desire = "NumberOfProcessors0"},
                            new FieldMapConfig() {Source = "hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]", Desire = "SystemType0"},
                    }
                };
            };
            // Calls the factory right away, so this instance captures the director fields as they
            // stand now. The full configuration list calls the factory again and gets a separate
            // instance.
            Test_GS_COMPUTER_SYSTEM_MapConfig01 = Test_FactorGS_COMPUTER_SYSTEM_MapConfig01();

            // Differs from the first configuration by taking Manufacturer0 from SMBIOS. Its Model0
            // comes from @Model0, which the Config02 row director writes by joining product name
            // and SKU. Those two source fields have an empty Desire and share a mutex name.
            Test_FactorGS_COMPUTER_SYSTEM_MapConfig02 = () =>
            {
                return new TableMapConfig()
                {
                    Name = "GS_COMPUTER_SYSTEM",
                    ShapeDirector = Test_TORLENOExtractor_Full_ShapeDirector_GS_COMPUTER_SYSTEM,
                    RowDirector = Test_RowDirector_GS_COMPUTER_SYSTEM_Config02,
                    Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "processedscanfile", Desire = ""},
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID"},
                            new FieldMapConfig() {Source = "hwOSEnvironmentName", Desire = "", IsShapeInvisibleInRow=true},
                            new FieldMapConfig() {Source = "hwOSEnvironmentValue", Desire = "", IsShapeInvisibleInRow=true},
                            new FieldMapConfig() {Source = "hwsmbiosSystemManufacturer", Desire = "Manufacturer0"},
                            new FieldMapConfig() {Source = "hwsmbiosProductName", Desire = "", ClusterShapeMutexName = "GS_COMPUTER_SYSTEM_ManuModel"},
                            new FieldMapConfig() {Source = "hwsmbiosSystemSKUNumber", Desire = "", ClusterShapeMutexName = "GS_COMPUTER_SYSTEM_ManuModel"},
                            new FieldMapConfig() {Source = "@Model0", Desire = "Model0"},
                            new FieldMapConfig() {Source = "hwCPUCount", Desire = "NumberOfProcessors0"},
                            new FieldMapConfig() {Source = "hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]", Desire = "SystemType0"},
                    }
                };
            };
            Test_GS_COMPUTER_SYSTEM_MapConfig02 = Test_FactorGS_COMPUTER_SYSTEM_MapConfig02();



            // Uses the .exe and verinfo shape filtering and the @FileId row grouping, through the
            // delegates copied earlier. @FileId is marked AdditionChildOfShape "file" like the
            // verinfo value fields. InstallDate has an empty Source, and the verinfo value fields
            // have an empty Desire.
            Factor_Test_SystemSoftwareFile_MapConfig = () =>
            {
                return new TableMapConfig()
                {
                    Name = "SystemSoftwareFile",
                    ShapeDirector = Test_TORLENOExtractor_Full_ShapeDirector_SystemSoftwareFile,
                    RowDirector = Test_TORLENOExtractor_Full_RowDirector_SystemSoftwareFile,
                    Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID"},
                            new FieldMapConfig() {Source = "@FileId", Desire = "FileID", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "file@name", Desire = "FileName"},
                            new FieldMapConfig() {Source = "verinfo@name", Desire = "", IsShapeInvisibleInRow = true},
                            new FieldMapConfig() {Source = "verinfo@value", Desire = "", IsShapeInvisibleInRow = true},
                            new FieldMapConfig() {Source = "", Desire = "InstallDate"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"File Description\"]", Desire = "", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"File Version\"]", Desire = "", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "file@size", Desire = "", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Company Name\"]", Desire = "", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Product Name\"]", Desire = "", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Product Version\"]", Desire = "", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Language Code\"]", Desire = "", AdditionChildOfShape="file"},
                    }
                };
            };
            // Built once from the factory. The grouped list below calls the factory again for a
            // fresh copy.
            Test_SystemSoftwareFile_MapConfig = Factor_Test_SystemSoftwareFile_MapConfig();

            // Maps version-info values to named columns. Only @FileId carries a
            // ClusterShapeKeyName, and the plain verinfo name and value shapes are marked
            // invisible in the row. file@name has an empty Desire here, unlike in
            // SystemSoftwareFile.
            Factor_Test_ProductFileInfo_MapConfig = () =>
            {
                return new TableMapConfig()
                {
                    Name = "ProductFileInfo",
                    ShapeDirector = Test_ShapeDirector_ProductFileInfo,
                    RowDirector = Test_RowDirector_ProductFileInfo,
                    Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@FileId", Desire = "FileID"
                                , AdditionChildOfShape="file", ClusterShapeKeyName="ProductFileInfo_FileID"},
                            new FieldMapConfig() {Source = "file@name", Desire = ""},
                            new FieldMapConfig() {Source = "verinfo@name", Desire = "", IsShapeInvisibleInRow = true},
                            new FieldMapConfig() {Source = "verinfo@value", Desire = "", IsShapeInvisibleInRow = true},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"File Description\"]", Desire = "FileDescription", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"File Version\"]", Desire = "FileVersion", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "file@size", Desire = "FileSize", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Company Name\"]", Desire = "CompanyName", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Product Name\"]", Desire = "ProductName", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Product Version\"]", Desire = "ProductVersion", AdditionChildOfShape="file"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Language Code\"]", Desire = "ProductLanguage", AdditionChildOfShape="file"},
                    }
                };
            };
            // Built now, after the ProductFileInfo directors are assigned, so it holds the
            // composed filter and the count-combine row director.
            Test_ProductFileInfo_MapConfig = Factor_Test_ProductFileInfo_MapConfig();

            #region TORLENO extract mode full mapper
            // Has a RowDirector but no ShapeDirector. hwCPUCount, hwPhysicalCPUCount and
            // hwCPUPhysicalId have an empty Desire, while the row director reads them to write
            // @DeviceID0 and @SocketDesignation0, which are then mapped. Name0 comes from hwCPU
            // here.
            Test_FactorTORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR01 = () =>
            {
                return new TableMapConfig()
                {
                    Name = "GS_PROCESSOR",
                    RowDirector = Test_TORLENOExtractor_Full_RowDirector_GS_PROCESSOR,
                    Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID"},
                            new FieldMapConfig() {Source = "hwCPUCount", Desire = ""},
                            new FieldMapConfig() {Source = "hwPhysicalCPUCount", Desire = ""},
                            new FieldMapConfig() {Source = "hwCPUPhysicalId", Desire = ""},
                            new FieldMapConfig() {Source = "@DeviceID0", Desire = "DeviceID0"},
                            new FieldMapConfig() {Source = "hwCPUFamily", Desire = "Family0"},
                            new FieldMapConfig() {Source = "hwCPUVendor", Desire = "Manufacturer0", ClusterShapeKeyName="GS_PROCESSOR_Manufacturer0"},
                            new FieldMapConfig() {Source = "hwCPUSpeed", Desire = "MaxClockSpeed0", ClusterShapeKeyName="GS_PROCESSOR_MaxClockSpeed0"},
                            new FieldMapConfig() {Source = "hwCPU", Desire = "Name0"},
                            new FieldMapConfig() {Source = "@SocketDesignation0", Desire = "SocketDesignation0"},
                    }
                };
            };
            // Built once from the factory. The full list makes its own instances by calling the
            // factory again.
            Test_TORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR01 = Test_FactorTORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR01();

            // Identical to the first GS_PROCESSOR variant except that Name0 comes from
            // hwCPUDescription instead of hwCPU.
            Test_FactorTORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR02 = () =>
            {
                return new TableMapConfig()
                {
                    Name = "GS_PROCESSOR",
                    RowDirector = Test_TORLENOExtractor_Full_RowDirector_GS_PROCESSOR,
                    Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID"},
                            new FieldMapConfig() {Source = "hwCPUCount", Desire = ""},
                            new FieldMapConfig() {Source = "hwPhysicalCPUCount", Desire = ""},
                            new FieldMapConfig() {Source = "hwCPUPhysicalId", Desire = ""},
                            new FieldMapConfig() {Source = "@DeviceID0", Desire = "DeviceID0"},
                            new FieldMapConfig() {Source = "hwCPUFamily", Desire = "Family0"},
                            new FieldMapConfig() {Source = "hwCPUVendor", Desire = "Manufacturer0", ClusterShapeKeyName="GS_PROCESSOR_Manufacturer0"},
                            new FieldMapConfig() {Source = "hwCPUSpeed", Desire = "MaxClockSpeed0", ClusterShapeKeyName="GS_PROCESSOR_MaxClockSpeed0"},
                            new FieldMapConfig() {Source = "hwCPUDescription", Desire = "Name0"},
                            new FieldMapConfig() {Source = "@SocketDesignation0", Desire = "SocketDesignation0"},
                    }
                };
            };
            // Built once. Both variants share the same row director and therefore the same
            // sourceStatus counter key.
            Test_TORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR02 = Test_FactorTORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR02();

            #endregion
            #region TORLENO extract mode addremove mapper
            // Five configurations share the name AddRemove, each mapping a different family of
            // source shapes to the same five columns plus ResourceID. The first takes application
            // attributes and leaves InstallDate with an empty Source. The others take
            // installed-app or WMI software feature shapes, and the second and third differ only
            // in which shape supplies DisplayName.
            Test_FactorTORLENOExtractor_AddRemove_TableMapConfigs = () =>
            {
                return new TableMapConfig[]{
                    new TableMapConfig(){ Name = "AddRemove", Fields=new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID" },
                            new FieldMapConfig() {Source = "application@releaseid", Desire = "ProdID"},
                            new FieldMapConfig() {Source = "application@name", Desire = "DisplayName"},
                            new FieldMapConfig() {Source = "application@publisher", Desire = "Publisher"},
                            new FieldMapConfig() {Source = "application@version", Desire = "Version"},
                            new FieldMapConfig() {Source = "", Desire = "InstallDate"},
                        }
                    },
                    new TableMapConfig(){ Name = "AddRemove", Fields=new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID" },
                            new FieldMapConfig() {Source = "hwOSInstalledAppProductCode", Desire = "ProdID"},
                            new FieldMapConfig() {Source = "hwOSInstalledAppDescription", Desire = "DisplayName"},
                            new FieldMapConfig() {Source = "hwOSInstalledAppPublisher", Desire = "Publisher"},
                            new FieldMapConfig() {Source = "hwOSInstalledAppVersion", Desire = "Version"},
                            new FieldMapConfig() {Source = "InstallDate", Desire = "InstallDate"},
                        }
                    },
                    new TableMapConfig(){ Name = "AddRemove", Fields=new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID" },
                            new FieldMapConfig() {Source = "hwOSInstalledAppProductCode", Desire = "ProdID"},
                            new FieldMapConfig() {Source = "hwOSInstalledAppName", Desire = "DisplayName"},
                            new FieldMapConfig() {Source = "hwOSInstalledAppPublisher", Desire = "Publisher"},
                            new FieldMapConfig() {Source = "hwOSInstalledAppVersion", Desire = "Version"},
                            new FieldMapConfig() {Source = "InstallDate", Desire = "InstallDate"},
                        }
                    },
                    new TableMapConfig(){ Name = "AddRemove", Fields=new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID" },
                            new FieldMapConfig() {Source = "hwOSWMISoftwareFeatureIdentifyingNumber", Desire = "ProdID"},
                            new FieldMapConfig() {Source = "hwOSWMISoftwareFeatureProductName", Desire = "DisplayName"},
                            new FieldMapConfig() {Source = "hwOSWMISoftwareFeatureVendor", Desire = "Publisher"},
                            new FieldMapConfig() {Source = "hwOSWMISoftwareFeatureVersion", Desire = "Version"},
                            new FieldMapConfig() {Source = "InstallDate", Desire = "InstallDate"},
                        }
                    },
                    new TableMapConfig(){ Name = "AddRemove", Fields=new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID" },
                            new FieldMapConfig() {Source = "hwOSWMISoftwareFeatureIdentifyingNumber", Desire = "ProdID"},
                            new FieldMapConfig() {Source = "hwOSWMISoftwareFeatureName", Desire = "DisplayName"},
                            new FieldMapConfig() {Source = "hwOSWMISoftwareFeatureVendor", Desire = "Publisher"},
                            new FieldMapConfig() {Source = "hwOSWMISoftwareFeatureVersion", Desire = "Version"},
                            new FieldMapConfig() {Source = "InstallDate", Desire = "InstallDate"},
                        }
                    }
                };
            };
            // Built once. The full list factory calls the AddRemove factory again for its own
            // copies.
            Test_TORLENOExtractor_AddRemove_TableMapConfigs = Test_FactorTORLENOExtractor_AddRemove_TableMapConfigs();
            #endregion


            #region TORLENO extract mode General
            // Returns a fresh array with the AddRemove configurations first, followed by the other
            // tables in the order written. The GS_PROCESSOR and GS_COMPUTER_SYSTEM factories are
            // called here, so the two variants of each table appear side by side in the result.
            Test_FactorTORLENOExtractor_Full_TableMapConfigs = () =>
            {
                return Test_FactorTORLENOExtractor_AddRemove_TableMapConfigs()
                .Concat(
                new TableMapConfig[]{
                    new TableMapConfig(){
                        // A plain mapping with no directors, and Name0 has an empty Source.
                        Name = "GS_LOGICAL_DISK",
                        Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID"},
                            new FieldMapConfig() {Source = "hwMountPointVolumeMedia", Desire = "Description0"},
                            new FieldMapConfig() {Source = "hwMountPointVolumeType", Desire = "FileSystem0"},
                            new FieldMapConfig() {Source = "hwMountPointVolumeFreeSpace", Desire = "FreeSpace0"},
                            new FieldMapConfig() {Source = "", Desire = "Name0"},
                            new FieldMapConfig() {Source = "hwMountPointVolumeTotalSize", Desire = "Size0"},
                            new FieldMapConfig() {Source = "hwMountPointVolumeName", Desire = "VolumeName0"},
                            new FieldMapConfig() {Source = "hwMountPointVolumeSerialNumber", Desire = "VolumeSerialNumber0"},
                        }
                    },
                    new TableMapConfig(){
                        Name = "GS_WORKSTATION_STATUS",
                        Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID", ClusterShapeKeyName="GS_WORKSTATION_STATUS_ResourceID"},
                            new FieldMapConfig() {Source = "hwScanDate", Desire = "LastHWScan"},
                        }
                    },
                    new TableMapConfig(){
                        Name = "GS_OPERATING_SYSTEM",
                        Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID"},
                            new FieldMapConfig() {Source = "", Desire = "BootDevice0"},
                            new FieldMapConfig() {Source = "hwHostOS", Desire = "Caption0"},
                            new FieldMapConfig() {Source = "hwLocaleCountryCode", Desire = "CountryCode0"},
                            new FieldMapConfig() {Source = "hwOSServiceLevel", Desire = "CSDVersion0"},
                            new FieldMapConfig() {Source = "InstallDate", Desire = "InstallDate0"},
                            new FieldMapConfig() {Source = "hwOSHostOsCategory", Desire = "Manufacturer0"},
                            new FieldMapConfig() {Source = "hwHostOS", Desire = "Name0", ClusterShapeKeyName="GS_OPERATING_SYSTEM_Name0"},
                            new FieldMapConfig() {Source = "", Desire = "OSLanguage0"},
                            new FieldMapConfig() {Source = "", Desire = "SystemDirectory0"},
                            new FieldMapConfig() {Source = "", Desire = "TotalVirtualMemorySize0"},
                            new FieldMapConfig() {Source = "", Desire = "TotalVisibleMemorySize0"},
                            new FieldMapConfig() {Source = "hwOSHostVersion", Desire = "Version0"},
                            new FieldMapConfig() {Source = "hwOSBaseDir", Desire = "WindowsDirectory0"},
                        }
                    },
                    Test_FactorTORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR01(),
                    Test_FactorTORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR02(),
                    new TableMapConfig(){
                        Name = "GS_X86_PC_MEMORY",
                        Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "processedscanfile", Desire = ""},
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID"},
                            new FieldMapConfig() {Source = "hwMemCMOSTotal", Desire = "TotalPhysicalMemory0"},
                        }
                    },
                    new TableMapConfig(){
                        Name = "GS_PC_BIOS",
                        Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "processedscanfile", Desire = ""},
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID", ClusterShapeKeyName="GS_PC_BIOS_ResourceID"},
                            new FieldMapConfig() {Source = "hwBiosManufacturer", Desire = "Manufacturer0", ClusterShapeKeyName="GS_PC_BIOS_Manufacturer0"},
                            new FieldMapConfig() {Source = "hwBiosSerialNumber", Desire = "SerialNumber0"},
                        }
                    },
                    Test_FactorGS_COMPUTER_SYSTEM_MapConfig01(),
                    Test_FactorGS_COMPUTER_SYSTEM_MapConfig02(),
                    new TableMapConfig(){
                        Name = "GUID",
                        Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID"},
                            new FieldMapConfig() {Source = "hwLocalMachineID", Desire = "GUID"},
                        }
                    },
                    new TableMapConfig(){
                        Name = "System",
                        Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "@SrcUriIndex1Based", Desire = "ResourceID", ClusterShapeKeyName="System_ResourceID"},
                            new FieldMapConfig() {Source = "AD_Site", Desire = "AD_Site"},
                            new FieldMapConfig() {Source = "hwDomainName", Desire = "User_Domain"},
                            new FieldMapConfig() {Source = "hwNetworkLogonName", Desire = "User_Name"},
                            new FieldMapConfig() {Source = "hwIPHostName", Desire = "Name"},
                            new FieldMapConfig() {Source = "hwIPDomain", Desire = "Domain"},
                            new FieldMapConfig() {Source = "", Desire = "Active", DefaultValue="1"},
                            new FieldMapConfig() {Source = "", Desire = "Obsolete", DefaultValue="0"},
                        }
                    },
                    }
            ).ToArray();
            };

            // The single stored result of the full list factory. The grouped list below starts
            // from this array.
            Test_TORLENOExtractor_Full_TableMapConfigs = Test_FactorTORLENOExtractor_Full_TableMapConfigs();
            #endregion





            // Invoked at once through the Func wrapper, so the field holds an array, not a
            // delegate. The array is the full configuration list plus fresh ProductFileInfo and
            // SystemSoftwareFile configurations appended at the end.
            Test_FieldSetGroup_TORLENOExtractor_Full_General = new Func<TableMapConfig[]>(() =>
            {
                // ToList copies the array, so the appends below do not change
                // Test_TORLENOExtractor_Full_TableMapConfigs.
                var list = Test_TORLENOExtractor_Full_TableMapConfigs.ToList();
                {
                    // A fresh instance, separate from Test_ProductFileInfo_MapConfig, so setting
                    // its directors here does not touch the stored one.
                    var group_ProductFileInfo = Factor_Test_ProductFileInfo_MapConfig();
                    // Sets the composed .exe and verinfo filter and the count-combine row director
                    // on this instance.
                    group_ProductFileInfo.ShapeDirector = Test_ShapeDirector_ProductFileInfo;
                    group_ProductFileInfo.RowDirector = Test_RowDirector_ProductFileInfo;
                    list.Add(group_ProductFileInfo);

                    // Also a fresh instance. Its directors are set to the ProductFileInfo
                    // delegates, the same values that were copied into the SystemSoftwareFile
                    // director fields earlier.
                    var group_SystemSoftwareFile = Factor_Test_SystemSoftwareFile_MapConfig();
                    group_SystemSoftwareFile.ShapeDirector = Test_ShapeDirector_ProductFileInfo;
                    group_SystemSoftwareFile.RowDirector = Test_RowDirector_ProductFileInfo;
                    list.Add(group_SystemSoftwareFile);
                }
                // The result array has the full list's entries first, then ProductFileInfo, then
                // SystemSoftwareFile.
                return list.ToArray();
            })();



            #region UD Scanfile2DB
            // Filters shapes with the composed .exe and verinfo director but has no row director.
            // Unlike the ProductFileInfo tables, its verinfo name and value fields are not marked
            // invisible, and it has no @FileId field.
            Test_UD_Fileinfo_MapConfig = new TableMapConfig()
            {
                Name = "UD_Fileinfo",
                ShapeDirector = Test_ShapeDirector_ProductFileInfo,
                Fields = new List<FieldMapConfig>{
                            new FieldMapConfig() {Source = "file@name", Desire = "fileName"},
                            new FieldMapConfig() {Source = "verinfo@name", Desire = ""},
                            new FieldMapConfig() {Source = "verinfo@value", Desire = ""},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"File Description\"]", Desire = "fileDescription"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"File Version\"]", Desire = "fileVersion"},
                            new FieldMapConfig() {Source = "file@size", Desire = "fileSize"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Company Name\"]", Desire = "companyName"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Product Name\"]", Desire = "productName"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Product Version\"]", Desire = "productVersion"},
                            new FieldMapConfig() {Source = "verinfo@value[@name=\"Language Code\"]", Desire = "productLanguage"},
                }
            };

            // A separate configuration set whose entries, unlike the full list, carry no
            // @SrcUriIndex1Based ResourceID field. Two entries share the name UD_ADDREMOVE with
            // different source families. The last element is the UD_Fileinfo instance itself
            // rather than a copy, so it must already be assigned above.
            Test_SCANFILE2DB_TableMapConfigs = new TableMapConfig[] {
                new TableMapConfig(){
                    // Each plain entry maps source shapes to columns with no directors. Fields
                    // with an empty Source, such as prodId2 or installDate, still declare their
                    // output column.
                    Name = "UD_System",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "hwAssetTag", Desire = "hwAssetTag"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_ADDREMOVE",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "application@releaseid", Desire = "prodId"},
                        new FieldMapConfig() {Source = "", Desire = "prodId2"},
                        new FieldMapConfig() {Source = "application@name", Desire = "displayName"},
                        new FieldMapConfig() {Source = "", Desire = "description"},
                        new FieldMapConfig() {Source = "application@publisher", Desire = "publisher"},
                        new FieldMapConfig() {Source = "application@version", Desire = "version"},
                        new FieldMapConfig() {Source = "", Desire = "installDate"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_ADDREMOVE",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "hwOSInstalledAppProductCode", Desire = "prodId"},
                        new FieldMapConfig() {Source = "", Desire = "prodId2"},
                        new FieldMapConfig() {Source = "hwOSInstalledAppName", Desire = "displayName"},
                        new FieldMapConfig() {Source = "hwOSInstalledAppDescription", Desire = "description"},
                        new FieldMapConfig() {Source = "hwOSInstalledAppPublisher", Desire = "publisher"},
                        new FieldMapConfig() {Source = "hwOSInstalledAppVersion", Desire = "version"},
                        new FieldMapConfig() {Source = "", Desire = "installDate"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_Logicaldisk",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "hwMountPointVolumeMedia", Desire = "Description0"},
                        new FieldMapConfig() {Source = "hwMountPointVolumeType", Desire = "FileSystem0"},
                        new FieldMapConfig() {Source = "hwMountPointVolumeFreeSpace", Desire = "FreeSpace0"},
                        new FieldMapConfig() {Source = "", Desire = "Name0"},
                        new FieldMapConfig() {Source = "hwMountPointVolumeTotalSize", Desire = "Size0"},
                        new FieldMapConfig() {Source = "hwMountPointVolumeName", Desire = "VolumeName0"},
                        new FieldMapConfig() {Source = "hwMountPointVolumeSerialNumber", Desire = "VolumeSerialNumber0"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_CPU",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "", Desire = "DeviceID0"},
                        new FieldMapConfig() {Source = "hwCPUFamily", Desire = "Family0"},
                        new FieldMapConfig() {Source = "hwCPUVendor", Desire = "Manufacturer0"},
                        new FieldMapConfig() {Source = "hwCPUSpeed", Desire = "MaxClockSpeed0"},
                        new FieldMapConfig() {Source = "hwCPUDescription", Desire = "Name0"},
                        new FieldMapConfig() {Source = "hwCPU", Desire = "hwCPU"},
                        new FieldMapConfig() {Source = "", Desire = "SocketDesignation0"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_OS",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "", Desire = "BootDevice0"},
                        new FieldMapConfig() {Source = "hwOSBuildLevel", Desire = "BuildNumber0"},
                        new FieldMapConfig() {Source = "hwHostOS", Desire = "Caption0"},
                        new FieldMapConfig() {Source = "hwLocaleCountryCode", Desire = "CountryCode0"},
                        new FieldMapConfig() {Source = "hwOSServiceLevel", Desire = "CSDVersion0"},
                        new FieldMapConfig() {Source = "", Desire = "InstallDate0"},
                        new FieldMapConfig() {Source = "hwOSHostOsCategory", Desire = "Manufacturer0"},
                        new FieldMapConfig() {Source = "hwHostOS", Desire = "Name0"},
                        new FieldMapConfig() {Source = "", Desire = "OSLanguage0"},
                        new FieldMapConfig() {Source = "", Desire = "SystemDirectory0"},
                        new FieldMapConfig() {Source = "", Desire = "TotalVirtualMemorySize0"},
                        new FieldMapConfig() {Source = "", Desire = "TotalVisibleMemorySize0"},
                        new FieldMapConfig() {Source = "hwOSHostVersion", Desire = "Version0"},
                        new FieldMapConfig() {Source = "hwOSBaseDir", Desire = "WindowsDirectory0"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_Memory",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "hwMemCMOSTotal", Desire = "TotalPhysicalMemory0"},
                        new FieldMapConfig() {Source = "hwMemTotalMB", Desire = "TotalVisibleMemorySize0"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_Scandate",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "hwScanDate", Desire = "LastHWScan"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_Virtualbios",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "hwsmbiosSystemManufacturer", Desire = "Manufacturer0"},
                        new FieldMapConfig() {Source = "hwsmbiosProductName", Desire = "Model0"},
                        new FieldMapConfig() {Source = "hwsmbiosSystemSerialNumber", Desire = "SerialNumber0"},
                        new FieldMapConfig() {Source = "hwsmbiosSystemSKUNumber", Desire = "SKUNumber"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_Bios",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "hwBiosManufacturer", Desire = "Manufacturer0"},
                        new FieldMapConfig() {Source = "hwBiosMachineModel", Desire = "Model0"},
                        new FieldMapConfig() {Source = "hwBiosSerialNumber", Desire = "SerialNumber0"},
                        new FieldMapConfig() {Source = "", Desire = "SKUNumber"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_Guid",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "hwLocalMachineID", Desire = "GUID"},
                        new FieldMapConfig() {Source = "hwDomainName", Desire = "User_Domain"},
                        new FieldMapConfig() {Source = "hwNetworkLogonName", Desire = "User_Name"},
                    }
                },
                new TableMapConfig(){
                    Name = "UD_Host",
                    Fields = new List<FieldMapConfig>{
                        new FieldMapConfig() {Source = "hwIPHostName", Desire = "Name"},
                        new FieldMapConfig() {Source = "hwIPDomain", Desire = "Domain"},
                    }
                },
                Test_UD_Fileinfo_MapConfig,
            };
            #endregion
        }

        }
    }
}

/*
 * Turns JSON responses into the flat row models used downstream. processFlattenedJSON picks a
 * handler by table name, a flatten method parses the text into a nested model and copies selected
 * nested values onto flat rows, and the result is serialized back to indented JSON with nulls
 * kept. Several tables pass through unchanged. expandGS_VIRTUAL_MACHINE also records host and
 * parent links in a dictionary that the caller owns, so links resolve across rows that arrive in
 * any order. processSystem, processGS_PROCESSOR and mapInputJSON read JSON from files instead of
 * taking text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using SOLDERA.API.ILMT.MappingModel;
using Newtonsoft.Json;
using SOLDERA.API.ILMT.flattenJSONModel;
using SOLDERALog;

namespace SOLDERA.API.ILMT
{
    class processJSON
    {
        /// <summary>
        /// Reads a file of system rows and maps each row's id, name and dns_name onto
        /// MappingModel.System. It returns null when the file does not exist or when parsing or
        /// mapping throws, for example when rows is missing and the loop fails; the exception is
        /// only printed.
        /// </summary>
        public systemCombined processSystem( string inputfileName)
        {
            string JSONinput = inputfileName;
            List<MappingModel.System> DestType = new List<MappingModel.System>();
            if (File.Exists(JSONinput))
            {
                string JSONString = File.ReadAllText(JSONinput);
                try
                {
                    JSONmodel.System.RootObject System = JsonConvert.DeserializeObject<JSONmodel.System.RootObject>(JSONString);
                    Console.WriteLine("Total is: " + System.total.ToString());
                    foreach (JSONmodel.System.Row obj in System.rows)
                    {
                        MappingModel.System newSystem = new MappingModel.System();
                        newSystem.ResourceID = obj.id;
                        newSystem.Name = obj.name;
                        newSystem.Domain = obj.dns_name;
                        DestType.Add(newSystem);
                    }

                    // total is copied from the response rather than counted from rows, so the two
                    // need not match.
                    systemCombined systemList = new systemCombined();
                    systemList.total = System.total;
                    systemList.rows = DestType;
                    return systemList;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception is:" + e);
                }

            }
            return null;

        }

        /// <summary>
        /// Follows the same file-based flow as processSystem, for processor rows. Line breaks are
        /// removed before parsing. Vendor and brand go to Manufacturer0 and Name0 only when
        /// computer_hardware is present; otherwise those fields stay unset, but the row is still
        /// added with its id.
        /// </summary>
        public GS_PROCESSORCombined processGS_PROCESSOR(string inputfileName)
        {
            string JSONinput = inputfileName;
            List<MappingModel.GS_PROCESSOR> DestType = new List<MappingModel.GS_PROCESSOR>();
            if (File.Exists(JSONinput))
            {
                string JSONString = File.ReadAllText(JSONinput);
                JSONString = JSONString.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
                try
                {
                    JSONmodel.GS_PROCESSOR.RootObject System = JsonConvert.DeserializeObject<JSONmodel.GS_PROCESSOR.RootObject>(JSONString);
                    Console.WriteLine("Total is: " + System.total.ToString());
                    foreach (JSONmodel.GS_PROCESSOR.Row obj in System.rows)
                    {
                        MappingModel.GS_PROCESSOR newSystem = new MappingModel.GS_PROCESSOR();
                        newSystem.ResourceID = obj.id;
                        if (obj.computer_hardware != null)
                        {
                            newSystem.Manufacturer0 = obj.computer_hardware.processor_vendor;
                            newSystem.Name0 = obj.computer_hardware.processor_brand;
                        }

                        DestType.Add(newSystem);
                    }
                    GS_PROCESSORCombined systemList = new GS_PROCESSORCombined();
                    systemList.total = System.total;
                    systemList.rows = DestType;
                    return systemList;

                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception is:" + e);
                }

            }
            return null;
        }
        /// <summary>
        /// Shortens the dotted path of a nested field to the flat field name that the flatten
        /// methods produce; for example, computer_hardware.server_name gives server_name. Any key
        /// not listed, such as os, is returned unchanged. The match is exact and case-sensitive.
        /// </summary>
        public string convertKey(string key)
        {
            string returnValue = key;
            if (key == "discovery_details.discovery_path")
            {
                returnValue = "discovery_path";
            }
            else if (key == "computer_hardware.processor_vendor")
            {
                returnValue = "processor_vendor";
            }
            else if (key == "computer_hardware.processor_brand")
            {
                returnValue = "processor_brand";
            }
            else if (key == "computer_hardware.server_name")
            {
                returnValue = "server_name";
            }
            else if (key == "computer_hardware.server_vendor")
            {
                returnValue = "server_vendor";
            }
            else if (key == "computer_hardware.node_total_processors")
            {
                returnValue = "node_total_processors";
            }
            else if (key == "computer_hardware.system_model")
            {
                returnValue = "system_model";
            }
            else if (key == "detailed_hw_operating_systems.major_version")
            {
                returnValue = "major_version";
            }
            else if (key == "detailed_hw_smbios.system_serial_number")
            {
                returnValue = "system_serial_number";
            }
            

            return returnValue;
        }
        /// <summary>
        /// Produces output for a table name from fixed files on disk. Only GS_OPERATING_SYSTEM,
        /// GS_PROCESSOR and GS_COMPUTER_SYSTEM produce JSON. Every other listed name, and the
        /// default, prints a line and returns an empty string.
        /// </summary>
        public string mapInputJSON(string table)
        {
            string returnValue = "";
            processJSON processJSON = new processJSON();
            switch (table)
            {

                case "SYSTEM":
                    Console.WriteLine("");

                    break;

                case "Pass-Through_A":
                    Console.WriteLine("");
                    break;
                case "GS_OPERATING_SYSTEM":
                // GS_OPERATING_SYSTEM has no statements of its own and falls into the GS_PROCESSOR
                // case.
                case "GS_PROCESSOR":

                    GS_PROCESSORCombined outputJsonObject = processJSON.processGS_PROCESSOR("C:\\Users\\jsmith\\source\\Professional_Services\\Normalize-5.5.12-SIT-NONRepo\\Mapping\\RESTCallTester\\GS_PROCESSOR.txt");
                    returnValue = JsonConvert.SerializeObject(outputJsonObject, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });
                    Console.WriteLine("outputJson");
                    break;
                case "GS_COMPUTER_SYSTEM":

                    // Reads a different file but still goes through processGS_PROCESSOR, so each
                    // row keeps only its id, Manufacturer0 and Name0.
                    GS_PROCESSORCombined outputJsonObjectCombined = processJSON.processGS_PROCESSOR("C:\\Users\\jsmith\\source\\Professional_Services\\Normalize-5.5.12-SIT-NONRepo\\Mapping\\RESTCallTester\\GS_COMPUTER_SYSTEM.txt");
                    returnValue = JsonConvert.SerializeObject(outputJsonObjectCombined, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });
                    Console.WriteLine("outputJson");
                    break;
                case "GS_WORKSTATION_STATUS":
                    Console.WriteLine("");
                    break;
                case "AddRemove":

                    Console.WriteLine("");
                    break;

                case "SystemSoftwareFile":

                    Console.WriteLine("");
                    break;

                case "ProductFileInfo":

                    Console.WriteLine("");
                    break;

                case "GS_PC_BIOS":

                    Console.WriteLine("");
                    break;

                case "GS_X86_PC_MEMORY":

                    Console.WriteLine("");
                    break;

                case "GS_VIRTUAL_MACHINE":

                    Console.WriteLine("");
                    break;

                default:
                    Console.WriteLine("Nothing");
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Entry point for a response body. It chooses a handler by table name, matched
        /// case-sensitively, so System works here but SYSTEM does not. Flattened tables are
        /// re-serialized with indentation and with null properties written out. System,
        /// GS_WORKSTATION_STATUS, SystemSoftwareFile, ProductFileInfo, GS_X86_PC_MEMORY and names
        /// starting with AddRemove return the input unchanged; any other name returns an empty
        /// string. vmList is passed only to the virtual machine case and keeps its entries between
        /// calls.
        /// </summary>
        public string processFlattenedJSON(string JSONInput, string table, Dictionary<string, flattenJSONModel.GS_VIRTUAL_MACHINE> vmList)
        {
            string returnValue = "";
            processJSON processJSON = new processJSON();
            try
            {

                switch (table)
                {

                    case "System":

                        returnValue = JSONInput;
                        break;

                    case "Pass-Through_A":

                        flattenJSONModel.PASS_THROUGH_AFlattened flattenedPASS_THROUGH_A = processJSON.flattenPASS_THROUGH_A(JSONInput);
                        // A flatten method that fails returns null, and that null is serialized
                        // too, so the caller gets JSON text rather than an empty string.
                        returnValue = JsonConvert.SerializeObject(flattenedPASS_THROUGH_A, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });

                        break;
                    case "GS_OPERATING_SYSTEM":

                        flattenJSONModel.GS_OPERATING_SYSTEMFlattened flattenedGS_OPERATING_SYSTEM = processJSON.flattenGS_OPERATING_SYSTEM(JSONInput);
                        returnValue = JsonConvert.SerializeObject(flattenedGS_OPERATING_SYSTEM, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });

                        break;
                    case "GS_PROCESSOR":

                        flattenJSONModel.GS_PROCESSORFlattened flattenedGS_PROCESSOR = processJSON.flattenGS_PROCESSOR(JSONInput);
                        returnValue = JsonConvert.SerializeObject(flattenedGS_PROCESSOR, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });

                        break;
                    case "GS_COMPUTER_SYSTEM":

                        flattenJSONModel.GS_COMPUTER_SYSTEMFlattened flattenedGS_COMPUTER_SYSTEM = processJSON.flattenGS_COMPUTER_SYSTEM(JSONInput);
                        returnValue = JsonConvert.SerializeObject(flattenedGS_COMPUTER_SYSTEM, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });

                        break;
                    case "GS_WORKSTATION_STATUS":
                        returnValue = JSONInput;
                        break;
                    case "SystemSoftwareFile":

                        returnValue = JSONInput;
                        break;

                    case "ProductFileInfo":

                        returnValue = JSONInput;
                        break;

                    case "GS_PC_BIOS":

                        // Called on this instance, while the other cases use the local
                        // processJSON; the class has no fields, so both behave the same.
                        flattenJSONModel.GS_PC_BIOS_Flattened flattenedGS_PC_BIOS = flattenGS_GS_PC_BIOS(JSONInput);
                        returnValue = JsonConvert.SerializeObject(flattenedGS_PC_BIOS, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });

                        break;

                    case "GS_X86_PC_MEMORY":

                        returnValue = JSONInput;
                        break;

                    case "GS_VIRTUAL_MACHINE":


                        // vmList is updated in place; expandGS_VIRTUAL_MACHINE lists the keys it
                        // gains.
                        flattenJSONModel.GS_VIRTUAL_MACHINEFlattened flattenedGS_VIRTUAL_MACHINE = processJSON.expandGS_VIRTUAL_MACHINE(JSONInput, vmList);
                        returnValue = JsonConvert.SerializeObject(flattenedGS_VIRTUAL_MACHINE, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });

                        break;
                    default:
                        // The prefix match ignores case, so AddRemove tables with any suffix, such
                        // as addremove2, pass through unchanged.
                        if (table.StartsWith("AddRemove", StringComparison.OrdinalIgnoreCase))
                            returnValue = JSONInput;

                        break;
                }
                return returnValue;
            }
            catch(Exception ex)
            {
                // returnValue is assigned only after serialization succeeds, so it is still empty
                // here and a failure yields an empty string. The full input is logged to help
                // diagnosis.
                SOLDERALogger.DEFAULT.ErrorFormat("------> Parse Exception Flatten JSON {0}", ex);
                SOLDERALogger.DEFAULT.ErrorFormat("------> Response Object:");
                SOLDERALogger.DEFAULT.Error(JSONInput);
                return returnValue;
            }
        }
        /// <summary>
        /// Flattens operating system rows to id, os and a single major_version taken from
        /// detailed_hw_operating_systems. If parsing throws, it prints the exception and returns
        /// null.
        /// </summary>
        public flattenJSONModel.GS_OPERATING_SYSTEMFlattened flattenGS_OPERATING_SYSTEM(string JSONInput)
        {
            List<flattenJSONModel.GS_OPERATING_SYSTEM> newData = new List<flattenJSONModel.GS_OPERATING_SYSTEM>();
            JSONInput = JSONInput.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            // Each JSON null becomes an empty string before parsing, so string fields come back as
            // empty text rather than null. The replacement is textual and acts on every occurrence
            // of those four letters in the input.
            JSONInput = JSONInput.Replace("null", "\"\"");
            
            try
            {
                JSONmodel.GS_OPERATING_SYSTEM.RootObject rname = JsonConvert.DeserializeObject<JSONmodel.GS_OPERATING_SYSTEM.RootObject>(JSONInput);
                foreach (JSONmodel.GS_OPERATING_SYSTEM.Row obj in rname.rows)
                {
                    flattenJSONModel.GS_OPERATING_SYSTEM newflattenGS_OPERATING_SYSTEM = new flattenJSONModel.GS_OPERATING_SYSTEM();

                    newflattenGS_OPERATING_SYSTEM.id = obj.id;
                    newflattenGS_OPERATING_SYSTEM.os = obj.os;
                    // A row without this list keeps major_version unset here.
                    if (obj.detailed_hw_operating_systems != null && obj.detailed_hw_operating_systems.Count > 0)
                    {
                        foreach (JSONmodel.GS_OPERATING_SYSTEM.DetailedHwOperatingSystem detailedHW in obj.detailed_hw_operating_systems)
                        {
                            // When several entries carry a version, the last one wins. An entry
                            // that held null is now an empty string and still overwrites; for
                            // example, entries 10 then null give an empty major_version.
                            if (detailedHW.major_version != null)
                            {
                                newflattenGS_OPERATING_SYSTEM.major_version = detailedHW.major_version;
                            }
                        }
                    }
                    // Keeps major_version from being null in the output, for example for a row
                    // whose list is empty or absent.
                    if (newflattenGS_OPERATING_SYSTEM.major_version == null)
                        newflattenGS_OPERATING_SYSTEM.major_version = "";
                    newData.Add(newflattenGS_OPERATING_SYSTEM);
                }
                flattenJSONModel.GS_OPERATING_SYSTEMFlattened systemList = new flattenJSONModel.GS_OPERATING_SYSTEMFlattened();
                systemList.total = rname.total;
                systemList.rows = newData;
                return systemList;

            }
            catch (Exception e)
            {
                Console.WriteLine("Exception is:" + e);
            }


            return null;
        }
        /// <summary>
        /// Flattens BIOS rows to id, processor_brand and system_serial_number. Line breaks are
        /// removed before parsing. On failure, both the exception and the input are logged and null
        /// is returned.
        /// </summary>
        public flattenJSONModel.GS_PC_BIOS_Flattened flattenGS_GS_PC_BIOS(string JSONInput)
        {
        
            List<flattenJSONModel.GS_PC_BIOS> newData = new List<flattenJSONModel.GS_PC_BIOS>();
            JSONInput = JSONInput.Replace("\r\n", "").Replace("\n", "").Replace("\r", "" .Replace("null", "\"\""));

            try
            {
                JSONmodel.GS_PC_BIOS.RootObject rname = JsonConvert.DeserializeObject<JSONmodel.GS_PC_BIOS.RootObject>(JSONInput);
                foreach (JSONmodel.GS_PC_BIOS.Row obj in rname.rows)
                {

                    flattenJSONModel.GS_PC_BIOS gs_PC_BIOS = new flattenJSONModel.GS_PC_BIOS();
                   
                    gs_PC_BIOS.id = obj.id;

                    // A row without computer_hardware keeps processor_brand unset but is still
                    // added.
                    if (obj.computer_hardware != null)
                    {

                        gs_PC_BIOS.processor_brand = obj.computer_hardware.processor_brand;
                    }

                    // The last non-null serial number wins. A row without this list keeps
                    // system_serial_number unset.
                    if (obj.detailed_hw_smbios != null && obj.detailed_hw_smbios.Count > 0)
                    {
                        foreach (JSONmodel.GS_PC_BIOS.DetailedHwSmbio smBio in obj.detailed_hw_smbios)
                        {
                            if (smBio.system_serial_number != null)
                            {
                                gs_PC_BIOS.system_serial_number = smBio.system_serial_number;
                            }
                        }
                    }

                    newData.Add(gs_PC_BIOS);
                }
                flattenJSONModel.GS_PC_BIOS_Flattened gs_PC_BIOSList = new flattenJSONModel.GS_PC_BIOS_Flattened();
                gs_PC_BIOSList.total = rname.total;
                gs_PC_BIOSList.rows = newData;
                return gs_PC_BIOSList;

            }
            catch (Exception e)
            {

                SOLDERALogger.DEFAULT.ErrorFormat("------> Parse Exception Flatten JSON {0}", e);
                SOLDERALogger.DEFAULT.ErrorFormat("------> JSON Input is {0}", JSONInput);

            }





            return null;
        }

        /// <summary>
        /// Flattens processor rows to id, processor_vendor and processor_brand; the last two come
        /// from computer_hardware when it is present. Line breaks are removed first. On failure,
        /// the exception and the input are logged and null is returned.
        /// </summary>
        public flattenJSONModel.GS_PROCESSORFlattened flattenGS_PROCESSOR(string JSONInput)
        {

            List<flattenJSONModel.GS_PROCESSOR> newData = new List<flattenJSONModel.GS_PROCESSOR>();
            JSONInput = JSONInput.Replace("\r\n", "").Replace("\n", "").Replace("\r", "" .Replace("null", "\"\""));

            try
            {
                JSONmodel.GS_PROCESSOR.RootObject rname = JsonConvert.DeserializeObject<JSONmodel.GS_PROCESSOR.RootObject>(JSONInput);
                foreach (JSONmodel.GS_PROCESSOR.Row obj in rname.rows)
                {

                    flattenJSONModel.GS_PROCESSOR gs_Processor = new flattenJSONModel.GS_PROCESSOR();
                    gs_Processor.id = obj.id;
                    if (obj.computer_hardware != null)
                    {

                        gs_Processor.processor_vendor = obj.computer_hardware.processor_vendor;
                        gs_Processor.processor_brand = obj.computer_hardware.processor_brand;
                    }

                    newData.Add(gs_Processor);
                }
                flattenJSONModel.GS_PROCESSORFlattened systemList = new flattenJSONModel.GS_PROCESSORFlattened();
                systemList.total = rname.total;
                systemList.rows = newData;
                return systemList;

            }
            catch (Exception e)
            {

                SOLDERALogger.DEFAULT.ErrorFormat("------> Parse Exception Flatten JSON {0}", e);
                SOLDERALogger.DEFAULT.ErrorFormat("------> JSON Input is {0}", JSONInput);

            }





            return null;
        }

        /// <summary>
        /// Flattens computer system rows. Top-level fields are copied as they are, and the four
        /// hardware fields are lifted from computer_hardware when it is present. This method keeps
        /// nulls in the text and tells the deserializer to ignore them, so a null leaves the model
        /// property at its default. Failures log only the exception and return null.
        /// </summary>
        public flattenJSONModel.GS_COMPUTER_SYSTEMFlattened flattenGS_COMPUTER_SYSTEM(string JSONinput)
        {

            List<flattenJSONModel.GS_COMPUTER_SYSTEM> newData = new List<flattenJSONModel.GS_COMPUTER_SYSTEM>();
            JSONinput = JSONinput.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");

            try
            {
                JSONmodel.GS_COMPUTER_SYSTEM.RootObject JSON = JsonConvert.DeserializeObject<JSONmodel.GS_COMPUTER_SYSTEM.RootObject>(JSONinput, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                foreach (JSONmodel.GS_COMPUTER_SYSTEM.Row obj in JSON.rows)
                {
                    flattenJSONModel.GS_COMPUTER_SYSTEM gs_Computer = new flattenJSONModel.GS_COMPUTER_SYSTEM();
                    gs_Computer.id = obj.id;
                    gs_Computer.computer_id = obj.computer_id;
                    gs_Computer.hardware_manufacturer = obj.hardware_manufacturer;
                    gs_Computer.hardware_model = obj.hardware_model;

                    gs_Computer.server_processors = obj.server_processors;
                    gs_Computer.type = obj.type;

                    if (obj.computer_hardware != null)
                    {
                        gs_Computer.server_name = obj.computer_hardware.server_name;
                        gs_Computer.server_vendor = obj.computer_hardware.server_vendor;
                        gs_Computer.node_total_processors = obj.computer_hardware.node_total_processors;
                        gs_Computer.system_model = obj.computer_hardware.system_model;
                    }

                    newData.Add(gs_Computer);
                }
                flattenJSONModel.GS_COMPUTER_SYSTEMFlattened systemList = new flattenJSONModel.GS_COMPUTER_SYSTEMFlattened();
                systemList.total = JSON.total;
                systemList.rows = newData;
                return systemList;
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.ErrorFormat("------> Parse Exception Flatten JSON {0}", e);

            }

            return null;
        }

        /// <summary>
        /// Flattens pass-through rows. Product and instance fields are copied directly, and
        /// discovery_path comes from discovery_details. Line breaks are removed first. On failure,
        /// the exception and the input are logged and null is returned.
        /// </summary>
        public flattenJSONModel.PASS_THROUGH_AFlattened flattenPASS_THROUGH_A(string JSONInput)
        {

            List<flattenJSONModel.PASS_THROUGH_A> newData = new List<flattenJSONModel.PASS_THROUGH_A>();
            JSONInput = JSONInput.Replace("\r\n", "").Replace("\n", "").Replace("\r", "" .Replace("null", "\"\""));
            try
            {
                JSONmodel.PASS_THROUGH_A.RootObject rname = JsonConvert.DeserializeObject<JSONmodel.PASS_THROUGH_A.RootObject>(JSONInput);
                foreach (JSONmodel.PASS_THROUGH_A.Row obj in rname.rows)
                {
                    flattenJSONModel.PASS_THROUGH_A newflattenPASS_THROUGH_A = new flattenJSONModel.PASS_THROUGH_A();
                    newflattenPASS_THROUGH_A.computer_id = obj.computer_id;
                    newflattenPASS_THROUGH_A.instance_id = obj.instance_id;

                    newflattenPASS_THROUGH_A.product_name = obj.product_name;
                    newflattenPASS_THROUGH_A.product_publisher_name = obj.product_publisher_name;

                    newflattenPASS_THROUGH_A.product_release = obj.product_release;
                    newflattenPASS_THROUGH_A.component_detailed_version = obj.component_detailed_version;
                    // The last non-null discovery_path wins. A row without discovery_details
                    // keeps discovery_path unset.
                    if (obj.discovery_details != null && obj.discovery_details.Count > 0)
                    {
                        foreach (JSONmodel.PASS_THROUGH_A.DiscoveryDetail discoveryDetail in obj.discovery_details)
                        {
                            if (discoveryDetail.discovery_path != null)
                            {
                                newflattenPASS_THROUGH_A.discovery_path = discoveryDetail.discovery_path;
                            }
                        }
                    }


                    newData.Add(newflattenPASS_THROUGH_A);
                }
                flattenJSONModel.PASS_THROUGH_AFlattened systemList = new flattenJSONModel.PASS_THROUGH_AFlattened();
                systemList.total = rname.total;
                systemList.rows = newData;
                return systemList;
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.ErrorFormat("------> Parse Exception Flatten JSON {0}", e);
                SOLDERALogger.DEFAULT.ErrorFormat("------> JSON Input is {0}", JSONInput);
            }

            return null;
        }

        /// <summary>
        /// Returns the virtual machine rows unchanged while recording parent links in vmList, which
        /// the caller keeps across calls. Keys are prefixed strings: p_d_ plus computer_id for rows
        /// that are not virtual, id_ plus id for host rows, p_ plus computer_id for a row's
        /// resolved parent, and p_id_ plus a parent id for a holder that lists children whose
        /// parent is not yet seen. Because vmList persists, a parent seen in one call can resolve
        /// children in a later call.
        /// </summary>
        public flattenJSONModel.GS_VIRTUAL_MACHINEFlattened expandGS_VIRTUAL_MACHINE(string JSONinput, Dictionary<string, flattenJSONModel.GS_VIRTUAL_MACHINE> vmList)
        {
            List<flattenJSONModel.GS_VIRTUAL_MACHINE> newData = new List<flattenJSONModel.GS_VIRTUAL_MACHINE>();
            JSONinput = JSONinput.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            // JSON nulls become empty strings, so a missing parent_id arrives empty and is caught
            // by the IsNullOrEmpty check below.
            JSONinput = JSONinput.Replace("null", "\"\"");
            try
            {
                flattenJSONModel.GS_VIRTUAL_MACHINEFlattened JSON = JsonConvert.DeserializeObject<flattenJSONModel.GS_VIRTUAL_MACHINEFlattened>(JSONinput);
           
                foreach (flattenJSONModel.GS_VIRTUAL_MACHINE obj in JSON.rows)
                {
                    newData.Add(obj);

                    // Any row whose type is not virtual, including an empty type, gets this entry.
                    // Assigning through the indexer overwrites, so a repeated computer_id does not
                    // throw.
                    if (obj.type != "virtual")
                    {
                        //unpopulated parentage
                        vmList["p_d_" + obj.computer_id] = null;
                    }

                    // Hosts are registered before the parent lookup below, so any row processed
                    // after a host resolves straight to it.
                    if (obj.type == "host")
                    {
                        //container for host reference for children
                        vmList["id_" + obj.id] = obj;
                    }

                    // Example: a virtual row with computer_id c9 and parent_id 3 arrives before
                    // the host with id 3. No id_3 exists yet, so p_id_3 is created with children
                    // [c9]. When the host row is processed, id_3 is stored, and the check below
                    // finds p_id_3, sets p_c9 to the host and empties the list.
                    if (!String.IsNullOrEmpty(obj.parent_id))
                    {
                        if (vmList.ContainsKey("id_" + obj.parent_id))
                        {
                            //set known host
                            vmList["p_" + obj.computer_id] = vmList["id_" + obj.parent_id];
                        }
                        else
                        {
                            //set holder for child hosts
                            if (!vmList.ContainsKey("p_id_" + obj.parent_id))
                                vmList["p_id_" + obj.parent_id] = new flattenJSONModel.GS_VIRTUAL_MACHINE() { children = new List<string>() };
                            vmList["p_id_" + obj.parent_id].children.Add(obj.computer_id);

                        }
                    }
                    // Any row whose id matches a pending holder resolves those children, not only
                    // host rows. The holder entry itself stays in vmList with an empty list.
                    if (vmList.ContainsKey("p_id_" + obj.id))
                    {
                        //set child and remove children reference
                        List<string> childrenList = vmList["p_id_" + obj.id].children;
                        // ToArray iterates a copy, because removing from a List while enumerating
                        // it directly throws.
                        foreach (string childName in childrenList.ToArray())
                        {

                            vmList["p_" + childName] = obj;
                            childrenList.Remove(childName);
                        }
                    }
                }
                // The rows are the deserialized objects in input order; total and any other root
                // fields keep their parsed values.
                JSON.rows = newData;
                return JSON;
            }
            catch (Exception e)
            {
                // Only the exception is logged. vmList keeps whatever entries were added before
                // the failure, and null is returned.
                SOLDERALogger.DEFAULT.ErrorFormat("------> Parse Exception Flatten JSON {0}", e);
            }

            return null;
        }
    }

}

namespace Vim25Api {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class ManagedObjectReference {
        
        /// <remarks/>
        [XmlAttribute]
        public string type { get; set; }
        
        /// <remarks/>
        [XmlText]
        public string Value { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class ServiceContent {
        
        /// <remarks/>
        public ManagedObjectReference rootFolder { get; set; }
        
        /// <remarks/>
        public ManagedObjectReference propertyCollector { get; set; }
        
        /// <remarks/>
        public ManagedObjectReference sessionManager { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class UserSession {
    }
    
    /// <remarks/>
    [XmlInclude(typeof(TraversalSpec))]
    [XmlType(Namespace="urn:vim25")]
    public partial class SelectionSpec {
        
        /// <remarks/>
        public string name { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class TraversalSpec : SelectionSpec {
        
        /// <remarks/>
        public string type { get; set; }
        
        /// <remarks/>
        public string path { get; set; }
        
        /// <remarks/>
        public bool skip { get; set; }
        
        /// <remarks/>
        [XmlElement("selectSet")]
        public SelectionSpec[] selectSet { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class PropertySpec {
        
        /// <remarks/>
        public string type { get; set; }
        
        /// <remarks/>
        [XmlElement("pathSet")]
        public string[] pathSet { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class ObjectSpec {
        
        /// <remarks/>
        public ManagedObjectReference obj { get; set; }
        
        /// <remarks/>
        [XmlElement("selectSet")]
        public SelectionSpec[] selectSet { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class PropertyFilterSpec {
        
        /// <remarks/>
        [XmlElement("propSet")]
        public PropertySpec[] propSet { get; set; }
        
        /// <remarks/>
        [XmlElement("objectSet")]
        public ObjectSpec[] objectSet { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class ObjectContent {
        
        /// <remarks/>
        [XmlElement("propSet")]
        public DynamicProperty[] propSet { get; set; }
    }
    
    /// <remarks>
    /// val carries the xsi:type the server sends; the types listed here come back as the
    /// matching .NET objects (ArrayOfX as X[]), xsd types as their primitives.
    /// </remarks>
    [XmlInclude(typeof(ManagedObjectReference))]
    [XmlInclude(typeof(ManagedObjectReference[]))]
    [XmlInclude(typeof(ManagedEntityStatus))]
    [XmlInclude(typeof(HostCpuPackage[]))]
    [XmlInclude(typeof(PhysicalNic[]))]
    [XmlInclude(typeof(HostVirtualNic[]))]
    [XmlInclude(typeof(GuestNicInfo[]))]
    [XmlInclude(typeof(GuestDiskInfo[]))]
    [XmlType(Namespace="urn:vim25")]
    public partial class DynamicProperty {
        
        /// <remarks/>
        public string name { get; set; }
        
        /// <remarks/>
        public object val { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class RetrieveOptions {
        
        /// <remarks/>
        public int maxObjects { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class RetrieveResult {
        
        /// <remarks/>
        public string token { get; set; }
        
        /// <remarks/>
        [XmlElement("objects")]
        public ObjectContent[] objects { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public enum ManagedEntityStatus {
        
        /// <remarks/>
        gray,
        
        /// <remarks/>
        green,
        
        /// <remarks/>
        yellow,
        
        /// <remarks/>
        red,
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class HostCpuPackage {
        
        /// <remarks/>
        public string vendor { get; set; }
        
        /// <remarks/>
        public long hz { get; set; }
        
        /// <remarks/>
        public string description { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class HostIpConfig {
        
        /// <remarks/>
        public bool dhcp { get; set; }
        
        /// <remarks/>
        public string ipAddress { get; set; }
        
        /// <remarks/>
        public string subnetMask { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class PhysicalNicSpec {
        
        /// <remarks/>
        public HostIpConfig ip { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class PhysicalNic {
        
        /// <remarks/>
        public string device { get; set; }
        
        /// <remarks/>
        public string driver { get; set; }
        
        /// <remarks/>
        public PhysicalNicSpec spec { get; set; }
        
        /// <remarks/>
        public string mac { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class HostVirtualNicSpec {
        
        /// <remarks/>
        public HostIpConfig ip { get; set; }
        
        /// <remarks/>
        public string mac { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class HostVirtualNic {
        
        /// <remarks/>
        public string device { get; set; }
        
        /// <remarks/>
        public HostVirtualNicSpec spec { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class GuestNicInfo {
        
        /// <remarks/>
        [XmlElement("ipAddress")]
        public string[] ipAddress { get; set; }
        
        /// <remarks/>
        public string macAddress { get; set; }
    }
    
    /// <remarks/>
    [XmlType(Namespace="urn:vim25")]
    public partial class GuestDiskInfo {
        
        /// <remarks/>
        public string diskPath { get; set; }
        
        /// <remarks/>
        public long capacity { get; set; }
        
        /// <remarks/>
        public long freeSpace { get; set; }
    }
}

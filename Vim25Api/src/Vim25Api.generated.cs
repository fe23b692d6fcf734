/*
 * Adds public completion events for storage operations to the VimService SOAP client: VMFS extent
 * attach and expand, VMFS and VM layout upgrades, unresolved-volume queries and resolution, HBA
 * rescans, software iSCSI settings, send and static targets, and enabling or disabling multipath
 * paths. Each event has explicit add and remove accessors that pass the subscriber's handler to
 * one backing member, running se through tb in order. Because each event has its own member,
 * handlers registered for one operation are kept separate from those of every other operation.
 */
namespace Vim25Api {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class VimService : SoapHttpClientProtocol {
        
        /// <remarks/>
        public event AttachVmfsExtentCompletedEventHandler AttachVmfsExtentCompleted {
            // += combines value into the handler list held in se. A null value leaves se
            // unchanged. Adding the same handler twice lists it twice, so it would run twice each
            // time the list is invoked.
            add { se += value; }
            // This must name the same member as the add accessor above, or a handler could never
            // be detached. -= drops only the last matching entry, so a handler added twice needs
            // two removals. Removing a handler that was never added changes nothing.
            remove { se -= value; }
        }
        
        /// <remarks/>
        public event ExpandVmfsExtentCompletedEventHandler ExpandVmfsExtentCompleted {
            add { sf += value; }
            remove { sf -= value; }
        }
        
        /// <remarks/>
        public event UpgradeVmfsCompletedEventHandler UpgradeVmfsCompleted {
            add { sg += value; }
            remove { sg -= value; }
        }
        
        /// <remarks/>
        public event UpgradeVmLayoutCompletedEventHandler UpgradeVmLayoutCompleted {
            add { sh += value; }
            remove { sh -= value; }
        }
        
        /// <remarks/>
        public event QueryUnresolvedVmfsVolumeCompletedEventHandler QueryUnresolvedVmfsVolumeCompleted {
            add { si += value; }
            remove { si -= value; }
        }
        
        /// <remarks/>
        public event ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler ResolveMultipleUnresolvedVmfsVolumesCompleted {
            // ResolveMultipleUnresolvedVmfsVolumesCompleted stores its handlers in sj, apart from
            // sk below. Subscribing to the plain variant therefore does not register for the
            // Ex_Task variant.
            add { sj += value; }
            remove { sj -= value; }
        }
        
        /// <remarks/>
        public event ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompleted {
            // The Ex_Task variant keeps its handlers only in sk, so it needs its own subscription
            // even when the plain variant above is already handled.
            add { sk += value; }
            remove { sk -= value; }
        }
        
        /// <remarks/>
        public event UnmountForceMountedVmfsVolumeCompletedEventHandler UnmountForceMountedVmfsVolumeCompleted {
            add { sl += value; }
            remove { sl -= value; }
        }
        
        /// <remarks/>
        public event RescanHbaCompletedEventHandler RescanHbaCompleted {
            add { sm += value; }
            remove { sm -= value; }
        }
        
        /// <remarks/>
        public event RescanAllHbaCompletedEventHandler RescanAllHbaCompleted {
            add { sn += value; }
            remove { sn -= value; }
        }
        
        /// <remarks/>
        public event UpdateSoftwareInternetScsiEnabledCompletedEventHandler UpdateSoftwareInternetScsiEnabledCompleted {
            // Each iSCSI update event from here through UpdateInternetScsiAliasCompleted keeps a
            // separate member, so so through sv each hold handlers for exactly one setting.
            add { so += value; }
            remove { so -= value; }
        }
        
        /// <remarks/>
        public event UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler UpdateInternetScsiDiscoveryPropertiesCompleted {
            add { sp += value; }
            remove { sp -= value; }
        }
        
        /// <remarks/>
        public event UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler UpdateInternetScsiAuthenticationPropertiesCompleted {
            add { sq += value; }
            remove { sq -= value; }
        }
        
        /// <remarks/>
        public event UpdateInternetScsiDigestPropertiesCompletedEventHandler UpdateInternetScsiDigestPropertiesCompleted {
            add { sr += value; }
            remove { sr -= value; }
        }
        
        /// <remarks/>
        public event UpdateInternetScsiAdvancedOptionsCompletedEventHandler UpdateInternetScsiAdvancedOptionsCompleted {
            add { ss += value; }
            remove { ss -= value; }
        }
        
        /// <remarks/>
        public event UpdateInternetScsiIPPropertiesCompletedEventHandler UpdateInternetScsiIPPropertiesCompleted {
            add { st += value; }
            remove { st -= value; }
        }
        
        /// <remarks/>
        public event UpdateInternetScsiNameCompletedEventHandler UpdateInternetScsiNameCompleted {
            add { su += value; }
            remove { su -= value; }
        }
        
        /// <remarks/>
        public event UpdateInternetScsiAliasCompletedEventHandler UpdateInternetScsiAliasCompleted {
            add { sv += value; }
            remove { sv -= value; }
        }
        
        /// <remarks/>
        public event AddInternetScsiSendTargetsCompletedEventHandler AddInternetScsiSendTargetsCompleted {
            // Adding and removing send targets are separate events backed by sw and sx.
            // Subscribing to one does not register for the other.
            add { sw += value; }
            remove { sw -= value; }
        }
        
        /// <remarks/>
        public event RemoveInternetScsiSendTargetsCompletedEventHandler RemoveInternetScsiSendTargetsCompleted {
            add { sx += value; }
            remove { sx -= value; }
        }
        
        /// <remarks/>
        public event AddInternetScsiStaticTargetsCompletedEventHandler AddInternetScsiStaticTargetsCompleted {
            add { sy += value; }
            remove { sy -= value; }
        }
        
        /// <remarks/>
        public event RemoveInternetScsiStaticTargetsCompletedEventHandler RemoveInternetScsiStaticTargetsCompleted {
            add { sz += value; }
            remove { sz -= value; }
        }
        
        /// <remarks/>
        public event EnableMultipathPathCompletedEventHandler EnableMultipathPathCompleted {
            // Enabling and disabling a multipath path also have separate members, ta and tb.
            add { ta += value; }
            remove { ta -= value; }
        }
        
        /// <remarks/>
        public event DisableMultipathPathCompletedEventHandler DisableMultipathPathCompleted {
            add { tb += value; }
            // Unsubscribing here removes the handler from tb only. Any handlers in ta for
            // EnableMultipathPathCompleted stay in place.
            remove { tb -= value; }
        }
    }
}

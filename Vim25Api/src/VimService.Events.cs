/*
 * Declares completion delegates and their event-argument types for a set of service operations,
 * plus private VimService fields typed as those delegates. Each argument class forwards the error,
 * cancel flag and user state to AsyncCompletedEventArgs and adds nothing, so a handler learns
 * whether the call failed or was cancelled and which call it was, but gets no result value. The
 * constructors are internal, so arguments are built inside this assembly; LoginCompletedEventArgs
 * at the end has the same shape.
 */
namespace Vim25Api {
    using System;
    using System.ComponentModel;
    
    
    /// <remarks>Backing members of the completion events, one per event.</remarks>
    public partial class VimService {
        /// <summary>
        /// Delegate fields start as null, as all reference fields do, so invoking one before a
        /// handler is combined in throws NullReferenceException unless checked first.
        /// </summary>
        private AttachVmfsExtentCompletedEventHandler se;
        private ExpandVmfsExtentCompletedEventHandler sf;
        private UpgradeVmfsCompletedEventHandler sg;
        private UpgradeVmLayoutCompletedEventHandler sh;
        private QueryUnresolvedVmfsVolumeCompletedEventHandler si;
        private ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler sj;
        private ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler sk;
        private UnmountForceMountedVmfsVolumeCompletedEventHandler sl;
        private RescanHbaCompletedEventHandler sm;
        private RescanAllHbaCompletedEventHandler sn;
        private UpdateSoftwareInternetScsiEnabledCompletedEventHandler so;
        private UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler sp;
        private UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler sq;
        private UpdateInternetScsiDigestPropertiesCompletedEventHandler sr;
        private UpdateInternetScsiAdvancedOptionsCompletedEventHandler ss;
        private UpdateInternetScsiIPPropertiesCompletedEventHandler st;
        private UpdateInternetScsiNameCompletedEventHandler su;
        private UpdateInternetScsiAliasCompletedEventHandler sv;
        private AddInternetScsiSendTargetsCompletedEventHandler sw;
        private RemoveInternetScsiSendTargetsCompletedEventHandler sx;
        private AddInternetScsiStaticTargetsCompletedEventHandler sy;
        private RemoveInternetScsiStaticTargetsCompletedEventHandler sz;
        private EnableMultipathPathCompletedEventHandler ta;
        private DisableMultipathPathCompletedEventHandler tb;
    }
    
    /// <remarks>Completion delegates and their event arguments.</remarks>
    public delegate void AttachVmfsExtentCompletedEventHandler(object sender, AttachVmfsExtentCompletedEventArgs e);
    public partial class AttachVmfsExtentCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// A non-null exception makes the base class's RaiseExceptionIfNecessary throw
        /// TargetInvocationException wrapping it; that check comes before the cancelled check.
        /// </summary>
        internal AttachVmfsExtentCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// The sender arrives as object, so a handler shared by several service instances has to cast
    /// it to tell which one completed.
    /// </summary>
    public delegate void ExpandVmfsExtentCompletedEventHandler(object sender, ExpandVmfsExtentCompletedEventArgs e);
    public partial class ExpandVmfsExtentCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// userState comes back as UserState; starting two expands with states 1 and 2 lets one
        /// handler tell their completions apart.
        /// </summary>
        internal ExpandVmfsExtentCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void UpgradeVmfsCompletedEventHandler(object sender, UpgradeVmfsCompletedEventArgs e);
    public partial class UpgradeVmfsCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// With exception null and cancelled true, Error stays null and RaiseExceptionIfNecessary
        /// throws InvalidOperationException.
        /// </summary>
        internal UpgradeVmfsCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void UpgradeVmLayoutCompletedEventHandler(object sender, UpgradeVmLayoutCompletedEventArgs e);
    public partial class UpgradeVmLayoutCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// Exception null and cancelled false mean a normal finish: Error is null, Cancelled is
        /// false and RaiseExceptionIfNecessary returns without throwing.
        /// </summary>
        internal UpgradeVmLayoutCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// The delegate returns void, so nothing a handler returns reaches the code that raised the
    /// completion.
    /// </summary>
    public delegate void QueryUnresolvedVmfsVolumeCompletedEventHandler(object sender, QueryUnresolvedVmfsVolumeCompletedEventArgs e);
    public partial class QueryUnresolvedVmfsVolumeCompletedEventArgs : AsyncCompletedEventArgs {
        internal QueryUnresolvedVmfsVolumeCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// Delegate parameters are contravariant, so a method taking (object, AsyncCompletedEventArgs)
    /// can be bound to this delegate and reused for every completion declared here.
    /// </summary>
    public delegate void ResolveMultipleUnresolvedVmfsVolumesCompletedEventHandler(object sender, ResolveMultipleUnresolvedVmfsVolumesCompletedEventArgs e);
    public partial class ResolveMultipleUnresolvedVmfsVolumesCompletedEventArgs : AsyncCompletedEventArgs {
        internal ResolveMultipleUnresolvedVmfsVolumesCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// The delegate name carries the operation name as it stands, including the Ex_Task suffix,
    /// with CompletedEventHandler appended.
    /// </summary>
    public delegate void ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventHandler(object sender, ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventArgs e);
    public partial class ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// Code outside this assembly can receive these arguments in a handler but cannot construct
        /// them, because the constructor is internal.
        /// </summary>
        internal ResolveMultipleUnresolvedVmfsVolumesEx_TaskCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// When several handlers are combined into one delegate they run in the order they were added,
    /// and an exception from one stops those after it.
    /// </summary>
    public delegate void UnmountForceMountedVmfsVolumeCompletedEventHandler(object sender, UnmountForceMountedVmfsVolumeCompletedEventArgs e);
    public partial class UnmountForceMountedVmfsVolumeCompletedEventArgs : AsyncCompletedEventArgs {
        internal UnmountForceMountedVmfsVolumeCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// Renaming this argument class changes the public delegate signature, so handlers compiled
    /// against the old name no longer match.
    /// </summary>
    public delegate void RescanHbaCompletedEventHandler(object sender, RescanHbaCompletedEventArgs e);
    public partial class RescanHbaCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// The class is partial, so further members can be declared in another part of it without
        /// touching this constructor.
        /// </summary>
        internal RescanHbaCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void RescanAllHbaCompletedEventHandler(object sender, RescanAllHbaCompletedEventArgs e);
    public partial class RescanAllHbaCompletedEventArgs : AsyncCompletedEventArgs {
        internal RescanAllHbaCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// Both the delegate and its argument class are public, so subscribers in other assemblies can
    /// write methods of this exact shape.
    /// </summary>
    public delegate void UpdateSoftwareInternetScsiEnabledCompletedEventHandler(object sender, UpdateSoftwareInternetScsiEnabledCompletedEventArgs e);
    public partial class UpdateSoftwareInternetScsiEnabledCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateSoftwareInternetScsiEnabledCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// A handler must take (object, UpdateInternetScsiDiscoveryPropertiesCompletedEventArgs), or a
    /// base type of it, to be bound here.
    /// </summary>
    public delegate void UpdateInternetScsiDiscoveryPropertiesCompletedEventHandler(object sender, UpdateInternetScsiDiscoveryPropertiesCompletedEventArgs e);
    public partial class UpdateInternetScsiDiscoveryPropertiesCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateInternetScsiDiscoveryPropertiesCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// AsyncCompletedEventArgs derives from EventArgs, so a plain EventHandler-style method taking
    /// EventArgs also binds through contravariance.
    /// </summary>
    public delegate void UpdateInternetScsiAuthenticationPropertiesCompletedEventHandler(object sender, UpdateInternetScsiAuthenticationPropertiesCompletedEventArgs e);
    public partial class UpdateInternetScsiAuthenticationPropertiesCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateInternetScsiAuthenticationPropertiesCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void UpdateInternetScsiDigestPropertiesCompletedEventHandler(object sender, UpdateInternetScsiDigestPropertiesCompletedEventArgs e);
    public partial class UpdateInternetScsiDigestPropertiesCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateInternetScsiDigestPropertiesCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void UpdateInternetScsiAdvancedOptionsCompletedEventHandler(object sender, UpdateInternetScsiAdvancedOptionsCompletedEventArgs e);
    public partial class UpdateInternetScsiAdvancedOptionsCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateInternetScsiAdvancedOptionsCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// Error returns the exception passed in unchanged; reading it does not throw, unlike
    /// RaiseExceptionIfNecessary.
    /// </summary>
    public delegate void UpdateInternetScsiIPPropertiesCompletedEventHandler(object sender, UpdateInternetScsiIPPropertiesCompletedEventArgs e);
    public partial class UpdateInternetScsiIPPropertiesCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateInternetScsiIPPropertiesCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void UpdateInternetScsiNameCompletedEventHandler(object sender, UpdateInternetScsiNameCompletedEventArgs e);
    public partial class UpdateInternetScsiNameCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateInternetScsiNameCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void UpdateInternetScsiAliasCompletedEventHandler(object sender, UpdateInternetScsiAliasCompletedEventArgs e);
    public partial class UpdateInternetScsiAliasCompletedEventArgs : AsyncCompletedEventArgs {
        internal UpdateInternetScsiAliasCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// Every argument class here passes its three parameters to the base in the same order:
    /// exception, cancelled, userState.
    /// </summary>
    public delegate void AddInternetScsiSendTargetsCompletedEventHandler(object sender, AddInternetScsiSendTargetsCompletedEventArgs e);
    public partial class AddInternetScsiSendTargetsCompletedEventArgs : AsyncCompletedEventArgs {
        internal AddInternetScsiSendTargetsCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void RemoveInternetScsiSendTargetsCompletedEventHandler(object sender, RemoveInternetScsiSendTargetsCompletedEventArgs e);
    public partial class RemoveInternetScsiSendTargetsCompletedEventArgs : AsyncCompletedEventArgs {
        internal RemoveInternetScsiSendTargetsCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void AddInternetScsiStaticTargetsCompletedEventHandler(object sender, AddInternetScsiStaticTargetsCompletedEventArgs e);
    public partial class AddInternetScsiStaticTargetsCompletedEventArgs : AsyncCompletedEventArgs {
        internal AddInternetScsiStaticTargetsCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// Swapping the exception and userState arguments would still compile whenever both are
    /// objects, so argument order at each construction has to be kept.
    /// </summary>
    public delegate void RemoveInternetScsiStaticTargetsCompletedEventHandler(object sender, RemoveInternetScsiStaticTargetsCompletedEventArgs e);
    public partial class RemoveInternetScsiStaticTargetsCompletedEventArgs : AsyncCompletedEventArgs {
        internal RemoveInternetScsiStaticTargetsCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public delegate void EnableMultipathPathCompletedEventHandler(object sender, EnableMultipathPathCompletedEventArgs e);
    public partial class EnableMultipathPathCompletedEventArgs : AsyncCompletedEventArgs {
        internal EnableMultipathPathCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    /// <summary>
    /// The last pair follows the same delegate and argument layout as every pair above it.
    /// </summary>
    public delegate void DisableMultipathPathCompletedEventHandler(object sender, DisableMultipathPathCompletedEventArgs e);
    public partial class DisableMultipathPathCompletedEventArgs : AsyncCompletedEventArgs {
        internal DisableMultipathPathCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
    public partial class LoginCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// Built like the completion arguments above, but no delegate for it is declared among
        /// these.
        /// </summary>
        internal LoginCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
}

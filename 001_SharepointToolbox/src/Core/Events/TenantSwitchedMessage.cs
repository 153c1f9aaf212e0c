using CommunityToolkit.Mvvm.Messaging.Messages;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Core.Events;

/// <summary>
/// Sent when the profile panel switches tenant; every tab receives it in OnTenantSwitched.
/// </summary>
public sealed class TenantSwitchedMessage : ValueChangedMessage<TenantProfile>
{
    public TenantSwitchedMessage(TenantProfile profile) : base(profile)
    {
    }
}

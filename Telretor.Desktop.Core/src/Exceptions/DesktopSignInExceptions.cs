using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Exceptions;

/// <summary>
/// Sign-in needs the user to choose one of several workspace memberships before it can continue.
/// </summary>
public sealed class DesktopWorkspaceSelectionRequiredException : Exception
{
    public DesktopWorkspaceSelectionRequiredException(
        string message,
        IReadOnlyList<WorkspaceMembershipChoiceDto> memberships)
        : base(message)
    {
        Memberships = memberships;
    }

    public IReadOnlyList<WorkspaceMembershipChoiceDto> Memberships { get; }
}

/// <summary>
/// Sign-in reached a membership this workstation has not been paired with yet; a one-time desktop
/// pairing code is needed first.
/// </summary>
public sealed class DesktopPairingRequiredException : Exception
{
    public DesktopPairingRequiredException(
        string message,
        WorkspaceMembershipChoiceDto membership,
        string baseUrl)
        : base(message)
    {
        Membership = membership;
        BaseUrl = baseUrl;
    }

    public WorkspaceMembershipChoiceDto Membership { get; }

    public string BaseUrl { get; }
}

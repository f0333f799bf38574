// Stand-in for the back-office server: signed-in sessions, registered workstations and web sessions.
using System.Security.Cryptography;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

/// <summary>
/// A bearer token issued at login: who signed in, with which membership, in which branch.
/// </summary>
public sealed record StubSession(string Token, StubIdentity Identity, StubMembership Membership, int BranchId);

/// <summary>
/// A workstation registered with the workspace, with what its last heartbeat reported.
/// </summary>
public sealed class StubDevice
{
    public int Id { get; set; }

    public string Uuid { get; set; } = string.Empty;

    public string DeviceName { get; set; } = string.Empty;

    public int BranchId { get; set; }

    public DateTimeOffset? OfflineExpiresAt { get; set; }

    public int PendingQueueCount { get; set; }

    public string? LastError { get; set; }

    public DateTimeOffset? LastSeenAt { get; set; }

    /// <summary>
    /// The last stock-change sequence the device acknowledged through api/v1/sync/ack.
    /// </summary>
    public int AcknowledgedSequence { get; set; }
}

public sealed partial class StubState
{
    public const int OfflineSessionHours = 72;

    public const int SyncPollSeconds = 60;

    public Dictionary<string, StubSession> Sessions { get; } = [];

    public List<StubDevice> Devices { get; } = [];

    /// <summary>
    /// Web-session tokens by token: the admin section they open and when they expire.
    /// </summary>
    public Dictionary<string, (string Target, DateTimeOffset ExpiresAt)> WebSessions { get; } = [];

    /// <summary>
    /// The session of the request's bearer token, or null when there is none or it is unknown.
    /// </summary>
    public StubSession? FindSession(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        lock (Lock)
        {
            return Sessions.GetValueOrDefault(header["Bearer ".Length..].Trim());
        }
    }

    /// <summary>
    /// The signed-in user of the request, or null; routes answer 401 when null.
    /// </summary>
    public SessionUserDto? FindUser(HttpContext context)
    {
        var session = FindSession(context);
        return session is null ? null : ToUserDto(session.Identity, session.Membership);
    }

    public string BranchName(int branchId) => Branches.FirstOrDefault(branch => branch.Id == branchId)?.Name ?? string.Empty;

    public StubIdentity IdentityOf(StubMembership membership) => Identities.First(identity => identity.Id == membership.IdentityId);

    public static SessionUserDto ToUserDto(StubIdentity identity, StubMembership membership) => new()
    {
        Id = identity.Id,
        Uuid = $"user-{identity.Id:D4}",
        Name = identity.Name,
        Email = identity.Email,
        Role = membership.RoleName,
        Permissions = [.. membership.Permissions],
        OfflineLoginAllowed = membership.OfflineLoginAllowed
    };

    public WorkspaceMembershipChoiceDto ToChoice(StubMembership membership, int? currentMembershipId) => new()
    {
        MembershipId = membership.Id,
        WorkspaceSlug = WorkspaceSlug,
        WorkspaceName = Company.Name,
        CompanyName = Company.Name,
        RoleName = membership.RoleName,
        BranchName = BranchName(membership.BranchId),
        IsCurrent = membership.Id == currentMembershipId
    };

    /// <summary>
    /// Issues a bearer token for the membership in the branch. Call inside lock (Lock).
    /// </summary>
    public StubSession StartSession(StubIdentity identity, StubMembership membership, int branchId)
    {
        var session = new StubSession(NewToken(), identity, membership, branchId);
        Sessions[session.Token] = session;
        return session;
    }

    /// <summary>
    /// Adds the workstation or refreshes its name and branch. Call inside lock (Lock).
    /// </summary>
    public StubDevice RegisterDevice(string uuid, string? deviceName, int branchId)
    {
        var device = Devices.FirstOrDefault(item => item.Uuid == uuid);
        if (device is null)
        {
            device = new StubDevice { Id = Devices.Count + 1, Uuid = uuid };
            Devices.Add(device);
        }

        device.DeviceName = string.IsNullOrWhiteSpace(deviceName) ? device.DeviceName : deviceName.Trim();
        device.BranchId = branchId;
        device.LastSeenAt = DateTimeOffset.UtcNow;
        return device;
    }

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
}

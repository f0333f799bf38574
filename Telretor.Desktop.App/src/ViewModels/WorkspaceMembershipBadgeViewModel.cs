using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

/// <summary>
/// Read-only row for one workspace membership linked to the signed-in user, listed and searched in
/// the workspace screen.
/// </summary>
public sealed class WorkspaceMembershipBadgeViewModel
{
    private readonly string _companyName;
    private readonly string _workspaceSlug;

    public WorkspaceMembershipBadgeViewModel(WorkspaceMembershipChoiceDto membership)
    {
        WorkspaceName = membership.WorkspaceName ?? string.Empty;
        RoleName = membership.RoleName ?? string.Empty;
        BranchName = membership.BranchName ?? string.Empty;
        _companyName = membership.CompanyName ?? string.Empty;
        _workspaceSlug = membership.WorkspaceSlug ?? string.Empty;
    }

    public string WorkspaceName { get; }

    public string RoleName { get; }

    public string BranchName { get; }

    /// <summary>
    /// The role held in this workspace and its branch; a blank branch drops the separator.
    /// </summary>
    public string CurrentLabel
        => string.IsNullOrWhiteSpace(BranchName)
            ? RoleName
            : $"{RoleName} / {BranchName}";

    /// <summary>
    /// A blank slug drops the separator, as on the sign-in membership cards.
    /// </summary>
    public string Detail
        => string.IsNullOrWhiteSpace(_workspaceSlug)
            ? _companyName
            : $"{_companyName} / {_workspaceSlug}";
}

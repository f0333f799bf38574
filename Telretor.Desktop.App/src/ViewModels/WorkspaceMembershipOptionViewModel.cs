/*
 * Wraps one workspace membership choice as a selectable card for the view. It copies the
 * membership's identity fields once and keeps two mutable flags, pairing and selection. Every
 * other string is computed on read from those flags, and each flag's setter raises change
 * notifications for the computed properties that depend on it, so bound views refresh.
 */
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class WorkspaceMembershipOptionViewModel : ViewModelBase
{
    private bool _isPaired;
    private bool _isSelected;

    public WorkspaceMembershipOptionViewModel(WorkspaceMembershipChoiceDto membership, bool isPaired)
    {
        MembershipId = membership.MembershipId;
        WorkspaceSlug = membership.WorkspaceSlug;
        WorkspaceName = membership.WorkspaceName;
        RoleName = membership.RoleName;
        BranchName = membership.BranchName;
        CompanyName = membership.CompanyName;
        _isPaired = isPaired;
    }

    public int MembershipId { get; }

    public string WorkspaceSlug { get; }

    public string WorkspaceName { get; }

    public string RoleName { get; }

    public string BranchName { get; }

    public string CompanyName { get; }

    public bool IsPaired
    {
        get => _isPaired;
        set
        {
            // Dependent notifications fire only when SetProperty reports a real change, so
            // assigning the same value raises nothing extra.
            if (SetProperty(ref _isPaired, value))
            {
                RaisePropertyChanged(nameof(AccessState));
                RaisePropertyChanged(nameof(ActionLabel));
                RaisePropertyChanged(nameof(ActionBadgeText));
            }
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (SetProperty(ref _isSelected, value))
            {
                RaisePropertyChanged(nameof(CardBackground));
                RaisePropertyChanged(nameof(CardBorderBrush));
                RaisePropertyChanged(nameof(CardBorderThickness));
                RaisePropertyChanged(nameof(ActionBadgeBackground));
                RaisePropertyChanged(nameof(ActionBadgeForeground));
                // ActionBadgeText is raised from both setters because it reads IsSelected directly
                // and, through ActionLabel, also reads IsPaired.
                RaisePropertyChanged(nameof(ActionBadgeText));
                RaisePropertyChanged(nameof(StateBadgeBackground));
                RaisePropertyChanged(nameof(StateBadgeForeground));
            }
        }
    }

    /// <summary>
    /// Example: RoleName "Manager" with BranchName "North" gives "Manager / North". A null, empty
    /// or whitespace branch gives just "Manager".
    /// </summary>
    public string Summary
        => string.IsNullOrWhiteSpace(BranchName)
            ? RoleName
            : $"{RoleName} / {BranchName}";

    /// <summary>
    /// Same pattern as Summary, with the slug appended to CompanyName only when it is not blank.
    /// </summary>
    public string Detail
        => string.IsNullOrWhiteSpace(WorkspaceSlug)
            ? CompanyName
            : $"{CompanyName} / {WorkspaceSlug}";

    public string AccessState
        => IsPaired
            ? "Paired workstation"
            : "Pairing required";

    public string ActionLabel
        => IsPaired
            ? "Open"
            : "Pair first";

    public string CardBackground
        => IsSelected
            ? "#f0fdf4"
            : "#fbfdfb";

    public string CardBorderBrush
        => IsSelected
            ? "#22c55e"
            : "#dbe7df";

    /// <summary>
    /// The thickness is returned as text, "2" or "1", rather than a number.
    /// </summary>
    public string CardBorderThickness
        => IsSelected ? "2" : "1";

    public string ActionBadgeBackground
        => IsSelected ? "#dcfce7" : "#eef2ff";

    public string ActionBadgeForeground
        => IsSelected ? "#166534" : "#334155";

    /// <summary>
    /// Selection takes precedence over pairing, so a selected card reads "Selected" whatever
    /// IsPaired holds.
    /// </summary>
    public string ActionBadgeText
        => IsSelected ? "Selected" : ActionLabel;

    public string StateBadgeBackground
        => IsSelected ? "#dcfce7" : "#eef6f0";

    public string StateBadgeForeground
        => IsSelected ? "#166534" : "#1f7a43";
}

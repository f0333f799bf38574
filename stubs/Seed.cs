// Stand-in for the back-office server: the seeded workspace, company, branches, users and pairing code.
//
// Seeded sign-ins (workspace slug "demo", pairing code "DEMO-PAIR-2468"):
//   admin@demo.test    / admin123    Owner of both branches (permission "all")
//   cashier@demo.test  / cashier123  Cashier at Main Branch only
//   manager@demo.test  / manager123  two memberships: Branch Manager at Main Branch and Cashier at
//                                    Second Branch, so sign-in asks which one to open
// Branch codes for the login form's optional branch code: MAIN (id 1), SECOND (id 2).
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

/// <summary>
/// A person who signs in with an email and a password.
/// </summary>
public sealed record StubIdentity(int Id, string Name, string Email, string Password);

/// <summary>
/// One workspace account of an identity: its role, permissions and branches.
/// </summary>
public sealed record StubMembership(
    int Id,
    int IdentityId,
    string RoleName,
    List<string> Permissions,
    int BranchId,
    List<int> AllowedBranchIds,
    bool OfflineLoginAllowed);

public sealed partial class StubState
{
    public const string WorkspaceSlug = "demo";

    public const int TenantId = 1;

    public CompanyDto Company { get; } = new() { Id = 1, Name = "Demo Traders", CurrencyCode = "USD", Timezone = "UTC" };

    public List<BranchDto> Branches { get; } = [];

    /// <summary>
    /// Branch code typed on the login form, by branch id.
    /// </summary>
    public Dictionary<int, string> BranchCodes { get; } = [];

    public List<StubIdentity> Identities { get; } = [];

    public List<StubMembership> Memberships { get; } = [];

    public List<string> PairingCodes { get; } = [];

    /// <summary>
    /// What the workspace plan allows on client apps.
    /// </summary>
    public ClientEntitlementsDto Plan { get; } = new() { DesktopClient = true, MobileApp = false, OfflineSyncEnabled = true, OfflineSyncStatus = "enabled" };

    /// <summary>
    /// Company settings the public configuration hands out, e.g. "currency_symbol".
    /// </summary>
    public Dictionary<string, string> CompanySettings { get; } = [];

    partial void SeedSession()
    {
        Branches.Add(new BranchDto { Id = 1, Name = "Main Branch" });
        Branches.Add(new BranchDto { Id = 2, Name = "Second Branch" });
        BranchCodes[1] = "MAIN";
        BranchCodes[2] = "SECOND";

        List<string> cashier = ["sales.create", "sales.view", "products.view", "inventory.view", "customers.update", "payments.receive"];
        List<string> manager =
        [
            .. cashier, "products.create", "products.update", "inventory.adjust", "purchases.view", "purchases.create",
            "payments.view", "payments.pay", "reports.branch.view", "inventory.transfer.request", "inventory.transfer.receive"
        ];

        Identities.Add(new StubIdentity(1, "Store Admin", "admin@demo.test", "admin123"));
        Identities.Add(new StubIdentity(2, "Cathy Cashier", "cashier@demo.test", "cashier123"));
        Identities.Add(new StubIdentity(3, "Mark Manager", "manager@demo.test", "manager123"));

        Memberships.Add(new StubMembership(1, 1, "Owner", ["all"], 1, [1, 2], true));
        Memberships.Add(new StubMembership(2, 2, "Cashier", cashier, 1, [1], true));
        Memberships.Add(new StubMembership(3, 3, "Branch Manager", manager, 1, [1], true));
        Memberships.Add(new StubMembership(4, 3, "Cashier", cashier, 2, [2], false));

        PairingCodes.Add("DEMO-PAIR-2468");

        CompanySettings["currency_symbol"] = "₦";
        CompanySettings["company_address"] = "1 Market Street, Demo City";
        CompanySettings["company_phone"] = "+1 555 0100";
        CompanySettings["company_email"] = "hello@demo.test";
    }
}

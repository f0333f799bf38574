/*
 * Manages suppliers through the hosted API for the session's branch: paged listing, creation,
 * update, deletion and account statements. Paths are built from the supplier id and the session
 * branch. Requests go through the shared IApiClient with the session's base URL and access token,
 * and a false Success flag becomes a DesktopApiException with the server's message or a fixed
 * fallback. Update and delete are sent as POST requests to action paths ending in update and
 * delete.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopSupplierService : ISupplierService
{
    private readonly IApiClient _apiClient;

    public DesktopSupplierService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<SupplierListEnvelope> GetSuppliersAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        SupplierListQuery query,
        CancellationToken cancellationToken = default)
    {
        // Page is raised to at least 1 and per-page clamped to 5–100; a request for page 0 with 3
        // rows goes out as page 1 with 5 rows.
        var parameters = new Dictionary<string, string>
        {
            ["branch_id"] = session.Branch.Id.ToString(),
            ["search"] = query.Search,
            ["page"] = Math.Max(1, query.Page).ToString(),
            ["per_page"] = Math.Clamp(query.PerPage, 5, 100).ToString()
        };

        // Keys and values are percent-escaped before joining with &, and a null search is sent as
        // an empty value rather than omitted.
        var path = "api/v1/suppliers?" + string.Join(
            "&",
            parameters.Select(parameter => Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty)));

        var response = await _apiClient.ResolveGetAsync<SupplierListEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to load suppliers.");
        }

        return response.Envelope;
    }

    public async Task<SupplierMutationEnvelope> CreateSupplierAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        SupplierSaveRequest request,
        CancellationToken cancellationToken = default)
    {
        // The session branch overwrites any BranchId on the caller's request, so a supplier is
        // always created in the session's branch.
        request.BranchId = session.Branch.Id;

        var response = await _apiClient.PostAsync<SupplierMutationEnvelope>(
            session.BaseUrl,
            "api/v1/suppliers",
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to create supplier.");
        }

        return response.Envelope;
    }

    public async Task<SupplierMutationEnvelope> UpdateSupplierAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int supplierId,
        SupplierSaveRequest request,
        CancellationToken cancellationToken = default)
    {
        // Update reuses the create request type; the branch is again forced to the session branch
        // before posting to the supplier's update path.
        request.BranchId = session.Branch.Id;

        var response = await _apiClient.PostAsync<SupplierMutationEnvelope>(
            session.BaseUrl,
            $"api/v1/suppliers/{supplierId}/update",
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to update supplier.");
        }

        return response.Envelope;
    }

    public async Task<SupplierMutationEnvelope> DeleteSupplierAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int supplierId,
        int? branchId = null,
        CancellationToken cancellationToken = default)
    {
        // Delete lets the caller target another branch: branchId 3 sends branch_id 3, while null
        // sends the session's branch id.
        var response = await _apiClient.PostAsync<SupplierMutationEnvelope>(
            session.BaseUrl,
            $"api/v1/suppliers/{supplierId}/delete",
            new
            {
                branch_id = branchId ?? session.Branch.Id
            },
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to delete supplier.");
        }

        return response.Envelope;
    }

    public async Task<SupplierStatementEnvelope> GetSupplierStatementAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int supplierId,
        CancellationToken cancellationToken = default)
    {
        // The statement is requested with the session's branch as a query value; the supplier id
        // is an int placed straight into the path.
        var path = $"api/v1/suppliers/{supplierId}/statement?branch_id={session.Branch.Id}";
        var response = await _apiClient.ResolveGetAsync<SupplierStatementEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to load supplier statement.");
        }

        return response.Envelope;
    }
}

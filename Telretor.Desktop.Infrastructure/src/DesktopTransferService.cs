/*
 * Handles stock transfers through the hosted API: paged listing, creation, details and the four
 * state actions approve, dispatch, receive and cancel. The four action methods share one private
 * helper that posts the request to a path ending in the action name. They differ only in that
 * name. Every call uses the shared IApiClient with the session's base URL and access token, and a
 * false Success flag becomes a DesktopApiException carrying the server's message or a fallback
 * text.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopTransferService : ITransferService
{
    private readonly IApiClient _apiClient;

    public DesktopTransferService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<TransferListEnvelope> GetTransfersAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        TransferListQuery query,
        CancellationToken cancellationToken = default)
    {
        // Besides search, a status filter is sent. Page is raised to at least 1 and per-page
        // clamped to 5–100, so page -1 with 1000 rows becomes page 1 with 100 rows.
        var parameters = new Dictionary<string, string>
        {
            ["branch_id"] = session.Branch.Id.ToString(),
            ["search"] = query.Search,
            ["status"] = query.Status,
            ["page"] = Math.Max(1, query.Page).ToString(),
            ["per_page"] = Math.Clamp(query.PerPage, 5, 100).ToString()
        };

        // Keys and values are percent-escaped and joined with &; null search or status values
        // become empty values rather than being dropped.
        var path = "api/v1/transfers?" + string.Join(
            "&",
            parameters.Select(parameter => Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty)));

        var response = await _apiClient.ResolveGetAsync<TransferListEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to load stock transfers.");
        }

        return response.Envelope;
    }

    public async Task<TransferMutationEnvelope> CreateTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        TransferCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        // The session branch overwrites any BranchId the caller set on the request before it is
        // posted.
        request.BranchId = session.Branch.Id;
        var response = await _apiClient.PostAsync<TransferMutationEnvelope>(
            session.BaseUrl,
            "api/v1/transfers",
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to create transfer request.");
        }

        return response.Envelope;
    }

    public async Task<TransferDetailsEnvelope> GetTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        CancellationToken cancellationToken = default)
    {
        // Details are requested by transfer id in the path, with the session's branch as a query
        // value.
        var path = $"api/v1/transfers/{transferId}?branch_id={session.Branch.Id}";
        var response = await _apiClient.ResolveGetAsync<TransferDetailsEnvelope>(
            session.BaseUrl,
            path,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? "Failed to load transfer details.");
        }

        return response.Envelope;
    }

    public Task<TransferMutationEnvelope> ApproveTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        TransferActionRequest request,
        CancellationToken cancellationToken = default)
    {
        // Approval differs from the other actions only in the path segment approve; branch
        // stamping, posting and error checks happen in PostTransferActionAsync.
        return PostTransferActionAsync(session, transferId, "approve", request, cancellationToken);
    }

    public Task<TransferMutationEnvelope> DispatchTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        TransferActionRequest request,
        CancellationToken cancellationToken = default)
    {
        return PostTransferActionAsync(session, transferId, "dispatch", request, cancellationToken);
    }

    public Task<TransferMutationEnvelope> ReceiveTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        TransferActionRequest request,
        CancellationToken cancellationToken = default)
    {
        return PostTransferActionAsync(session, transferId, "receive", request, cancellationToken);
    }

    public Task<TransferMutationEnvelope> CancelTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        TransferActionRequest request,
        CancellationToken cancellationToken = default)
    {
        return PostTransferActionAsync(session, transferId, "cancel", request, cancellationToken);
    }

    /// <summary>
    /// The action name is both the last path segment and part of the fallback error: for transfer
    /// 12 and dispatch the path is api/v1/transfers/12/dispatch and the fallback reads Failed to
    /// dispatch transfer.
    /// </summary>
    private async Task<TransferMutationEnvelope> PostTransferActionAsync(
        DesktopSession session,
        int transferId,
        string action,
        TransferActionRequest request,
        CancellationToken cancellationToken)
    {
        // For every action, the caller's request is stamped with the session branch, replacing any
        // value it held, before being posted.
        request.BranchId = session.Branch.Id;
        var response = await _apiClient.PostAsync<TransferMutationEnvelope>(
            session.BaseUrl,
            $"api/v1/transfers/{transferId}/{action}",
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Envelope.Success)
        {
            throw new DesktopApiException(response.Envelope.Message ?? $"Failed to {action} transfer.");
        }

        return response.Envelope;
    }
}

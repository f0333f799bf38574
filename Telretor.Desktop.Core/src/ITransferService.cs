/*
 * Declares the asynchronous operations for transfers: listing, creating, fetching one, and four
 * id-based actions. Every method takes a DesktopSession and a PublicConfigEnvelope ahead of its
 * own input. Creation and the four actions all return a TransferMutationEnvelope, while the two
 * reads return their own envelope types.
 */
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Services;

public interface ITransferService
{
    /// <summary>
    /// Filters travel as one TransferListQuery object; the cancellation token has a default, so
    /// callers may leave it out.
    /// </summary>
    Task<TransferListEnvelope> GetTransfersAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        TransferListQuery query,
        CancellationToken cancellationToken = default);

    Task<TransferMutationEnvelope> CreateTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        TransferCreateRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Looks up a single transfer by its integer id and, unlike the action methods, takes no
    /// request body.
    /// </summary>
    Task<TransferDetailsEnvelope> GetTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Approve, dispatch, receive and cancel share one shape: a transfer id plus a
    /// TransferActionRequest.
    /// </summary>
    Task<TransferMutationEnvelope> ApproveTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        TransferActionRequest request,
        CancellationToken cancellationToken = default);

    Task<TransferMutationEnvelope> DispatchTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        TransferActionRequest request,
        CancellationToken cancellationToken = default);

    Task<TransferMutationEnvelope> ReceiveTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        TransferActionRequest request,
        CancellationToken cancellationToken = default);

    Task<TransferMutationEnvelope> CancelTransferAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int transferId,
        TransferActionRequest request,
        CancellationToken cancellationToken = default);
}

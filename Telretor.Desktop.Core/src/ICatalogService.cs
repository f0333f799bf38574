using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.Core.Services;

/// <summary>
/// Catalog (categories, units, products) and stock operations of the branch. Every call throws
/// DesktopApiException when the server reports failure, so callers only see successful envelopes.
/// </summary>
public interface ICatalogService
{
    /// <summary>
    /// Full catalog context, or with since a delta merged onto the cached snapshot. The since
    /// parameter comes after cancellationToken, so callers pass it by name.
    /// </summary>
    Task<CatalogContextEnvelope> GetContextAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        CancellationToken cancellationToken = default,
        string? since = null);

    Task<CatalogMutationEnvelope> CreateCategoryAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        CatalogCategoryCreateRequest request,
        CancellationToken cancellationToken = default);

    Task<CatalogMutationEnvelope> UpdateCategoryAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int categoryId,
        CatalogCategoryCreateRequest request,
        CancellationToken cancellationToken = default);

    Task<CatalogMutationEnvelope> DeleteCategoryAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int categoryId,
        CancellationToken cancellationToken = default);

    Task<CatalogMutationEnvelope> CreateUnitAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        CatalogUnitCreateRequest request,
        CancellationToken cancellationToken = default);

    Task<CatalogMutationEnvelope> UpdateUnitAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int unitId,
        CatalogUnitCreateRequest request,
        CancellationToken cancellationToken = default);

    Task<CatalogMutationEnvelope> DeleteUnitAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int unitId,
        CancellationToken cancellationToken = default);

    Task<CatalogMutationEnvelope> CreateProductAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        CatalogProductCreateRequest request,
        CancellationToken cancellationToken = default);

    Task<CatalogProductDetailEnvelope> GetProductAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        CancellationToken cancellationToken = default);

    Task<CatalogMutationEnvelope> UpdateProductAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        CatalogProductCreateRequest request,
        CancellationToken cancellationToken = default);

    Task<CatalogMutationEnvelope> DeleteProductAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Stock movements of one product in the session branch.
    /// </summary>
    Task<InventoryHistoryEnvelope> GetInventoryHistoryAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A null request.BranchId is filled with the session branch.
    /// </summary>
    Task<InventoryAdjustmentEnvelope> AdjustInventoryAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        InventoryAdjustmentRequest request,
        CancellationToken cancellationToken = default);
}

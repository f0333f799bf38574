/*
 * Wraps the catalog and inventory endpoints of the server for one desktop session. Each public
 * method picks a path, using the configured endpoint or a built-in fallback, and puts the record
 * id in place of "{id}" where the path needs one. It sends the request with the session's base URL
 * and access token through the API client, and turns an envelope without Success into a
 * DesktopApiException that carries the server's message. Category, unit and product changes all go
 * through PostMutationAsync. GetContextAsync can also load only the changes since a marker and lay
 * them over the locally stored snapshot for the session's branch, matching records by id.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Services;
using System.Linq;

namespace Telretor.Desktop.Infrastructure.Services;

/// <summary>
/// The local database is only read here, in GetContextAsync; this class never writes a catalog
/// snapshot.
/// </summary>
public sealed class DesktopCatalogService(
    IApiClient apiClient,
    ILocalDatabaseService localDatabaseService) : ICatalogService
{
    /// <summary>
    /// Does a full load when since is null or whitespace. Otherwise it does a delta load whose
    /// result is merged into the cached snapshot, so the caller always receives a complete context.
    /// </summary>
    public async Task<CatalogContextEnvelope> GetContextAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        CancellationToken cancellationToken = default,
        string? since = null)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogContext,
            "api/v1/catalog/context");
        // The snapshot is only read when a since marker is present, so a full load does no local
        // lookup.
        var cachedContext = string.IsNullOrWhiteSpace(since)
            ? null
            : await localDatabaseService.GetCatalogContextSnapshotAsync(
                session,
                session.Branch.Id,
                cancellationToken);
        // A delta needs a snapshot to merge into. If there is no snapshot, the plain endpoint is
        // requested and the full response is used as it is. For example, since " abc " gives
        // "api/v1/catalog/context?since=abc".
        var requestEndpoint = cachedContext is not null && !string.IsNullOrWhiteSpace(since)
            ? AppendQuery(endpoint, "since", since.Trim())
            : endpoint;
        var (envelope, _) = await apiClient.ResolveGetAsync<CatalogContextEnvelope>(
            session.BaseUrl,
            requestEndpoint,
            session.AccessToken,
            cancellationToken);
        // This check comes before the merge, so a failed response is never combined with cached
        // data.
        if (!envelope.Success)
        {
            throw new DesktopApiException(envelope.Message ?? "Failed to load the catalog context.");
        }
        // This repeats the condition used to build the request, so a merge happens only when the
        // request actually carried since.
        if (cachedContext is not null && !string.IsNullOrWhiteSpace(since))
        {
            envelope = MergeCatalogContext(cachedContext, envelope);
        }
        return envelope;
    }

    public async Task<CatalogMutationEnvelope> CreateCategoryAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        CatalogCategoryCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogCreateCategory,
            "api/v1/catalog/category");
        return await PostMutationAsync(session, endpoint, request, cancellationToken);
    }

    public async Task<CatalogMutationEnvelope> UpdateCategoryAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int categoryId,
        CatalogCategoryCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        // The placeholder is replaced by ordinal match. A configured path without "{id}" is sent
        // unchanged, with no id in it. For example, id 12 gives
        // "api/v1/catalog/category/12/update".
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogUpdateCategory,
            "api/v1/catalog/category/{id}/update").Replace(
                "{id}",
                categoryId.ToString(),
                StringComparison.Ordinal);
        return await PostMutationAsync(session, endpoint, request, cancellationToken);
    }

    public async Task<CatalogMutationEnvelope> DeleteCategoryAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int categoryId,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogDeleteCategory,
            "api/v1/catalog/category/{id}/delete").Replace(
                "{id}",
                categoryId.ToString(),
                StringComparison.Ordinal);
        // Delete calls post an empty anonymous object as the body; the id travels only in the
        // path.
        return await PostMutationAsync(session, endpoint, new { }, cancellationToken);
    }

    public async Task<CatalogMutationEnvelope> CreateUnitAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        CatalogUnitCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogCreateUnit,
            "api/v1/catalog/unit");
        return await PostMutationAsync(session, endpoint, request, cancellationToken);
    }

    public async Task<CatalogMutationEnvelope> UpdateUnitAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int unitId,
        CatalogUnitCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogUpdateUnit,
            "api/v1/catalog/unit/{id}/update").Replace(
                "{id}",
                unitId.ToString(),
                StringComparison.Ordinal);
        return await PostMutationAsync(session, endpoint, request, cancellationToken);
    }

    public async Task<CatalogMutationEnvelope> DeleteUnitAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int unitId,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogDeleteUnit,
            "api/v1/catalog/unit/{id}/delete").Replace(
                "{id}",
                unitId.ToString(),
                StringComparison.Ordinal);
        return await PostMutationAsync(session, endpoint, new { }, cancellationToken);
    }

    public async Task<CatalogMutationEnvelope> CreateProductAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        CatalogProductCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogCreateProduct,
            "api/v1/catalog/product");
        return await PostMutationAsync(session, endpoint, request, cancellationToken);
    }

    public async Task<CatalogProductDetailEnvelope> GetProductAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogProductDetail,
            "api/v1/catalog/product/{id}").Replace(
                "{id}",
                productId.ToString(),
                StringComparison.Ordinal);
        var (envelope, _) = await apiClient.ResolveGetAsync<CatalogProductDetailEnvelope>(
            session.BaseUrl,
            endpoint,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success)
        {
            throw new DesktopApiException(envelope.Message ?? "Failed to load the product.");
        }
        return envelope;
    }

    public async Task<CatalogMutationEnvelope> UpdateProductAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        CatalogProductCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogUpdateProduct,
            "api/v1/catalog/product/{id}/update").Replace(
                "{id}",
                productId.ToString(),
                StringComparison.Ordinal);
        return await PostMutationAsync(session, endpoint, request, cancellationToken);
    }

    public async Task<CatalogMutationEnvelope> DeleteProductAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(
            configuration.Endpoints.CatalogDeleteProduct,
            "api/v1/catalog/product/{id}/delete").Replace(
                "{id}",
                productId.ToString(),
                StringComparison.Ordinal);
        return await PostMutationAsync(session, endpoint, new { }, cancellationToken);
    }

    public async Task<InventoryHistoryEnvelope> GetInventoryHistoryAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        CancellationToken cancellationToken = default)
    {
        // Inventory paths are fixed and ignore the configuration. The history is scoped by the
        // session's branch, for example product 5 in branch 3 gives
        // "api/v1/inventory/5/history?branch_id=3".
        var endpoint = $"api/v1/inventory/{productId}/history?branch_id={session.Branch.Id}";
        var (envelope, _) = await apiClient.ResolveGetAsync<InventoryHistoryEnvelope>(
            session.BaseUrl,
            endpoint,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success)
        {
            throw new DesktopApiException(envelope.Message ?? "Failed to load the stock history.");
        }
        return envelope;
    }

    public async Task<InventoryAdjustmentEnvelope> AdjustInventoryAsync(
        Core.Models.DesktopSession session,
        PublicConfigEnvelope configuration,
        int productId,
        InventoryAdjustmentRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = $"api/v1/inventory/{productId}/adjust";
        // A branch set by the caller is kept; the session's branch fills in only when BranchId is
        // null. This changes the caller's request object.
        request.BranchId ??= session.Branch.Id;
        var (envelope, _) = await apiClient.PostAsync<InventoryAdjustmentEnvelope>(
            session.BaseUrl,
            endpoint,
            request,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success)
        {
            throw new DesktopApiException(envelope.Message ?? "Failed to adjust stock.");
        }
        return envelope;
    }

    /// <summary>
    /// Shared by every category, unit and product change. It throws DesktopApiException when
    /// Success is false, so callers only ever see successful envelopes.
    /// </summary>
    private async Task<CatalogMutationEnvelope> PostMutationAsync(
        Core.Models.DesktopSession session,
        string endpoint,
        object request,
        CancellationToken cancellationToken)
    {
        var (envelope, _) = await apiClient.PostAsync<CatalogMutationEnvelope>(
            session.BaseUrl,
            endpoint,
            request,
            session.AccessToken,
            cancellationToken);
        if (!envelope.Success)
        {
            throw new DesktopApiException(
                envelope.Message ?? "The catalog change could not be saved.");
        }
        return envelope;
    }

    /// <summary>
    /// Null, empty or whitespace configured values fall back. A configured value is returned
    /// untrimmed.
    /// </summary>
    private static string ResolveEndpoint(string? configuredEndpoint, string fallback)
    {
        if (!string.IsNullOrWhiteSpace(configuredEndpoint))
        {
            return configuredEndpoint;
        }
        return fallback;
    }

    private static string AppendQuery(string relativePath, string key, string value) {
        // Keeps any existing query string. For example, "ctx?a=1" with since "x y" gives
        // "ctx?a=1&since=x%20y".
        var separator = relativePath.Contains('?', StringComparison.Ordinal) ? "&" : "?";
        return $"{relativePath}{separator}{Uri.EscapeDataString(key)}={Uri.EscapeDataString(value)}";
    }

    /// <summary>
    /// Changes and returns the update envelope itself. The id-keyed lists take server entries over
    /// cached ones, and cached entries missing from the delta are kept. Item types and serial
    /// tracking modes are taken whole from the server, or from the cache when the server sent none.
    /// </summary>
    private static CatalogContextEnvelope MergeCatalogContext(
        CatalogContextEnvelope cached,
        CatalogContextEnvelope update) {
        update.Categories = MergeById(cached.Categories, update.Categories, category => category.Id);
        update.CategoryRecords = MergeById(
            cached.CategoryRecords,
            update.CategoryRecords,
            category => category.Id);
        update.Units = MergeById(cached.Units, update.Units, unit => unit.Id);
        update.UnitRecords = MergeById(cached.UnitRecords, update.UnitRecords, unit => unit.Id);
        // An empty list in a delta is read as "unchanged", not as "cleared".
        update.ItemTypes = update.ItemTypes.Count > 0 ? update.ItemTypes : cached.ItemTypes;
        update.SerialTrackingModes = update.SerialTrackingModes.Count > 0
            ? update.SerialTrackingModes
            : cached.SerialTrackingModes;
        return update;
    }

    /// <summary>
    /// Only ids above zero are deduplicated. Items with id zero or below are all kept and added
    /// after the keyed ones. For example, cached [1:A, 2:B, 0:C] and incoming [2:B', 3:D, 0:E] give
    /// keyed entries A, B' and D, followed by C and E. A null list counts as empty.
    /// </summary>
    private static List<T> MergeById<T>(
        IEnumerable<T>? cached,
        IEnumerable<T>? incoming,
        Func<T, int> keySelector) {
        var merged = new Dictionary<int, T>();
        var unkeyed = new List<T>();
        foreach (var item in cached ?? Array.Empty<T>()) {
            var key = keySelector(item);
            if (key > 0) {
                // Duplicate ids within the cache collapse to the last one.
                merged[key] = item;
            } else {
                unkeyed.Add(item);
            }
        }
        foreach (var item in incoming ?? Array.Empty<T>()) {
            var key = keySelector(item);
            if (key > 0) {
                // Because incoming is read second, the server's copy replaces the cached one for
                // the same id.
                merged[key] = item;
            } else {
                unkeyed.Add(item);
            }
        }
        return merged.Values.Concat(unkeyed).ToList();
    }
}

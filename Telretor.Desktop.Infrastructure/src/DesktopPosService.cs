/*
 * Connects the desktop point of sale to its backend for loading POS context, completing sales,
 * managing customers and holding or recalling transactions, and keeps a local snapshot of the POS
 * context. Each public method builds a relative endpoint and sends it with the session's base URL
 * and access token through IApiClient. The endpoint comes from the configuration or a fixed path.
 * A response whose Success is false becomes a DesktopApiException carrying the server message or a
 * default text. Context loading is the only path that uses ILocalDatabaseService: it may request
 * only changes since a point, merge them over the stored snapshot by id and save the result back.
 */
using Telretor.Desktop.Core.Exceptions;
using Telretor.Desktop.Core.Models.Api;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed class DesktopPosService : IPosService
{
    private readonly IApiClient _apiClient;
    private readonly ILocalDatabaseService _localDatabaseService;

    public DesktopPosService(IApiClient apiClient, ILocalDatabaseService localDatabaseService)
    {
        _apiClient = apiClient;
        _localDatabaseService = localDatabaseService;
    }

    /// <summary>
    /// Either fetches the full context or a delta, returns the combined envelope and stores it
    /// locally. The since value only takes effect when a cached snapshot exists for the session and
    /// branch.
    /// </summary>
    public async Task<PosContextEnvelope> GetContextAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int? branchId = null,
        CancellationToken cancellationToken = default,
        string? since = null)
    {
        var endpoint = ResolveEndpoint(configuration.Endpoints.PosContext, "api/v1/pos/context");
        // The local snapshot is read only when a since value is supplied, so a plain full load
        // never touches the database before the request.
        var cachedContext = string.IsNullOrWhiteSpace(since)
            ? null
            : await _localDatabaseService.GetPosContextSnapshotAsync(session, branchId, cancellationToken);
        // Without a snapshot the since value is dropped and a full context is requested, because a
        // delta with nothing to merge into would leave the caller with a partial context.
        var effectiveSince = cachedContext is null ? null : since?.Trim();

        var scopedEndpoint = endpoint;
        // A null, zero or negative branch id sends no branch_id parameter.
        if (branchId.HasValue && branchId.Value > 0)
        {
            scopedEndpoint = AppendQuery(scopedEndpoint, "branch_id", branchId.Value.ToString());
        }

        if (!string.IsNullOrWhiteSpace(effectiveSince))
        {
            scopedEndpoint = AppendQuery(scopedEndpoint, "since", effectiveSince);
        }

        // The second tuple element from ResolveGetAsync is discarded.
        var (envelope, _) = await _apiClient.ResolveGetAsync<PosContextEnvelope>(
            session.BaseUrl,
            scopedEndpoint,
            session.AccessToken,
            cancellationToken);

        // This check runs before any merge or save, so a failed response never overwrites the
        // stored snapshot.
        if (!envelope.Success)
        {
            throw new DesktopApiException(envelope.Message ?? "Failed to load POS context.");
        }

        if (!string.IsNullOrWhiteSpace(effectiveSince) && cachedContext is not null)
        {
            envelope = MergePosContext(cachedContext, envelope);
        }

        // Both full and merged results are saved, so the next call with since has a base to merge
        // into.
        await _localDatabaseService.SavePosContextSnapshotAsync(session, envelope, cancellationToken);
        return envelope;
    }

    /// <summary>
    /// Reads the stored snapshot only, with no network call. The result is null when nothing has
    /// been saved.
    /// </summary>
    public Task<PosContextEnvelope?> GetCachedContextAsync(
        DesktopSession session,
        int? branchId = null,
        CancellationToken cancellationToken = default)
    {
        return _localDatabaseService.GetPosContextSnapshotAsync(session, branchId, cancellationToken);
    }

    public async Task<PosSaleResultEnvelope> CompleteSaleAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PosSaleRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(configuration.Endpoints.PosSale, "api/v1/pos/sale");
        var (response, _) = await _apiClient.PostAsync<PosSaleResultEnvelope>(
            session.BaseUrl,
            endpoint,
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Success)
        {
            throw new DesktopApiException(response.Message ?? "Failed to complete the sale.");
        }

        return response;
    }

    public async Task<PosCustomerCreateResultEnvelope> CreateCustomerAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PosCustomerCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        // This path is fixed rather than taken from configuration.Endpoints.
        const string endpoint = "api/v1/pos/customer";
        var (response, _) = await _apiClient.PostAsync<PosCustomerCreateResultEnvelope>(
            session.BaseUrl,
            endpoint,
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Success)
        {
            throw new DesktopApiException(response.Message ?? "Failed to create the customer.");
        }

        return response;
    }

    public async Task<CustomerMutationEnvelope> UpdateCustomerAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int customerId,
        PosCustomerCreateRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = $"api/v1/customers/{customerId}/update";
        var (response, _) = await _apiClient.PostAsync<CustomerMutationEnvelope>(
            session.BaseUrl,
            endpoint,
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Success)
        {
            throw new DesktopApiException(response.Message ?? "Failed to update the customer.");
        }

        return response;
    }

    public async Task<CustomerMutationEnvelope> DeleteCustomerAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int customerId,
        int? branchId = null,
        CancellationToken cancellationToken = default)
    {
        var endpoint = $"api/v1/customers/{customerId}/delete";
        var (response, _) = await _apiClient.PostAsync<CustomerMutationEnvelope>(
            session.BaseUrl,
            endpoint,
            new { branch_id = branchId ?? session.Branch.Id },
            session.AccessToken,
            cancellationToken);

        if (!response.Success)
        {
            throw new DesktopApiException(response.Message ?? "Failed to delete the customer.");
        }

        return response;
    }

    public async Task<CustomerStatementEnvelope> GetCustomerStatementAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int customerId,
        int? branchId = null,
        CancellationToken cancellationToken = default)
    {
        // The branch id is put into the query directly and falls back to the session's branch. For
        // example, customer 7 with no branch argument and session branch 2 gives
        // api/v1/customers/7/statement?branch_id=2.
        var endpoint = $"api/v1/customers/{customerId}/statement?branch_id={branchId ?? session.Branch.Id}";
        var (response, _) = await _apiClient.ResolveGetAsync<CustomerStatementEnvelope>(
            session.BaseUrl,
            endpoint,
            session.AccessToken,
            cancellationToken);

        if (!response.Success)
        {
            throw new DesktopApiException(response.Message ?? "Failed to load the customer statement.");
        }

        return response;
    }

    public async Task<PosHoldResultEnvelope> HoldTransactionAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        PosHoldRequest request,
        CancellationToken cancellationToken = default)
    {
        var endpoint = ResolveEndpoint(configuration.Endpoints.PosHold, "api/v1/pos/hold");
        var (response, _) = await _apiClient.PostAsync<PosHoldResultEnvelope>(
            session.BaseUrl,
            endpoint,
            request,
            session.AccessToken,
            cancellationToken);

        if (!response.Success)
        {
            throw new DesktopApiException(response.Message ?? "Failed to hold the transaction.");
        }

        return response;
    }

    public async Task<PosRecallResultEnvelope> RecallHeldTransactionAsync(
        DesktopSession session,
        PublicConfigEnvelope configuration,
        int heldTransactionId,
        int? branchId = null,
        CancellationToken cancellationToken = default)
    {
        // The {id} placeholder is replaced case-insensitively, so a configured path such as
        // pos/recall/{ID} with id 42 becomes pos/recall/42.
        var endpoint = ResolveEndpoint(configuration.Endpoints.PosRecall, "api/v1/pos/recall/{id}")
            .Replace("{id}", heldTransactionId.ToString(), StringComparison.OrdinalIgnoreCase);

        // The branch is joined with a literal "?" instead of through AppendQuery. The recall
        // endpoint is therefore expected to carry no query of its own.
        if (branchId is > 0)
        {
            endpoint = $"{endpoint}?branch_id={branchId.Value}";
        }

        // The recall is a POST with an empty JSON object as its body.
        var (response, _) = await _apiClient.PostAsync<PosRecallResultEnvelope>(
            session.BaseUrl,
            endpoint,
            new { },
            session.AccessToken,
            cancellationToken);

        if (!response.Success)
        {
            throw new DesktopApiException(response.Message ?? "Failed to recall the held transaction.");
        }

        return response;
    }

    /// <summary>
    /// A null, empty or whitespace-only configured endpoint falls back to the built-in path.
    /// </summary>
    private static string ResolveEndpoint(string? configuredEndpoint, string fallback)
        => string.IsNullOrWhiteSpace(configuredEndpoint) ? fallback : configuredEndpoint;

    private static string AppendQuery(string relativePath, string key, string value)
    {
        // Picks "&" if a query already exists. For example, api/v1/pos/context with branch 3 and
        // then since x becomes api/v1/pos/context?branch_id=3&since=x. Both key and value are
        // percent-escaped.
        var separator = relativePath.Contains('?', StringComparison.Ordinal) ? "&" : "?";
        return $"{relativePath}{separator}{Uri.EscapeDataString(key)}={Uri.EscapeDataString(value)}";
    }

    /// <summary>
    /// Mutates and returns the update envelope itself. Single-valued sections that the delta left
    /// null are filled from the cache, and every list becomes the union of cached and incoming
    /// items.
    /// </summary>
    private static PosContextEnvelope MergePosContext(PosContextEnvelope cached, PosContextEnvelope update)
    {
        update.Branch ??= cached.Branch;
        update.Settings ??= cached.Settings;
        update.Access ??= cached.Access;

        update.Categories = MergeById(cached.Categories, update.Categories, category => category.Id);
        update.Units = MergeById(cached.Units, update.Units, unit => unit.Id);
        update.UnitRecords = MergeById(cached.UnitRecords, update.UnitRecords, unit => unit.Id);
        update.Products = MergeById(cached.Products, update.Products, product => product.Id);
        update.Customers = MergeById(cached.Customers, update.Customers, customer => customer.Id);
        update.HeldTransactions = MergeById(cached.HeldTransactions, update.HeldTransactions, held => held.Id);

        return update;
    }

    /// <summary>
    /// Items with a positive id are keyed, and an incoming item replaces a cached one with the same
    /// id. For example, cached ids 1 and 2 with incoming ids 2 and 3 yield 1, the incoming 2, and
    /// 3. Items with id 0 or below cannot be matched, so all of them from both sides are kept, even
    /// if they repeat.
    /// </summary>
    private static List<T> MergeById<T>(
        IEnumerable<T>? cached,
        IEnumerable<T>? incoming,
        Func<T, int> keySelector)
    {
        var merged = new Dictionary<int, T>();
        var unkeyed = new List<T>();

        // A null list on either side is treated as empty, so the result is never null.
        foreach (var cachedItem in cached ?? [])
        {
            var id = keySelector(cachedItem);
            if (id > 0)
            {
                merged[id] = cachedItem;
            }
            else
            {
                unkeyed.Add(cachedItem);
            }
        }

        foreach (var incomingItem in incoming ?? [])
        {
            var id = keySelector(incomingItem);
            if (id > 0)
            {
                // Incoming items come second, so the newer data wins on a shared id.
                merged[id] = incomingItem;
            }
            else
            {
                unkeyed.Add(incomingItem);
            }
        }

        // Keyed items come first and unkeyed items follow them, with cached unkeyed items ahead of
        // incoming ones.
        return merged.Values.Concat(unkeyed).ToList();
    }
}

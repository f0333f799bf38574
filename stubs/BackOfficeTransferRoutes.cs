// Stand-in for the back-office server: stock transfer routes between branches.
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

public static partial class BackOffice
{
    private static TransferRowDto TransferRow(StubState state, StubTransfer transfer) => new()
    {
        Id = transfer.Id,
        Uuid = transfer.Uuid,
        TransferNumber = transfer.TransferNumber,
        SourceBranchId = transfer.SourceBranchId,
        DestinationBranchId = transfer.DestinationBranchId,
        SourceBranchName = state.BranchName(transfer.SourceBranchId),
        DestinationBranchName = state.BranchName(transfer.DestinationBranchId),
        RequestedByName = transfer.RequestedByName,
        Status = transfer.Status,
        Notes = transfer.Notes,
        CreatedAt = Iso(transfer.CreatedAt)
    };

    private static void MapTransfers(WebApplication app, StubState state)
    {
        app.MapGet("api/v1/transfers", (HttpContext context) => Guarded(state, context, _ =>
        {
            var branchId = BranchOf(context, state);
            var search = Query(context.Request, "search");
            var status = Query(context.Request, "status");
            var rows = state.Transfers
                .Where(t => (t.SourceBranchId == branchId || t.DestinationBranchId == branchId) && (status.Length == 0 || t.Status == status))
                .OrderByDescending(t => t.CreatedAt)
                .Select(t => TransferRow(state, t))
                .Where(t => search.Length == 0 || Has(t.TransferNumber, search) || Has(t.SourceBranchName, search)
                    || Has(t.DestinationBranchName, search) || Has(t.RequestedByName, search) || Has(t.Notes, search));
            var page = PageOf(rows, context.Request);
            return Results.Ok(new TransferListEnvelope
            {
                Success = true,
                Transfers = page.Rows,
                Branches = state.Branches.Select(b => new TransferBranchDto { Id = b.Id, Name = b.Name }).ToList(),
                Products = state.Products.Select(p => new TransferProductDto { Id = p.Id, Name = p.Name, Sku = p.Sku, StockQuantity = state.GetStock(p.Id, branchId) }).ToList(),
                Pagination = new TransferPaginationDto { CurrentPage = page.Page, PerPage = page.PerPage, TotalRecords = page.Total, TotalPages = page.Pages }
            });
        }));

        app.MapPost("api/v1/transfers", (HttpContext context, TransferCreateRequest request) => Guarded(state, context, userName =>
        {
            var source = request.SourceBranchId > 0 ? request.SourceBranchId : request.BranchId;
            if (state.Branches.All(b => b.Id != source) || state.Branches.All(b => b.Id != request.DestinationBranchId) || source == request.DestinationBranchId)
            {
                return Fail("Choose two different branches.");
            }

            if (request.Items.Count == 0 || request.Items.Any(item => item.Quantity <= 0m || state.Products.All(p => p.Id != item.ProductId)))
            {
                return Fail("Add at least one product with a quantity above zero.");
            }

            var transfer = state.AddTransfer(source, request.DestinationBranchId, userName, request.Notes,
                request.Items.Select(item => new StubTransferItem { ProductId = item.ProductId, RequestedQuantity = item.Quantity }));
            return Results.Ok(new TransferMutationEnvelope { Success = true, Message = $"Transfer {transfer.TransferNumber} requested.", Transfer = TransferRow(state, transfer) });
        }));

        app.MapGet("api/v1/transfers/{transferId:int}", (HttpContext context, int transferId) => Guarded(state, context, _ =>
        {
            var transfer = state.Transfers.FirstOrDefault(t => t.Id == transferId);
            if (transfer is null)
            {
                return Fail("Transfer not found.", 404);
            }

            var row = TransferRow(state, transfer);
            return Results.Ok(new TransferDetailsEnvelope
            {
                Success = true,
                Transfer = new TransferDetailsDto
                {
                    Id = row.Id,
                    TransferNumber = row.TransferNumber,
                    SourceBranchName = row.SourceBranchName,
                    DestinationBranchName = row.DestinationBranchName,
                    RequestedByName = row.RequestedByName,
                    Status = row.Status,
                    Notes = row.Notes,
                    CreatedAt = row.CreatedAt,
                    Items = transfer.Items.Select(item =>
                    {
                        var product = state.Products.FirstOrDefault(p => p.Id == item.ProductId);
                        return new TransferItemDto
                        {
                            ProductName = product?.Name ?? $"Product {item.ProductId}",
                            Sku = product?.Sku,
                            RequestedQuantity = item.RequestedQuantity,
                            ApprovedQuantity = item.ApprovedQuantity,
                            DispatchedQuantity = item.DispatchedQuantity,
                            ReceivedQuantity = item.ReceivedQuantity
                        };
                    }).ToList(),
                    Events = transfer.Events.Select(e => new TransferEventDto
                    {
                        EventType = e.EventType,
                        EventByName = e.EventByName,
                        BranchName = state.BranchName(e.BranchId),
                        Notes = e.Notes,
                        CreatedAt = Iso(e.CreatedAt)
                    }).ToList()
                }
            });
        }));

        // approve, dispatch (stock leaves the source), receive (stock arrives at the destination) and
        // cancel (a dispatched transfer's stock goes back to the source).
        app.MapPost("api/v1/transfers/{transferId:int}/{action}", (HttpContext context, int transferId, string action, TransferActionRequest request) =>
            Guarded(state, context, userName =>
            {
                var transfer = state.Transfers.FirstOrDefault(t => t.Id == transferId);
                if (transfer is null)
                {
                    return Fail("Transfer not found.", 404);
                }

                string? error = (action, transfer.Status) switch
                {
                    ("approve", "requested") => null,
                    ("dispatch", "approved") => transfer.Items
                        .Where(item => state.GetStock(item.ProductId, transfer.SourceBranchId) < item.ApprovedQuantity)
                        .Select(item => $"Not enough stock of {state.Products.FirstOrDefault(p => p.Id == item.ProductId)?.Name} in {state.BranchName(transfer.SourceBranchId)}.")
                        .FirstOrDefault(),
                    ("receive", "dispatched") => null,
                    ("cancel", "requested" or "approved" or "dispatched") => null,
                    ("approve" or "dispatch" or "receive" or "cancel", _) => $"Cannot {action} a {transfer.Status} transfer.",
                    _ => "Unknown transfer action."
                };
                if (error is not null)
                {
                    return Fail(error);
                }

                foreach (var item in transfer.Items)
                {
                    switch (action)
                    {
                        case "approve":
                            item.ApprovedQuantity = item.RequestedQuantity;
                            break;
                        case "dispatch":
                            item.DispatchedQuantity = item.ApprovedQuantity;
                            state.AddStock(item.ProductId, transfer.SourceBranchId, -item.DispatchedQuantity, $"Transfer {transfer.TransferNumber} dispatched", "transfer_out", userName);
                            break;
                        case "receive":
                            item.ReceivedQuantity = item.DispatchedQuantity;
                            state.AddStock(item.ProductId, transfer.DestinationBranchId, item.ReceivedQuantity, $"Transfer {transfer.TransferNumber} received", "transfer_in", userName);
                            break;
                        case "cancel" when transfer.Status == "dispatched":
                            state.AddStock(item.ProductId, transfer.SourceBranchId, item.DispatchedQuantity, $"Transfer {transfer.TransferNumber} cancelled", "transfer_return", userName);
                            break;
                    }
                }

                transfer.Status = action switch { "approve" => "approved", "dispatch" => "dispatched", "receive" => "received", _ => "cancelled" };
                transfer.Events.Add(new StubTransferEvent { EventType = transfer.Status, EventByName = userName, BranchId = request.BranchId });
                return Results.Ok(new TransferMutationEnvelope { Success = true, Message = $"Transfer {transfer.TransferNumber} {transfer.Status}.", Transfer = TransferRow(state, transfer) });
            }));
    }
}

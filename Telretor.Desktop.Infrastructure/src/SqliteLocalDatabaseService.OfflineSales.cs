/*
 * Stores one offline sale and its item lines in the local SQLite database. The sale header is
 * upserted by sale_uuid and tagged with the session's normalized scope key and email. Then every
 * stored line for that sale is deleted, and the request's items are written back in list order.
 * Because the lines are rebuilt on each call, saving the same sale again replaces its lines
 * instead of appending to them.
 */
using System.Text.Json;
using Telretor.Desktop.Core.Models;
using Telretor.Desktop.Core.Services;
using Microsoft.Data.Sqlite;

namespace Telretor.Desktop.Infrastructure.Services;

public sealed partial class SqliteLocalDatabaseService : ILocalDatabaseService
{
    public async Task SaveOfflineSaleAsync(DesktopSession session, OfflineSaleRecord sale, CancellationToken cancellationToken = default)
    {
        await using var connection = CreateConnection();
        await connection.OpenAsync(cancellationToken);
        await using var transaction = connection.BeginTransaction();

        // One round-trip ("O") UTC timestamp serves as updated_at and as the fallback created_at,
        // so a brand-new sale with an unset CreatedAt gets identical created_at and updated_at
        // values.
        var now = DateTimeOffset.UtcNow.ToString("O");

        await using (var command = connection.CreateCommand())
        {
            // On conflict, queue_uuid, base_url, email, branch_id and created_at are left out of
            // the SET list, so a resave keeps the values from the first insert for those columns.
            command.CommandText = @"INSERT INTO offline_sale (
    sale_uuid, queue_uuid, base_url, email, branch_id, customer_id, customer_name,
    payment_method, payment_status, total_amount, paid_amount, change_amount, item_count,
    local_reference, request_json, status, server_sale_id, server_invoice_number, created_at, updated_at
)
VALUES (
    $sale_uuid, $queue_uuid, $base_url, $email, $branch_id, $customer_id, $customer_name,
    $payment_method, $payment_status, $total_amount, $paid_amount, $change_amount, $item_count,
    $local_reference, $request_json, $status, $server_sale_id, $server_invoice_number, $created_at, $updated_at
)
ON CONFLICT(sale_uuid) DO UPDATE SET
    customer_id = excluded.customer_id,
    customer_name = excluded.customer_name,
    payment_method = excluded.payment_method,
    payment_status = excluded.payment_status,
    total_amount = excluded.total_amount,
    paid_amount = excluded.paid_amount,
    change_amount = excluded.change_amount,
    item_count = excluded.item_count,
    local_reference = excluded.local_reference,
    request_json = excluded.request_json,
    status = excluded.status,
    server_sale_id = excluded.server_sale_id,
    server_invoice_number = excluded.server_invoice_number,
    updated_at = excluded.updated_at;";

            command.Parameters.AddWithValue("$sale_uuid", sale.SaleUuid);
            command.Parameters.AddWithValue("$queue_uuid", sale.QueueUuid);
            // The base_url column holds the key built from both the base URL and the workspace
            // slug, not the raw URL.
            command.Parameters.AddWithValue("$base_url", NormalizeScopeKey(session.BaseUrl, session.WorkspaceSlug));
            command.Parameters.AddWithValue("$email", NormalizeEmail(session.User.Email));
            command.Parameters.AddWithValue("$branch_id", sale.BranchId);
            // Nullable fields are passed as DBNull.Value when absent so they are stored as SQL
            // NULL.
            command.Parameters.AddWithValue("$customer_id", (object?)sale.CustomerId ?? DBNull.Value);
            command.Parameters.AddWithValue("$customer_name", sale.CustomerName);
            command.Parameters.AddWithValue("$payment_method", sale.PaymentMethod);
            command.Parameters.AddWithValue("$payment_status", sale.PaymentStatus);
            command.Parameters.AddWithValue("$total_amount", sale.TotalAmount);
            command.Parameters.AddWithValue("$paid_amount", sale.PaidAmount);
            command.Parameters.AddWithValue("$change_amount", sale.ChangeAmount);
            command.Parameters.AddWithValue("$item_count", sale.ItemCount);
            command.Parameters.AddWithValue("$local_reference", sale.LocalReference);
            // The full request is kept as JSON, so the sale can be rebuilt from this column
            // without reading the line rows.
            command.Parameters.AddWithValue("$request_json", JsonSerializer.Serialize(sale.Request, SerializerOptions));
            command.Parameters.AddWithValue("$status", sale.Status);
            command.Parameters.AddWithValue("$server_sale_id", (object?)sale.ServerSaleId ?? DBNull.Value);
            command.Parameters.AddWithValue("$server_invoice_number", (object?)sale.ServerInvoiceNumber ?? DBNull.Value);
            // A default DateTimeOffset counts as "not set" and is replaced by the current time.
            command.Parameters.AddWithValue("$created_at", sale.CreatedAt == default ? now : sale.CreatedAt.ToString("O"));
            command.Parameters.AddWithValue("$updated_at", now);

            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        await using (var deleteLines = connection.CreateCommand())
        {
            deleteLines.CommandText = "DELETE FROM offline_sale_line WHERE sale_uuid = $sale_uuid;";
            deleteLines.Parameters.AddWithValue("$sale_uuid", sale.SaleUuid);
            await deleteLines.ExecuteNonQueryAsync(cancellationToken);
        }

        // The header, delete and line inserts run in one shared transaction, so a failure or
        // cancellation partway rolls back the whole save.
        for (var index = 0; index < sale.Request.Items.Count; index++)
        {
            var item = sale.Request.Items[index];

            await using var lineCommand = connection.CreateCommand();
            lineCommand.CommandText = @"INSERT INTO offline_sale_line (sale_uuid, line_no, product_id, product_unit_id, quantity, payload_json)
VALUES ($sale_uuid, $line_no, $product_id, $product_unit_id, $quantity, $payload_json);";
            lineCommand.Parameters.AddWithValue("$sale_uuid", sale.SaleUuid);
            // Line numbers are 1-based: Items[0] is stored as line_no 1.
            lineCommand.Parameters.AddWithValue("$line_no", index + 1);
            lineCommand.Parameters.AddWithValue("$product_id", item.ProductId);
            lineCommand.Parameters.AddWithValue("$product_unit_id", item.ProductUnitId);
            lineCommand.Parameters.AddWithValue("$quantity", item.Quantity);
            // Each item is also stored whole as JSON, alongside the product, unit and quantity
            // columns pulled out of it.
            lineCommand.Parameters.AddWithValue("$payload_json", JsonSerializer.Serialize(item, SerializerOptions));
            await lineCommand.ExecuteNonQueryAsync(cancellationToken);
        }

        // The header and the rebuilt lines become durable together only at this commit.
        await transaction.CommitAsync(cancellationToken);
    }
}

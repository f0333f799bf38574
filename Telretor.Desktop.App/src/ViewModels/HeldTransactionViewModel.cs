/*
 * Carries a held sale: summary fields for listing it and its sale line requests, which default to
 * an empty list rather than null.
 */
using System;
using System.Collections.Generic;
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.Desktop.App.ViewModels;

public sealed class HeldTransactionViewModel
{
    public string Key { get; init; } = string.Empty;
    public int? TransactionId { get; init; }
    public string CustomerName { get; init; } = string.Empty;
    public int ItemCount { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public bool IsLocal { get; init; }
    public List<PosSaleLineRequest> CartLines { get; init; } = new();
}

// Stand-in for the back-office server: expenses and payments routes.
using Telretor.Desktop.Core.Models.Api;

namespace Telretor.BackOfficeStub;

public static partial class BackOffice
{
    private static DateTime? QueryDate(HttpRequest request, string key) =>
        DateTime.TryParse(Query(request, key), out var value) ? value.Date : null;

    private static DateTime DateOf(string value) => DateTime.TryParse(value, out var date) ? date.Date : DateTime.MinValue;

    private static void MapExpensesAndPayments(WebApplication app, StubState state)
    {
        app.MapGet("api/v1/expenses", (HttpContext context) => Guarded(state, context, _ =>
        {
            var branchId = BranchOf(context, state);
            var search = Query(context.Request, "search");
            var from = QueryDate(context.Request, "date_from");
            var to = QueryDate(context.Request, "date_to");
            var rows = state.Expenses
                .Where(e => e.BranchId == branchId
                    && (search.Length == 0 || Has(e.Reference, search) || Has(e.Category, search) || Has(e.Description, search) || Has(e.UserName, search))
                    && (from is null || DateOf(e.Date) >= from)
                    && (to is null || DateOf(e.Date) <= to))
                .OrderByDescending(e => DateOf(e.Date)).ThenByDescending(e => e.CreatedAt)
                .ToList();
            var page = PageOf(rows, context.Request);
            return Results.Ok(new ExpenseListEnvelope
            {
                Success = true,
                Expenses = page.Rows.Select(e => new ExpenseRowDto
                {
                    Id = e.Id,
                    Uuid = e.Uuid,
                    Reference = e.Reference,
                    Date = e.Date,
                    Category = e.Category,
                    Description = e.Description,
                    UserName = e.UserName,
                    Amount = e.Amount,
                    CreatedAt = Iso(e.CreatedAt)
                }).ToList(),
                Pagination = new ExpensePaginationDto { CurrentPage = page.Page, PerPage = page.PerPage, TotalRecords = page.Total, TotalPages = page.Pages },
                TotalExpenses = rows.Sum(e => e.Amount)
            });
        }));

        app.MapPost("api/v1/expenses", (HttpContext context, ExpenseSaveRequest request) => Guarded(state, context, userName =>
        {
            if (string.IsNullOrWhiteSpace(request.Category) || request.Amount <= 0m)
            {
                return Fail("A category and an amount above zero are required.");
            }

            var expense = state.AddExpense(request.BranchId, userName, request.Date, request.Category.Trim(), request.Description, request.Amount, request.Reference);
            return Results.Ok(new ExpenseMutationEnvelope { Success = true, Message = $"Expense {expense.Reference} recorded." });
        }));

        app.MapPost("api/v1/expenses/{expenseId:int}/delete", (HttpContext context, int expenseId) => Guarded(state, context, _ =>
            state.Expenses.RemoveAll(e => e.Id == expenseId) == 0
                ? Fail("Expense not found.", 404)
                : Results.Ok(new ExpenseMutationEnvelope { Success = true, Message = "Expense deleted." })));

        app.MapGet("api/v1/payments", (HttpContext context) => Guarded(state, context, _ =>
        {
            var branchId = BranchOf(context, state);
            var search = Query(context.Request, "search");
            var incoming = state.CustomerPayments.Where(p => p.BranchId == branchId).Select(p =>
            {
                var sale = state.Sales.FirstOrDefault(s => s.Id == p.SaleId);
                return (p.CreatedAt, Row: new PaymentRowDto
                {
                    Id = p.Id,
                    Reference = p.Reference,
                    SaleReference = sale?.InvoiceNumber,
                    Type = "customer_payment",
                    PartyName = state.Customers.FirstOrDefault(c => c.Id == p.CustomerId)?.Name ?? sale?.CustomerName ?? "Walk-in Customer",
                    PaymentMethod = p.Method,
                    Amount = p.Amount,
                    IsIncoming = true,
                    IsVoided = p.IsVoided,
                    CreatedAt = Iso(p.CreatedAt)
                });
            });
            var outgoing = state.SupplierPayments.Where(p => p.BranchId == branchId).Select(p => (p.CreatedAt, Row: new PaymentRowDto
            {
                Id = p.Id,
                Uuid = p.Uuid,
                Reference = p.Reference,
                PurchaseReference = state.Purchases.FirstOrDefault(x => x.Id == p.PurchaseId)?.Reference,
                Type = "supplier_payment",
                PartyName = state.Suppliers.FirstOrDefault(s => s.Id == p.SupplierId)?.Name,
                PaymentMethod = p.PaymentMethod,
                Amount = p.Amount,
                CreatedAt = Iso(p.CreatedAt)
            }));
            var rows = incoming.Concat(outgoing)
                .OrderByDescending(p => p.CreatedAt)
                .Select(p => p.Row)
                .Where(p => search.Length == 0 || Has(p.Reference, search) || Has(p.PartyName, search) || Has(p.SaleReference, search)
                    || Has(p.PurchaseReference, search) || Has(p.PaymentMethod, search));
            var page = PageOf(rows, context.Request);
            var received = state.CustomerPayments.Where(p => p.BranchId == branchId && !p.IsVoided).Sum(p => p.Amount);
            var paidOut = state.SupplierPayments.Where(p => p.BranchId == branchId).Sum(p => p.Amount);
            var expenses = state.Expenses.Where(e => e.BranchId == branchId).Sum(e => e.Amount);
            return Results.Ok(new PaymentListEnvelope
            {
                Success = true,
                Payments = page.Rows,
                Customers = state.Customers.Select(c => new PaymentPartyDto { Id = c.Id, Name = c.Name, Phone = c.Phone, Email = c.Email }).ToList(),
                Suppliers = state.Suppliers.Where(s => !s.Deleted).Select(s => new PaymentPartyDto { Id = s.Id, Name = s.Name, Phone = s.Phone, Email = s.Email }).ToList(),
                Pagination = new PaymentPaginationDto { CurrentPage = page.Page, PerPage = page.PerPage, TotalRecords = page.Total, TotalPages = page.Pages },
                Summary = new PaymentSummaryDto
                {
                    SupplierPayments = paidOut,
                    Expenses = expenses,
                    RevenueAfterSupplierPayments = received - paidOut,
                    NetProfitAfterExpenses = received - paidOut - expenses
                }
            });
        }));

        // A receipt settles the customer's unpaid sales oldest first; what is left stays on account.
        app.MapPost("api/v1/payments/receive", (HttpContext context, PaymentSaveRequest request) => Guarded(state, context, userName =>
        {
            var customer = state.Customers.FirstOrDefault(c => c.Id == request.CustomerId);
            if (customer is null || request.Amount <= 0m)
            {
                return Fail("Select a customer and enter an amount above zero.");
            }

            var left = request.Amount;
            foreach (var sale in state.Sales.Where(s => s.CustomerId == customer.Id && s.Status == "completed" && s.Balance > 0m).OrderBy(s => s.CreatedAt).ToList())
            {
                var part = Math.Min(left, sale.Balance);
                state.AddCustomerPayment(request.BranchId, customer.Id, sale, part, request.PaymentMethod, request.Reference, userName);
                left -= part;
                if (left <= 0m)
                {
                    break;
                }
            }

            if (left > 0m)
            {
                state.AddCustomerPayment(request.BranchId, customer.Id, null, left, request.PaymentMethod, request.Reference, userName);
            }

            return Results.Ok(new PaymentMutationEnvelope { Success = true, Message = $"Payment received from {customer.Name}." });
        }));

        // A supplier payment settles the supplier's open purchase orders in the branch oldest first;
        // what is left lowers the balance on account.
        app.MapPost("api/v1/payments/pay", (HttpContext context, PaymentSaveRequest request) => Guarded(state, context, _ =>
        {
            var supplier = state.Suppliers.FirstOrDefault(s => s.Id == request.SupplierId && !s.Deleted);
            if (supplier is null || request.Amount <= 0m)
            {
                return Fail("Select a supplier and enter an amount above zero.");
            }

            var left = request.Amount;
            foreach (var purchase in state.Purchases.Where(p => p.SupplierId == supplier.Id && p.BranchId == request.BranchId && p.PaidAmount < p.TotalAmount).OrderBy(p => p.CreatedAt).ToList())
            {
                var part = Math.Min(left, purchase.TotalAmount - purchase.PaidAmount);
                purchase.PaidAmount += part;
                state.AddSupplierPayment(request.BranchId, supplier, part, request.PaymentMethod, request.Reference, purchase.Id);
                left -= part;
                if (left <= 0m)
                {
                    break;
                }
            }

            if (left > 0m)
            {
                state.AddSupplierPayment(request.BranchId, supplier, left, request.PaymentMethod, request.Reference, null);
            }

            return Results.Ok(new PaymentMutationEnvelope { Success = true, Message = $"Payment to {supplier.Name} recorded." });
        }));
    }
}

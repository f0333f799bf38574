/*
 * Lists two print layouts; ThermalReceipt is zero, so it is the enum's default value.
 */
namespace Telretor.Desktop.Infrastructure.Services;

internal enum NativeSalePrintLayout
{
    ThermalReceipt = 0,
    A4Invoice = 1
}

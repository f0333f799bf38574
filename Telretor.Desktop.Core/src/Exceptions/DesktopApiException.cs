namespace Telretor.Desktop.Core.Exceptions;

/// <summary>
/// A hosted API call failed or was rejected. The message is meant for the user; StatusCode holds
/// the HTTP status when the server answered at all.
/// </summary>
public class DesktopApiException : Exception
{
    public DesktopApiException(string message)
        : base(message)
    {
    }

    public DesktopApiException(string message, int? statusCode)
        : base(message)
    {
        StatusCode = statusCode;
    }

    public DesktopApiException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public int? StatusCode { get; }
}

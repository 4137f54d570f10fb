namespace Automator.Services;

/// <summary>
/// What went wrong with a service call; each kind has its own message and tray status.
/// </summary>
public enum ApiErrorKind
{
    InvalidToken,
    NoSubscription,
    PageLimitReached,
    ServerError
}

/// <summary>
/// A service call answered with an error status.
/// </summary>
public class ApiException : Exception
{
    public ApiErrorKind Kind { get; }

    public ApiException(ApiErrorKind kind, string message) : base(message)
    {
        Kind = kind;
    }
}

namespace Launcher.Api.Contracts;

/// <summary>
/// A platform API call that failed, with a message fit to show the user.
/// </summary>
public sealed class ApiRequestException(string message, Exception? innerException = null)
    : Exception(message, innerException);

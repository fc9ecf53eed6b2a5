namespace Launcher.Api;

/// <summary>
/// Positional record, so equality compares all nine fields by value; every string here is
/// non-nullable, yet JSON deserialization can still leave them null.
/// </summary>
public sealed record AnnouncementDto(
    string Id,
    string Title,
    string Message,
    string Severity,
    string Surface,
    string GameId,
    string LinkUrl,
    string LinkLabel,
    bool Dismissible);

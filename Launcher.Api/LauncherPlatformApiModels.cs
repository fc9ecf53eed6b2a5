/*
 * Immutable record holding one announcement's text, severity, surface, optional game and link
 * fields, and dismissibility.
 */
using System.Text.Json.Serialization;

namespace Launcher.Api;

public sealed record AnnouncementDto(
    string Id,
    string Title,
    string Message,
    string Severity,
    string Surface,
    string? GameId,
    string? LinkUrl,
    string? LinkLabel,
    bool Dismissible);

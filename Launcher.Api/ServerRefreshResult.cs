using System.Text.Json.Serialization;
using Launcher.Core;
using Launcher.Core.Models;

namespace Launcher.Api;

/// <summary>
/// Same fields as ServerRefreshResult, except Server is the full ServerDto rather than a
/// ServerSummary, and it may be null.
/// </summary>
public sealed record ServerRefreshDto(
    bool Online,
    int ModCount,
    string? RulesError,
    ServerDto? Server
);

/// <summary>
/// Результат точечного обновления одного сервера для API.
/// Если сервер доступен — возвращает полный обновлённый объект.
/// Если недоступен — Online=false, Server=null (фронт не трогает state).
/// </summary>
public sealed record ServerRefreshResult(
    bool Online,
    int ModCount,
    string? RulesError,
    ServerSummary? Server
);

using System.Text.Json.Serialization;
using Launcher.Core.Models;

namespace Launcher.Api;

/// <summary>
/// Главная страница: только колонки, которые читает <c>server-browser.js</c>.
/// Без <c>id</c>, <c>name</c>, <c>map</c>, <c>state</c>, <c>region</c> — иначе десятки МБ JSON.
/// <c>expectsPassword</c> и <c>minVersion</c> из запроса сведений уже в SQLite — тоже нужны
/// фильтру «Совместимость» на главной (см. <see cref="ServerSummary"/>).
/// </summary>
public sealed record CatalogueSnapshotDto(
    int SchemaVersion,
    DateTimeOffset GeneratedAt,
    int Total,
    List<ServerSummary> Items
);

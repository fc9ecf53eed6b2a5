/*
 * JSON shape of one server page: items, next cursor and optional total.
 */
namespace Launcher.Api;

public sealed record PaginatedServersDto(List<ServerDto> Items, string? NextCursor, int? TotalEstimate);

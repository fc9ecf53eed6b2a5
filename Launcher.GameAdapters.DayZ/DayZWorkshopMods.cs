/*
 * Extracts Workshop mod IDs from a server rules payload made of a 16-bit pair count followed by
 * NUL-terminated key/value pairs. Pairs with two-byte keys are ordered by their first key byte,
 * then joined, unescaped and parsed as a binary mod list. Pairs named mod, mods or modIds supply
 * plain numeric IDs as a fallback. The binary list is used whenever it yields any mod.
 */
using Launcher.Core.Models;
using System.Text;

namespace Launcher.GameAdapters.DayZ;

/// <summary>Reads Workshop mod references from a DayZ server rules payload.</summary>
public static class DayZWorkshopMods
{
    public static IReadOnlyList<ModReference> Read(ReadOnlySpan<byte> rulesBody)
    {
        // At least two bytes are needed for the pair count.
        if (rulesBody.Length < 2) return [];
        var offset = 0;
        var pageCount = ReadUInt16(rulesBody, ref offset);
        var pages = new List<(int Index, byte[] Payload)>();
        var ids = new List<string>();
        for (var page = 0; page < pageCount && offset < rulesBody.Length; page++)
        {
            var key = ReadCString(rulesBody, ref offset); if (offset > rulesBody.Length) break;
            var value = ReadCString(rulesBody, ref offset);
            // The first key byte orders the page; the pair is treated as a page only when it is no
            // greater than the second byte.
            if (key.Length == 2 && key[0] <= key[1]) pages.Add((key[0], value));
            else if (key.Length != 0) CollectStringIds(Encoding.UTF8.GetString(key), Encoding.UTF8.GetString(value), ids);
        }
        // Pages with indices 2 and 1 are joined as 1 then 2 before unescaping, so an escape pair
        // split across pages is restored.
        var mods = pages.Count == 0 ? new List<ModReference>() : ReadBody(Unescape(pages.OrderBy(page => page.Index).SelectMany(page => page.Payload).ToArray()));
        return mods.Count > 0 ? mods : ids.Distinct(StringComparer.Ordinal).Select((id, index) => new ModReference("steam_workshop", id, id, true, index, [])).ToList();
    }

    private static void CollectStringIds(string key, string value, List<string> ids)
    {
        if (!key.Equals("modIds", StringComparison.OrdinalIgnoreCase) && !key.Equals("mods", StringComparison.OrdinalIgnoreCase) && !key.Equals("mod", StringComparison.OrdinalIgnoreCase)) return;
        foreach (var raw in value.Split([';', ',', ' '], StringSplitOptions.RemoveEmptyEntries))
        {
            // For example, "@12345" becomes "12345"; anything under four characters or with a
            // non-digit is ignored.
            var text = raw.Trim().TrimStart('@');
            if (text.Length >= 4 && text.All(char.IsDigit)) ids.Add(text);
        }
    }

    private static List<ModReference> ReadBody(byte[] body)
    {
        if (body.Length < 4) return [];
        var offset = 0;
        var format = body[offset++];
        // Only format bytes 2 and 3 are understood.
        if (format is < 2 or > 3) return [];
        offset++; ushort usedMask = ReadUInt16(body, ref offset);
        // In format 3, a flag byte follows the mask, and a non-zero flag means one more byte is
        // skipped.
        if (format == 3 && offset < body.Length && body[offset++] != 0 && offset < body.Length) offset++;
        // Each set mask bit skips 4 bytes, so mask 0x0005 skips 8.
        offset += BitCount(usedMask) * 4;
        if (offset >= body.Length) return [];
        var entryCount = body[offset++];
        var mods = new List<ModReference>(entryCount);
        for (var entry = 0; entry < entryCount && offset < body.Length; entry++)
        {
            if (offset + 5 > body.Length) break;
            offset += 4; var publishedIdLength = body[offset++];
            // Entries with length 19 are skipped along with their 4 following bytes, and any
            // length other than 1, 4 or 8 ends the parse.
            if (publishedIdLength == 19) { offset += 4; continue; } else if (publishedIdLength is not (1 or 4 or 8)) break;
            if (offset + publishedIdLength > body.Length) break;
            // Multi-byte IDs are read in platform byte order.
            var publishedId = publishedIdLength switch { 1 => body[offset].ToString(), 4 => BitConverter.ToUInt32(body, offset).ToString(), _ => BitConverter.ToUInt64(body, offset).ToString() };
            offset += publishedIdLength;
            if (offset >= body.Length) break;
            var nameLength = body[offset++]; if (offset + nameLength > body.Length) break;
            var name = nameLength == 0 ? "workshop-" + publishedId : Encoding.UTF8.GetString(body, offset, nameLength);
            offset += nameLength;
            // IDs shorter than four digits are consumed but not added; load order is the count of
            // mods added so far.
            if (publishedId.Length >= 4) mods.Add(new("steam_workshop", publishedId, name, true, mods.Count, []));
        }
        return mods;
    }

    private static byte[] Unescape(byte[] data)
    {
        var output = new List<byte>(data.Length);
        for (var i = 0; i < data.Length; i++)
        {
            // The escape pairs 01 01, 01 02 and 01 03 decode to 01, 00 and FF; a 01 followed by
            // any other byte, or at the end, is kept as is.
            if (data[i] == 1 && i + 1 < data.Length && data[i + 1] is 1 or 2 or 3)
            { output.Add(data[i + 1] is 1 ? (byte)1 : data[i + 1] is 2 ? (byte)0 : (byte)255); i++; continue; }
            output.Add(data[i]);
        }
        return output.ToArray();
    }

    private static byte[] ReadCString(ReadOnlySpan<byte> data, ref int offset)
    {
        var start = offset; while (offset < data.Length && data[offset] != 0) offset++;
        // The terminator is consumed when present; an unterminated string runs to the end of the
        // data.
        var value = data[start..offset].ToArray(); if (offset < data.Length) offset++;
        return value;
    }

    private static ushort ReadUInt16(ReadOnlySpan<byte> data, ref int offset)
    {
        // Slice throws when fewer than two bytes remain.
        var value = BitConverter.ToUInt16(data.Slice(offset, 2)); offset += 2; return value;
    }

    private static int BitCount(ushort value)
    {
        var count = 0; for (; value != 0; value >>= 1) count += value & 1; return count;
    }
}

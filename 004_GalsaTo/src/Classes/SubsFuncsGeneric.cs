using System.Data;
using System.IO.Compression;
using System.Text;

namespace GalsaTo;

/// <summary>
/// Shared helpers of the services (catalog tables, upload payloads), written from their callers.
/// </summary>
public static class SubsFuncsGeneric
{
    /// <summary>
    /// Trims the text of every string column in place and returns the same table.
    /// </summary>
    public static DataTable Trim_Datatable(DataTable dt)
    {
        foreach (DataColumn col in dt.Columns)
        {
            if (col.DataType != typeof(string)) continue;
            foreach (DataRow row in dt.Rows)
            {
                if (row[col] is string s) row[col] = s.Trim();
            }
        }
        return dt;
    }

    /// <summary>
    /// Maps the text of one column to its row; a repeated key keeps the last row.
    /// </summary>
    public static Dictionary<string, DataRow> BuildIndex(DataTable dt, int keyColumnIndex)
    {
        var index = new Dictionary<string, DataRow>(dt.Rows.Count);
        foreach (DataRow row in dt.Rows)
        {
            index[Convert.ToString(row[keyColumnIndex]) ?? string.Empty] = row;
        }
        return index;
    }

    /// <summary>
    /// Decompresses a GZip payload (the upload's Data, already decoded from Base64) to UTF-8 text.
    /// </summary>
    public static async Task<string> DecompressStringV2Async(byte[] data)
    {
        await using var input = new MemoryStream(data);
        await using var gzip = new GZipStream(input, CompressionMode.Decompress);
        using var reader = new StreamReader(gzip, Encoding.UTF8);
        return await reader.ReadToEndAsync();
    }
}

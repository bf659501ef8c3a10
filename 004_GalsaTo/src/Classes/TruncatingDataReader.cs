/*
 * Wraps a reader so that text leaves it cut to a per-column character limit, keyed by ordinal.
 * GetValue does the cutting. GetValues, GetString and both indexers read through it, so they
 * return the same cut text. Row movement, schema, null checks and the typed getters read the inner
 * reader directly.
 */
using System.Data;

namespace GalsaTo.Classes;

/// <summary>
/// Wraps a reader for SqlBulkCopy and cuts string values to the maximum length given per ordinal
/// (-1 means a (max) column, left whole). Every other member hands on to the inner reader.
/// </summary>
public sealed class TruncatingDataReader(IDataReader inner, Dictionary<int, int> maxCharsByOrdinal) : IDataReader
{
    public object GetValue(int i)
    {
        var value = inner.GetValue(i);
        // With a max of 5, "ABCDEFG" comes back as "ABCDE". A value is returned as read when its
        // ordinal has no entry, the max is negative, the text already fits, or the value is DBNull
        // or not a string.
        return value is string s && maxCharsByOrdinal.TryGetValue(i, out var max) && max >= 0 && s.Length > max
            ? s.Substring(0, max)
            : value;
    }

    public int GetValues(object[] values)
    {
        // Fills only as many slots as both the array and the row have. A shorter array gets the
        // leading columns, and the returned count says how many were written.
        var count = Math.Min(values.Length, inner.FieldCount);
        for (var i = 0; i < count; i++) values[i] = GetValue(i);
        return count;
    }

    public string GetString(int i) => (string)GetValue(i);
    public object this[int i] => GetValue(i);
    /// <summary>
    /// The name is turned into an ordinal first, so the ordinal-keyed limits apply to name lookups
    /// as well.
    /// </summary>
    public object this[string name] => GetValue(inner.GetOrdinal(name));

    public int FieldCount => inner.FieldCount;
    public int Depth => inner.Depth;
    public bool IsClosed => inner.IsClosed;
    public int RecordsAffected => inner.RecordsAffected;
    public bool Read() => inner.Read();
    public bool NextResult() => inner.NextResult();
    public void Close() => inner.Close();
    public void Dispose() => inner.Dispose();
    public DataTable? GetSchemaTable() => inner.GetSchemaTable();
    public string GetName(int i) => inner.GetName(i);
    public int GetOrdinal(string name) => inner.GetOrdinal(name);
    public string GetDataTypeName(int i) => inner.GetDataTypeName(i);
    public Type GetFieldType(int i) => inner.GetFieldType(i);
    public bool IsDBNull(int i) => inner.IsDBNull(i);
    public bool GetBoolean(int i) => inner.GetBoolean(i);
    public byte GetByte(int i) => inner.GetByte(i);
    public long GetBytes(int i, long fieldOffset, byte[]? buffer, int bufferoffset, int length) => inner.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
    public char GetChar(int i) => inner.GetChar(i);
    public long GetChars(int i, long fieldoffset, char[]? buffer, int bufferoffset, int length) => inner.GetChars(i, fieldoffset, buffer, bufferoffset, length);
    public IDataReader GetData(int i) => inner.GetData(i);
    public DateTime GetDateTime(int i) => inner.GetDateTime(i);
    public decimal GetDecimal(int i) => inner.GetDecimal(i);
    public double GetDouble(int i) => inner.GetDouble(i);
    public float GetFloat(int i) => inner.GetFloat(i);
    public Guid GetGuid(int i) => inner.GetGuid(i);
    public short GetInt16(int i) => inner.GetInt16(i);
    public int GetInt32(int i) => inner.GetInt32(i);
    public long GetInt64(int i) => inner.GetInt64(i);
}

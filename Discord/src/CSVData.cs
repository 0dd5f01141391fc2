/*
 * Holds a table of string cells addressed by row number and header name, with typed and untyped
 * lookups. Both lookups map a column name to its position through a header index that is built on
 * the first call. The index is not serialized, so a deserialized table rebuilds it on first use.
 * Headers changed after that first lookup are not seen.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CSVData
{
    /// <summary>
    /// Column names in order; a header's position in this list is the position of its cell in every
    /// row.
    /// </summary>
    public List<string> headers;

    public List<List<string>> values;

    [NonSerialized]
    private Dictionary<string, int> _indexs;

    [NonSerialized]
    private bool _intialized;

    public int? GetDataInt(int row, string column)
    {
        // Returns null when the column is unknown, when the row is too short, or when the cell is
        // not an integer. For example, "12" gives 12 and "abc" gives null.
        int? result = null;
        string data = GetData(row, column);
        int parsed = 0;
        if (int.TryParse(data, out parsed))
        {
            result = new int?(parsed);
        }
        return result;
    }

    /// <summary>
    /// Enums are parsed by member name. Other types go through Convert.ChangeType with the
    /// invariant culture, so "1.5" becomes 1.5 whatever the machine's locale.
    /// </summary>
    private T ConvertE<T>(string value)
    {
        if (typeof(T).IsEnum)
        {

            return (T)Enum.Parse(typeof(T), value);

        }
        else
        {
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public T GetData<T>(int row, string column)
    {
        if (!this._intialized)
        {
            this._intialized = true;
            this._indexs = new Dictionary<string, int>();
            int i = 0;
            while (i < this.headers.Count)
            {
                string key = this.headers[i];
                // Dictionary.Add throws on a repeated key, so every header name must be unique.
                this._indexs.Add(key, i);
                i++;
            }
        }
        if (this._indexs.ContainsKey(column))
        {
            int index = this._indexs[column];
            // A row may be shorter than the header list; a missing trailing cell returns the
            // default instead of throwing. The row index itself is not checked, so an out-of-range
            // row throws.
            if (index < this.values[row].Count)
            {
                return this.ConvertE<T>(this.values[row][index]);
            }
        }
        return default(T);
    }

    public string GetData(int row, string column)
    {
        if (!this._intialized)
        {
            this._intialized = true;
            this._indexs = new Dictionary<string, int>();
            int i = 0;
            while (i < this.headers.Count)
            {
                string key = this.headers[i];
                this._indexs.Add(key, i);
                i++;
            }
        }
        if (this._indexs.ContainsKey(column))
        {
            int index = this._indexs[column];
            if (index < this.values[row].Count)
            {
                return this.values[row][index];
            }
        }
        return null;
    }
}

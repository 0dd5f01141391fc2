/*
 * Holds a tab-separated table as a header list plus rows of string cells, and looks cells up by
 * row number and header name. Every lookup goes through GetIndex, which builds a
 * header-to-position map on its first call and keeps it for later calls. Save writes a
 * count-prefixed binary layout that Load reads back in the same order.
 */
using welsalor.common.Scripting.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace welsalor.common.CSVProcessor
{
    [Serializable]
    public class CSVData : IBinarySaveLoad
    {
        public List<string> headers;
        /// <summary>
        /// A row may hold fewer cells than there are headers; the lookups treat a missing cell as
        /// no value.
        /// </summary>
        public List<List<string>> values;
        /// <summary>
        /// Header-to-position map, left out of serialization and rebuilt on the first lookup while
        /// _intialized is false.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, int> _indexs;
        [NonSerialized]
        private bool _intialized;
        /// <summary>
        /// Returns null when the column is unknown, the row is short, or the cell does not parse as
        /// an int; "42" gives 42 and "4.2" gives null.
        /// </summary>
        public int? GetDataInt(int row, string column)
        {

            int? data = null;
            var a = GetData(row, column);
            int p;
            if (int.TryParse(a, out p))
            {
                data = p;
            }
            return data;
        }
        /// <summary>
        /// Enums are parsed by member name; other types go through Convert.ChangeType with the
        /// invariant culture, so "1.5" becomes 1.5f whatever the machine's locale.
        /// </summary>
        private T ConvertE<T>(string value)
        {
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), value);
            }

            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// An unknown column or short row yields default(T), such as 0 for int; a row index outside
        /// values throws from the list indexer.
        /// </summary>
        public T GetData<T>(int row, string column)
        {
            int index = GetIndex(column);
            if (index != -1)
            {
                if (index < values[row].Count)
                {
                    return ConvertE<T>(values[row][index]);
                }
            }
            return default(T);
        }
        /// <summary>
        /// The first call fills the map from headers, and a duplicate header name makes
        /// Dictionary.Add throw. A name not in the map returns -1.
        /// </summary>
        public int GetIndex(string column)
        {
            if (!_intialized)
            {
                _intialized = true;
                _indexs = new Dictionary<string, int>();
                for (int i = 0; i < headers.Count; i++)
                {
                    var h = headers[i];
                    _indexs.Add(h, i);
                }
            }
            if (_indexs.ContainsKey(column))
            {
                var index = _indexs[column];
                return index;
            }
            return -1;
        }
        public string GetData(int row, string column)
        {
            int index = GetIndex(column);
            if (index != -1)
            {
                if (index < values[row].Count)
                {
                    return values[row][index];
                }
            }
            return null;
        }
        /// <summary>
        /// Layout is the header count and each header, then the row count and, for each row, its
        /// cell count and cells. A null list is written as count 0, so it loads back as an empty
        /// list.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            if (headers==null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(headers.Count);
                foreach (var p in this.headers)
                {
                    writer.Write(p.NullCheck());
                }
            }
            if (values == null)
            {
                writer.Write(0);
                return;
            }
            writer.Write(values.Count);
            foreach (var row in values)
            {
                writer.Write(row.Count);
                foreach (var column in row)
                {
                    writer.Write(column.NullCheck());
                }
            }

        }

        /// <summary>
        /// Both lists are replaced before reading. If a read fails, the message goes to the console
        /// and the lists keep what was read up to that point.
        /// </summary>
        public void Load(BinaryReader reader)
        {
           try
            {
                this.headers = new List<string>();
                this.values = new List<List<string>>();
                var hcount = reader.ReadInt32();
                for (int i = 0; i < hcount; i++)
                {
                    headers.Add(reader.ReadString());
                }

                var rowCount = reader.ReadInt32();
                for (int i = 0; i < rowCount; i++)
                {
                    var ColumnCount = reader.ReadInt32();
                    var row = new List<string>();
                    this.values.Add(row);
                    for (int c = 0; c < ColumnCount; c++)
                    {
                        row.Add(reader.ReadString());
                    }
                }
            }
            catch (Exception ex){
                Console.WriteLine(ex.Message);
            }
        }
    }
}

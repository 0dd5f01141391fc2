/*
 * Loads tables into CSVData from a tab-separated text file or from binary-serialized files, and
 * builds a rumble array from a serialized table. The text import drops blank lines and '#' lines
 * and takes the first remaining line as the headers. It strips one pair of surrounding quotes from
 * each cell and removes a "description" column from the headers and from every row. The binary
 * loader also merges a sibling ".str" table into the main table: it matches rows on a key column
 * and appends the extra columns to the matching rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class CSVUtility
{
    public static CSVData Import(string filename)
    {
        CSVData csvdata = new CSVData();
        csvdata.headers = new List<string>();
        csvdata.values = new List<List<string>>();
        // These remember where the header line had "description", so each data row drops its cell
        // at the same position.
        bool hasDescription = false;
        int descriptionIndex = 0;
        List<string> lines = new List<string>();
        using (StreamReader streamReader = new StreamReader(filename))
        {
            while (!streamReader.EndOfStream)
            {
                // Trim removes surrounding whitespace, including tabs, before the checks, so
                // indented '#' lines also count as comments.
                string line = streamReader.ReadLine().Trim();
                if (line.Length != 0 && line[0] != '#')
                {
                    lines.Add(line);
                }
            }
        }
        char[] separators = new char[]
        {
            '\t'
        };
        bool headerRead = false;
        using (List<string>.Enumerator enumerator = lines.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                string current = enumerator.Current;
                if (!headerRead)
                {
                    csvdata.headers.AddRange(current.Split(separators));
                    headerRead = true;
                    for (int i = 0; i < csvdata.headers.Count; i++)
                    {
                        // The match is case-sensitive, and only the first "description" column is
                        // removed because the loop breaks after it.
                        if (csvdata.headers[i] == "description")
                        {
                            hasDescription = true;
                            descriptionIndex = i;
                            csvdata.headers.RemoveAt(i);
                            break;
                        }
                    }
                }
                else if (current.Length != 0 && current[0] != '#')
                {
                    string[] fields = current.Split(separators);
                    for (int j = 0; j < fields.Length; j++)
                    {
                        // Quotes are stripped only when a cell both starts and ends with '"'. For
                        // example, "Hello" in quotes becomes Hello, while a cell with only an
                        // opening quote is kept as it is.
                        if (fields.Length > 0 && fields[j].Length > 0 && fields[j][0] == '"' && fields[j][fields[j].Length - 1] == '"')
                        {
                            fields[j] = fields[j].Substring(1, fields[j].Length - 2);
                        }
                    }
                    List<string> row = new List<string>(fields);
                    if (hasDescription)
                    {
                        // The cell is removed by position, so a row with no more than
                        // descriptionIndex cells throws ArgumentOutOfRangeException.
                        row.RemoveAt(descriptionIndex);
                    }
                    csvdata.values.Add(row);
                }
            }
        }
        return csvdata;
    }

    public static CSVData LoadCSVBinary(string filename)
    {
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        CSVData csvdata = null;
        using (StreamReader streamReader = new StreamReader(filename))
        {
            csvdata = (CSVData)binaryFormatter.Deserialize(streamReader.BaseStream);
        }
        // A file that is itself a ".str" table is loaded plainly, with nothing merged into it.
        if (Path.GetExtension(filename) != ".str")
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
            string directory = Path.GetDirectoryName(filename);
            // For example, "Data/items.bin" looks for "Data/items.str".
            string stringsPath = directory + "/" + fileNameWithoutExtension + ".str";
            if (File.Exists(stringsPath))
            {
                CSVData stringData = null;
                using (StreamReader streamReader2 = new StreamReader(stringsPath))
                {
                    stringData = (CSVData)binaryFormatter.Deserialize(streamReader2.BaseStream);
                }
                if (stringData != null)
                {
                    // The first column of the string table is the key, and the main table must
                    // have a header with the same name. If it does not, IndexOf returns -1 and the
                    // row lookup below throws.
                    string keyHeader = stringData.headers[0];
                    int keyIndex = csvdata.headers.IndexOf(keyHeader);
                    // The loop starts at 1 so the key column is not added a second time.
                    for (int i = 1; i < stringData.headers.Count; i++)
                    {
                        csvdata.headers.Add(stringData.headers[i]);
                    }
                    for (int j = 0; j < stringData.values.Count; j++)
                    {
                        // Each string row is appended only to the first main row with an equal
                        // key. Main rows with no match stay shorter than the headers, and GetData
                        // reads their missing cells as null or default.
                        for (int k = 0; k < csvdata.values.Count; k++)
                        {
                            if (csvdata.values[k][keyIndex] == stringData.values[j][0])
                            {
                                for (int l = 1; l < stringData.values[j].Count; l++)
                                {
                                    csvdata.values[k].Add(stringData.values[j][l]);
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        return csvdata;
    }

    public static RumbleDataArray LoadRumbleBinary(string filename)
    {
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        RumbleDataArray result;
        using (StreamReader streamReader = new StreamReader(filename))
        {
            CSVData csvdata = (CSVData)binaryFormatter.Deserialize(streamReader.BaseStream);
            result = default(RumbleDataArray);
            // Columns are read by position: name, left motor, right motor, time. Header names are
            // ignored.
            int count = csvdata.values.Count;
            result.array = new RumbleData[count];
            for (int i = 0; i < count; i++)
            {
                RumbleData rumbleData = new RumbleData();
                rumbleData.name = csvdata.values[i][0];
                string.Intern(rumbleData.name);
                rumbleData.leftMotor = float.Parse(csvdata.values[i][1], CultureInfo.InvariantCulture);
                rumbleData.rightMotor = float.Parse(csvdata.values[i][2], CultureInfo.InvariantCulture);
                // The motor values are parsed with the invariant culture; time is parsed with the
                // current culture.
                rumbleData.time = int.Parse(csvdata.values[i][3]);
                result.array[i] = rumbleData;
            }
        }
        return result;
    }
}

/*
 * Builds a CSVData from a content stream. The stream holds an Int32 header count and that many
 * header strings, then an Int32 row count. Each row is an Int32 cell count followed by its
 * strings.
 */
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

public class CSVReader : ContentTypeReader<CSVData>
{
    protected override CSVData Read(ContentReader input, CSVData existingInstance)
    {
        CSVData csvdata = new CSVData();
        int count = input.ReadInt32();
        csvdata.headers = new List<string>(count);
        for (int i = 0; i < count; i++)
        {
            csvdata.headers.Add(input.ReadString());
        }
        int rowCount = input.ReadInt32();
        csvdata.values = new List<List<string>>(rowCount);
        for (int j = 0; j < rowCount; j++)
        {
            // Each row carries its own count, so rows can differ in length from the header list
            // and from each other.
            count = input.ReadInt32();
            List<string> row = new List<string>(count);
            for (int k = 0; k < count; k++)
            {
                row.Add(input.ReadString());
            }
            csvdata.values.Add(row);
        }
        return csvdata;
    }
}

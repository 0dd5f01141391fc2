/*
 * Builds CSVData tables from tab-separated text files and from binary or content-pipeline data,
 * and turns a four-column table into an array of rumble entries. Import parses text, while
 * LoadCSVBinary and LoadRumbleBinary get a serialized table from Utility.LoadBinary. The two
 * ContentTypeReader classes read the same data from compiled content, and CSVReader expects the
 * layout that CSVData.Save writes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace welsalor.common.CSVProcessor
{
    public static class CSVUtility 
    {
        /// <summary>
        /// Each line is trimmed, and blank lines and lines starting with '#' are dropped before
        /// parsing. The first remaining line supplies the headers and every later line becomes a
        /// row. Cells are split on tab characters only.
        /// </summary>
        public static CSVData Import(string filename)
        {
            CSVData data = new CSVData();
            data.headers = new List<string>();
            data.values = new List<List<string>>();
            

            List<string> lines = new List<string>();
            using (var fileStream = new StreamReader(File.Open(filename, FileMode.Open, FileAccess.Read)))
            {
                while (!fileStream.EndOfStream)
                {
                    var line = fileStream.ReadLine().Trim();
                    if(line.Length!=0 && line[0] != '#')
                    lines.Add(line);
                }
            }

            char[] split = new char[] { '\t' };
            bool flag = false;
            foreach (string line in lines)
            {
                if (!flag)
                {
                    string[] fields = line.Split(split);
                    data.headers.AddRange(fields);
                    flag = true;
                }
                else
                {
                    if (line.Length!=0 && line[0] != '#')
                    { 
                    string[] fields = line.Split(split);
                    // A cell wrapped in double quotes has them removed, so "\"a b\"" becomes "a
                    // b". The split has already happened, so quotes do not join tab-separated
                    // parts.
                    for(int k = 0; k < fields.Length;k++)
                    {
                        if(fields.Length>0 && fields[k].Length >0 && fields[k][0]=='"' && fields[k][fields[k].Length-1]=='"')
                        {
                            fields[k]= fields[k].Substring(1, fields[k].Length - 2);
                        }
                    }


                    List<string> results = new List<string>(fields);
                    data.values.Add(results);
                    }
                }
            }

            return data;
        }
        public static CSVData LoadCSVBinary(string filename)
        {
            var data = Utility.LoadBinary<CSVData>(filename);
            return data;
        }
        /// <summary>
        /// Cells are read by position, not by header: 0 is the name, 1 the left motor, 2 the right
        /// motor and 3 the time. Motor values parse with the invariant culture, so "0.75" gives
        /// 0.75f. A row with fewer than four cells throws.
        /// </summary>
        public static RumbleDataArray LoadRumbleBinary(string filename)
        {
            var data = Utility.LoadBinary<CSVData>(filename); 
            RumbleDataArray rumbleData = new RumbleDataArray();
            int l = data.values.Count;
            rumbleData.array = new RumbleData[l];
            for (int i = 0; i < l; i++)
            {
                var d = new RumbleData();
                d.name = data.values[i][0];
                string.Intern(d.name);
                d.leftMotor = float.Parse(data.values[i][1], System.Globalization.CultureInfo.InvariantCulture);
                d.rightMotor = float.Parse(data.values[i][2], System.Globalization.CultureInfo.InvariantCulture);
                d.time = int.Parse(data.values[i][3]);
                rumbleData.array[i] = d;
            }

            return rumbleData;
        }
    }

    public class CSVReader : ContentTypeReader<CSVData>
    {
        /// <summary>
        /// existingInstance is not reused; a new table is always built. Each list is created with
        /// the capacity given by its count prefix.
        /// </summary>
        protected override CSVData Read(ContentReader input, CSVData existingInstance)
        {
            var data = new CSVData();

            var count = input.ReadInt32();
            data.headers = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                data.headers.Add(input.ReadString());
            }

            var rowCount = input.ReadInt32();
            data.values = new List<List<string>>(rowCount);
            for (int i = 0; i < rowCount; i++)
            {
                count = input.ReadInt32();

                var row = new List<string>(count);
                for (int c = 0; c < count; c++)
                {
                    row.Add(input.ReadString());
                }
                data.values.Add(row);
            }
            return data;
        }
    }
    /// <summary>
    /// One rumble entry: a name, two motor strengths and a time value.
    /// </summary>
    public class RumbleData
    {
        public string name;

        public float leftMotor;

        public float rightMotor;

        public int time;
    }
    public class RumbleDataReader : ContentTypeReader<RumbleDataArray>
    {
        /// <summary>
        /// Reads an entry count, then for each entry a name string, the left and right motor
        /// floats, and an int time.
        /// </summary>
        protected override RumbleDataArray Read(ContentReader input, RumbleDataArray existingInstance)
        {
            RumbleDataArray rumbleData = new RumbleDataArray();
            int l = input.ReadInt32();
            rumbleData.array = new RumbleData[l];
            for (int i = 0; i < l; i++)
            {
                var d = new RumbleData();
                d.name = input.ReadString();
                string.Intern(d.name);
                d.leftMotor = input.ReadSingle();
                d.rightMotor = input.ReadSingle();
                d.time = input.ReadInt32();
                rumbleData.array[i] = d;
            }

            return rumbleData;
        }
    }
}

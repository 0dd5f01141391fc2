/*
 * Reads a rumble array from a content stream. It reads an Int32 entry count, then for each entry a
 * name string, left and right motor singles and an Int32 time. These are the same fields that
 * LoadRumbleBinary fills from table columns.
 */
using Microsoft.Xna.Framework.Content;

public class RumbleDataReader : ContentTypeReader<RumbleDataArray>
{
    protected override RumbleDataArray Read(ContentReader input, RumbleDataArray existingInstance)
    {
        RumbleDataArray result = default(RumbleDataArray);
        int count = input.ReadInt32();
        result.array = new RumbleData[count];
        for (int i = 0; i < count; i++)
        {
            RumbleData rumbleData = new RumbleData();
            rumbleData.name = input.ReadString();
            string.Intern(rumbleData.name);
            rumbleData.leftMotor = input.ReadSingle();
            rumbleData.rightMotor = input.ReadSingle();
            rumbleData.time = input.ReadInt32();
            result.array[i] = rumbleData;
        }
        return result;
    }
}

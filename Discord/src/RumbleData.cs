/// <summary>
/// Holds one named rumble entry: two motor values and an integer time.
/// </summary>
public class RumbleData
{
    public string name;
    public float leftMotor;
    public float rightMotor;
    public int time;
}

#region Definition
namespace Discord.Scripting.Attributes
{
    /// <summary>
    /// Types of parameter validation
    /// </summary>
    public enum ParameterType { None, Room, ObjectId, TriggerId, Music, WorldVariables, Sound, Items, StringKey, Enemies, TweenCurve, AnimationKey, VerticalDoorType, AtlasKey, Conversations};
}
#endregion

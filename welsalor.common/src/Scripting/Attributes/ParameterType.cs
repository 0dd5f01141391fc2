/*
 * Enumerates the kinds of value a script parameter can carry, from None at zero through Always.
 * Values are implicit and sequential, so inserting or reordering a member shifts the number of
 * every member after it.
 */
namespace welsalor.common.Scripting.Attributes
{
	public enum ParameterType
    {
		None,
		Room,
		ObjectId,
		TriggerId,
		Music,
		WorldVariables,
		Sound,
		Items,
		StringKey,
		Enemies,
        TweenCurve,
        AnimationKey,
		VerticalDoorType,
        AtlasKey,
        Conversations,
        Shaders,
        String,
        Int,
        Float,
        Bool,
        Id,
        Item,
        Prop,
        EnemyType,
        Animation,
        Animation2D,
        AnimatedSpriteList,
        SoundEffect,
        SoundName,
        SoundKey,
        Cutscene,
        DialogTag,
        VariableKey,
        RuntimeValue,
        EncryptedXnaType,
        Always,
	}
}

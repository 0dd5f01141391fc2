/*
 * Declares attributes for a scripting layer. They mark classes as script entities, static or not,
 * and as commands, and mark methods as script methods with a description and up to three parameter
 * types. They also mark triggers and toggle buttons, and set how properties are labelled, grouped
 * and edited. The attributes only hold data. Reflection reads them, for example
 * ReflectionHelper.IsScriptEntityStatic reading ScriptEntity.Static and GetPropertiesWithAttribute
 * collecting marked properties.
 */
using System;

#region Class Attributes

namespace welsalor.common.Scripting.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptEntity : Attribute
    {
        /// <summary>
        /// ReflectionHelper.IsScriptEntityStatic returns this value, and it throws for classes
        /// without the attribute.
        /// </summary>
        public bool Static;

        public ScriptEntity(bool isStatic)
        {
            Static = isStatic;
        }
    }
}

#endregion

#region Method Attributes

namespace welsalor.common.Scripting.Attributes
{
    //ScriptMethod
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptMethod : Attribute
    {
        public string Description;
        /// <summary>
        /// Parameter slots that the chosen constructor does not set keep ParameterType's default
        /// value. For example, ScriptMethod("x", p1) leaves Param2 and Param3 at that default.
        /// </summary>
        public ParameterType Param1;
        public ParameterType Param2;
        public ParameterType Param3;

        public ScriptMethod()
        {
            // Without a description, Description is an empty string rather than null.
            Description = "";
        }

        public ScriptMethod(string description)
        {
            Description = description;
        }

        public ScriptMethod(string description, ParameterType p1)
        {
            Description = description;
            Param1 = p1;
        }

        public ScriptMethod(string description, ParameterType p1, ParameterType p2)
        {
            Description = description;
            Param1 = p1;
            Param2 = p2;
        }

        public ScriptMethod(string description, ParameterType p1, ParameterType p2, ParameterType p3)
        {
            Description = description;
            Param1 = p1;
            Param2 = p2;
            Param3 = p3;
        }
    }


    //ScriptCommand
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptCommand : Attribute
    {
        public string Description;

        public ScriptCommand(string description)
        {
            Description = description;
        }
    }


    /// <summary>
    /// It has no AttributeUsage, so the default rules apply: any target, one use per member,
    /// inherited. BaseScriptObject places it on an event.
    /// </summary>
    public class ScriptTrigger : Attribute
    {
        public string Description;

        public ScriptTrigger()
        {
            Description = "";
        }

        public ScriptTrigger(string description)
        {
            Description = description;
        }
    }
}

#endregion

#region Property Attributes

namespace welsalor.common.Scripting.Attributes
{
    /// <summary>
    /// Carries no data; only whether a property has it matters, which
    /// ReflectionHelper.MemberHasAttribute or GetPropertiesWithAttribute can test.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EditorOnly : Attribute
    {
        public EditorOnly()
        {
        }
    }


    [AttributeUsage(AttributeTargets.Property)]
    public class EditLabel : Attribute
    {
        public string Label { get; set; }

        public EditLabel(string label)
        {
            Label = label;
        }
    }


    [AttributeUsage(AttributeTargets.Property)]
    public class EditGroup : Attribute
    {
        public string Group { get; set; }

        public EditGroup(string group)
        {
            Group = group;
        }
    }


    /// <summary>
    /// Each constructor sets only its own properties, and the rest stay null, false or
    /// ParameterType's default. Any of the three can also be set by name where the attribute is
    /// applied. A DefaultValue given there must be a constant, typeof or array expression, as
    /// attribute arguments require.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AllowEdit : Attribute
    {
        public object DefaultValue { get; set; }
        public ParameterType VaribleType { get; set; }
        public bool InitializeOnChange { get; set; }


        public AllowEdit()
        {
        }

        public AllowEdit(ParameterType varibleType)
        {
            VaribleType = varibleType;
        }

        public AllowEdit(ParameterType varibleType, bool intializeOnChange)
        {
            VaribleType = varibleType;
            InitializeOnChange = intializeOnChange;
        }

        public AllowEdit(object defaultValue)
        {
            DefaultValue = defaultValue;
        }
    }
}

#endregion

#region Method Attributes

namespace welsalor.common.Scripting.Attributes
{
	/// <summary>
	/// Applies to methods and stores a display name together with a path string naming a bool. The
	/// path is kept exactly as given, with no check here.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ToggleButtonEdit : Attribute
	{
		public string BoolPath { get; set; }
		public string DisplayName { get; set; }

        public ToggleButtonEdit(string displayName, string boolPath)
        {
            DisplayName = displayName;
            BoolPath = boolPath;
		}
	}
}

#endregion

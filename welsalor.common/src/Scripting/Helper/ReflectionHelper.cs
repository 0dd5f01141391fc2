/*
 * Static reflection queries for the scripting code. They find subclasses in an assembly, look up a
 * public method by name, and test or collect members, properties or methods carrying a given
 * attribute. They also resolve type names with a fallback assembly, check descent from an open
 * generic type, and read the ScriptEntity flag. Nothing is cached, so each call reflects again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using welsalor.common.Scripting.Attributes;

namespace welsalor.common.Scripting.Helper
{
    public class ReflectionHelper
    {
        /// <summary>
        /// Resolved once, when the class is first initialised.
        /// </summary>
        public static Assembly Current = Assembly.GetAssembly(typeof (ReflectionHelper));

        public static IEnumerable<Type> GetEnumerableOfType(Type classType, Assembly assembly)
        {
            var types = new List<Type>();
            // GetTypes can throw ReflectionTypeLoadException when some types fail to load.
            // IsSubclassOf leaves out classType itself and any interfaces.
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(classType))
                {
                    types.Add(type);
                }
            }
            return types;
        }

        public static MethodInfo GetMethodInfoByName(Type t, string name)
        {
            var methods = t.GetMethods();
            // Only public methods are searched, and the first name match in GetMethods order is
            // returned. Which overload wins is therefore not fixed, and null means no match.
            foreach (var method in methods)
            {
                if (method.Name == name)
                    return method;
            }
            return null;
        }

        public static bool MemberHasAttribute<TT>(EventInfo member)
        {
            return member.GetCustomAttributes(typeof (TT), false).Any();
        }

        public static bool MemberHasAttribute<TT>(MemberInfo member)
        {
            return member.GetCustomAttributes(typeof (TT), false).Any();
        }

        public static bool MemberHasAttribute<TT>(PropertyInfo member)
        {
            return member.GetCustomAttributes(typeof (TT), false).Any();
        }

        public static Type ParseType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;

            var type = Type.GetType(typeName);
            if (type == null)
            {
                // If the plain name does not resolve, it is retried with a fixed assembly name
                // appended after a comma, so "A.B" becomes "A.B, " plus that name. null is
                // returned if both attempts fail.
                type = Type.GetType(string.Format("{0}, Chasm", typeName));
            }
            return type;
        }

        /// <summary>
        /// Example: generic is typeof(List&lt;&gt;) and toCheck is a class C deriving from
        /// List&lt;int&gt;. C is not generic and does not match. Its base List&lt;int&gt; reduces
        /// to List&lt;&gt; and matches, so the result is true. Only base classes are walked, not
        /// interfaces.
        /// </summary>
        public static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            while (toCheck != null && toCheck != typeof (object))
            {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }

        public static bool IsScriptEntityStatic(Type t)
        {
            // Throws instead of returning false for an unmarked type, so callers must pass only
            // ScriptEntity classes.
            var attb = (ScriptEntity) Attribute.GetCustomAttribute(t, typeof (ScriptEntity));
            if (attb == null)
            {
                throw new Exception("Type is not a ScriptEntity");
            }
            return attb.Static;
        }


        public static List<PropertyInfo> GetPropertiesWithAttribute(Type attribute, Type item)
        {
            var properties = new List<PropertyInfo>();

            // Default binding, so only public instance and static properties are scanned. Inherit
            // is false, so attributes are checked only where each property is declared.
            var pis = item.GetProperties();

            foreach (var propertyInfo in pis)
            {
                var hasAttb = propertyInfo.GetCustomAttributes(attribute, false).Any();
                if (hasAttb)
                {
                    properties.Add(propertyInfo);
                }
            }

            return properties;
        }


        public static List<MethodInfo> GetMethodsWithAttribute(Type attribute, Type item)
        {
            var properties = new List<MethodInfo>();

            // Same scan as GetPropertiesWithAttribute but over public methods, including public
            // ones inherited from base classes.
            var pis = item.GetMethods();

            foreach (var propertyInfo in pis)
            {
                var hasAttb = propertyInfo.GetCustomAttributes(attribute, false).Any();
                if (hasAttb)
                {
                    properties.Add(propertyInfo);
                }
            }

            return properties;
        }
    }
}

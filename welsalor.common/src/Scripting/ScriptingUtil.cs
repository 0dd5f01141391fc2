using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;

namespace welsalor.common.Scripting
{
    /// <summary>
    /// Helpers the script engine uses to bind saved script data to methods: delegate types for a
    /// method, the text forms of vectors, points and rectangles, and comparison operators.
    /// </summary>
    public static class ScriptingUtil
    {
        /// <summary>
        /// Delegate types registered by IntializeDelegateLookUp, keyed by their signature.
        /// </summary>
        private static readonly Dictionary<string, Type> _delegateLookUp = new Dictionary<string, Type>();

        private static readonly Regex _number = new Regex(@"-?\d+(\.\d+)?", RegexOptions.Compiled);

        /// <summary>
        /// Registers every delegate type nested in the given type, so methods with that signature
        /// are bound with it instead of a generic Action or Func.
        /// </summary>
        public static void IntializeDelegateLookUp(Type delegateHolder)
        {
            foreach (var nested in delegateHolder.GetNestedTypes())
            {
                if (!typeof(Delegate).IsAssignableFrom(nested))
                    continue;

                var invoke = nested.GetMethod("Invoke");
                _delegateLookUp[GetSignature(invoke)] = nested;
            }
        }

        /// <summary>
        /// The delegate type for the method: a registered one with the same signature, else the
        /// matching Action or Func type.
        /// </summary>
        public static Type GetDelgateType(MethodInfo method)
        {
            Type registered;
            if (_delegateLookUp.TryGetValue(GetSignature(method), out registered))
            {
                return registered;
            }

            var types = method.GetParameters().Select(p => p.ParameterType).ToList();
            types.Add(method.ReturnType);
            return Expression.GetDelegateType(types.ToArray());
        }

        private static string GetSignature(MethodInfo method)
        {
            var parameters = method.GetParameters().Select(p => p.ParameterType.FullName);
            return method.ReturnType.FullName + "(" + string.Join(",", parameters) + ")";
        }

        /// <summary>
        /// Accepts "1,2", "1 2" or the XNA text form "{X:1 Y:2}".
        /// </summary>
        public static Vector2 StringToVector2(string text)
        {
            var n = ParseNumbers(text, 2);
            return new Vector2(n[0], n[1]);
        }

        public static Point StringToPoint(string text)
        {
            var n = ParseNumbers(text, 2);
            return new Point((int)n[0], (int)n[1]);
        }

        /// <summary>
        /// Accepts "x,y,width,height" or the XNA text form "{X:0 Y:0 Width:8 Height:8}".
        /// </summary>
        public static Rectangle StringToRectangle(string text)
        {
            var n = ParseNumbers(text, 4);
            return new Rectangle((int)n[0], (int)n[1], (int)n[2], (int)n[3]);
        }

        private static float[] ParseNumbers(string text, int count)
        {
            var matches = _number.Matches(text ?? string.Empty);
            if (matches.Count != count)
            {
                throw new FormatException(string.Format("Expected {0} numbers in \"{1}\"", count, text));
            }
            var values = new float[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = float.Parse(matches[i].Value, CultureInfo.InvariantCulture);
            }
            return values;
        }

        /// <summary>
        /// Reads a condition's operator, written as a symbol ("==", "!=", ">", "&lt;", ">=",
        /// "&lt;=") or as an OperatorType name.
        /// </summary>
        public static OperatorType GetOperatorType(string op)
        {
            switch (op)
            {
                case "=":
                case "==":
                    return OperatorType.Equals;
                case "!=":
                    return OperatorType.NotEquals;
                case ">":
                    return OperatorType.GreaterThan;
                case "<":
                    return OperatorType.LessThan;
                case ">=":
                    return OperatorType.EqualToGreaterThan;
                case "<=":
                    return OperatorType.EqualToLessThan;
                default:
                    return (OperatorType)Enum.Parse(typeof(OperatorType), op);
            }
        }
    }
}

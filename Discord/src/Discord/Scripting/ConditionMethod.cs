/*
 * Wraps a condition method as an IValidator. The method is held as a bound delegate with preset
 * arguments. Validate calls the delegate with the stored arguments and compares the result against
 * the stored expected value with Comparer.Default. It then turns the sign of that comparison into
 * a pass or fail for the chosen operator. ScriptEngine.Load builds these only for methods
 * returning bool. The handlers it subscribes call Validate each time the trigger event fires.
 */
using System;
using System.Collections;

namespace Discord.Scripting
{
    /// <summary>
    ///   Stores information about a method condition.
    /// </summary>
    public class ConditionMethod : IValidator
    {
        private readonly Delegate _getMethod;
        /// <summary>
        /// Arguments passed positionally to the delegate; the same array is handed over on every
        /// Validate call.
        /// </summary>
        private readonly object[] _parmas;
        private readonly object _returnValue;
        private OperatorType _operatorType;

        public ConditionMethod(object[] parmas, Delegate getMethod, OperatorType opType, object rValue)
        {
            _parmas = parmas;
            _getMethod = getMethod;
            _returnValue = rValue;
            _operatorType = opType;
        }

        public bool Validate()
        {
            if (_getMethod != null)
            {
                Object actualValue = _getMethod.DynamicInvoke(_parmas);
                // Compare gives a negative, zero or positive result. For example, actual true
                // against expected false gives a positive result, so GreaterThan and
                // EqualToGreaterThan pass while Equals fails.
                int result = Comparer.Default.Compare(actualValue, _returnValue);
                switch (_operatorType)
                {
                    case OperatorType.Equals:

                        if (result == 0)
                        {
                            return true;
                        }
                        break;
                    case OperatorType.NotEquals:

                        if (result != 0)
                        {
                            return true;
                        }
                        break;

                    case OperatorType.GreaterThan:
                        if (result > 0)
                        {
                            return true;
                        }
                        break;

                    case OperatorType.LessThan:
                        if (result < 0)
                        {
                            return true;
                        }
                        break;

                    case OperatorType.EqualToGreaterThan:
                        if (result >= 0)
                        {
                            return true;
                        }
                        break;
                    case OperatorType.EqualToLessThan:
                        if (result <= 0)
                        {
                            return true;
                        }
                        break;
                    // An operator outside the six handled ones throws rather than counting as a
                    // failed condition.
                    default:
                        throw new Exception("Unknown method return type");
                }
            }
            else
            {
                // A null delegate is treated as an error, not as a false condition.
                throw new Exception("Missing method?");
            }
            return false;
        }
    }
}

using System;

namespace Discord.Scripting
{
    /// <summary>
    ///   Stores information on pointer values for comparassion
    /// </summary>
    /// <typeparam name = "T"></typeparam>
    public class ConditionPointer<T> : IValidator
    {
        public T ComparisonValue;
        public Delegate GetMethod;
        public OperatorType OperatorType;

        /// <summary>
        ///   Checks a condition to see if its true
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            if (GetMethod != null)
            {
                // This only validates when GetMethod has been set.
                var actualValue = (T) GetMethod.DynamicInvoke();
                switch (OperatorType)
                {
                    case OperatorType.Equals:

                        // Only equality operators are handled; any other operator yields false.
                        if (actualValue.Equals(ComparisonValue))
                        {
                            return true;
                        }
                        break;
                    case OperatorType.NotEquals:

                        if (!actualValue.Equals(ComparisonValue))
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }
    }
}

/*
 * Pairs a prop type with an array of parameter values.
 */
using System;

namespace Chasm
{
    public class PropDefinition
    {
        public object[] Parameters;
        public Type PropType;
    }
}

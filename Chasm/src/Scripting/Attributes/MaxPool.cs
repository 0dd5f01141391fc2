/*
 * Class-only attribute that stores a maximum pool size, passed to its constructor, in MaxSize for
 * reading through reflection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using welsalor.common;
using welsalor.common.CSVProcessor;
using Chasm.Gameplay;




namespace Chasm.Scripting.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MaxPool : Attribute
    {
        public int MaxSize;

        public MaxPool(int size)
        {
            MaxSize = size;
        }
    }
}

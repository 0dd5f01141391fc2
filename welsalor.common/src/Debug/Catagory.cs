/*
 * Declares two attributes: one that stores a category string, and a marker with no members.
 */
using System;

namespace welsalor.common.Debug
{
    public class CategoryAttribute : Attribute
    {
        public string Catagory;

        public CategoryAttribute(string catagory)
        {
            this.Catagory = catagory;
        }
    }

    public class IgnoreEnemy: Attribute
    {

    }
}

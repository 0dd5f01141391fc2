/*
 * Attribute that tags a target with a category name string.
 */
using System;

namespace Discord.Debug
{
    public class Category : Attribute
    {
        public string Catagory;

        public Category(string catagory)
        {
            this.Catagory = catagory;
        }
    }
}

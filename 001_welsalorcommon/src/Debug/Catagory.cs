using System;

namespace welsalor.common.Debug
{
    /// <summary>
    /// Attribute carrying a debug category name.
    /// </summary>
    public class Category : Attribute
    {
        public string Catagory;

        public Category(string catagory)
        {
            this.Catagory = catagory;
        }
    }

    public class IgnoreEnemy: Attribute
    {

    }
}

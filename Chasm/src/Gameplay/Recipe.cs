/*
 * Crafting data: a recipe item named "rec_" plus the crafted item ID, listing how many of each
 * ingredient type it needs.
 */
namespace Chasm.Gameplay
{
    using System.Collections.Generic;

    public struct RecipeRequirements

    {
        public IngredientType IngredientType;
        public int Count;

        public RecipeRequirements(IngredientType type, int count)
        {
            IngredientType = type;
            Count = count;
        }
    }

    public class Recipe : Item
    {
        public string CraftingItemId;
        public List<RecipeRequirements> Requirments;

        public Recipe(string type, List<RecipeRequirements> req)
        {
            Requirments = req;
            CraftingItemId = type;
            ID = string.Format("rec_{0}", type);

            Type = ItemType.Recipe;
        }

        /// <summary>
        /// The constructor stores the list reference it is given, so the clone starts out sharing
        /// this recipe's requirement list.
        /// </summary>
        internal override Item Clone()
        {
            var rec = new Recipe(CraftingItemId, Requirments);

            return Clone(rec);
        }


    }
}

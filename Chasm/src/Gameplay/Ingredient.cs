/*
 * Inventory item for crafting ingredients. The ID is "ing_" plus the type's string form, the item
 * type is fixed to Ingredient, and a clone is rebuilt from the same ingredient type.
 */
namespace Chasm.Gameplay
{
    public class Ingredient : Item
    {
        public IngredientType IngredientType;

        public Ingredient(IngredientType type)
        {
            ID = string.Format("ing_{0}", type);
            this.IngredientType = type;

            Type = ItemType.Ingredient;
        }


        internal override Item Clone()
        {
            var ing = new Ingredient(IngredientType);

            return Clone(ing);
        }
    }
}

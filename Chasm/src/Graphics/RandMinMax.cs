using System.Linq;

namespace Chasm.Graphics
{
    public struct RandMinMax
    {
        public float Min;
        public float Max;

        public float Value
        {
            get
            {
                // Equal bounds return Min without a random draw, as happens when the
                // three-argument constructor gets random 0.
                if (this.Min == this.Max)
                    return this.Min;

                return welsalor.common.Utility.RandomBetween(this.Min, this.Max);
            }
        }

        public RandMinMax(float value, float random, float percentMax)
        {
            // Min is value reduced by random parts out of percentMax; for example value 10, random
            // 20, percentMax 100 gives Min 8 and Max 10.
            Min = random == 0 ? value : value * ((percentMax - random) / percentMax);
            Max = value;
        }

        public RandMinMax(float min, float max)
        {
            this.Min = min;
            this.Max = max;
        }
    }
}

// Two floats that add up component-wise (HelperFunctions.SUM).
using System;

namespace Calsavia.Collections
{
    [Serializable]
    public class FloatyPair : Pair<float, float>
    {
        public FloatyPair(float first, float second) : base(first, second) { }

        /// <summary>
        /// Builds a new pair and leaves both operands as they were, e.g. (1, 2) + (3, 4) gives (4,
        /// 6).
        /// </summary>
        public static FloatyPair operator +(FloatyPair a, FloatyPair b)
        {
            return new FloatyPair(a.first + b.first, a.second + b.second);
        }
    }
}

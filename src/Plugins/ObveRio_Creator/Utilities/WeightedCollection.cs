/*
 * Keeps weighted elements together with the running total of their weights. GetRandom draws a
 * value in [0, total] and walks the list, subtracting each positive weight until the draw falls
 * inside one.
 */
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace ObveRio.Creator
{
    public class WeightedCollection<T>
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private readonly List<Weighted<T>> elements = new List<Weighted<T>>();
        private float totalWeight;

        //**************************************************
        // METHODS
        //**************************************************

        public void AddElement(float weight, T element)
        {
            elements.Add(new Weighted<T> { Weight = weight, Element = element });
            totalWeight += weight;
        }

        /// <summary>
        /// Picks an element with a probability proportional to its weight (default when empty or all weights are zero).
        /// </summary>
        public T GetRandom()
        {
            if (totalWeight <= 0)
            {
                return default(T);
            }

            // With weights 1 and 3, the total is 4. A draw of 2.5 passes the first element,
            // leaving 1.5, and lands in the second.
            var pick = Random.value * totalWeight;
            var lastPickable = default(T);

            foreach (var weighted in elements)
            {
                if (weighted.Weight <= 0)
                {
                    continue;
                }

                if (pick < weighted.Weight)
                {
                    return weighted.Element;
                }

                pick -= weighted.Weight;
                lastPickable = weighted.Element;
            }

            // This line is reached only when the draw equals the total, for example when
            // Random.value is 1. The last element with a positive weight is then returned.
            return lastPickable;
        }
    }
}

// Stand-in for Gamelogic.Extensions.Optional<T> (Gamelogic Extensions asset): a serialized value with a "use it" flag.
using System;
using UnityEngine;

namespace Gamelogic.Extensions
{
    [Serializable]
    public class Optional<T>
    {
        [SerializeField] private bool useValue;
        [SerializeField] private T value;

        public bool UseValue
        {
            get { return useValue; }
            set { useValue = value; }
        }

        public T Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}

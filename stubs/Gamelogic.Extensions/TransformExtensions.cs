// Stand-in for Gamelogic.Extensions.TransformExtensions (Gamelogic Extensions asset): child listing and removal.
using System.Collections.Generic;
using UnityEngine;

namespace Gamelogic.Extensions
{
    public static class TransformExtensions
    {
        public static void DestroyChildren(this Transform transform)
        {
            foreach (Transform child in transform.GetChildren())
            {
                Object.Destroy(child.gameObject);
            }
        }

        public static List<Transform> GetChildren(this Transform transform)
        {
            var children = new List<Transform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                children.Add(transform.GetChild(i));
            }
            return children;
        }
    }
}

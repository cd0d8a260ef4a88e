/*
 * A sloped roof the player can cling to, described by an ordered list of vertex transforms. Once
 * Initialize hooks the trigger, each entry raises OnPlayerEnter with this roof and logs it.
 * GetNextObjective and GetRoofHeight both pick the vertex nearest the player by 3D distance and
 * look up its list index. Neighbours are taken from the list order, so vertices are expected left
 * to right. Both need at least one vertex, since Aggregate throws on an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestStickyRoof : SGMonoBehaviour
    {
        public event Action<TestStickyRoof> OnPlayerEnter;

        [SerializeField] private OnTrigger2DAction trigger;
        [SerializeField] private List<Transform> vertices;

        public void Initialize()
        {
            trigger.OnTriggerEnter += () => 
            {
                // Raised without a null check, so a listener must be attached before the player
                // can enter.
                OnPlayerEnter.Invoke(this); 
                L.Method("Trigger Enter");
            };
        }

        public Vector3 GetNextObjective(Vector3 playerPosition, float horizontalDirection)
        {
            var closestPoint = vertices.Aggregate((vertex1, vertex2) =>
            {
                // The comparison is strict, so on equal distances the later vertex in the list
                // wins.
                return (Vector3.Distance(vertex1.position, playerPosition) < Vector3.Distance(vertex2.position, playerPosition)) ? vertex1 : vertex2;
            });

            var closeVertex = vertices.FindIndex(vertex =>
            {
                return vertex == closestPoint;
            });

            // check if closest point is the next objective
            if (((horizontalDirection > 0 && playerPosition.x < closestPoint.position.x) || 
                 (horizontalDirection < 0 && playerPosition.x > closestPoint.position.x)) ||
                 ((horizontalDirection > 0 && closeVertex == vertices.Count - 1) || 
                 (horizontalDirection < 0 && closeVertex == 0)))
            {
                return closestPoint.position;
            }
            else if (horizontalDirection > 0 && playerPosition.x >= closestPoint.position.x)
            {
                // The player is at or past the nearest vertex moving right, so the next vertex in
                // the list becomes the goal.
                return vertices[closeVertex + 1].position;
            }
            else if (horizontalDirection < 0 && playerPosition.x <= closestPoint.position.x)
            {
                return vertices[closeVertex - 1].position;
            }

            // default
            return closestPoint.position;
        }

        public float GetRoofHeight(Vector3 playerPosition)
        {
            // get the closest vertex
            var closestPoint = vertices.Aggregate((vertex1, vertex2) =>
            {
                return (Vector3.Distance(vertex1.position, playerPosition) < Vector3.Distance(vertex2.position, playerPosition)) ? vertex1 : vertex2;
            });

            var closeVertex = vertices.FindIndex(vertex =>
            {
                return vertex == closestPoint;
            });

            var secondVertex = closestPoint;

            // Exactly above a vertex, the height is that vertex's y.
            if (closestPoint.position.x == playerPosition.x) return closestPoint.position.y;
            else if (closestPoint.position.x > playerPosition.x)
            {
                // Beyond either end of the list, the roof is treated as flat at the end vertex's
                // height.
                if (closeVertex == 0) return closestPoint.position.y;
                else secondVertex = vertices[closeVertex - 1];
            }
            else if (closestPoint.position.x < playerPosition.x)
            {
                if (closeVertex == vertices.Count - 1) return closestPoint.position.y;
                else secondVertex = vertices[closeVertex + 1];
            }

            // if the next vertex is at the exact same x position, return the closest vertex
            if (closestPoint.position.x == secondVertex.position.x) return closestPoint.position.y;

            // otherwise get the vertical distance
            var verticalDistance = secondVertex.position.y - closestPoint.position.y;

            // return the calculation of the roof height, slope * ((difference_in_position / difference_in_closestPoint.x_to_secondVertex.x)
            return closestPoint.position.y + (verticalDistance * Mathf.Abs(closestPoint.position.x - playerPosition.x) / Mathf.Abs(closestPoint.position.x - secondVertex.position.x));
        }
    }
}

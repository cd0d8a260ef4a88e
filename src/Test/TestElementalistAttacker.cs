/*
 * Spawns a chain of attacks that walk along the ground. Each attack is placed on the surface found
 * by a downward raycast, and its completion calls NextAttack, which spawns the next one from the
 * attacker's shifted position. The chain ends and destroys the attacker when the count runs out or
 * no flat surface is found below.
 */
using System.Collections.Generic;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestElementalistAttacker : MonoBehaviour
    {
        [SerializeField]
        private TestElementalistAttack attackPrefab;

        [SerializeField]
        private PixelPerfectTransform pixelTransform;

        [SerializeField]
        private LayerMask detectCollisionLayerMask;

        [SerializeField]
        private LayerMask detectForParentLayerMask;

        [SerializeField]
        private int numberOfTilesDown;

        private int numberOfAttacks;
        private string attackName;
        private Vector2 attackDirection;
        private float raycastDistance;
        private int damage;
        private List<TestElementalistAttack> createdAttacks;

        public void Initialize(int numberOfAttacks, string attackName, Vector2 direction, int damage)
        {
            this.numberOfAttacks = numberOfAttacks;
            this.attackName = attackName;
            this.damage = damage;
            attackDirection = direction;

            createdAttacks = new List<TestElementalistAttack>();
            // The ray reaches half a unit past numberOfTilesDown, so 2 gives 2.5.
            raycastDistance = numberOfTilesDown + 0.5f;

            NextAttack();
        }

        private void NextAttack()
        {
            if (numberOfAttacks == 0)
            {
                Destroy(gameObject);
                return;
            }

            RaycastHit2D raycastHit2D = Physics2D.Raycast(transform.position, Vector2.down, raycastDistance,
                                                          detectCollisionLayerMask.value);
            SGRaycastHit2D raycastHit = new SGRaycastHit2D(raycastHit2D);

            Debug.DrawLine(transform.position, transform.position + Vector3.down * raycastDistance, Color.red);

            // Stops on a miss, on a hit at distance 0, or on any surface whose normal is not
            // straight up.
            if (!raycastHit || raycastHit.Distance == 0 || raycastHit.Normal != Vector2.up)
            {
                Destroy(gameObject);
                return;
            }

            GameObject hitObject = raycastHit.GameObject;

            // Surfaces on detectForParentLayerMask become the parent so the attacks move with
            // them; otherwise the attacker is unparented.
            if (((1 << hitObject.layer) & detectForParentLayerMask) != 0)
            {
                transform.parent = raycastHit.Transform;
            }
            else
            {
                transform.parent = null;
            }

            // The attack is placed at the hit height and shares the attacker's parent rather than
            // being its child, so destroying the attacker does not remove it.
            TestElementalistAttack instantiatedAttack = Instantiate(attackPrefab,
                                                                    transform.position.WithIncY(-raycastHit.Distance),
                                                                    Quaternion.identity, transform.parent);
            instantiatedAttack.Initialize(attackName, NextAttack, damage);
            createdAttacks.Add(instantiatedAttack);

            // Example: a hit at y 2 with direction (1, 0) puts the attacker at y 3.5, one unit
            // further along x, ready for the next raycast.
            pixelTransform.Position = pixelTransform.Position.WithY(raycastHit.Point.y + 1.5f) +
                                      attackDirection.To3DXY();

            numberOfAttacks--;
        }

        /// <summary>
        /// Destroys the attacks still alive, skipping destroyed ones because they compare equal to
        /// null, then destroys the attacker itself.
        /// </summary>
        public void DestroyGameObject()
        {
            foreach (var createdAttack in createdAttacks)
            {
                if (createdAttack != null)
                {
                    Destroy(createdAttack.gameObject);
                }
            }

            Destroy(gameObject);
        }
    }
}

/*
 * Spike hazard. Awake collects a SpriteAnimator from each child and plays its Spike animation. On
 * trigger entry, colliders outside the layer mask are ignored. A CompositeCollider2D is handled by
 * HitProp, which fully damages each enabled child box that overlaps the spike. Otherwise players
 * take full or normal damage depending on isOneHitKill, and props always take full damage. The
 * public methods show or hide the spike visuals and enable or disable the collider on their own.
 */
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.Helpers;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestSpike : SGMonoBehaviour
    {
        #region Inspector configuration

        [SerializeField] private int damage;
        [SerializeField] private LayerMask detectForAttackLayerMask;
        [SerializeField] private bool isOneHitKill;
        [SerializeField] private Vector2Int ColliderPixelDiference;
        [SerializeField] private PixelPerfectBoxCollider2D boxCollider2D;

        #endregion

        #region Members

        /// <summary>
        /// HitProp rebuilds this list on every call, so it only holds the boxes from the latest
        /// hit.
        /// </summary>
        private List<Pair<PixelPerfectBoxCollider2D, Bounds>> hittablesPair;
        
        private List<SpriteAnimator> spikes;

        #endregion
        
        #region Unity methods

        private void Awake()
        {
            hittablesPair = new List<Pair<PixelPerfectBoxCollider2D, Bounds>>();
            spikes = new List<SpriteAnimator>();
            
            // If a child has no SpriteAnimator, this gives null and the Play call below fails.
            foreach (var child in transform.GetChildren())
            {
                SpriteAnimator spriteAnimator = child.GetComponent<SpriteAnimator>();
                spikes.Add(spriteAnimator);

                if(isOneHitKill)
                {
                    spriteAnimator.Play("Spike", null, true);
                }
                else
                {
                    spriteAnimator.Play("Spike", null, true);
                }
            }
        }

        /// <summary>
        /// The layer test ORs the collider's layer bit into the mask, and the result differs from
        /// the mask only when that bit is missing. For example, mask 0b0100 and layer 3 give
        /// 0b1100, so the method returns.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collider)
        {   
            //Only check GamePlay layer, other layers no need
            if ((detectForAttackLayerMask.value | 1 << collider.gameObject.layer) != detectForAttackLayerMask.value)  
                return;
            
            // Check if is a prop to apply damage with the collider size
            if (collider is CompositeCollider2D)
            {
                HitProp(collider);
                return;
            }
            
            // The IHittable can sit on the collider's object or any ancestor, and a collider with
            // neither is ignored.
            IHittable hittable = collider.GetComponentInParent<IHittable>();
            if (hittable == null)
                return;

            // Character types other than Player and Prop are ignored.
            if (hittable.GetCharacterType() == CharacterTypes.Player)
            {
                if (isOneHitKill)
                {
                    hittable.FullDamage();
                }
                else
                {
                    //Apply damage
                    hittable.TakeDamage(damage, transform.position);
                }
            }
            else if (hittable.GetCharacterType() == CharacterTypes.Prop)
            {
                hittable.FullDamage();
            }
            
        }

        /// <summary>
        /// Only active children whose Unity box collider is enabled are used. Each bounds keeps its
        /// collider's centre but takes its size from PixelSize times the global pixel size, so 16x8
        /// pixels at 0.0625 gives 1 by 0.5 units. These bounds are then tested against the spike's
        /// own collider.
        /// </summary>
        private void HitProp(Collider2D collider)
        {
            hittablesPair = new List<Pair<PixelPerfectBoxCollider2D, Bounds>>();
            IEnumerable<PixelPerfectBoxCollider2D> pixelPerfectBoxCollider2Ds =
                collider.GetComponentsInChildren<PixelPerfectBoxCollider2D>(false).Where(pixelPerfectBoxCollider2D => pixelPerfectBoxCollider2D.UnityBoxCollider2D.enabled);
            IEnumerable<Pair<PixelPerfectBoxCollider2D, Bounds>> pairs =
                pixelPerfectBoxCollider2Ds.Select(pixelPerfectBoxCollider2D => new Pair<PixelPerfectBoxCollider2D, Bounds>(pixelPerfectBoxCollider2D,
                    new Bounds(pixelPerfectBoxCollider2D.Bounds.center, pixelPerfectBoxCollider2D.PixelSize.ToVector2() * Settings<PixelPerfect>.Instance.PixelSize)));
            hittablesPair = pairs.Where(pair => pair.Element2.Intersects(boxCollider2D.Bounds)).ToList();
                
            foreach (Pair<PixelPerfectBoxCollider2D, Bounds> pair in hittablesPair)
            {
                // The lookup checks only the box's own object, and boxes without an IHittable are
                // skipped.
                IHittable hittable = pair.Element1.GetComponent<IHittable>();
                hittable?.FullDamage();
            }
        }

        #endregion
        
        #region Public methods

        /// <summary>
        /// Only the visuals are hidden, so the collider still deals damage until DisableCollider is
        /// called.
        /// </summary>
        public void HideSpikes()
        {
            spikes.ForEach(spike =>
            {
                spike.VisualSpriteAnimatorImplementation.Hide();
            });
        }

        public void ShowSpikes()
        {
            spikes.ForEach(spike =>
            {
                spike.VisualSpriteAnimatorImplementation.Show();
            });
        }

        public void DisableCollider()
        {
            boxCollider2D.Disable();
        }

        public void EnableCollider()
        {
            boxCollider2D.Enable();
        }

        #endregion
    }
}

/*
 * A base for enemies moved by PixelPerfectPhysics2D. Initialize, reset and save each run their
 * physics step and then call an abstract hook that subclasses fill in. FixedUpdate advances the
 * physics only while the enemy is alive and not stunned. CheckForEnemyCollision gathers hits from
 * four raycasts into one list.
 */
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
	public abstract class TestEnemyWithPhysics : TestEnemy {
		
		[Header("Enemy Physics Elements")]
		
		[SerializeField]
		protected PixelPerfectPhysics2D physics2D;
		
		[SerializeField]
		protected LayerMask checkForTriggerLayerMask;
		
		[Header("Configuration")]
		
		[SerializeField]
		protected float movementSpeed;
		
		public override void InitializeInternalData() {
			physics2D.Initialize ();
			InitializeInternalEnemyPhysicsData ();
		}
	
		public override void ResetInternalData() {
			// Movement is stopped before the position is set, so leftover motion does not carry
			// past the reset.
			physics2D.StopAllMovement ();
			physics2D.SetTo (initialPosition);
			ResetInternalEnemyPhysicsData ();
		}

		public override void SaveInternalData() {
			SaveInternalEnemyPhysicsData ();
		}

		public void FixedUpdate () {
			if(!isAlive || isStunned) {
				return;
			}

			physics2D.PixelPerfectFixedUpdate (0f, 0f);
		}
		
		/// <summary>
		/// Casts from the first and last origins of the downward and leftward ray sets, each over a
		/// negative distance equal to the collider's height or width, and returns all hits in one
		/// list. A collider crossed by several casts appears more than once.
		/// </summary>
		protected List<RaycastHit2D> CheckForEnemyCollision() {
			RaycastHit2D[] hitsFromTop = physics2D.Raycast2DDown.RaycastWithDistance(
				checkForTriggerLayerMask, 
				physics2D.Raycast2DDown.NumberOfPixels - 1,
				-enemyCollider.Bounds.size.y,
				4,
				true
			);
			
			RaycastHit2D[] hitsFromBottom = physics2D.Raycast2DDown.RaycastWithDistance(
				checkForTriggerLayerMask, 
				0,
				-enemyCollider.Bounds.size.y,
				4,
				true
			);
			
			RaycastHit2D[] hitsFromRight = physics2D.Raycast2DLeft.RaycastWithDistance(
				checkForTriggerLayerMask, 
				0,
				-enemyCollider.Bounds.size.x,
				4,
				true
			);
			
			RaycastHit2D[] hitsFromLeft = physics2D.Raycast2DLeft.RaycastWithDistance(
				checkForTriggerLayerMask, 
				physics2D.Raycast2DLeft.NumberOfPixels - 1,
				-enemyCollider.Bounds.size.x,
				4,
				true
			);
			
			return hitsFromTop.Concat (hitsFromBottom).Concat (hitsFromRight).Concat (hitsFromLeft).ToList ();
		}
		
		public abstract void InitializeInternalEnemyPhysicsData();

		public abstract void ResetInternalEnemyPhysicsData();

		public abstract void SaveInternalEnemyPhysicsData();
		
	}
}

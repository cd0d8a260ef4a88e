/*
 * Casts a row of parallel 2D physics rays, one per pixel, laid a pixel apart across the object's
 * position, and derives collision and slope data from the results. Awake sizes the arrays and
 * computes the ray origins. RaysPositions is then reused by every cast until
 * CalculateRaysPositions runs again, so after moving, callers either pass a recalculate flag or
 * call it themselves. RaycastCheck fills Hits and LastDetectedHit, which IsSlope, IsFlatSurface,
 * IsCollidingWithLayerMask and RoundEdgeRaycastCheck read afterwards. While the disabled flag is
 * set, every cast returns false, an empty result or a blank hit.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Gamelogic.Extensions;
using Gamelogic.Extensions.Algorithms;
using ObveRio.Creator.Extensions;

namespace ObveRio.Creator
{
	[RequireComponent(typeof(PixelPerfectTransform))]
	public class PixelPerfectRaycast2D : SGMonoBehaviour {
		/// <summary>
		/// Sets the number of rays and the length of every array sized in Initialize; changing it
		/// after Awake leaves those arrays at their old size.
		/// </summary>
		[SerializeField][Positive] int numberOfPixels;
		/// <summary>
		/// Measured in pixels; Initialize multiplies it by the pixel size to get RayDistance in
		/// world units.
		/// </summary>
		[SerializeField][Positive] int rayDistance;
		[SerializeField] Extensions.VectorExtensions.Vector2Directions direction;

		Vector3 rayDirection;
		/// <summary>
		/// Built by swapping the components of rayDirection, so an up direction (0,1) spreads the
		/// rays along (1,0).
		/// </summary>
		Vector3 lineDirection;
		Vector3 center;
		bool raycastDisabled;
		RaycastHit2D[] defaultHitArray;

		/// <summary>
		/// Shared loop counter reused by every method that walks the rays, so two such loops must
		/// not be nested.
		/// </summary>
		int index;
		/// <summary>
		/// Returned directly by the single-direction casts, so each call overwrites the array a
		/// previous caller received.
		/// </summary>
		RaycastHit2D[] cacheHits;
		Vector3 cacheRayPosition;
		Vector3 inwardOffset;
		Vector3 cacheFinalVelocityPosition;
		float offsetDistance;
		Vector3 positionOffset;
		/// <summary>
		/// Together with positionOffset, shifts a point half a pixel left and up before pixel
		/// conversion and back right and down afterwards.
		/// </summary>
		Vector3 negativePositionOffset;
		int halfNumberOfRays;

		public int NumberOfPixels { get { return numberOfPixels; } }
		public SGRaycastHit2D[] Hits { get; private set; }
		public SGRaycastHit2D LastDetectedHit { get; private set; }
		public Vector2 SlopeNormal { get; private set; }
		public Vector2 SlopePerpendicular { get; private set; }
		public Vector3 VelocityRaycastDirection { get; private set; }
		public float SlopeAngle { get; private set; }
		public float SlopeAngleInversePercentage { get; private set; }
		public float RayDistance { get; private set; }
		public Vector3[] RaysPositions { get; private set; }
		public float CacheAdjustedDistance { get; private set; }

		void Awake() {
			// Reads the pixel settings, so they must be available before this component wakes.
			positionOffset = (Vector3.left + Vector3.up) * Settings<PixelPerfect>.Instance.HalfPixelSize;
			defaultHitArray = new RaycastHit2D[0];
			negativePositionOffset = (Vector3.right + Vector3.down) * Settings<PixelPerfect>.Instance.HalfPixelSize;
			Initialize();
		}

		void Initialize() {
			Hits = new SGRaycastHit2D[numberOfPixels];
			cacheHits = new RaycastHit2D[numberOfPixels];
			LastDetectedHit = new SGRaycastHit2D();
			ResetSlopeValues();
			RaysPositions = new Vector3[numberOfPixels];
			rayDirection = direction.GetDirection();
			RayDistance = rayDistance * Settings<PixelPerfect>.Instance.PixelSize;
			lineDirection = new Vector3(rayDirection.y, rayDirection.x, 0f);
			center = Vector3.zero;
			halfNumberOfRays = numberOfPixels / 2;
			raycastDisabled = false;

			CalculateRaysPositions();
		}

		public void CalculateRaysPositions() {
			// Origins are laid out from this half-pixel-shifted centre; with four rays, index
			// offsets -2,-1,0,1 plus the half pixel give -1.5,-0.5,0.5,1.5 pixels from the
			// transform.
			center = transform.position + (Settings<PixelPerfect>.Instance.HalfPixelSize * lineDirection);
			index = 0;

			while (index < numberOfPixels) {
				Vector3 rayPosition = center + ((index - halfNumberOfRays) * Settings<PixelPerfect>.Instance.PixelSize * lineDirection);
				RaysPositions[index] = rayPosition;
				index++;
			}
		}

		/// <summary>
		/// Recomputes the origins at the current transform and then shifts all of them by
		/// difference, letting a caller cast from a position the object has not reached yet.
		/// </summary>
		public void CalculateRaysInPosition(Vector3 difference) {
			CalculateRaysPositions();
			index = 0;

			while (index < numberOfPixels) {
				RaysPositions[index] += difference;
				index++;
			}
		}

		public bool RaycastCheck(LayerMask layerMask, float distance = 0f, bool recalculatePosition = false, bool draw = true) {
			if (raycastDisabled) { return false; }
			if (recalculatePosition) { CalculateRaysPositions(); }

			// Distances shorter than RayDistance are raised to it, so passing 0 casts the
			// configured length.
			distance = Mathf.Max(distance, RayDistance);
			index = 0;

			while (index < numberOfPixels) {
				Hits[index] = new SGRaycastHit2D(Physics2D.Raycast(RaysPositions[index], rayDirection, distance, layerMask));
				index++;
			}

			// Picks the first ray, in index order, whose hit tests true, or the default value when
			// no ray hit.
			LastDetectedHit = Hits.FirstOrDefault(hit => hit);

			if (draw) {
				DrawRaycasts();
				DrawHitNormals();
			}

			return Hits.Any(hit => hit);
		}

		/// <summary>
		/// Sometimes when a round corner it is hit on the edge, we want to use the normals of the entire corner
		/// </summary>
		public bool RoundEdgeRaycastCheck(LayerMask layerMask, SGRaycastHit2D referenceLeftEdgeHit, SGRaycastHit2D referenceRightEdgeHit, float distance = 0f, bool recalculatePosition = false) {
			// The leftmost and rightmost rays are the only ones changed afterwards; when nothing
			// was hit, or neither reference edge hit exists, the plain result is returned without
			// drawing.
			bool collisionDetected = RaycastCheck(layerMask, distance, recalculatePosition, false);
			if (!collisionDetected ||
				(!referenceLeftEdgeHit && !referenceRightEdgeHit)) { return collisionDetected; }

			var leftHit = Hits[0];
			var rightHit = Hits[numberOfPixels - 1];

			// They'll only be the same if they're both null
			if (!leftHit && !rightHit) { return true; }

			// Sometimes the hit is detected on exactly the edge of a round corner, therefore, we want to force the extreme hits
			if (referenceLeftEdgeHit && leftHit) {
				Vector2 hitBottom = leftHit.Normal;
				if (hitBottom.x != 0f || hitBottom.y != 0f) {
					// A reference edge hit only lends its normal when it lies within half a pixel
					// of its origin and the extreme ray's own normal is non-zero.
					if (referenceLeftEdgeHit.Distance <= Settings<PixelPerfect>.Instance.HalfPixelSize) {
						leftHit.OverrideNormal(referenceLeftEdgeHit.Normal);
						// Writing the hit back into Hits keeps the overridden normal for later
						// readers such as IsSlope.
						Hits[0] = leftHit;
					}
				}
			}

			if (referenceRightEdgeHit && rightHit) {
				Vector2 hitTop = rightHit.Normal;
				if (hitTop.x != 0f || hitTop.y != 0f) {
					if (referenceRightEdgeHit.Distance <= Settings<PixelPerfect>.Instance.HalfPixelSize) {
						rightHit.OverrideNormal(referenceRightEdgeHit.Normal);
						Hits[numberOfPixels - 1] = rightHit;
					}
				}
			}

			DrawRaycasts();
			DrawHitNormals();
			return true;
		}

		/// <summary>
		/// This function was written specifically to avoid the case where at the same time as a ceiling is touched a wall is also touched, and when testing 
		/// against the wall the ceiling is missed.
		/// </summary>
		public bool CheckAllRaycast(LayerMask layerMask, Collider2D ignoreCollider, Vector2 normalHit, float minHitDistance = 0f, int numberOfHits = 2, float distance = 0f, bool recalculatePosition = false, bool drawInInspector = true) {
			if (raycastDisabled) { return false; }
			if (recalculatePosition) { CalculateRaysPositions(); }

			distance = Mathf.Max(distance, RayDistance);
			index = 0;

			while (index < numberOfPixels) {
				// A new array of numberOfHits is allocated for every ray, and RaycastNonAlloc
				// fills at most that many results, so later hits along the same ray are not seen.
				RaycastHit2D[] allPixelHits = new RaycastHit2D[numberOfHits];
				Physics2D.RaycastNonAlloc(RaysPositions[index], rayDirection, allPixelHits, distance, layerMask);

				// Returns at the first ray with a qualifying hit: not on ignoreCollider, farther
				// than minHitDistance, and with a normal that Unity's Vector2 equality treats as
				// normalHit.
				if (allPixelHits.Any(hit => hit && hit.collider != ignoreCollider && hit.distance > minHitDistance && hit.normal == normalHit)) {
					return true;
				}

				index++;
			}

			return false;
		}

		/// <summary>
		/// Check the normal of a specific hit index
		/// </summary>
		public SGRaycastHit2D GetRaycast(LayerMask layerMask, int rayNumber, float distance = 0f, bool recalculatePosition = false) {
			if (raycastDisabled) { return new SGRaycastHit2D(new RaycastHit2D()); }
			if (recalculatePosition) { CalculateRaysPositions(); }
			distance = Mathf.Max(distance, RayDistance);
			// rayNumber must lie in 0 to numberOfPixels-1; the result is not stored in Hits.
			return new SGRaycastHit2D(Physics2D.Raycast(RaysPositions[rayNumber], rayDirection, distance, layerMask));
		}

		/// <summary>
		/// Detects a diagnal normal and checks if the last normal was up or downwards
		/// that way the normal will be any of the 3 up normals. Otherwise when moving diagnolly
		/// and hitting a wall the wall will push it back, which is ok for wall scooting but
		/// not for rounded corners.
		/// </summary>
		public SGRaycastHit2D GetRoundedDiagonalRaycastHit2D(LayerMask layerMask, int rayNumber, SGRaycastHit2D referenceHit, float distance = 0f, bool recalculatePosition = false) {
			SGRaycastHit2D currentHit = GetRaycast(layerMask, rayNumber, distance, recalculatePosition);
			if (!currentHit || !referenceHit) { return currentHit; }

			Vector2 currentNormal = currentHit.Normal;
			Vector2 cachedNormal = referenceHit.Normal;

			// The override applies only when the current normal is non-zero, the reference normal
			// has both components non-zero, and the reference hit lies within half a pixel.
			if (currentNormal.x != 0f || currentNormal.y != 0f) {
				if (cachedNormal.x != 0f && cachedNormal.y != 0f) {
					if (referenceHit.Distance <= Settings<PixelPerfect>.Instance.HalfPixelSize) { currentHit.OverrideNormal(cachedNormal); }
				}
			}
			return currentHit;
		}

		public bool RaycastCheck(LayerMask layerMask, int rayNumber, float distance) {
			if (raycastDisabled) { return false; }
			// Unlike the other overload, it always recalculates the origins and uses distance as
			// given, without raising it to RayDistance.
			CalculateRaysPositions();
			return Physics2D.Raycast(RaysPositions[rayNumber], rayDirection, distance, layerMask);
		}

		/// <summary>
		/// Reads Hits from the last RaycastCheck, so that call must come first; if any stored hit
		/// faces exactly up, the surface counts as flat.
		/// </summary>
		public bool IsSlope(float minAngle, float distance, LayerMask layerMask, bool isUsingPixelPerfect) {
			if (raycastDisabled) { return false; }
			ResetSlopeValues();

			var hitByNormals = Hits.Where(hit => hit).GroupBy(hit => hit.Normal).ToList();

			if (hitByNormals.Count == 0) {
				return false;
			}

			if (hitByNormals.Any(group => group.Any(hit => hit.Normal == Vector2.up))) {
				return false;
			}

			// Flat-ground rejection is done on the stored hits, but the slope itself is measured
			// by a fresh downward cast.
			return CheckSlopeRaycasts(minAngle, distance, layerMask, isUsingPixelPerfect);
		}

		public bool CheckSlopeRaycasts(float minSlopeAngle, float distance, LayerMask layerMask, bool isUsingPixelPerfect) {
			if (raycastDisabled) { return false; }
			ResetSlopeValues();

			// Overwrites cacheHits, VelocityRaycastDirection and CacheAdjustedDistance as a side
			// effect.
			var hits = RaycastWithDistance(Vector2.down, distance, layerMask, isUsingPixelPerfect);
			// Normals are rounded to four decimals so tiny float differences between rays neither
			// count as up nor split one slope into several groups.
			var downLeftHits = hits.Where(hit => hit && hit.normal.Round(4) != Vector2.up).ToList();

			if (!downLeftHits.Any()) { return false; }

			var hitByNormals = downLeftHits.GroupBy(hit => hit.normal.Round(4));

			// The normal shared by the most rays decides the slope.
			return UpdateSlopeValues(minSlopeAngle, hitByNormals.MaxBy(group => group.Count()).Key);
		}

		public bool UpdateSlopeValues(float minSlopeAngle, Vector2 normal) {
			SlopeNormal = normal;
			SlopePerpendicular = SlopeNormal.x > 0f ? SlopeNormal.Rotate270() : SlopeNormal.Rotate90();
			// A 45-degree normal (0.7071,0.7071) gives SlopeAngle 45 and an inverse percentage of
			// 0.5; a wall normal (1,0) gives 90, which the modulo turns into 0.
			SlopeAngle = Vector2.Angle(SlopeNormal, Vector2.up) % 90f;
			SlopeAngleInversePercentage = 1f - (SlopeAngle / 90f);

			return SlopeAngle >= minSlopeAngle;
		}

		/// <summary>
		/// Uses the stored Hits as they are and compares normals with Unity's Vector2 equality, so
		/// no rounding is applied here.
		/// </summary>
		public bool IsFlatSurface(Vector2 surfaceNormal) {
			if (raycastDisabled) { return false; }
			var hitByNormals = Hits.Where(hit => hit).GroupBy(hit => hit.Normal).ToList();

			if (hitByNormals.Count == 0) {
				return false;
			}

			if (hitByNormals.Any(group => group.Any(hit => hit.Normal == surfaceNormal))) {
				return true;
			}

			return false;
		}

		public bool IsCollidingWithLayerMask(LayerMask layerMask) {
			if (!Hits.Any(hit => hit)) { return false; }

			foreach (var hit in Hits) {
				if (!hit) { continue; }
				// Tests the hit object's layer bit against the mask; a hit on layer 8 checks bit
				// 256.
				if (((1 << hit.Transform.gameObject.layer) & layerMask) != 0) {
					return true;
				}
			}

			return false;
		}

		public RaycastHit2D[] RaycastInVelocityDirection(Vector2 velocity, LayerMask layerMask, 
			bool isUsingPixelPerfect, bool drawInInspector = true, bool recalculatePositions = false) {

			if (raycastDisabled) { return defaultHitArray; }

			// Covers one fixed step of travel plus half a pixel; a velocity of (3,4) with a
			// fixedDeltaTime of 0.02 gives 0.1 plus half a pixel.
			float distance = velocity.magnitude * Time.fixedDeltaTime + Settings<PixelPerfect>.Instance.HalfPixelSize;
			return RaycastWithDistance(velocity.Normalized(), distance, layerMask, isUsingPixelPerfect, drawInInspector, recalculatePositions);
		}

		public List<SGRaycastHit2D[]> RaycastAllInVelocityDirection(Vector2 velocity, LayerMask layerMask, 
			bool isUsingPixelPerfect, int maxResultsPerHit = 2, bool drawInInspector = true, bool recalculatePositions = false, bool test = false) {

			if (raycastDisabled) { return new List<SGRaycastHit2D[]>(); }

			// No half pixel is added here because RaycastAllWithDistance adds it itself.
			float distance = velocity.magnitude * Time.fixedDeltaTime;
			return RaycastAllWithDistance(velocity.Normalized(), distance, layerMask, maxResultsPerHit, isUsingPixelPerfect, drawInInspector, recalculatePositions, test);
		}

		/// <summary>
		/// Always recalculates the origins and casts in the given direction and distance, with no
		/// pixel adjustment and no retry for rays that start inside a collider.
		/// </summary>
		public RaycastHit2D[] PixelPerfectRaycastWithDistance(Vector3 raycastDirection, float distance, LayerMask layerMask) {
			if (raycastDisabled) { return defaultHitArray; }
			CalculateRaysPositions();
			index = 0;

			while (index < numberOfPixels) {
				RaycastHit2D hit = Physics2D.Raycast(RaysPositions[index], raycastDirection, distance, layerMask);

				cacheHits[index] = hit;
				DrawRayOverlapVector(RaysPositions[index], raycastDirection, distance);
				index++;
			}
			return cacheHits;
		}

		public RaycastHit2D[] RaycastWithDistance(Vector3 raycastDirection, float distance, 
			LayerMask layerMask, bool isUsingPixelPerfect, bool drawInInspector = true, bool recalculatePositions = false) {

			if (raycastDisabled) { return defaultHitArray; }
			if (recalculatePositions) { CalculateRaysPositions(); }
			VelocityRaycastDirection = raycastDirection;

			if (isUsingPixelPerfect) {
				// The direction and length are derived from the first ray only and then used for
				// every ray, so all rays stay parallel.
				cacheRayPosition = RaysPositions[0];
				cacheFinalVelocityPosition = cacheRayPosition + (distance * raycastDirection.Normalized());
				// The projected end point is passed through the pixel conversion with the
				// half-pixel offsets, and the direction and length are then rebuilt from the
				// origin to that converted point.
				cacheFinalVelocityPosition = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(cacheFinalVelocityPosition + positionOffset) + negativePositionOffset;
				VelocityRaycastDirection = (cacheFinalVelocityPosition - cacheRayPosition).Normalized();
				CacheAdjustedDistance = Vector3.Distance(cacheRayPosition, cacheFinalVelocityPosition);
			}
			else {
				VelocityRaycastDirection = raycastDirection;
				CacheAdjustedDistance = distance;
			}

			inwardOffset = Settings<PixelPerfect>.Instance.HalfPixelSize * VelocityRaycastDirection;
			// The retry starts half a pixel back, so adding half a pixel to its length makes it
			// end at the same point as the first cast.
			offsetDistance = CacheAdjustedDistance + Settings<PixelPerfect>.Instance.HalfPixelSize;

			index = 0;
			while (index < numberOfPixels) {
				cacheRayPosition = RaysPositions[index];
				RaycastHit2D hit = Physics2D.Raycast(cacheRayPosition, VelocityRaycastDirection, CacheAdjustedDistance, layerMask);

				// It is possible that the origin point of the ray is colliding with one of these layers, depending on how it was calculated position,
				// and so in this case we want to move it slightly "backwards" and check it again to avoid the case where it hits itself.
				if (hit && hit.distance == 0f) {
					L.Method("RaycastWithDistance - Hit at 0 distance");
					cacheRayPosition -= inwardOffset;
					// Only the retried result is kept, even when it misses.
					hit = Physics2D.Raycast(cacheRayPosition, VelocityRaycastDirection, offsetDistance, layerMask);
				}

				cacheHits[index] = hit;
				index++;
			}

			return cacheHits;
		}

		public RaycastHit2D[] RaycastWithDistance(LayerMask layerMask, int rayNumber, float distance, int numberOfHits, bool drawInInspector = true) {
			if (raycastDisabled) { return new RaycastHit2D[0]; }
			CalculateRaysPositions();

			if (drawInInspector) {
				Debug.DrawLine(RaysPositions[rayNumber], RaysPositions[rayNumber] + (rayDirection * distance), Color.cyan);
			}

			// useTriggers is set, so trigger colliders on the mask are reported regardless of the
			// project's physics query setting.
			ContactFilter2D filter;
			filter = new ContactFilter2D();
			filter.layerMask = layerMask;
			filter.useLayerMask = true;
			filter.useTriggers = true;

			// Slots the cast does not fill keep their default value, which tests false.
			RaycastHit2D[] currentHits = new RaycastHit2D[numberOfHits];
			Physics2D.Raycast(RaysPositions[rayNumber], rayDirection, filter, currentHits, distance);
			return currentHits;
		}

		public List<SGRaycastHit2D[]> RaycastAllWithDistance(Vector3 raycastDirection, float distance, LayerMask layerMask, 
			int maxResultsPerHit, bool isUsingPixelPerfect, bool drawInInspector = true, bool recalculatePositions = false, bool printTest = false) {

			if (raycastDisabled) { return new List<SGRaycastHit2D[]>(); }
			if (recalculatePositions) { CalculateRaysPositions(); }
			VelocityRaycastDirection = raycastDirection;

			var allHits = new List<SGRaycastHit2D[]>();

			// The entire collider gets snapped to pixels, and so for accuracy the vector will have to be calculated using the final position as well
			if (isUsingPixelPerfect) {
				cacheRayPosition = RaysPositions[0];
				cacheFinalVelocityPosition = cacheRayPosition + (distance * raycastDirection.Normalized());
				cacheFinalVelocityPosition = Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(cacheFinalVelocityPosition + positionOffset) + negativePositionOffset;
				VelocityRaycastDirection = (cacheFinalVelocityPosition - cacheRayPosition).Normalized();
				CacheAdjustedDistance = Vector3.Distance(cacheRayPosition, cacheFinalVelocityPosition);
			}
			else {
				CacheAdjustedDistance = distance;
				VelocityRaycastDirection = raycastDirection;
			}

			// The half pixel is added before offsetDistance is derived, so the retry adds a
			// further half pixel to keep the same end point as the first cast.
			CacheAdjustedDistance += Settings<PixelPerfect>.Instance.HalfPixelSize;
			inwardOffset = Settings<PixelPerfect>.Instance.HalfPixelSize * VelocityRaycastDirection;
			offsetDistance = CacheAdjustedDistance + Settings<PixelPerfect>.Instance.HalfPixelSize;

			index = 0;
			while (index < numberOfPixels) {
				cacheRayPosition = RaysPositions[index];
				// Each ray gets its own array of maxResultsPerHit entries, so the list holds
				// numberOfPixels arrays, each of that fixed length, with unfilled slots left at
				// default.
				RaycastHit2D[] hits = new RaycastHit2D[maxResultsPerHit];
				Physics2D.RaycastNonAlloc(cacheRayPosition, VelocityRaycastDirection, hits, CacheAdjustedDistance, layerMask);

				// It is possible that the origin point of the ray is colliding with one of these layers, depending on how it was calculated position,
				// and so in this case we want to move it slightly "backwards" and check it again to avoid the case where it hits itself.
				if (hits.Any(hit => hit && hit.distance == 0f)) {
					hits = new RaycastHit2D[maxResultsPerHit];
					cacheRayPosition -= inwardOffset;
					Physics2D.RaycastNonAlloc(cacheRayPosition, VelocityRaycastDirection, hits, offsetDistance, layerMask);
				}

				allHits.Add(hits.Select(hit => new SGRaycastHit2D(hit)).ToArray());
				index++;
			}

			return allHits;
		}

		#region Disable And Enable Functions

		/// <summary>
		/// Clears the stored hits and slope data so readers such as IsFlatSurface see no contact
		/// while every cast method returns early.
		/// </summary>
		public void DisableRaycast() {
			raycastDisabled = true;

			for (int i = 0; i < Hits.Length; i++) {
				Hits[i] = new SGRaycastHit2D();
			}
			LastDetectedHit = new SGRaycastHit2D();
			ResetSlopeValues();
		}

		public void EnableRaycast() {
			// Clears only the flag; Hits stays empty until the next cast, and the origins are not
			// recomputed.
			raycastDisabled = false;
		}

		/// <summary>
		/// Leaves SlopeAngleInversePercentage at 0, while UpdateSlopeValues with a flat normal
		/// would give 1.
		/// </summary>
		void ResetSlopeValues() {
			SlopeNormal = Vector2.up;
			SlopePerpendicular = Vector2.right;
			SlopeAngle = 0;
			SlopeAngleInversePercentage = 0f;
		}
		#endregion
		#region Debug Functions

		void DrawRaycasts() {
		}

		void DrawHitNormals() {
		}

		void DrawVelocityVector(Vector3 velocity) {
		}

		void DrawRayVelocityVector(Vector3 position, Vector3 velocityDirection, float distance) {
		}

		void DrawRayOverlapVector(Vector3 position, Vector3 velocityDirection, float distance) {
		}
		void DrawAllInVelocityVector(Vector3 velocity) {
		}

		void DrawRayAllInVelocityVector(Vector3 position, Vector3 velocityDirection, float distance) {
		}
		#endregion
	}
}

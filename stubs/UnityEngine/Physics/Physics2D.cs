// Stand-in for UnityEngine.Physics2D (Unity engine): ray and box casts over enabled colliders as axis-aligned boxes (rotation and cast angle ignored), and the trigger/collision messages of each fixed step (the layer collision matrix applies; bouncy collisions reflect dynamic bodies).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);

        private static readonly HashSet<long> ignoredPairs = new HashSet<long>();
        private static readonly HashSet<int> ignoredLayerPairs = new HashSet<int>();
        private static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        public static Vector2 gravity { get; set; } = DefaultGravity;

        public static bool queriesHitTriggers { get; set; } = true;

        public static bool queriesStartInColliders { get; set; } = true;

        // The nearest hit, or a hit whose collider is null.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return First(Cast(origin, Vector2.zero, direction, distance, layerMask, queriesHitTriggers));
        }

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            return Copy(Cast(origin, Vector2.zero, direction, distance, contactFilter.LayerMaskOrAll, contactFilter.useTriggers), results);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Copy(Cast(origin, Vector2.zero, direction, distance, layerMask, queriesHitTriggers), results);
        }

        // origin is the box's centre; angle is ignored (boxes stay axis-aligned).
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 halfSize = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) / 2f;
            return First(Cast(origin, halfSize, direction, distance, layerMask, queriesHitTriggers));
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            long key = PairKey(collider1, collider2);
            if (ignore)
            {
                ignoredPairs.Add(key);
            }
            else
            {
                ignoredPairs.Remove(key);
            }
        }

        // The layer collision matrix (Unity's project settings): colliders on an ignored pair of layers never touch.
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            // Layer numbers are not range-checked in this stub, unlike Unity, which rejects layers
            // outside 0 to 31.
            int key = LayerPairKey(layer1, layer2);
            if (ignore)
            {
                ignoredLayerPairs.Add(key);
            }
            else
            {
                ignoredLayerPairs.Remove(key);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignoredLayerPairs.Contains(LayerPairKey(layer1, layer2));
        }

        // One fixed step (EngineLoop, after FixedUpdate): move the bodies, then send the contact messages.
        internal static void Simulate(float step)
        {
            foreach (Rigidbody2D body in EngineLoop.LiveComponents<Rigidbody2D>().ToList())
            {
                body.Integrate(step, gravity);
            }
            UpdateContacts();
        }

        // EngineLoop.Reset: forget contacts and ignored pairs, back to the default settings.
        internal static void ResetState()
        {
            contacts = new Dictionary<long, Contact>();
            ignoredPairs.Clear();
            ignoredLayerPairs.Clear();
            gravity = DefaultGravity;
            queriesHitTriggers = true;
            queriesStartInColliders = true;
        }

        // Hits of a box (a ray when halfSize is zero) moving from origin along direction, nearest first.
        // A collider the box already touches at the start is hit at distance 0 with the normal against the direction,
        // or skipped when queriesStartInColliders is off.
        private static List<RaycastHit2D> Cast(Vector2 origin, Vector2 halfSize, Vector2 direction, float distance, int layerMask, bool hitTriggers)
        {
            Vector2 unitDirection = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            float maxDistance = unitDirection == Vector2.zero ? 0f : Mathf.Max(distance, 0f);
            var hits = new List<RaycastHit2D>();

            foreach (Collider2D collider in EngineLoop.LiveComponents<Collider2D>())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0 || (collider.isTrigger && !hitTriggers) || !collider.TakesPartInPhysics)
                {
                    continue;
                }
                if (CastCollider(collider, origin, halfSize, unitDirection, maxDistance, out RaycastHit2D hit))
                {
                    hit.fraction = maxDistance > 0f && !float.IsInfinity(maxDistance) ? hit.distance / maxDistance : 0f;
                    hits.Add(hit);
                }
            }
            return hits.OrderBy(hit => hit.distance).ToList();
        }

        private static bool CastCollider(Collider2D collider, Vector2 origin, Vector2 halfSize, Vector2 direction, float maxDistance, out RaycastHit2D hit)
        {
            hit = new RaycastHit2D();
            List<Shape> shapes = collider.Shapes();

            foreach (Shape shape in shapes)
            {
                if (shape.TouchesBox(origin, halfSize))
                {
                    if (!queriesStartInColliders)
                    {
                        return false;
                    }
                    Vector2 point = halfSize == Vector2.zero ? origin : shape.OverlapCenter(origin - halfSize, origin + halfSize);
                    hit = new RaycastHit2D(collider, point, Opposite(direction), 0f, 0f, origin);
                    return true;
                }
            }

            bool found = false;
            float nearest = float.PositiveInfinity;
            foreach (Shape shape in shapes)
            {
                if (shape.Cast(origin, halfSize, direction, maxDistance, out float distance, out Vector2 normal) && distance < nearest)
                {
                    nearest = distance;
                    Vector2 centroid = origin + direction * distance;
                    Vector2 point = halfSize == Vector2.zero ? centroid : shape.ContactPoint(centroid, halfSize, normal);
                    hit = new RaycastHit2D(collider, point, normal, distance, 0f, centroid);
                    found = true;
                }
            }
            return found;
        }

        private static RaycastHit2D First(List<RaycastHit2D> hits)
        {
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        private static int Copy(List<RaycastHit2D> hits, RaycastHit2D[] results)
        {
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = hits[i];
            }
            return count;
        }

        // Pairs of colliders that overlap (positive area), not ignored, not on the same body, at least one on a Rigidbody2D.
        // Enter/Stay/Exit go to both colliders' objects and to their bodies' objects when different:
        // OnTrigger*2D(other collider) when either is a trigger, else OnCollision*2D(Collision2D) with one contact at the overlap's centre.
        // A pair whose collider was disabled, deactivated or destroyed gets its Exit.
        private static void UpdateContacts()
        {
            List<Collider2D> colliders = EngineLoop.LiveComponents<Collider2D>().Where(c => c.TakesPartInPhysics).ToList();
            var bodies = colliders.Select(c => c.attachedRigidbody).ToList();
            var shapes = colliders.Select(c => c.Shapes()).ToList();
            var current = new Dictionary<long, Contact>();

            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    // The body type is not checked here, so two kinematic bodies, or a kinematic
                    // body and a collider with no body, also get OnCollision messages; Unity sends
                    // those only when a dynamic body is involved, unless full kinematic contacts
                    // are turned on.
                    if ((bodies[i] == null && bodies[j] == null) || (bodies[i] != null && bodies[i] == bodies[j]))
                    {
                        continue;
                    }
                    long key = PairKey(colliders[i], colliders[j]);
                    if (ignoredPairs.Contains(key) || GetIgnoreLayerCollision(colliders[i].gameObject.layer, colliders[j].gameObject.layer)
                        || !Overlap(shapes[i], shapes[j], out Vector2 point, out Vector2 normalToFirst))
                    {
                        continue;
                    }
                    current[key] = new Contact(colliders[i], colliders[j], colliders[i].isTrigger || colliders[j].isTrigger, point, normalToFirst);
                }
            }

            foreach (Contact contact in current.Values.Where(contact => !contact.isTrigger))
            {
                Bounce(contact);
            }

            Dictionary<long, Contact> previous = contacts;
            contacts = current;

            foreach (KeyValuePair<long, Contact> pair in previous)
            {
                if (!current.TryGetValue(pair.Key, out Contact now) || now.isTrigger != pair.Value.isTrigger)
                {
                    Send(pair.Value, "Exit");
                }
            }
            foreach (KeyValuePair<long, Contact> pair in current)
            {
                if (!previous.TryGetValue(pair.Key, out Contact before) || before.isTrigger != pair.Value.isTrigger)
                {
                    Send(pair.Value, "Enter");
                }
            }
            foreach (KeyValuePair<long, Contact> pair in current)
            {
                if (previous.TryGetValue(pair.Key, out Contact before) && before.isTrigger == pair.Value.isTrigger)
                {
                    Send(pair.Value, "Stay");
                }
            }
        }

        // The only response to a collision: a dynamic body moving into a bouncy collider (the greater bounciness of the
        // two materials) has its velocity along the contact normal reflected and scaled by that bounciness.
        private static void Bounce(Contact contact)
        {
            float bounciness = Mathf.Max(Bounciness(contact.first), Bounciness(contact.second));
            // With no bounciness the velocity is left as it is, so a dynamic body keeps moving
            // into the other collider; Unity stops it at the surface instead.
            if (bounciness <= 0f)
            {
                return;
            }
            BounceBody(contact.first.attachedRigidbody, contact.normalToFirst, bounciness);
            BounceBody(contact.second.attachedRigidbody, Opposite(contact.normalToFirst), bounciness);
        }

        private static float Bounciness(Collider2D collider)
        {
            return collider.sharedMaterial != null ? collider.sharedMaterial.bounciness : 0f;
        }

        private static void BounceBody(Rigidbody2D body, Vector2 normal, float bounciness)
        {
            if (body == null || body.bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            float intoNormal = Vector2.Dot(body.velocity, normal);
            if (intoNormal < 0f)
            {
                body.velocity -= (1f + bounciness) * intoNormal * normal;
            }
        }

        private static void Send(Contact contact, string phase)
        {
            if (contact.isTrigger)
            {
                SendTo(contact.first, "OnTrigger" + phase + "2D", contact.second);
                SendTo(contact.second, "OnTrigger" + phase + "2D", contact.first);
                return;
            }
            bool touching = phase != "Exit";
            SendTo(contact.first, "OnCollision" + phase + "2D", new Collision2D(contact.second, contact.first,
                touching ? new[] { new ContactPoint2D(contact.point) } : new ContactPoint2D[0]));
            SendTo(contact.second, "OnCollision" + phase + "2D", new Collision2D(contact.first, contact.second,
                touching ? new[] { new ContactPoint2D(contact.point) } : new ContactPoint2D[0]));
        }

        private static void SendTo(Collider2D receiver, string method, object argument)
        {
            if (receiver == null)
            {
                return;
            }
            GameObject receiverObject = receiver.gameObject;
            if (receiverObject == null)
            {
                return;
            }
            receiverObject.SendScriptMessage(method, argument);
            Rigidbody2D body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != receiverObject)
            {
                body.gameObject.SendScriptMessage(method, argument);
            }
        }

        // Strict overlap of any shape of one collider with any of the other; the point is the centre of the boxes' overlap
        // and the normal points from the second collider towards the first along the axis of least overlap.
        private static bool Overlap(List<Shape> first, List<Shape> second, out Vector2 point, out Vector2 normalToFirst)
        {
            foreach (Shape a in first)
            {
                foreach (Shape b in second)
                {
                    // Shapes that only share an edge make no contact here; in Unity, colliders
                    // closer than the sum of their contact offsets already touch and get messages.
                    if (!a.Overlaps(b))
                    {
                        continue;
                    }
                    point = b.OverlapCenter(a.min, a.max);
                    float overlapX = Mathf.Min(a.max.x, b.max.x) - Mathf.Max(a.min.x, b.min.x);
                    float overlapY = Mathf.Min(a.max.y, b.max.y) - Mathf.Max(a.min.y, b.min.y);
                    Vector2 centerA = (a.min + a.max) / 2f;
                    Vector2 centerB = (b.min + b.max) / 2f;
                    normalToFirst = overlapX < overlapY
                        ? (centerA.x >= centerB.x ? Vector2.right : Vector2.left)
                        : (centerA.y >= centerB.y ? Vector2.up : Vector2.down);
                    return true;
                }
            }
            point = Vector2.zero;
            normalToFirst = Vector2.zero;
            return false;
        }

        // The reversed vector without negative zeros (so equal normals also hash alike).
        private static Vector2 Opposite(Vector2 vector)
        {
            return new Vector2(0f - vector.x, 0f - vector.y);
        }

        private static int LayerPairKey(int layer1, int layer2)
        {
            return Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
        }

        private static long PairKey(Collider2D a, Collider2D b)
        {
            int idA = a.GetInstanceID();
            int idB = b.GetInstanceID();
            long low = Math.Min(idA, idB);
            long high = Math.Max(idA, idB);
            return (low << 32) | (uint)high;
        }

        private struct Contact
        {
            public readonly Collider2D first;
            public readonly Collider2D second;
            public readonly bool isTrigger;
            public readonly Vector2 point;
            public readonly Vector2 normalToFirst;

            public Contact(Collider2D first, Collider2D second, bool isTrigger, Vector2 point, Vector2 normalToFirst)
            {
                this.first = first;
                this.second = second;
                this.isTrigger = isTrigger;
                this.point = point;
                this.normalToFirst = normalToFirst;
            }
        }

        // One piece of a collider in world space: an axis-aligned box, a circle or a polygon (with its bounding box in min/max).
        // Rays see a polygon's edges; box casts and contacts see its bounding box.
        internal struct Shape
        {
            public Vector2 min;
            public Vector2 max;
            public bool isCircle;
            public Vector2 center;
            public float radius;
            public Vector2[] corners;

            public static Shape Box(Bounds bounds)
            {
                return new Shape { min = bounds.min, max = bounds.max, center = bounds.center };
            }

            public static Shape Circle(Vector2 center, float radius)
            {
                Vector2 reach = new Vector2(radius, radius);
                return new Shape { min = center - reach, max = center + reach, isCircle = true, center = center, radius = radius };
            }

            public static Shape Polygon(Vector2[] corners)
            {
                Vector2 low = corners[0];
                Vector2 high = corners[0];
                foreach (Vector2 corner in corners)
                {
                    low = new Vector2(Math.Min(low.x, corner.x), Math.Min(low.y, corner.y));
                    high = new Vector2(Math.Max(high.x, corner.x), Math.Max(high.y, corner.y));
                }
                return new Shape { min = low, max = high, center = (low + high) / 2f, corners = corners };
            }

            // Edges included.
            public bool Contains(Vector2 point)
            {
                if (corners != null)
                {
                    return PolygonContains(point);
                }
                if (isCircle)
                {
                    return (point - center).sqrMagnitude <= radius * radius;
                }
                return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
            }

            // Whether a box around origin (a point when halfSize is zero) touches this shape; box against circle uses the circle's bounding box.
            public bool TouchesBox(Vector2 origin, Vector2 halfSize)
            {
                if (halfSize == Vector2.zero)
                {
                    return Contains(origin);
                }
                return origin.x - halfSize.x <= max.x && origin.x + halfSize.x >= min.x
                    && origin.y - halfSize.y <= max.y && origin.y + halfSize.y >= min.y;
            }

            // Positive-area overlap with another shape.
            public bool Overlaps(Shape other)
            {
                if (isCircle && other.isCircle)
                {
                    float reach = radius + other.radius;
                    return (center - other.center).sqrMagnitude < reach * reach;
                }
                if (isCircle || other.isCircle)
                {
                    Shape circle = isCircle ? this : other;
                    Shape box = isCircle ? other : this;
                    Vector2 nearest = new Vector2(Mathf.Clamp(circle.center.x, box.min.x, box.max.x), Mathf.Clamp(circle.center.y, box.min.y, box.max.y));
                    return (circle.center - nearest).sqrMagnitude < circle.radius * circle.radius
                        && box.max.x > box.min.x && box.max.y > box.min.y;
                }
                return Mathf.Min(max.x, other.max.x) - Mathf.Max(min.x, other.min.x) > 0f
                    && Mathf.Min(max.y, other.max.y) - Mathf.Max(min.y, other.min.y) > 0f;
            }

            // Centre of the region this shape's box shares with the box [boxMin, boxMax].
            public Vector2 OverlapCenter(Vector2 boxMin, Vector2 boxMax)
            {
                return new Vector2(
                    (Mathf.Max(min.x, boxMin.x) + Mathf.Min(max.x, boxMax.x)) / 2f,
                    (Mathf.Max(min.y, boxMin.y) + Mathf.Min(max.y, boxMax.y)) / 2f);
            }

            // Where a box of halfSize, centred at centroid, touches this shape's face of the given normal.
            public Vector2 ContactPoint(Vector2 centroid, Vector2 halfSize, Vector2 normal)
            {
                Vector2 middle = OverlapCenter(centroid - halfSize, centroid + halfSize);
                if (normal.x != 0f)
                {
                    return new Vector2(normal.x > 0f ? max.x : min.x, middle.y);
                }
                return new Vector2(middle.x, normal.y > 0f ? max.y : min.y);
            }

            // First contact of a box of halfSize (a ray when zero) starting outside this shape, moving along unit direction up to maxDistance.
            // The normal is the face normal of the side that was entered.
            public bool Cast(Vector2 origin, Vector2 halfSize, Vector2 direction, float maxDistance, out float distance, out Vector2 normal)
            {
                distance = 0f;
                normal = Vector2.zero;
                if (direction == Vector2.zero || maxDistance <= 0f)
                {
                    return false;
                }
                if (isCircle && halfSize == Vector2.zero)
                {
                    return CastCircle(origin, direction, maxDistance, out distance, out normal);
                }
                if (corners != null && halfSize == Vector2.zero)
                {
                    return CastPolygon(origin, direction, maxDistance, out distance, out normal);
                }

                Vector2 low = min - halfSize;
                Vector2 high = max + halfSize;
                float enter = float.NegativeInfinity;
                float exit = float.PositiveInfinity;
                float enterX = float.NegativeInfinity;
                float enterY = float.NegativeInfinity;

                if (!ClipToSlab(origin.x, direction.x, low.x, high.x, ref enter, ref exit, ref enterX)
                    || !ClipToSlab(origin.y, direction.y, low.y, high.y, ref enter, ref exit, ref enterY))
                {
                    return false;
                }

                if (enter > exit || enter < 0f || enter > maxDistance)
                {
                    return false;
                }
                distance = enter;
                // On a corner both faces are entered together; the bottom/top face is taken.
                normal = enterY >= enterX
                    ? (direction.y > 0f ? Vector2.down : Vector2.up)
                    : (direction.x > 0f ? Vector2.left : Vector2.right);
                return true;
            }

            // One axis of the ray-box test: narrows [enter, exit] to where the ray is between low and high on that axis.
            private static bool ClipToSlab(float origin, float direction, float low, float high, ref float enter, ref float exit, ref float enterAxis)
            {
                if (direction == 0f)
                {
                    return origin >= low && origin <= high;
                }
                float t1 = (low - origin) / direction;
                float t2 = (high - origin) / direction;
                enterAxis = Math.Min(t1, t2);
                exit = Math.Min(exit, Math.Max(t1, t2));
                enter = Math.Max(enter, enterAxis);
                return true;
            }

            // Nearest edge the ray crosses; the normal is the edge's, facing the ray.
            private bool CastPolygon(Vector2 origin, Vector2 direction, float maxDistance, out float distance, out Vector2 normal)
            {
                distance = float.PositiveInfinity;
                normal = Vector2.zero;
                for (int index = 0; index < corners.Length; index++)
                {
                    Vector2 start = corners[index];
                    Vector2 edge = corners[(index + 1) % corners.Length] - start;
                    float denominator = Cross(direction, edge);
                    if (Math.Abs(denominator) < 1e-9f)
                    {
                        continue;
                    }
                    Vector2 toStart = start - origin;
                    float along = Cross(toStart, edge) / denominator;
                    float onEdge = Cross(toStart, direction) / denominator;
                    if (along < 0f || along > maxDistance || onEdge < 0f || onEdge > 1f || along >= distance)
                    {
                        continue;
                    }
                    distance = along;
                    normal = new Vector2(edge.y, 0f - edge.x).normalized;
                    if (Vector2.Dot(normal, direction) > 0f)
                    {
                        normal = Opposite(normal);
                    }
                }
                return normal != Vector2.zero;
            }

            // Even-odd rule; a point on an edge is inside.
            private bool PolygonContains(Vector2 point)
            {
                bool inside = false;
                for (int index = 0, previous = corners.Length - 1; index < corners.Length; previous = index++)
                {
                    Vector2 a = corners[previous];
                    Vector2 b = corners[index];
                    Vector2 edge = b - a;
                    Vector2 toPoint = point - a;
                    if (Math.Abs(Cross(edge, toPoint)) < 1e-6f && Vector2.Dot(toPoint, edge) >= 0f && Vector2.Dot(toPoint, edge) <= edge.sqrMagnitude)
                    {
                        return true;
                    }
                    if ((a.y > point.y) != (b.y > point.y) && point.x < a.x + (point.y - a.y) * edge.x / edge.y)
                    {
                        inside = !inside;
                    }
                }
                return inside;
            }

            private static float Cross(Vector2 a, Vector2 b)
            {
                return a.x * b.y - a.y * b.x;
            }

            private bool CastCircle(Vector2 origin, Vector2 direction, float maxDistance, out float distance, out Vector2 normal)
            {
                distance = 0f;
                normal = Vector2.zero;
                Vector2 fromCenter = origin - center;
                float b = Vector2.Dot(fromCenter, direction);
                float c = fromCenter.sqrMagnitude - radius * radius;
                float discriminant = b * b - c;
                if (discriminant < 0f)
                {
                    return false;
                }
                float t = -b - (float)Math.Sqrt(discriminant);
                if (t < 0f || t > maxDistance)
                {
                    return false;
                }
                distance = t;
                normal = radius > 0f ? (origin + direction * t - center) / radius : Opposite(direction);
                return true;
            }
        }
    }
}

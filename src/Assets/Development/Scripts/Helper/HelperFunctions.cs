using Calsavia.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Calsavia
{
    /// <summary>
    /// Static class containing various useful helper functions.
    /// </summary>
    public static class HelperFunctions
    {
        /// <summary>
        /// Is this Vector3 a valid Vector3? Evaluates the Vector3 by check if it's not NAN or NInifinity.
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static bool IsValid(this Vector3 vector)
        {
            // Comparing with Nan always returns false.
            return !float.IsNaN(vector.x) && !float.IsNaN(vector.y) && !float.IsNaN(vector.z) &&
                !float.IsInfinity(vector.x) && !float.IsInfinity(vector.y) && !float.IsInfinity(vector.z);
        }


        /// <summary>
        /// Gets the root name.
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        public static string GETNAMECHAIN(this GameObject go)
        {
            Transform parent = go.transform.parent;

            // Recurses up to the root. For example, Leaf under Child under Root gives
            // "Root:Child:Leaf".
            return (parent != null ? GETNAMECHAIN(parent.gameObject) + ":" : string.Empty) + go.name;
        }

        /// <summary>
        /// Gets the sum of the enumerable vector3.
        /// </summary>
        /// <param name="num_"></param>
        /// <returns></returns>
        public static Vector3 SUM(this IEnumerable<Vector3> num_)
        {
            Vector3 returnsum = Vector3.zero;

            foreach (var f in num_)
            {
                returnsum += f;
            }

            return returnsum;
        }

        /// <summary>
        /// Gets the sum of the enumberable vector2.
        /// </summary>
        /// <param name="num_"></param>
        /// <returns></returns>
        public static Vector2 SUM(this IEnumerable<Vector2> num_)
        {
            Vector2 returnsum = Vector2.zero;

            foreach (var f in num_)
            {
                returnsum += f;
            }

            return returnsum;
        }

        /// <summary>
        /// Gets the sum of the enumeberable FloatyPair
        /// </summary>
        /// <param name="num_"></param>
        /// <returns></returns>
        public static FloatyPair SUM(this IEnumerable<FloatyPair> num_)
        {
            FloatyPair returnsum = new FloatyPair(0.0f, 0.0f);

            foreach (var f in num_)
            {
                returnsum += f;
            }

            return returnsum;
        }

        /// <summary>
        /// Gets the sum of the enumerable strings, seperated by seperator.
        /// </summary>
        /// <param name="num_"></param>
        /// <param name="separator_"></param>
        /// <returns></returns>
        public static string SUM(this IEnumerable<string> num_, string separator_)
        {
            string returnsum = string.Empty;

            foreach (var f in num_)
            {
                returnsum += f + separator_;
            }

            // Strips the trailing separator. For example, ["a","b"] with "," builds "a,b," and
            // returns "a,b". An empty sequence returns an empty string.
            if (returnsum != string.Empty)
            {
                returnsum = returnsum.Substring(0, returnsum.Length - separator_.Length);
            }

            return returnsum;
        }

        /// <summary>
        /// For every child of the gameobject, set their gameobjects to the layer_.
        /// </summary>
        /// <param name="go_"></param>
        /// <param name="layerValue_"></param>
        public static void SETLAYERRECURSIVELY(this GameObject go_, int layerValue_)
        {
            // This includes go_ itself. Without includeInactive, GetComponentsInChildren skips
            // inactive children, so those keep their old layer.
            foreach (Transform t in go_.GetComponentsInChildren<Transform>())
            {
                t.gameObject.layer = layerValue_;
            }
        }

        /// <summary>
        /// Takes a type as a reference and gets if it can. If it cant get it, it'll add it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj_"></param>
        /// <returns></returns>
        public static T GETORADDCOMPONENT<T>(this GameObject obj_) where T : Component
        {
            T type = obj_.GetComponent<T>();

            if (type == null)
            {
                type = obj_.AddComponent<T>();
            }

            return type;
        }

        /// <summary>
        /// Takes a type as a reference and gets if it can. If it cant get it, it'll add it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="comp"></param>
        /// <returns></returns>
        public static T GETORADDCOMPONENT<T>(this Component comp) where T : Component
        {
            return GETORADDCOMPONENT<T>(comp.gameObject);
        }

        /// <summary>
        /// Returns a random entry of the array.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array_"></param>
        /// <returns></returns>
        public static T GETRANDOMENTRY<T>(this T[] array_) where T : class
        {
            // Unity's int Random.Range excludes the maximum, so the index is always within [0,
            // Length). An empty array throws here.
            return array_[UnityEngine.Random.Range(0, array_.Length)];
        }

        /// <summary>
        /// Turns the uint into an array. For example, 123 will return [1][2][3]
        /// </summary>
        /// <param name="value_"></param>
        /// <returns></returns>
        public static uint[] NUMBERASARRAY(this uint value_)
        {
            // For example, 123: size 3. 123/100 = 1 leaves 23, 23/10 = 2 leaves 3, and 3/1 = 3,
            // which gives [1,2,3].
            int size = NUMBERLENGTH(value_);
            uint[] returnvalue = new uint[size];

            uint dacopy = value_;

            for (int i = 0; i < size; i++)
            {
                returnvalue[i] = dacopy / (uint)Mathf.Pow(10, size - i - 1);
                dacopy -= returnvalue[i] * (uint)Mathf.Pow(10, size - i - 1);
            }

            return returnvalue;
        }

        /// <summary>
        /// Returns the length of the number, such as 123 results in 3.
        /// </summary>
        /// <param name="value_"></param>
        /// <returns></returns>
        public static int NUMBERLENGTH(this uint value_)
        {
            //0 can be displayed as 0 so it'll always have 1 size
            int size = 1;

            // Dividing once before the loop makes 0 count as one digit. For example, 123 goes to
            // 12, then 1, then 0, giving size 3.
            uint dacopy = value_ / 10;

            while (dacopy > 0)
            {
                dacopy /= 10;
                size++;
            }

            return size;
        }

        /// <summary>
        /// For integer x_, starting from the gameobject go_, retrieve all the components from x_ layers down, including inactives too if supplied.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="go_"></param>
        /// <param name="x_"></param>
        /// <param name="includeInactive_"></param>
        /// <returns></returns>
        public static T[] GET_COMPONENTS_IN_CHILDREN_X_LAYERS_DOWN<T>(this GameObject go_, int x_, bool includeInactive_ = false) where T : Component
        {
            List<T> returnComponents = new List<T>();

            // A depth of 0 means go_ itself and 1 means its direct children. A negative depth
            // never reaches 0, so it returns an empty array.
            if (x_ == 0)
            {
                returnComponents.AddRange(go_.GetComponents<T>());
            }
            else
            {
                for (int i = 0; i < go_.transform.childCount; ++i)
                {
                    GameObject child = go_.transform.GetChild(i).gameObject;

                    // Only children are filtered by activity. An inactive child is skipped
                    // together with its whole subtree, while go_ itself is always searched at
                    // depth 0.
                    if (includeInactive_ || child.activeSelf)
                    {
                        returnComponents.AddRange(GET_COMPONENTS_IN_CHILDREN_X_LAYERS_DOWN<T>(child, x_ - 1, includeInactive_));
                    }
                }
            }

            return returnComponents.ToArray();
        }

        /// <summary>
        /// Divides the first vector by the second vector component-wise
        /// </summary>
        /// <param name="first_"></param>
        /// <param name="second_"></param>
        /// <returns></returns>
        public static Vector3 COMPONENTDIVIDE(this Vector3 first_, Vector3 second_)
        {
            // A zero component in second_ gives Infinity or NaN under float rules. IsValid can
            // catch this.
            return new Vector3(first_.x / second_.x, first_.y / second_.y, first_.z / second_.z);
        }

        /// <summary>
        /// Clamps a vector to between two vectors.
        /// </summary>
        /// <param name="vector_"></param>
        /// <param name="min_"></param>
        /// <param name="max_"></param>
        /// <returns></returns>
        public static Vector3 CLAMPVECTOR(this Vector3 vector_, Vector3 min_, Vector3 max_)
        {
            return new Vector3(Mathf.Clamp(vector_.x, min_.x, max_.x),
                Mathf.Clamp(vector_.y, min_.y, max_.y), Mathf.Clamp(vector_.z, min_.z, max_.z));
        }

        /// <summary>
        /// Clamps the magnitude of this vector between a maximum and minimum distance.
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="mindist"></param>
        /// <param name="maxdist"></param>
        /// <returns></returns>
        public static Vector3 CLAMPMAGNITUDE(this Vector3 vec, float mindist, float maxdist)
        {
            // Squared lengths are compared to avoid a square root. A zero vector normalizes to
            // zero, so it stays zero even when mindist is above 0.
            if (vec.sqrMagnitude < mindist * mindist)
            {
                return vec.normalized * mindist;
            }
            else if (vec.sqrMagnitude > maxdist * maxdist)
            {
                return vec.normalized * maxdist;
            }
            else
            {
                return vec;
            }
        }

        /// <summary>
        /// Draws this rect for x_ seconds of color y_. Useful for measuring colliders.
        /// </summary>
        /// <param name="rect_"></param>
        /// <param name="color_"></param>
        /// <param name="duration_"></param>
        public static void DRAWRECT(this Rect rect_, Color color_, float duration_)
        {
            // The two remaining corners are built from min plus the height or the width. With min
            // and max, they give all four edges.
            Vector2 topLeftPt = rect_.min + Vector2.Scale(rect_.size, Vector2.up);
            Vector2 bottomRightPt = rect_.min + Vector2.Scale(rect_.size, Vector2.right);

            Debug.DrawLine(rect_.min, topLeftPt, color_, duration_);
            Debug.DrawLine(rect_.min, bottomRightPt, color_, duration_);
            Debug.DrawLine(rect_.max, topLeftPt, color_, duration_);
            Debug.DrawLine(rect_.max, bottomRightPt, color_, duration_);
        }

        /// <summary>
        /// Scales the rect by the given vector.
        /// </summary>
        /// <param name="rect_"></param>
        /// <param name="vec_"></param>
        /// <returns></returns>
        public static Rect SCALE(this Rect rect_, Vector2 vec_)
        {
            Vector2 maxScale = rect_.max;
            Vector2 minScale = rect_.min;
            // Both corners are scaled about the origin, not the rect's centre. For example,
            // (1,1)-(3,3) scaled by (2,2) becomes (2,2)-(6,6).
            maxScale.Scale(vec_);
            minScale.Scale(vec_);
            return Rect.MinMaxRect(minScale.x, minScale.y, maxScale.x, maxScale.y);
        }

        /// <summary>
        /// Logs a message to the debug console, only if debugging is enabled on the object.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="toLog"></param>
        public static void LOG(this Debuggable obj, string toLog)
        {
            if (obj.Debug)
            {
                Debug.Log(toLog);
            }
        }

        /// <summary>
        /// Quit the program.
        /// </summary>
        public static void QUIT()
        {
            Application.Quit();
        }

        /// <summary>
        /// Draws an arrow in the direction given to the position given.
        /// </summary>
        /// <param name="pos">The position in worldpace to draw the arrow towards.</param>
        /// <param name="direction">The direction of the arrow.</param>
        /// <param name="color">The color you'll find the arrow.</param>
        /// <param name="arrowHeadLength">The length of the arrow's head.</param>
        /// <param name="arrowHeadAngle">The angle of the pointy sides of the arrow.</param>
        public static void DRAWARROW(Vector3 pos, Vector3 direction, Color color, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
        {
            Debug.DrawRay(pos, direction, color);

            // The head lines start at the tip and point back along direction, turned 180 plus or
            // minus arrowHeadAngle around the local up axis.
            Vector3 right = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 + arrowHeadAngle, 0) * new Vector3(0, 0, 1);
            Vector3 left = Quaternion.LookRotation(direction) * Quaternion.Euler(0, 180 - arrowHeadAngle, 0) * new Vector3(0, 0, 1);

            Debug.DrawRay(pos + direction, right * arrowHeadLength, color);
            Debug.DrawRay(pos + direction, left * arrowHeadLength, color);
        }

        /// <summary>
        /// Checks if the parameter exist for the animator.
        /// </summary>
        /// <param name="ani"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static bool HAS_PARAMETER(this Animator ani, string parameterName)
        {
            foreach (var p in ani.parameters)
            {
                if (p.name == parameterName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Used to draw a circle segment around the up axis of the origin.
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="radius"></param>
        /// <param name="angle"></param>
        public static void DrawCircleSegment(Transform origin, float radius, float angle)
        {
            DrawCircleSegment(origin.position, origin.forward, origin.up, radius, angle);
        }

        /// <summary>
        /// Used to draw a circle segment around the up axis.
        /// </summary>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        /// <param name="angle"></param>
        public static void DrawCircleSegment(Vector3 center, Vector3 forward, Vector3 up, float radius, float angle)
        {
            // With a duration of Time.deltaTime, the lines last about one frame, so this has to be
            // called every frame to stay visible.
            DrawCircleSegment(center, forward, up, radius, angle, 16, Color.red, Time.deltaTime);
        }

        /// <summary>
        /// Used to draw a circle segment around the up axis of the origin.
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="radius"></param>
        /// <param name="angle"></param>
        public static void DrawCircleSegment(Transform origin, float radius, float angle, Color color, float duration)
        {
            DrawCircleSegment(origin.position, origin.forward, origin.up, radius, angle, 16, color, duration);
        }

        /// <summary>
        /// Used to draw a circle segment around the up axis.
        /// </summary>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        /// <param name="angle"></param>
        public static void DrawCircleSegment(Vector3 center, Vector3 forward, Vector3 up, float radius, float angle, int resolution, Color color, float duration)
        {
            // The angle is the full span, centred on forward, with half the steps drawn to each
            // side. For example, 90° at resolution 16 gives 5.625° steps, and 8 per side makes 45°
            // each. An odd resolution rounds up: 90° at 15 gives 6° steps, and 8 per side makes
            // 48° each.
            Quaternion rot = Quaternion.AngleAxis(angle / resolution, up);
            Vector3 dir = forward * radius;
            float loopiterations = resolution * 0.5f;

            for (int i = 0; i < loopiterations; i++)
            {
                Vector3 orig = rot * dir;
                Debug.DrawLine(center + dir, center + orig, color, duration);
                dir = orig;
            }

            // The radius lines that close the segment are left out for a full circle.
            if (angle < 360f)
                Debug.DrawLine(center, center + dir, color, duration);

            rot = Quaternion.AngleAxis(-angle / resolution, up);
            dir = forward * radius;

            for (int i = 0; i < loopiterations; i++)
            {
                Vector3 orig = rot * dir;
                Debug.DrawLine(center + dir, center + orig, color, duration);
                dir = orig;
            }

            if (angle < 360f)
                Debug.DrawLine(center, center + dir, color, duration);
        }

        /// <summary>
        /// Draws a gizmo circle. Useful for gizmo circles or spheres. USE IN ONDRAWGIZMOS ONLY!
        /// </summary>
        public static void GizmosDrawCircleSegment(Transform source, float radius, float angle, int resolution, Color color)
        {
            GizmosDrawCircleSegment(source.position, source.forward, source.up, radius, angle, resolution, color);
        }

        /// <summary>
        /// Draws a gizmo circle. Useful for gizmo circles or spheres. USE IN ONDRAWGIZMOS ONLY!
        /// </summary>
        public static void GizmosDrawCircleSegment(Vector3 center, Vector3 forward, Vector3 up, float radius, float angle, int resolution, Color color)
        {
            // Gizmos.color is global state and is left set to color after this returns.
            Gizmos.color = color;

            Quaternion rot = Quaternion.AngleAxis(angle / resolution, up);
            Vector3 dir = forward * radius;
            float loopiterations = resolution * 0.5f;

            for (int i = 0; i < loopiterations; i++)
            {
                Vector3 orig = rot * dir;
                Gizmos.DrawLine(center + dir, center + orig);
                dir = orig;
            }

            if (angle < 360f)
                Gizmos.DrawLine(center, center + dir);

            rot = Quaternion.AngleAxis(-angle / resolution, up);
            dir = forward * radius;

            for (int i = 0; i < loopiterations; i++)
            {
                Vector3 orig = rot * dir;
                Gizmos.DrawLine(center + dir, center + orig);
                dir = orig;
            }

            if (angle < 360f)
                Gizmos.DrawLine(center, center + dir);
        }
    }
}

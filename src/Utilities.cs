/*
 * Static helpers for layer masks, box tests, spawning under a parent found by component type,
 * nearest-point lookup, logging failures that quit, camera smoothing, and component lookup and
 * movement extensions. InstantiateInLevel goes through InstantiateUnderComponent to
 * InstantiateUnderParent and falls back to a plain Instantiate when no SceneLevelRoot exists. The
 * Component overload of InstantiateUnderComponent forwards to the static one, ignoring its
 * receiver. LogCallbackFailOnException routes logged exceptions into Fail.
 */
using UnityEngine;
using P31RestKit;
using System;

public static class UnityTool {
    public static int LayerMaskFromNames(params string[] layerNames) {
        var mask = 0;
        for (var i = 0; i < layerNames.Length; i++) {
            // Each name sets the bit of its layer number: layers 8 and 9 give 768. An unknown
            // name, for which NameToLayer returns -1, masks to bit 31.
            mask |= (1 << (LayerMask.NameToLayer(layerNames[i]) & 31));
        }
        return mask;
    }
    
    public static bool PointIn3DBox(Vector3 pt, Vector3 boxCenter, Vector3 boxSize) {
        // Halving turns size into half-extents. The comparisons are strict, so a point on a face
        // is outside: centre 0 and size 2 need x strictly between -1 and 1.
        boxSize /= 2;
        return pt.x > boxCenter.x - boxSize.x 
            && pt.y > boxCenter.y - boxSize.y 
            && pt.z > boxCenter.z - boxSize.z 
            && pt.x < boxCenter.x + boxSize.x 
            && pt.y < boxCenter.y + boxSize.y 
            && pt.z < boxCenter.z + boxSize.z;
    }
    
    public static GameObject InstantiateUnderComponent<T>(GameObject original, Vector3 position, Quaternion rotation) where T : Component {
        // The first T found among loaded objects is the parent; with none found this returns null
        // and spawns nothing.
        var obj = UnityEngine.Object.FindObjectOfType(typeof(T)) as Component;
        if (obj == null) {
            return null;
        }
        return InstantiateUnderParent(original, position, rotation, obj.gameObject.transform);
    }

    /// <summary>
    /// Spawns under the level root, or unparented where no level is loaded.
    /// </summary>
    public static GameObject InstantiateInLevel(GameObject original, Vector3 position, Quaternion rotation) {
        var spawned = InstantiateUnderComponent<SceneLevelRoot>(original, position, rotation);
        // The fallback spawn keeps the object unparented.
        return spawned != null ? spawned : UnityEngine.Object.Instantiate(original, position, rotation) as GameObject;
    }

    /// <summary>
    /// The index of the point nearest to position; 0 for a tie with the first.
    /// </summary>
    public static int NearestIndex(Transform[] points, Vector3 position) {
        int nearest = 0;
        for (int i = 1; i < points.Length; i++) {
            // Strict less-than keeps the earlier index on any tie. An empty array also returns 0.
            if ((points[i].position - position).sqrMagnitude < (points[nearest].position - position).sqrMagnitude) {
                nearest = i;
            }
        }
        return nearest;
    }

    public static GameObject InstantiateUnderParent(GameObject original, Vector3 position, Quaternion rotation, Transform parent) {
        var spawnedObj = UnityEngine.Object.Instantiate(original, position, rotation) as GameObject;
        // Setting parent keeps the object's world position and rotation.
        spawnedObj.transform.parent = parent;
        return spawnedObj;
    }

    public static void ForEvery<T>(Action<T> action) where T : UnityEngine.Object {
        foreach (var auto in UnityEngine.Object.FindObjectsOfType(typeof(T)))
        {
            var actor = (T)auto;
            action.Invoke(actor);
        }
    }

    public static void Fail(string message, UnityEngine.Object context = null) {
        if (context != null) {
            Debug.LogError("FAILURE: " + message, context);
        } else {
            Debug.LogError("FAILURE: " + message);
        }
        // Application.Quit is ignored in the editor, so the game keeps running there after the
        // error.
        Application.Quit();
    }

    /// <summary>
    /// Its signature matches Application.LogCallback; only LogType.Exception leads to Fail.
    /// </summary>
    public static void LogCallbackFailOnException(string condition, string stackTrace, LogType type) {
        if (type == LogType.Exception) {
            Fail("Internal Exception\n" + condition + "\n" + stackTrace);
        }
    }
}

public static class CameraExtensions {
    public static void SmoothMoveTo(this Camera c, Camera target, float lag) {
        // Each call covers 1/lag of the remaining gap in position, rotation and field of view: lag
        // 4 moves a quarter of the way, and lag 1 snaps.
        c.transform.position += (target.transform.position - c.transform.position) / lag;
        c.transform.rotation = Quaternion.Lerp(c.transform.rotation, target.transform.rotation, 1f / lag);
        
        c.fieldOfView += (target.fieldOfView - c.fieldOfView) / lag;
    }
}

public static class GameObjectExtensions {
    /// <summary>
    /// Runs the action with the object's T, if it has one; a missing object does nothing.
    /// </summary>
    public static void IfComponent<T>(this GameObject go, Action<T> action) where T : Component {
        if (go == null) {
            return;
        }
        var component = go.GetComponent<T>();
        if (component != null) {
            action(component);
        }
    }

    public static void IfComponentInChildren<T>(this GameObject go, Action<T> action) where T : Component {
        IfGetComponentInChildren(go, action, () => { });
    }

    /// <summary>
    /// Runs found with the first T in the object's tree, or notFound; returns the T or null.
    /// </summary>
    public static T IfGetComponentInChildren<T>(this GameObject go, Action<T> found, Action notFound) where T : Component {
        // A null object is treated like one without the component.
        var component = go == null ? null : go.GetComponentInChildren<T>();
        if (component != null) {
            found(component);
        } else {
            notFound();
        }
        return component;
    }

    public static bool HasComponentInChildren<T>(this GameObject go) where T : Component {
        return go.GetComponentInChildren<T>() != null;
    }

    /// <summary>
    /// The first component that implements the interface I, or null.
    /// </summary>
    public static I GetComponentI<I>(this GameObject go) where I : class {
        foreach (var component in go.GetComponents<Component>()) {
            if (component is I) {
                return component as I;
            }
        }
        return null;
    }

    public static T EnsureComponent<T>(this Component c) where T : Component {
        var component = c.GetComponent<T>();
        return component != null ? component : c.gameObject.AddComponent<T>();
    }

    public static T SelectRandom<T>(this T[] items) {
        // Random.Range with ints excludes the maximum, so the index runs from 0 to Length - 1.
        return items[UnityEngine.Random.Range(0, items.Length)];
    }

    /// <summary>
    /// Moves the object one physics step at speed toward target, through its rigidbody when it
    /// has one; returns whether it arrived.
    /// </summary>
    public static bool StepTowards(this Component c, Vector3 target, float speed) {
        Vector3 diff = target - c.transform.position;
        float step = speed * Time.fixedDeltaTime;
        // Speed 5 with fixedDeltaTime 0.02 gives a 0.1 step. A target 0.08 away counts as arrived
        // and is snapped to exactly.
        bool arrived = diff.sqrMagnitude <= step * step;
        Vector3 pos = arrived ? target : c.transform.position + diff.normalized * step;
        // A rigidbody is moved with MovePosition so physics sees the motion; otherwise the
        // transform is set directly.
        if (c.rigidbody != null) {
            c.rigidbody.MovePosition(pos);
        } else {
            c.transform.position = pos;
        }
        return arrived;
    }

    public static GameObject InstantiateUnderComponent<T>(this Component c, GameObject original, Vector3 position, Quaternion rotation) where T : Component {
        return UnityTool.InstantiateUnderComponent<T>(original, position, rotation);
    }
}

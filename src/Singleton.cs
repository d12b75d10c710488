using UnityEngine;

/// <summary>
/// Base of the managers that exist once. GetInstance is null while no instance exists, and finds
/// the instance even before its own Awake has run.
/// </summary>
public class Singleton<T> : VALVAVELBehaviour where T : Singleton<T>
{
    private static T instance;

    public static T GetInstance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
            }
            return instance;
        }
    }

    /// <summary>
    /// Called first in each subclass's Awake. Registers the first instance; a duplicate destroys
    /// its object and returns true, so that its Awake stops.
    /// </summary>
    protected bool SingletonFailure()
    {
        if (GetInstance != null && GetInstance != this)
        {
            Debug.LogWarning("Duplicate " + typeof(T).Name + " on " + name + " removed");
            Destroy(gameObject);
            return true;
        }
        instance = (T)this;
        return false;
    }
}

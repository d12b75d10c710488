using UnityEngine;

/// A PropertyAttribute subtype that indicates to the accompanying
/// PropertyDrawer that its target object exists to display a sound, and
/// hence the object should be drawn in a specialized sound-control fashion.
public class SoundNameAttribute : PropertyAttribute
{
}

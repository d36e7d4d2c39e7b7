using UnityEngine;

/// <summary>
/// Base of the project's serialized assets.
/// </summary>
public abstract class PersistentScriptableObject : ScriptableObject
{
}

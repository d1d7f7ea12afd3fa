using System;

/// <summary>
/// Marks a Singleton_MonoBehaviour whose object survives scene loads (it is given to
/// DontDestroyOnLoad when the instance registers).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class PersistantSingleton : Attribute
{
}

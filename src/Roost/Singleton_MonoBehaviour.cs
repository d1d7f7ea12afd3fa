using UnityEngine;
using System;
using System.Reflection;
using Roost;

namespace Roost
{
  /// <summary>
  /// Instance stays null until a subclass calls InitializeSingletonInstance.
  /// </summary>
  public class Singleton_MonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
  {
    private static T s_instance;
    public static T Instance
    {
      get { return s_instance; }
    }

    // Returns true if initialized, false….
    // … if multiple of the singleton are created
    protected static bool InitializeSingletonInstance(T instance)
    {

      Debug.Assert(instance != null);
      // The first instance wins. A later one loses its whole GameObject immediately, including
      // other components on it.
      if (s_instance != null)
      {
        UnityEngine.Debug.LogWarning("Attempting to initialize already existing singleton! " + instance.name);
        UnityEngine.Debug.LogWarning("Deleting duplicate Singleton_MonoBehaviour!");
        DestroyImmediate(instance.gameObject);
        return false;
      }

      // If ths singleton api is specified to be persistant across levels,
      // then be marked as such.
      if (Attribute.IsDefined(typeof(T), typeof(PersistantSingleton), true))
      {
        DontDestroyOnLoad(instance.gameObject);
      }

      s_instance = instance;
      return true;
    }
  }
}

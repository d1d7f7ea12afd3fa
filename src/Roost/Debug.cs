/*
 * Assertion helper: on failure it logs an error with the current stack trace and pauses the
 * editor, but execution continues.
 */
using UnityEngine;
using System;

namespace Roost
{
  public static class Debug
  {
    public static void Assert(bool condition)
    {
      if (!condition)
      {
        string message = "断言失败！\n" + Environment.StackTrace;
        UnityEngine.Debug.LogError(message);
        UnityEngine.Debug.Break();
      }
    }
  }
}

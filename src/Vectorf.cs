/*
 * Rounds each component of a vector to the nearest whole number with Mathf.Round.
 */
using UnityEngine;

public static class Vectorf
{
  public static Vector3 Round(Vector3 v)
  {
    return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
  }

  public static Vector2 Round(Vector2 v)
  {
    return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
  }
}

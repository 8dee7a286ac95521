/*
 * Holds one static path string shared across the program; it is null until something assigns it.
 */
using UnityEngine;

public static class Overlord {
  public static string ProjectScorePath;
}

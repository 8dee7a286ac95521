using UnityEngine;

public static class FramerateManager {
  /// <summary>
  /// Seems strange but this is what it does.
  /// Sets the V-Sync to trigger every second VBLANK during rendering.
  /// Could help with battery draining and "power saving".
  /// </summary>
  public static void BatteryMode() {
    // Two means one frame per two vertical blanks, so a 60 Hz display caps rendering at 30 frames
    // per second.
    QualitySettings.vSyncCount = 2;
  }

  /// <summary>
  /// Sets the V-Sync to trigger every VBLANK during rendering.
  /// Could help with smoothness and "synchronisation accuracy".
  /// </summary>
  public static void PerformanceMode() {
    // One means one frame per vertical blank, so a 60 Hz display caps rendering at 60 frames per
    // second.
    QualitySettings.vSyncCount = 1;
  }
}

/*
 * Data-free event classes signalling sheet playback play, pause, stop and end.
 */
using UnityEngine;

public class SheetPlayerPlayEvent { }
public class SheetPlayerPauseEvent { }
public class SheetPlayerStopEvent { }
public class SheetEndPlayingEvent { }

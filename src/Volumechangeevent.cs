/// <summary>
/// Carries a volume; the three subclasses give the notes, metronome and menu setters separate event
/// types.
/// </summary>
public class VolumeChangeEvent {
  public float Volume;
}

public class MetronomeVolumeChangeEvent : VolumeChangeEvent { }

public class MenusVolumeChangeEvent : VolumeChangeEvent { }

public class NotesVolumeChangeEvent : VolumeChangeEvent { }

/// <summary>
/// Event raised on every UserSettings.SolfegeVoice assignment, carrying the new voice.
/// </summary>
public class SolfegeVoiceChangeEvent {
  public SolfegeVoiceType SolfegeVoice;
}

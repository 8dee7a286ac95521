/// <summary>
/// Four choices: Si or Ti, each with or without accidentals.
/// </summary>
public enum SolfegeVoiceType
{
    DoReMiFaSolLaSiWithAccidentals,
    DoReMiFaSolLaTiWithAccidentals,
    DoReMiFaSolLaSi,
    DoReMiFaSolLaTi
}

/*
 * Inspector-set name label and toggle shown for one score part.
 */
using TMPro;
using UnityEngine;

public class ScorePartView : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI Name;
    [SerializeField] public AwesomeToggle Toggle;
}

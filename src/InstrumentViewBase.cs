using TMPro;
using UnityEngine;

/// <summary>
/// The name label that every entry of an instrument list shows.
/// </summary>
public class InstrumentViewBase : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI Name;
}

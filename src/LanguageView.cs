/*
 * Holds the image, name label and button that LanguageDialog fills per language.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LanguageView : MonoBehaviour
{
    [SerializeField] public Image Image;
    [SerializeField] public TextMeshProUGUI Name;
    [SerializeField] public Button Button;
}

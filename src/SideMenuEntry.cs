/*
 * Holds inspector references to one side menu entry's main button, icon and label, and their
 * buttons.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SideMenuEntry : MonoBehaviour
{
    [Header("Main")]
    public Button MainButton;
    [Header("Icon")]
    public Image Icon;
    public Button IconButton;
    [Header("Label")]
    public TextMeshProUGUI Label;
    public Button LabelButton;
}

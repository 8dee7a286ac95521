/*
 * Empty MonoBehaviour used as the common base for menu figure types.
 */
using UnityEngine;

public class DraggableMenuFigure : MonoBehaviour { }

/*
 * A menu item holding a decorator type; setting the type also resets Alter.
 */
using UnityEngine;

public class DraggableMenuDecorator : DraggableMenuFigure {
    private DecoratorType _type;
    public int? Alter;
    public DecoratorObject Decorator;

    public DecoratorType Type {
        set {
            _type = value;
            Alter = getAlterValue();
        }

        get => _type;
    }

    /// <summary>
    /// Sharp gives 1, flat -1 and natural 0; any other type gives null.
    /// </summary>
    private int? getAlterValue() {
        switch (_type) {
            case DecoratorType.Sharp:
                return 1;

            case DecoratorType.Flat:
                return -1;

            case DecoratorType.Natural:
                return 0;

            default:
                return null;
        }
    }
}

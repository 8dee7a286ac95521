/*
 * Expandable button tagged with a menu type, using a -4 pivot offset.
 */
using UnityEngine;

public class ExpandableMenuButton : BaseExpandableOptionsButton
{
    public ExpandableMenuType OptionType;

    protected override float getAnchorPosYOffset() {
        return -4f;
    }

}

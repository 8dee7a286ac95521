/*
 * Builds the pool of weighted input actions that the generator draws from, and the rules that
 * reshape that pool after each draw. Each field pairs one compound action with a relative weight.
 * The constructor puts the down, click, mouse-move and button-press entries into PossibleActions,
 * and leaves out every up entry, which can only enter through ActionDependencies. The same field
 * instances are both set members and dictionary keys, so an entry the generator draws from the set
 * is found again when its dependencies are looked up.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonActionsDefinitions
{
    /// <summary>
    /// Live set of entries that may be drawn. ButtonActionGenerator removes and adds members in
    /// place, so its contents drift away from the constructor's list as draws are made. Removing an
    /// absent entry, or adding one already present, leaves the set unchanged.
    /// </summary>
    public readonly HashSet<ActionAndWeightCompound> PossibleActions;

    /// <summary>
    /// Maps a drawn entry to the members to drop from PossibleActions and the members to add.
    /// Entries with no key, such as clicks, mouse moves and button presses, leave the pool as it is
    /// when drawn.
    /// </summary>
    public readonly Dictionary<ActionAndWeightCompound, ActionDependencies> ActionDependencies;

    /// <summary>
    /// Press of mouse button 0 with weight 5. Drawing it also takes buttonPress out of the pool
    /// until mouseUp is drawn, so no button-press entry can be chosen while this press is pending
    /// release.
    /// </summary>
    private readonly ActionAndWeightCompound mouseDown = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new MouseDownCompoundAction(mouseID: 0)
    };

    /// <summary>
    /// Weights are relative, not probabilities. The starting pool sums to 45, so this weight-1
    /// entry begins with a 1-in-45 chance per draw, and that chance shifts as entries enter and
    /// leave the pool.
    /// </summary>
    private readonly ActionAndWeightCompound deleteDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.Delete)
    };

    /// <summary>
    /// At weight 0.2, this entry is five times less likely than a weight-1 key such as deleteDown.
    /// Its release entry, leftAltUp, carries the same 0.2.
    /// </summary>
    private readonly ActionAndWeightCompound leftAltDown = new ActionAndWeightCompound()
    {
        weight = 0.2f,
        action = new KeyDownCompoundAction(KeyCode.LeftAlt)
    };

    /// <summary>
    /// Passes two key codes, LeftShift and Backslash, to one compound action. The release entry
    /// leftShiftUp passes the same two codes.
    /// </summary>
    private readonly ActionAndWeightCompound leftShiftDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.LeftShift, KeyCode.Backslash)
    };

    /// <summary>
    /// Like leftShiftDown, this passes two key codes, LeftControl and CapsLock, and leftControlUp
    /// names the same pair.
    /// </summary>
    private readonly ActionAndWeightCompound leftControlDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.LeftControl, KeyCode.CapsLock)
    };

    /// <summary>
    /// Letter-key downs weigh 1 while their up entries weigh 5. Once a letter's down entry has been
    /// drawn, its release is five times as likely per draw as the press was.
    /// </summary>
    private readonly ActionAndWeightCompound aDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.A)
    };
    /// <summary>
    /// Drawing zDown from the starting pool moves the total from 45 to 49: minus 1 for zDown and
    /// plus 5 for zUp.
    /// </summary>
    private readonly ActionAndWeightCompound zDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.Z)
    };
    /// <summary>
    /// Drawing yUp later reverses the swap, removing 5 and adding 1. This returns the total to its
    /// earlier value, provided no other entry changed in between.
    /// </summary>
    private readonly ActionAndWeightCompound yDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.Y)
    };
    /// <summary>
    /// Several keys can be awaiting release at once, because each swap touches only its own pair.
    /// With cDown and vDown both drawn, cUp and vUp sit in the pool together.
    /// </summary>
    private readonly ActionAndWeightCompound cDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.C)
    };
    /// <summary>
    /// vDown is the last letter-key down entry. It pairs only with vUp.
    /// </summary>
    private readonly ActionAndWeightCompound vDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.V)
    };


    /// <summary>
    /// The four arrow keys follow the same 1-to-5 down and up weighting as the letter keys. Each
    /// arrow swaps only with its own up entry.
    /// </summary>
    private readonly ActionAndWeightCompound leftArrowDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.LeftArrow)
    };

    private readonly ActionAndWeightCompound rightArrowDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.RightArrow)
    };

    /// <summary>
    /// upArrowDown and upArrowUp form an independent pair. Drawing one never affects the other
    /// arrows.
    /// </summary>
    private readonly ActionAndWeightCompound upArrowDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.UpArrow)
    };

   /// <summary>
   /// downArrowDown is the last down entry placed in PossibleActions. Its twin downArrowUp, like
   /// every up field below, starts outside the pool.
   /// </summary>
   private readonly ActionAndWeightCompound downArrowDown = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyDownCompoundAction(KeyCode.DownArrow)
    };




    // UP
    private readonly ActionAndWeightCompound mouseUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new MouseUpCompoundAction(mouseID: 0)
    };

    /// <summary>
    /// Up entries are referenced only from ActionDependencies and are not listed in the
    /// constructor's set. mouseUp above and deleteUp here therefore enter the pool only after their
    /// matching down entry is drawn.
    /// </summary>
    private readonly ActionAndWeightCompound deleteUp = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyUpCompoundAction(KeyCode.Delete)
    };

    /// <summary>
    /// Keeps the 0.2 weight of leftAltDown, so its release is drawn as rarely as its press, unlike
    /// the letter and arrow keys.
    /// </summary>
    private readonly ActionAndWeightCompound leftAltUp = new ActionAndWeightCompound()
    {
        weight = 0.2f,
        action = new KeyUpCompoundAction(KeyCode.LeftAlt)
    };

    /// <summary>
    /// Keeps weight 1 and the same two key codes as leftShiftDown.
    /// </summary>
    private readonly ActionAndWeightCompound leftShiftUp = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyUpCompoundAction(KeyCode.LeftShift, KeyCode.Backslash)
    };

    /// <summary>
    /// Keeps weight 1 and the LeftControl and CapsLock codes of leftControlDown.
    /// </summary>
    private readonly ActionAndWeightCompound leftControlUp = new ActionAndWeightCompound()
    {
        weight = 1,
        action = new KeyUpCompoundAction(KeyCode.LeftControl, KeyCode.CapsLock)
    };

    /// <summary>
    /// Weight 5 against aDown's 1. With aUp in a pool totalling 49, its chance on the next draw is
    /// 5/49, about 10 percent.
    /// </summary>
    private readonly ActionAndWeightCompound aUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new KeyUpCompoundAction(KeyCode.A)
    };
    /// <summary>
    /// zUp, yUp, cUp and vUp all share this weight of 5. If two letters are both waiting for
    /// release, together they weigh 10.
    /// </summary>
    private readonly ActionAndWeightCompound zUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new KeyUpCompoundAction(KeyCode.Z)
    };
    private readonly ActionAndWeightCompound yUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new KeyUpCompoundAction(KeyCode.Y)
    };
    private readonly ActionAndWeightCompound cUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new KeyUpCompoundAction(KeyCode.C)
    };
    /// <summary>
    /// When vUp is drawn, it leaves the pool and vDown returns at weight 1.
    /// </summary>
    private readonly ActionAndWeightCompound vUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new KeyUpCompoundAction(KeyCode.V)
    };


    /// <summary>
    /// Arrow up entries weigh 5 like the letter up entries. This entry only enters the pool through
    /// leftArrowDown's dependency.
    /// </summary>
    private readonly ActionAndWeightCompound leftArrowUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new KeyUpCompoundAction(KeyCode.LeftArrow)
    };

    private readonly ActionAndWeightCompound rightArrowUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new KeyUpCompoundAction(KeyCode.RightArrow)
    };

    /// <summary>
    /// Drawing upArrowUp removes it and restores upArrowDown.
    /// </summary>
    private readonly ActionAndWeightCompound upArrowUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new KeyUpCompoundAction(KeyCode.UpArrow)
    };

    /// <summary>
    /// downArrowUp is the last up field. Its only link is the swap with downArrowDown.
    /// </summary>
    private readonly ActionAndWeightCompound downArrowUp = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new KeyUpCompoundAction(KeyCode.DownArrow)
    };




    /// Misc
    private readonly ActionAndWeightCompound mouseMove = new ActionAndWeightCompound()
    {
        weight = 5,
        action = new MouseMoveCompoundAction()
    };

    /// <summary>
    /// Click of mouse button 1 with pixelRadius 0 and weight 3. It has no dependency key, so
    /// drawing it leaves the pool unchanged and it stays available on every draw.
    /// </summary>
    private readonly ActionAndWeightCompound rightMouseClick = new ActionAndWeightCompound()
    {
        weight = 3,
        action = new MouseClickAction(mouseID: 1, pixelRadius: 0)
    };


    // Key clicks
    private readonly ActionAndWeightCompound escapeClick = new ActionAndWeightCompound()
    {
        weight = 0.2f,
        action = new KeyClickAction(0, KeyCode.Escape)
    };
    /// <summary>
    /// Click entries have no ActionDependencies key, so they stay in the pool permanently. Each one
    /// passes 0 as its first constructor argument.
    /// </summary>
    private readonly ActionAndWeightCompound returnClick = new ActionAndWeightCompound()
    {
        weight = 0.2f,
        action = new KeyClickAction(0, KeyCode.Return)
    };
    /// <summary>
    /// The ten digit clicks weigh 0.1 each, for a sum of 1. Together they are as likely per draw as
    /// a single weight-1 entry such as bClick.
    /// </summary>
    private readonly ActionAndWeightCompound alpha0Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha0)
    };
    private readonly ActionAndWeightCompound alpha1Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha1)
    };
    private readonly ActionAndWeightCompound alpha2Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha2)
    };
    private readonly ActionAndWeightCompound alpha3Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha3)
    };
    private readonly ActionAndWeightCompound alpha4Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha4)
    };
    private readonly ActionAndWeightCompound alpha5Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha5)
    };
    private readonly ActionAndWeightCompound alpha6Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha6)
    };
    private readonly ActionAndWeightCompound alpha7Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha7)
    };
    private readonly ActionAndWeightCompound alpha8Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha8)
    };
    private readonly ActionAndWeightCompound alpha9Click = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.Alpha9)
    };
    /// <summary>
    /// The letter clicks b, d, e, f and g weigh 1 each, for a combined 5 out of the starting pool
    /// of 45.
    /// </summary>
    private readonly ActionAndWeightCompound bClick = new ActionAndWeightCompound()
    {
        weight = 1f,
        action = new KeyClickAction(0, KeyCode.B)
    };
    private readonly ActionAndWeightCompound dClick = new ActionAndWeightCompound()
    {
        weight = 1f,
        action = new KeyClickAction(0, KeyCode.D)
    };
    private readonly ActionAndWeightCompound eClick = new ActionAndWeightCompound()
    {
        weight = 1f,
        action = new KeyClickAction(0, KeyCode.E)
    };
    private readonly ActionAndWeightCompound fClick = new ActionAndWeightCompound()
    {
        weight = 1f,
        action = new KeyClickAction(0, KeyCode.F)
    };
    private readonly ActionAndWeightCompound gClick = new ActionAndWeightCompound()
    {
        weight = 1f,
        action = new KeyClickAction(0, KeyCode.G)
    };
    /// <summary>
    /// Weight 2 makes the period the most likely single key click in the pool.
    /// </summary>
    private readonly ActionAndWeightCompound periodClick = new ActionAndWeightCompound()
    {
        weight = 2f,
        action = new KeyClickAction(0, KeyCode.Period)
    };
    /// <summary>
    /// Space is weighted 0.5, half a letter click.
    /// </summary>
    private readonly ActionAndWeightCompound spaceClick = new ActionAndWeightCompound()
    {
        weight = 0.5f,
        action = new KeyClickAction(0, KeyCode.Space)
    };
    private readonly ActionAndWeightCompound pClick = new ActionAndWeightCompound()
    {
        weight = 0.2f,
        action = new KeyClickAction(0, KeyCode.P)
    };
    private readonly ActionAndWeightCompound sClick = new ActionAndWeightCompound()
    {
        weight = 0.2f,
        action = new KeyClickAction(0, KeyCode.S)
    };
    /// <summary>
    /// lClick and both keypad clicks weigh 0.1, matching a single digit click.
    /// </summary>
    private readonly ActionAndWeightCompound lClick = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.L)
    };
    private readonly ActionAndWeightCompound keypadMinusClick = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.KeypadMinus)
    };
    private readonly ActionAndWeightCompound keypadPlusClick = new ActionAndWeightCompound()
    {
        weight = 0.1f,
        action = new KeyClickAction(0, KeyCode.KeypadPlus)
    };
    /// <summary>
    /// Menu is weighted 0.2, the same as escape, return, p and s.
    /// </summary>
    private readonly ActionAndWeightCompound menuClick = new ActionAndWeightCompound()
    {
        weight = 0.2f,
        action = new KeyClickAction(0, KeyCode.Menu)
    };



    /// <summary>
    /// Weight 10 is the largest in the starting pool, about 22 percent of 45. The initializer looks
    /// up a GameObject named UI Camera and takes its Camera component, so that object must exist
    /// when ButtonActionsDefinitions is constructed. Otherwise Find returns null and GetComponent
    /// throws.
    /// </summary>
    private readonly ActionAndWeightCompound buttonPress = new ActionAndWeightCompound()
    {
        weight = 10,
        action = new RandomButtonPressAction(GameObject.Find("UI Camera").GetComponent<Camera>()),
    };

    //all
    public ButtonActionsDefinitions()
    {
        // The starting pool holds every down entry, every click, the mouse move and the button
        // press, but no up entry. Listing a field twice would still add it only once, since a
        // HashSet ignores duplicates.
        PossibleActions = new HashSet<ActionAndWeightCompound>
        {
            mouseMove,
            rightMouseClick,

            escapeClick,
            returnClick,
            alpha0Click,
            alpha1Click,
            alpha2Click,
            alpha3Click,
            alpha4Click,
            alpha5Click,
            alpha6Click,
            alpha7Click,
            alpha8Click,
            alpha9Click,
            bClick,
            dClick,
            eClick,
            fClick,
            gClick,
            periodClick,
            spaceClick,
            pClick,
            sClick,
            lClick,
            keypadMinusClick,
            keypadPlusClick,
            menuClick,

            buttonPress,

            mouseDown,
            deleteDown,
            leftAltDown,
            leftShiftDown,
            leftControlDown,
            aDown,
            zDown,
            yDown,
            cDown,
            vDown,
            leftArrowDown,
            rightArrowDown,
            upArrowDown,
            downArrowDown,
        };

        // Each down entry maps to removing itself and adding its up twin, and each up entry does
        // the reverse. After each draw, the pool therefore holds exactly one of every down and up
        // pair. mouseDown also removes buttonPress, and mouseUp puts it back. For example, from a
        // starting total of 45, drawing mouseDown removes 5 and 10 and adds 5, giving 35; drawing
        // mouseUp then restores 45.
        ActionDependencies = new Dictionary<ActionAndWeightCompound, ActionDependencies>()
        {
            {
                mouseDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        mouseDown,
                        buttonPress
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        mouseUp
                    },
                }
            },

            {
                deleteDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        deleteDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        deleteUp
                    },
                }
            },

            {
                leftAltDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        leftAltDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        leftAltUp
                    },
                }
            },

            {
                leftShiftDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        leftShiftDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        leftShiftUp
                    },
                }
            },

            {
                leftControlDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        leftControlDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        leftControlUp
                    },
                }
            },

            {
                aDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        aDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        aUp
                    },
                }
            },
            {
                zDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        zDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        zUp
                    },
                }
            },
            {
                yDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        yDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        yUp
                    },
                }
            },
            {
                cDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        cDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        cUp
                    },
                }
            },
            {
                vDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        vDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        vUp
                    },
                }
            },

            {
                leftArrowDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        leftArrowDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        leftArrowUp
                    },
                }
            },
            {
                rightArrowDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        rightArrowDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        rightArrowUp
                    },
                }
            },
            {
                upArrowDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        upArrowDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        upArrowUp
                    },
                }
            },
            {
                downArrowDown,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        downArrowDown
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        downArrowUp
                    },
                }
            },








            {
                mouseUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        mouseUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        mouseDown,
                        buttonPress
                    },
                }
            },

            {
                deleteUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        deleteUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        deleteDown
                    },
                }
            },

            {
                leftAltUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        leftAltUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        leftAltDown
                    },
                }
            },

            {
                leftShiftUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        leftShiftUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        leftShiftDown
                    },
                }
            },

            {
                leftControlUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        leftControlUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        leftControlDown
                    },
                }
            },

            {
                aUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        aUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        aDown
                    },
                }
            },
            {
                zUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        zUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        zDown
                    },
                }
            },
            {
                yUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        yUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        yDown
                    },
                }
            },
            {
                cUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        cUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        cDown
                    },
                }
            },
            {
                vUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        vUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        vDown
                    },
                }
            },

            {
                leftArrowUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        leftArrowUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        leftArrowDown
                    },
                }
            },
            {
                rightArrowUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        rightArrowUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        rightArrowDown
                    },
                }
            },
            {
                upArrowUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        upArrowUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        upArrowDown
                    },
                }
            },
            {
                downArrowUp,
                new ActionDependencies()
                {
                    Remove = new ActionAndWeightCompound[]
                    {
                        downArrowUp
                    },
                    Add = new ActionAndWeightCompound[]
                    {
                        downArrowDown
                    },
                }
            },
        };
    }
}

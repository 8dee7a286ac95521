/*
 * Produces an endless stream of simulated pointer actions on a rendered score. GetNextAction hands
 * out the actions of the current sequence one by one, and when that sequence runs out it builds a
 * new one. To build it, GetAction draws an action type from possibleActions, updates the paired
 * modifier keys, picks a valid target kind, and finds a random on-screen point on a note or
 * measure. The action type and that point are then turned into a sequence. possibleActions is the
 * state that carries over between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;


public class SheetActionGenerator : ISimulatedActionGenerator
{
    /// <summary>
    /// Action kinds the generator can name; ConvertToAction maps only Press to a concrete action.
    /// </summary>
    private enum SheetActionType
    {
        Press,
        Drag,
        CtrlDown,
        CtrlUp,
        ShiftDown,
        ShiftUp,
        Delete,
        Esc,
        ScrollUp,
        ScrollDown,
        ZoomIn,
        ZoomOut,
        MoveLeft,
        MoveRight,
    }
    
    /// <summary>
    /// Target kinds allowed per action type; drawing a type missing from this table makes the
    /// dictionary lookup in GetRandomValidObjectType throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<SheetActionType, SheetActionsUtils.PointerHitType[]> objectsValidForAction = new()
    {
        { SheetActionType.Press, new[] { SheetActionsUtils.PointerHitType.SheetMeasure,SheetActionsUtils.PointerHitType.SheetNote } },
        { SheetActionType.Drag, new[] { SheetActionsUtils.PointerHitType.SheetMeasure,SheetActionsUtils.PointerHitType.ScoreInformation,
            SheetActionsUtils.PointerHitType.PartObject} },
    };

    /// <summary>
    /// Pool that GetRandomActionType samples from and ProcessActionDependencies rewrites; it starts
    /// with Press alone.
    /// </summary>
    private readonly HashSet<SheetActionType> possibleActions = new() { SheetActionType.Press };
    /// <summary>
    /// downActions and upActions are parallel lists: index 0 pairs CtrlDown with CtrlUp, index 1
    /// pairs ShiftDown with ShiftUp.
    /// </summary>
    private List<SheetActionType> downActions = new() { SheetActionType.CtrlDown, SheetActionType.ShiftDown };
    private List<SheetActionType> upActions = new() {SheetActionType.CtrlUp, SheetActionType.ShiftUp};

    public ScoreObject ScoreObject;

    public SheetActions SheetActions;

    private IEnumerator<ISimulatedAction> activeActions = null;


    /// <summary>
    /// Needs a SheetActions object in the loaded scene, since its scoreObject is read right after
    /// the lookup.
    /// </summary>
    public SheetActionGenerator()
    {
        SheetActions = UnityEngine.Object.FindObjectOfType<SheetActions>();
        ScoreObject = SheetActions.scoreObject;
    }
    
    public SheetActionGenerator(ScoreObject scoreObject,SheetActions sheetActions)
    {
        ScoreObject = scoreObject;
        SheetActions = sheetActions;
    }

    public ISimulatedAction GetNextAction()
    {
        ISimulatedAction action = null;
        // On the first call activeActions is null, so a sequence is built and the loop runs again
        // to take its first action; an exhausted sequence is replaced within the same call, so the
        // caller only ever receives a non-null action.
        do
        {
            //Check if all parts of this action have been executed
            if (activeActions != null && activeActions.MoveNext())
            {
                action = activeActions.Current; 
            }
            else
            {
                //generate a new random action
                var random = GetAction();
                activeActions = random.GetEnumerator();
            }
        } while(action == null);
           
        return action;
    }

    private IEnumerable<ISimulatedAction> GetAction()
    {
        //Determine the type of the action 
        var actionType = GetRandomActionType();
        // Runs after the draw so that the next draw already sees the paired key state.
        ProcessActionDependencies(actionType);
        
        // Determine the object the action should be executed on
        var objectType = GetRandomValidObjectType(actionType);
        
        // determine the position
        var position = GetPosition(objectType);

        return ConvertToAction(actionType, position);
    }
    

    private SheetActionType GetRandomActionType()
    {
        // The integer Random.Range excludes its upper bound, so with three entries it returns 0 to
        // 2 and the foreach walks the set to that position; an empty set gives Range(0, 0) = 0,
        // skips the loop and falls back to Press.
        var actionNumber = Random.Range(0, possibleActions.Count);
        var i = 0;
        foreach (var actionType in possibleActions)
        {
            if (i == actionNumber) return actionType;
            i++;
        }
        
        return SheetActionType.Press;
    }
    
    private void ProcessActionDependencies(SheetActionType actionType)
    {
        // Drawing CtrlDown swaps it for CtrlUp in the pool, so Ctrl cannot be pressed twice before
        // a release, and drawing CtrlUp swaps back.
        int index = downActions.IndexOf(actionType);
        if (index >= 0)
        {
            possibleActions.Remove(actionType);
            possibleActions.Add(upActions[index]);
            return;
        }

        index = upActions.IndexOf(actionType);
        if (index >= 0)
        {
            possibleActions.Remove(actionType);
            possibleActions.Add(downActions[index]);
            return;
        }
    }
    
    private SheetActionsUtils.PointerHitType GetRandomValidObjectType(SheetActionType actionType)
    {
        var validObjectTypes = objectsValidForAction[actionType];
        var objectNumber = Random.Range(0, validObjectTypes.Length);
        
        return validObjectTypes[objectNumber];
    }

    private IEnumerable<ISimulatedAction> ConvertToAction(SheetActionType actionType, Vector2 position)
    {
        return actionType switch
        {
            SheetActionType.Press => new MouseClickAtPosAction(0, position),
            _ => null
        };
    }
    
    private Vector2 GetPosition(SheetActionsUtils.PointerHitType pointerHitType)
    {
        // Target kinds without a case here give Vector2.zero, which skips the on-screen check.
        return pointerHitType switch
        {
            SheetActionsUtils.PointerHitType.SheetNote =>
                GetScreenPosition(GetRandomNotePressPosition),
            SheetActionsUtils.PointerHitType.SheetMeasure =>
                GetScreenPosition(GetRandomMeasurePressPosition),
            _ =>  Vector2.zero
        };
    }

    /// <summary>
    /// Keeps drawing world points and converting them until one lands on screen, so any point
    /// returned here lies within the screen bounds.
    /// </summary>
    private Vector2 GetScreenPosition(Func<Vector2> func)
    {
        Vector2 position = Vector2.zero;
        
        //check that it is in Screen
        do
        {
            position = func.Invoke();
            position = SheetActions.pointerHitCalculator.WorldToScreenPosition(position);
        } while (!IsInScreen(position));

        return position;
    }

    private bool IsInScreen(Vector2 position)
    {
        // Bounds are inclusive: on a 1920-pixel-wide screen, x = 1920 passes.
        return position.x >= 0 && position.x <= Screen.width && position.y >= 0 && position.y <= Screen.height;
    }

    private Vector2 GetRandomNotePressPosition()
    {
        // Staff, measure and note are drawn in turn, each limited by the count inside the one
        // chosen before it.
        var staffNumber = Random.Range(0, ScoreObject.StaffObjects.Count);
        var measureNumber = Random.Range(0, ScoreObject.StaffObjects[staffNumber].MeasureObjects.Count);
        var noteNumber = Random.Range(0, ScoreObject.StaffObjects[staffNumber].MeasureObjects[measureNumber].NoteObjects
            .Count);

        return ScoreObject.StaffObjects[staffNumber].MeasureObjects[measureNumber].NoteObjects[noteNumber].transform
            .position;
    }

    private Vector2 GetRandomMeasurePressPosition()
    {
        var staffNumber = Random.Range(0, ScoreObject.StaffObjects.Count);
        var measureNumber = Random.Range(0, ScoreObject.StaffObjects[staffNumber].MeasureObjects.Count);
        
        // Returns the measure's world position; GetScreenPosition converts it to screen space.
        return ScoreObject.StaffObjects[staffNumber].MeasureObjects[measureNumber].transform.position;
    }
}

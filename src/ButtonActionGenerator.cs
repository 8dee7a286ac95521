/*
 * Produces an endless stream of simulated input steps by drawing weighted compound actions at
 * random and handing out their steps one per call. GetNextAction plays out the current compound's
 * enumerator, and when that is used up it calls GetRandomCompoundAction. That method sums the
 * current weights, draws an entry with ChooseWeighted, and applies the entry's dependency rules to
 * the shared pool before its steps are played.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ButtonActionGenerator : ISimulatedActionGenerator
{
    private readonly ButtonActionsDefinitions actions = new ButtonActionsDefinitions();
    private readonly Func<ActionAndWeightCompound, float> weightFunction;

    /// <summary>
    /// Enumerator over the steps of the compound now being played. It is null until the first call
    /// to GetNextAction.
    /// </summary>
    private IEnumerator<ISimulatedAction> activeActions;


    public ButtonActionGenerator()
    {
        weightFunction = (item) => item.weight;
    }

    public ISimulatedAction GetNextAction()
    {
        ISimulatedAction result = null;
        do
        {
            // A null or exhausted enumerator falls through to drawing a new compound. The continue
            // jumps to the loop test, which ends the loop once result holds a step.
            if (activeActions != null && activeActions.MoveNext())
            {
                result = activeActions.Current;
                continue;
            }

            IEnumerable<ISimulatedAction> actions = GetRandomCompoundAction();
            if (actions == null)
            {
                Debug.Log("wa");
            }
            activeActions = actions.GetEnumerator();
        } while (result == null);

        return result;

    }

    private IEnumerable<ISimulatedAction> GetRandomCompoundAction()
    {
        float totalWeight = 0;
        foreach (ActionAndWeightCompound item in actions.PossibleActions)
        {
            totalWeight += item.weight;
        }

        ActionAndWeightCompound randomCompoundAction = ChooseWeighted(actions.PossibleActions, weightFunction, totalWeight);

        ProcessActionDependencies(randomCompoundAction);

        return randomCompoundAction.action;
    }

    private void ProcessActionDependencies(ActionAndWeightCompound actionAndWeight)
    {
        if (!actions.ActionDependencies.TryGetValue(actionAndWeight, out ActionDependencies dependencies))
        {
            return;
        }

        foreach (var item in dependencies.Remove)
        {
            actions.PossibleActions.Remove(item);
        }

        foreach (var item in dependencies.Add)
        {
            actions.PossibleActions.Add(item);
        }
    }

    // It relies on the fact that includes all possible elements and total weight
    // is calculated properly.
    private static T ChooseWeighted<T>(IEnumerable<T> elements, Func<T, float> weightFunction, float totalWeight)
    {
        // With weights 5, 3 and 2 and a total of 10, a draw of 0.65 gives a threshold of 6.5.
        // Subtracting 5 leaves 1.5 and subtracting 3 gives -1.5, so the second item is returned.
        // If the loop ends without reaching zero, default(T) is returned.
        float threshold = UnityEngine.Random.value * totalWeight;

        foreach (T item in elements)
        {
            threshold -= weightFunction(item);
            if (threshold <= 0)
            {
                return item;
            }
        }
        return default(T);
    }
}

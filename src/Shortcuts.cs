/*
 * RepeatingAction runs an action through coroutines on a given MonoBehaviour: once, then again at
 * fixed intervals, until Stop is called or an optional condition turns false. ShortcutManager
 * keeps key combinations in a tree where each level is one step of a combination. CheckShortcuts
 * walks the held keys down that tree and fires OnPress on the deepest shortcut whose last key went
 * down. That shortcut then stays pressed, and no other can fire, until a key on its path is
 * released; at that point OnRelease runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RepeatingAction {

    public const float DefaultFirstInterval = 0.5f;
    public const float DefaultInterval = 0.05f;

    private readonly MonoBehaviour behaviour;
    private readonly Action onEndAction;
    private readonly IEnumerator repeatActionRoutine;
    private readonly IEnumerator checkRepeatConditionRoutine;

    public RepeatingAction(MonoBehaviour behaviour, Action action, Action onEndAction = null, Func<bool> shouldRepeat = null, bool delayFirstAction = false,
                           float firstInterval = DefaultFirstInterval, float interval = DefaultInterval) {
        this.behaviour = behaviour;
        this.onEndAction = onEndAction;

        if (shouldRepeat != null) {
            checkRepeatConditionRoutine = CheckRepeatCondition(shouldRepeat);
            behaviour.StartCoroutine(checkRepeatConditionRoutine);
        }
        repeatActionRoutine = RepeatAction(action, delayFirstAction, firstInterval, interval);
        behaviour.StartCoroutine(repeatActionRoutine);
    }

    /// <summary>
    /// Both callers and CheckRepeatCondition can call this, and each call invokes onEndAction.
    /// </summary>
    public void Stop() {
        if (checkRepeatConditionRoutine != null) {
            behaviour.StopCoroutine(checkRepeatConditionRoutine);
        }
        if (repeatActionRoutine != null) {
            behaviour.StopCoroutine(repeatActionRoutine);
        }
        onEndAction?.Invoke();
    }

    private IEnumerator CheckRepeatCondition(Func<bool> shouldRepeat) {
        // The first check waits a frame, so the repeat has started before Stop can stop it.
        yield return null;
        while (shouldRepeat.Invoke()) {
            yield return null;
        }
        Stop();
    }

    private IEnumerator RepeatAction(Action action, bool delayFirstAction, float firstInterval, float actionInterval) {
        if (!delayFirstAction) {
            action.Invoke();
        }
        // This wait happens whether or not the first action ran. With the defaults, the action
        // runs at 0s, 0.5s, 0.55s, 0.6s and so on; with delayFirstAction set, it first runs at
        // 0.5s.
        yield return new UnityService.WaitForSeconds(firstInterval);
        while (true) {
            action.Invoke();
            yield return new UnityService.WaitForSeconds(actionInterval);
        }
    }
}

public class ShortcutManager {

    public class ShortcutManagerNode {
        public ShortcutManagerNode Parent;
        public Dictionary<KeyCode, ShortcutManagerNode> NextNodes;
        public Action OnPress;
        public Action OnRelease;
        /// <summary>
        /// Number of keys from the root to this node, where the root is 0; the leaf of an n-key
        /// shortcut has Depth n.
        /// </summary>
        public int Depth;
        public KeyCode Key;
    }

    private ShortcutManagerNode root;
    private ShortcutManagerNode pressedNode;
    private List<ShortcutManagerNode> nodesWithTriggeredActions;

    public ShortcutManager() {
        root = new ShortcutManagerNode();
        root.Depth = 0;
        nodesWithTriggeredActions = new List<ShortcutManagerNode>();
    }
    
    public void CheckShortcuts() {
        if (pressedNode != null) {
            bool stillPressed = true;
            // Checks every key on the path from the pressed leaf up to the root, which is excluded
            // because it has no Parent.
            for (ShortcutManagerNode node = pressedNode; node.Parent != null; node = node.Parent) {
                if (!UnityService.GetKey(node.Key)) {
                    pressedNode.OnRelease?.Invoke();
                    stillPressed = false;
                    break;
                }
            }
            // While the whole combination is still held, no other shortcut is searched for or
            // fired.
            if (stillPressed) {
                return;
            }
        }
        nodesWithTriggeredActions.Clear();
        checkShortcuts(root);
        pressedNode = null;
        foreach (ShortcutManagerNode node in nodesWithTriggeredActions) {
            // The deepest node wins. With {S} and {Ctrl}{S} registered, holding Ctrl and pressing
            // S adds both, and the depth-2 node fires. On a tie, the first node found is kept.
            if (pressedNode == null || node.Depth > pressedNode.Depth) {
                pressedNode = node;
            }
        }
        if (pressedNode != null) {
            pressedNode.OnPress?.Invoke();
        }
    }

    public void RegisterShortcut(KeyCode[][] keyCodesArray, Action onPress, Action onRelease = null) {
        registerShortcut(root, keyCodesArray, onPress, onRelease);
    }

    private void checkShortcuts(ShortcutManagerNode node) {
        if (node.NextNodes == null) {
            return;
        }
        foreach (KeyValuePair<KeyCode, ShortcutManagerNode> kvp in node.NextNodes) {
            if (UnityService.GetKey(kvp.Key)) {
                // A node with OnPress counts as a leaf: its children are never searched. It fires
                // only on the frame its key goes down.
                if (kvp.Value.OnPress != null) {
                    if (UnityService.GetKeyDown(kvp.Key)) {
                        nodesWithTriggeredActions.Add(kvp.Value);
                    }
                } else {
                    checkShortcuts(kvp.Value);
                }
            }
        }
    }

    private void registerShortcut(ShortcutManagerNode parent, KeyCode[][] keyCodesArray, Action onPress, Action onRelease) {
        if (parent.NextNodes == null) {
            parent.NextNodes = new Dictionary<KeyCode, ShortcutManagerNode>();
        }
        // Each entry of the array lists alternative keys for one step, and each alternative gets
        // its own branch. For example, {{LeftControl,RightControl},{S}} builds two paths. Nodes
        // already present from earlier registrations are reused. An empty array throws here.
        foreach (KeyCode key in keyCodesArray[parent.Depth]) {
            ShortcutManagerNode node;
            if (!parent.NextNodes.TryGetValue(key, out node)) {
                node = new ShortcutManagerNode();
                node.Depth = parent.Depth + 1;
                node.Parent = parent;
                node.Key = key;
                parent.NextNodes[key] = node;
            }
            if (node.Depth < keyCodesArray.Length) {
                registerShortcut(node, keyCodesArray, onPress, onRelease);
            } else {
                // Registering the same path again overwrites both callbacks.
                node.OnPress = onPress;
                node.OnRelease = onRelease;
            }
        }
    }
}

/*
 * Runs a sequence of timed visual sections, each passing through entering, staying and exiting
 * phases. A VisualSequence subclass supplies the section count, the phase durations and the
 * visuals; the manager tracks the current index and phase in a CurrentSectionInfo and needs Update
 * called every frame. Update first handles key or touch input to skip forward, skip back or end,
 * then advances the phases by comparing the clock with the saved start time. After the last
 * section exits, or on a forced end, the sequence's End is called and Update stops acting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyrolia {
    public class VisualSequenceManager {
        /// <summary>
        /// TouchSkipType uses the same values, choosing which action a new touch triggers.
        /// </summary>
        public enum InputType { Forward, Backward, End };
        /// <summary>
        /// None means the sequence has not started or has ended, and Update returns early in that
        /// state.
        /// </summary>
        private enum SectionState { None, Entering, Staying, Exiting }

        public abstract class VisualSequence {
            public bool AutoStart = true;
            public bool CanGoForward = true;
            public bool CanGoBackward;
            public bool CanForcefullyEnd;
            public bool AutoManageEnabledSections = true;

            /// <summary>
            /// These make a user skip start the next section at once instead of playing its
            /// entrance.
            /// </summary>
            public bool SkipSectionEntranceOnSkipForward;
            public bool SkipSectionEntranceOnSkipBackward;

            public List<KeyCode> OverrideSkipForwardKeys;
            public List<KeyCode> OverrideSkipBackwardKeys;
            public List<KeyCode> OverrideForcedEndKeys;
            public InputType TouchSkipType;

            public abstract int GetSectionCount();
            public abstract float GetSectionDuration(int sectionIndex);
            public abstract float GetSectionEnterDuration(int sectionIndex);
            public abstract float GetSectionExitDuration(int sectionIndex);
            public abstract void SetEnabledSection(int sectionIndex, bool enable);
            public abstract void EnterSection(int sectionIndex, float duration, bool isForward, bool doSkip);
            public abstract void ExitSection(int sectionIndex, float duration, bool isForward, bool doSkip);
            public abstract void ResetAnimatingSection(int sectionIndex);
            public abstract void End(bool wasForced);

            public static List<KeyCode> GetDefaultForwardKeys () {
                var k = new List<KeyCode>();
                k.Add(KeyCode.Space);
                k.Add(KeyCode.Return);
                k.Add(KeyCode.KeypadEnter);
                k.Add(KeyCode.Mouse0);
                return k;
            }

            public static List<KeyCode> GetDefaultBackwardKeys () {
                var k = new List<KeyCode>();
                k.Add(KeyCode.LeftArrow);
                return k;
            }

            public static List<KeyCode> GetDefaultForcedEndKeys () {
                var k = new List<KeyCode>();
                k.Add(KeyCode.Escape);
                return k;
            }
        }

        /// <summary>
        /// StartTime is when the section began entering; the stay and exit phases follow it back to
        /// back, offset by the saved durations.
        /// </summary>
        private class CurrentSectionInfo {
            public int Index;
            public SectionState State;
            public float StartTime;
            public float Duration;
            public float EnterDuration;
            public float ExitDuration;
        }

        private VisualSequence sequence;
        private CurrentSectionInfo sectionInfo;

        private List<KeyCode> skipForwardKeys;
        private List<KeyCode> skipBackwardKeys;
        private List<KeyCode> forcedEndKeys;

        /// <summary>
        /// Keys are set up before anything else, and with AutoStart the first section begins
        /// entering right away.
        /// </summary>
        public VisualSequenceManager (VisualSequence sequence) {
            SetupKeys(sequence);

            this.sequence = sequence;
            sectionInfo = new CurrentSectionInfo();
            if (sequence.AutoStart) {
                Start();
            }
        }

        /// <summary>
        /// Each list stays null when its action is disabled; Update checks CanGoForward,
        /// CanGoBackward and CanForcefullyEnd before asking for input, so a null list is never
        /// read. RightArrow is added to the default forward keys only when backward skipping also
        /// exists, pairing it with LeftArrow.
        /// </summary>
        private void SetupKeys (VisualSequence sequence) {
            if (sequence.CanGoForward) {
                if (sequence.OverrideSkipForwardKeys == null) {
                    skipForwardKeys = VisualSequence.GetDefaultForwardKeys();
                    if (sequence.CanGoBackward) {
                        skipForwardKeys.Add(KeyCode.RightArrow);
                    }
                } else {
                    skipForwardKeys = sequence.OverrideSkipForwardKeys;
                }
            }
            if (sequence.CanGoBackward) {
                if (sequence.OverrideSkipBackwardKeys == null) {
                    skipBackwardKeys = VisualSequence.GetDefaultBackwardKeys();
                } else {
                    skipBackwardKeys = sequence.OverrideSkipBackwardKeys;
                }
            }
            if (sequence.CanForcefullyEnd) {
                if (sequence.OverrideForcedEndKeys == null) {
                    forcedEndKeys = VisualSequence.GetDefaultForcedEndKeys();
                } else {
                    forcedEndKeys = sequence.OverrideForcedEndKeys;
                }
            }
        }

        /// <summary>
        /// Every section is disabled first, and Index is set to -1 so that the forward EnterSection
        /// lands on section 0.
        /// </summary>
        public void Start () {
            int sectionCount = sequence.GetSectionCount();
            for (int i = 0; i < sectionCount; i++) {
                SetEnabledSection(i, false);
            }

            sectionInfo.Index = -1;
            EnterSection(true, false);
        }

        /// <summary>
        /// Only one input acts per frame, in the order end, forward, backward. A skip resets an
        /// animating section, exits it instantly and enters the neighbour, after which
        /// AutoAdvanceSections runs against the new start time.
        /// </summary>
        public void Update (bool allowInput = true) {
            if (sectionInfo.State == SectionState.None) {
                return;
            }

            if (allowInput) {
                if (sequence.CanForcefullyEnd && HasPressedInput(InputType.End)) {
                    End(true);
                } else if (sequence.CanGoForward && HasPressedInput(InputType.Forward)) {
                    ResetCurrentSectionIfAnimating();
                    ExitCurrentSection(isForward: true, isForced: true);
                    EnterSection(isForward: true, isForced: true);
                } else if (sequence.CanGoBackward && HasPressedInput(InputType.Backward)) {
                    ResetCurrentSectionIfAnimating();
                    ExitCurrentSection(isForward: false, isForced: true);
                    EnterSection(isForward: false, isForced: true);
                }
            }

            AutoAdvanceSections();
        }

        /// <summary>
        /// The checks cascade within one call. For example, with StartTime 10, enter 1, stay 3 and
        /// exit 0.5, the section is Staying after time 11, starts exiting after 14, and the next
        /// section enters after 14.5.
        /// </summary>
        private void AutoAdvanceSections () {
            float time = UnityService.time;
            if (sectionInfo.State == SectionState.Entering && time > sectionInfo.StartTime + sectionInfo.EnterDuration) {
                sectionInfo.State = SectionState.Staying;
            }
            if (sectionInfo.State == SectionState.Staying && time > sectionInfo.StartTime + sectionInfo.EnterDuration + sectionInfo.Duration) {
                ExitCurrentSection(isForward: true, isForced: false);
                sectionInfo.State = SectionState.Exiting;
            }
            if (sectionInfo.State == SectionState.Exiting && time > sectionInfo.StartTime + sectionInfo.EnterDuration + sectionInfo.Duration + sectionInfo.ExitDuration) {
                EnterSection(isForward: true, isForced: false);
            }
        }

        /// <summary>
        /// Moving forward from the last index ends the sequence without a forced flag. Moving back
        /// from section 0 clamps the index to 0, so that section is entered again. A zero enter
        /// duration always makes the entrance instant.
        /// </summary>
        private void EnterSection (bool isForward, bool isForced) {
            if (sectionInfo.Index < sequence.GetSectionCount() - 1 || !isForward) {
                if (sectionInfo.Index >= 0) {
                    SetEnabledSection(sectionInfo.Index, false);
                }

                sectionInfo.Index += isForward ? 1 : -1;
                if (sectionInfo.Index < 0) {
                    sectionInfo.Index = 0;
                }

                SaveTimesAndDurations();
                sectionInfo.State = SectionState.Entering;

                bool instantEnter = isForced && (isForward ? sequence.SkipSectionEntranceOnSkipForward : sequence.SkipSectionEntranceOnSkipBackward);
                instantEnter |= sectionInfo.EnterDuration == 0.0;

                SetEnabledSection(sectionInfo.Index, true);
                sequence.EnterSection(sectionInfo.Index, sectionInfo.EnterDuration, isForward, instantEnter);
            } else {
                End(false);
            }
        }

        private void ExitCurrentSection (bool isForward, bool isForced) {
            // Forced exits from user skips are always instant, as are exits whose exit duration is
            // zero.
            bool instantExit = isForced || sectionInfo.ExitDuration == 0.0;
            sequence.ExitSection(sectionInfo.Index, sectionInfo.ExitDuration, isForward, instantExit);
        }

        /// <summary>
        /// A section that is only staying is not reset; its exit alone handles it.
        /// </summary>
        private void ResetCurrentSectionIfAnimating () {
            if (sectionInfo.Index >= 0 && sectionInfo.Index < sequence.GetSectionCount()) {
                if (sectionInfo.State == SectionState.Entering || sectionInfo.State == SectionState.Exiting) {
                    sequence.ResetAnimatingSection(sectionInfo.Index);
                    SetEnabledSection(sectionInfo.Index, false);
                }
            }
        }

        /// <summary>
        /// Durations are read once per entry, so later changes in the sequence affect only the next
        /// section entered.
        /// </summary>
        private void SaveTimesAndDurations () {
            sectionInfo.StartTime = UnityService.time;
            sectionInfo.Duration = sequence.GetSectionDuration(sectionInfo.Index);
            sectionInfo.EnterDuration = sequence.GetSectionEnterDuration(sectionInfo.Index);
            sectionInfo.ExitDuration = sequence.GetSectionExitDuration(sectionInfo.Index);
        }

        /// <summary>
        /// When AutoManageEnabledSections is false, the sequence handles visibility itself and
        /// these calls do nothing.
        /// </summary>
        private void SetEnabledSection (int sectionIndex, bool enabled) {
            if (!sequence.AutoManageEnabledSections) return;
            sequence.SetEnabledSection(sectionIndex, enabled);
        }

        /// <summary>
        /// Setting State to None first makes later Update calls return early.
        /// </summary>
        private void End (bool wasForced) {
            sectionInfo.State = SectionState.None;
            sequence.End(wasForced);
        }

        private bool HasPressedInput (InputType inputType) {
            // Not replacing a function call with a variable in case it locks execution.
            if (UnityService.anyKeyDown) {
                // A key list is searched only on frames where some key went down.
                List<KeyCode> keys = null;
                switch (inputType) {
                case InputType.Forward:
                    keys = skipForwardKeys;
                    break;
                case InputType.Backward:
                    keys = skipBackwardKeys;
                    break;
                case InputType.End:
                    keys = forcedEndKeys;
                    break;
                }
                if (HasPressedAnyKeys(keys)) return true;
            }

            // A touch counts only for the one action named by TouchSkipType.
            if (inputType == sequence.TouchSkipType && HasTouched()) {
                return true;
            }

            return false;
        }

        private bool HasPressedAnyKeys (List<KeyCode> keys) {
            int count = keys.Count;
            for (int i = 0; i < count; i++) {
                if (UnityService.GetKeyDown(keys[i])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only touches in their Began phase count, so a held finger triggers once.
        /// </summary>
        private bool HasTouched () {
            int count = UnityService.touchCount;
            for (int i = 0; i < count; i++) {
                if (UnityService.GetTouch(i).phase == TouchPhase.Began) {
                    return true;
                }
            }

            return false;
        }
    }
}

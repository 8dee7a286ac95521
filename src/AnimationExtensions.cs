/*
 * Inspects and drives the clips of a legacy Animation component by iterating its AnimationState
 * entries. The getters read only the first state, while setters apply to every state, so they suit
 * components with one clip. Direction is carried by the sign of speed: SetBackwards and
 * SetForwards flip signs, and IsForwards and IsBackwards test them.
 */
using UnityEngine;

public static class AnimationExtensions {

    public static AnimationState GetAnimationState(this Animation anim) {
        // Returns the first state only, or null when the component has no clips.
        foreach (AnimationState state in anim) {
            return state;
        }

        return null;
    }

    public static float GetNormalizedTime(this Animation anim) {
        foreach (AnimationState state in anim) {
            return state.normalizedTime;
        }

        return 0f;
    }

    public static float GetSecondsToEnd(this Animation anim) {
        foreach (AnimationState state in anim) {
            // The first state with nonzero speed decides; with length 2, time 0.5 and speed 0.5
            // the result is (2 - 0.5) / 0.5 = 3 seconds.
            if (state.speed > 0f) {
                return (state.length - state.time) / state.speed;
            } else if (state.speed < 0f) {
                // Playing backwards, the end is time 0, so time 1 at speed -2 gives 0.5 seconds.
                return -1f * (state.time / state.speed);
            }
        }

        // Reached when there are no clips or every speed is zero.
        return Mathf.Infinity;
    }

    public static void SetSpeed(this Animation anim, float speed) {
        foreach (AnimationState state in anim) {
            state.speed = speed;
        }
    }

    public static void SetSpeedMultiplier(this Animation anim, float mult) {
        foreach (AnimationState state in anim) {
            state.speed *= mult;
        }
    }

    public static void SetBackwards(this Animation anim) {
        foreach (AnimationState state in anim) {
            if (state.speed > 0f) {
                state.speed = -state.speed;
            }

            // If the animation was at the beginning, move it to the end
            if (state.normalizedTime == 0f) {
                state.normalizedTime = 1f;
            }
        }
    }

    public static void SetForwards(this Animation anim) {
        foreach (AnimationState state in anim) {
            if (state.speed < 0f) {
                state.speed = -state.speed;
            }
        }
    }

    public static void SetAtEnd(this Animation anim) {
        foreach (AnimationState state in anim) {
            state.normalizedTime = 1f;
        }
    }

    public static void SetAtBeginning(this Animation anim) {
        foreach (AnimationState state in anim) {
            state.normalizedTime = 0f;
        }
    }

    public static bool IsForwards(this Animation anim) {
        foreach (AnimationState state in anim) {
            if (state.speed < 0f) {
                return false;
            }
        }

        // A zero-speed state or an empty component counts as both forwards and backwards.
        return true;
    }

    public static bool IsBackwards(this Animation anim) {
        foreach (AnimationState state in anim) {
            if (state.speed > 0f) {
                return false;
            }
        }

        return true;
    }
}

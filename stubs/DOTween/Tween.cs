// Stand-in for DOTween's Tween: a timed animation that the frame loop advances, with its play state and callbacks.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract partial class Tween
    {
        internal object target;
        internal float duration;          // one loop, in seconds
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true;
        internal bool relative;
        internal float position;          // elapsed seconds over all loops
        internal bool playing = true;     // a new tween plays from the next frame
        internal bool playPending = true; // OnPlay fires on the next step
        internal bool active = true;      // false once killed
        internal bool completed;
        internal bool nested;             // driven by its Sequence, not by the frame loop
        internal TweenCallback onComplete, onPlay, onRewind;

        public bool isBackwards;

        protected Tween(object target) {
            this.target = target;
            DOTween.Add(this);
        }

        internal float FullDuration => duration * loops;

        // Sets every value to what it is at the given elapsed time.
        internal abstract void Apply(float at);

        // Where in the current loop the given elapsed time falls, from 0 to 1 (yoyo loops run back).
        internal float LoopFraction(float at) {
            if (duration <= 0f) return 1f;
            int loop = (int)(at / duration);
            if (loop >= loops) loop = loops - 1;
            float fraction = (at - loop * duration) / duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) fraction = 1f - fraction;
            return fraction;
        }

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        internal void Step(float deltaTime) {
            if (TargetDestroyed) { Kill(); return; }
            if (playPending) {
                playPending = false;
                onPlay?.Invoke();
                if (!active || !playing) return;
            }
            float to = position + (isBackwards ? -deltaTime : deltaTime);
            if (to >= FullDuration && !isBackwards) { Complete(); return; }
            if (to <= 0f && isBackwards) { Rewind(); return; }
            position = to;
            completed = false;
            Apply(position);
        }

        public void Complete() {
            if (!active || completed) return;
            position = FullDuration;
            Apply(position);
            playing = false;
            playPending = false;
            completed = true;
            onComplete?.Invoke();
            if (autoKill && !nested) Kill();
        }

        // There are no delays here, so includeDelay changes nothing.
        public void Rewind(bool includeDelay = true) {
            if (!active) return;
            position = 0f;
            Apply(position);
            playing = false;
            playPending = false;
            completed = false;
            onRewind?.Invoke();
        }

        public void Restart() {
            if (!active) return;
            position = 0f;
            Apply(position);
            completed = false;
            isBackwards = false;
            Resume();
        }

        public void Kill(bool complete = false) {
            if (!active) return;
            if (complete) Complete();
            active = false;
            playing = false;
            DOTween.Remove(this);
        }

        public void Pause() {
            playing = false;
            playPending = false;
        }

        public void PlayForward() {
            isBackwards = false;
            if (position < FullDuration) Resume();
        }

        public void PlayBackwards() {
            isBackwards = true;
            if (position > 0f) Resume();
        }

        private void Resume() {
            if (!active || playing) return;
            playing = true;
            playPending = true;
        }

        public bool IsPlaying() => active && playing;

        public bool IsComplete() => active && completed;
    }
}

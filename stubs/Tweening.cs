// Stand-in for the tweening library (DG.Tweening): the DO... shortcuts that src/ calls, advanced in
// the engine's frame loop. A tween takes its start value when it starts and runs onComplete once.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        Linear,
        InQuad,
        InCubic
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public class Tweener
    {
        internal Component target;
        internal Func<Action<float>> begin;
        Action<float> apply;
        internal float duration;
        float elapsed;
        int loops = 1;
        LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        bool autoKill = true, backwards, playing = true;
        public Action onComplete;

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        // -1 loops for ever.
        public Tweener SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        // Kept after its end, so that it can be rewound or played backwards.
        public Tweener SetAutoKill(bool autoKill)
        {
            this.autoKill = autoKill;
            return this;
        }

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>
        /// The complete argument is ignored in this stub, so the tween is only removed and
        /// onComplete never runs. DOTween's Kill(true) first sends the tween to its end value and
        /// then fires its completion callback.
        /// </summary>
        public void Kill(bool complete)
        {
            DOTween.tweens.Remove(this);
        }

        // Back to the start value, paused.
        public void Rewind()
        {
            elapsed = 0;
            playing = backwards = false;
            if (apply != null)
            {
                Apply(0);
            }
        }

        public void PlayBackwards()
        {
            backwards = playing = true;
        }

        internal void Update(float dt)
        {
            if (!playing)
            {
                return;
            }
            if (apply == null)
            {
                apply = begin();
            }
            elapsed += backwards ? -dt : dt;
            if (backwards && elapsed <= 0)
            {
                elapsed = 0;
                playing = false;
                Apply(0);
                return;
            }
            float total = duration * loops;
            if (loops < 0 || elapsed < total)
            {
                int cycle = duration > 0 ? (int)(elapsed / duration) : 0;
                float f = duration > 0 ? (elapsed - cycle * duration) / duration : 1;
                Apply(loopType == LoopType.Yoyo && cycle % 2 == 1 ? 1 - f : f);
                return;
            }
            elapsed = total;
            playing = false;
            Apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1);
            if (!backwards)
            {
                Complete();
            }
        }

        void Complete()
        {
            if (autoKill)
            {
                DOTween.tweens.Remove(this);
            }
            if (onComplete != null)
            {
                Engine.Guard(() => onComplete());
            }
        }

        void Apply(float f)
        {
            if (apply == null)
            {
                return;
            }
            switch (ease)
            {
                case Ease.Linear:
                    break;
                case Ease.InQuad:
                    f = f * f;
                    break;
                case Ease.InCubic:
                    f = f * f * f;
                    break;
                default:
                    f = f * (2 - f);
                    break;
            }
            apply(f);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tweener> tweens = new List<Tweener>();

        // A tween whose target was destroyed just stops.
        internal static void Update(float dt)
        {
            foreach (Tweener t in tweens.ToArray())
            {
                if (t.target.gameObject.destroyed)
                {
                    tweens.Remove(t);
                }
                else if (tweens.Contains(t))
                {
                    t.Update(dt);
                }
            }
        }

        internal static Tweener To(Component target, float duration, Func<Action<float>> begin)
        {
            var t = new Tweener { target = target, duration = duration, begin = begin };
            tweens.Add(t);
            return t;
        }

        internal static Tweener Float(Component target, float duration, Func<float> get, Action<float> set, float end)
        {
            return To(target, duration, () =>
            {
                float from = get();
                return f => set(from + (end - from) * f);
            });
        }

        internal static Tweener Move(Transform t, float duration, bool local, Func<Vector3, Vector3> end)
        {
            return To(t, duration, () =>
            {
                Vector3 from = local ? t.localPosition : t.position;
                Vector3 to = end(from);
                return f =>
                {
                    Vector3 v = from + (to - from) * f;
                    if (local)
                    {
                        t.localPosition = v;
                    }
                    else
                    {
                        t.position = v;
                    }
                };
            });
        }

        internal static Tweener Fade(Component target, float duration, Func<Color> get, Action<Color> set, Color? end, float alpha)
        {
            return To(target, duration, () =>
            {
                Color from = get();
                Color to = end ?? new Color(from.r, from.g, from.b, alpha);
                return f => set(Color.Lerp(from, to, f));
            });
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// snapping is ignored in this stub. In DOTween, passing true rounds the moved values to
        /// whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Move(t, duration, false, from => endValue);
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
        {
            return DOTween.Move(t, duration, false, from => new Vector3(from.x, endValue, from.z));
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
        {
            return DOTween.Move(t, duration, true, from => new Vector3(from.x, endValue, from.z));
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.To(t, duration, () =>
            {
                Vector3 from = t.localScale;
                return f => t.localScale = from + (endValue - from) * f;
            });
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform t, float endValue, float duration)
        {
            return DOTween.Float(t, duration, () => t.localScale.x, v => t.localScale = new Vector3(v, t.localScale.y, t.localScale.z), endValue);
        }

        // Random offsets around the start, fading out, back at the start at the end.
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            Tweener tween = DOTween.To(t, duration, () =>
            {
                Vector3 from = t.position;
                return f =>
                {
                    float size = f >= 1 ? 0 : strength * (fadeOut ? 1 - f : 1);
                    double angle = UnityEngine.Random.rng.NextDouble() * Math.PI * 2;
                    t.position = from + new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle)) * size;
                };
            });
            return tween.SetEase(Ease.Linear);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return DOTween.Fade(target, duration, () => target.color, c => target.color = c, endValue, 0);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return DOTween.Fade(target, duration, () => target.color, c => target.color = c, null, endValue);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.Float(target, duration, () => target.fillAmount, v => target.fillAmount = v, endValue);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return DOTween.Fade(target, duration, () => target.color, c => target.color = c, endValue, 0);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.Fade(target, duration, () => target.color, c => target.color = c, null, endValue);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Float(target, duration, () => target.alpha, v => target.alpha = v, endValue);
        }

        // Kills every tween of the target.
        public static void DOKill(this Component target)
        {
            DOTween.tweens.RemoveAll(t => t.target == target);
        }
    }
}

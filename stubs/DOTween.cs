// A small working replacement for the DOTween library, which is not served: only the members that
// the scripts call. Sequences really tween, advanced by Time.deltaTime from a behaviour on a hidden
// object that level loads keep.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {

    public enum LogBehaviour { Verbose }

    public enum Ease { Linear, InQuad, OutQuad, InCirc, OutCirc, InOutBounce }

    public delegate void TweenCallback();

    public abstract class Tween {
        internal float Duration;

        /// <summary>
        /// Moves to t seconds after the tween's own start.
        /// </summary>
        internal abstract void Goto(float t);
    }

    public class Tweener : Tween {
        private readonly Func<Action<float>> _begin;
        private Action<float> _apply;
        private Ease _ease = Ease.OutQuad;

        /// <summary>
        /// begin reads the start value when the tween first runs and returns the setter of the
        /// eased progress.
        /// </summary>
        internal Tweener(float duration, Func<Action<float>> begin) {
            Duration = duration;
            _begin = begin;
        }

        public Tweener SetEase(Ease ease) {
            _ease = ease;
            return this;
        }

        internal override void Goto(float t) {
            if(_apply == null) {
                _apply = _begin();
            }
            _apply(Evaluate(Duration > 0 ? Math.Min(t / Duration, 1.0f) : 1.0f));
        }

        private float Evaluate(float t) {
            switch(_ease) {
            case Ease.Linear:
                return t;
            case Ease.InQuad:
                return t * t;
            case Ease.InCirc:
                return 1 - (float)Math.Sqrt(1 - t * t);
            case Ease.OutCirc:
                return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
            case Ease.InOutBounce:
                return t < 0.5f ? (1 - Bounce(1 - 2 * t)) / 2 : (1 + Bounce(2 * t - 1)) / 2;
            default:
                return t * (2 - t);
            }
        }

        // Bounces into 1: four parabolas, each lower than the one before.
        private static float Bounce(float t) {
            if(t < 1 / 2.75f) {
                return 7.5625f * t * t;
            } else if(t < 2 / 2.75f) {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            } else if(t < 2.5f / 2.75f) {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }

    internal class Callback : Tween {
        private readonly TweenCallback _callback;

        internal Callback(TweenCallback callback) { _callback = callback; }

        internal override void Goto(float t) { _callback(); }
    }

    public class Sequence : Tween {
        private readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
        internal float Created, Elapsed;

        internal bool Done {
            get { return _items.Count == 0; }
        }

        public Sequence Append(Tween tween) { return Insert(Duration, tween); }

        public Sequence Insert(float atPosition, Tween tween) {
            _items.Add(new KeyValuePair<float, Tween>(atPosition, tween));
            Duration = Math.Max(Duration, atPosition + tween.Duration);
            return this;
        }

        public Sequence AppendInterval(float interval) {
            Duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) { return Append(new Callback(callback)); }

        /// <summary>
        /// Runs each item whose time has come; an item is dropped once it has reached its end.
        /// </summary>
        internal override void Goto(float t) {
            foreach(KeyValuePair<float, Tween> item in _items.ToArray()) {
                if(t >= item.Key) {
                    item.Value.Goto(t - item.Key);
                    if(t - item.Key >= item.Value.Duration) {
                        _items.Remove(item);
                    }
                }
            }
        }
    }

    public static class DOTween {
        private static TweenDriver _driver;

        /// <summary>
        /// All three arguments are ignored here, while DOTween uses them for recycling, safe mode
        /// and logging. Only the driver object is made.
        /// </summary>
        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) {
            Driver();
        }

        /// <summary>
        /// The sequence plays from the next frame.
        /// </summary>
        public static Sequence Sequence() {
            Sequence seq = new Sequence { Created = Time.time };
            Driver().Running.Add(seq);
            return seq;
        }

        private static TweenDriver Driver() {
            if(_driver == null || !GameObject.Scene.Contains(_driver.gameObject)) {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _driver = go.AddComponent<TweenDriver>();
            }
            return _driver;
        }
    }

    internal class TweenDriver : MonoBehaviour {
        internal readonly List<Sequence> Running = new List<Sequence>();

        private void Update() {
            foreach(Sequence seq in Running.ToArray()) {
                if(seq.Created < Time.time) {
                    seq.Elapsed += Time.deltaTime;
                    seq.Goto(seq.Elapsed);
                    if(seq.Done) {
                        Running.Remove(seq);
                    }
                }
            }
        }
    }

    public static class ShortcutExtensions {

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) {
            return new Tweener(duration, () => {
                float from = target.position.x;
                return k => target.position.x = Lerp(from, endValue, k);
            });
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) {
            return new Tweener(duration, () => {
                float from = target.position.y;
                return k => target.position.y = Lerp(from, endValue, k);
            });
        }

        /// <summary>
        /// Each Euler angle is interpolated straight from its stored value, so 350 to 10 degrees
        /// turns back through 180. DOTween's default rotate mode takes the shortest way instead.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) {
            return new Tweener(duration, () => {
                Vector3 from = target.localRotation.eulerAngles;
                return k => target.localRotation.eulerAngles = new Vector3(Lerp(from.x, endValue.x, k),
                    Lerp(from.y, endValue.y, k), Lerp(from.z, endValue.z, k));
            });
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) {
            return new Tweener(duration, () => {
                float from = target.volume;
                return k => target.volume = Lerp(from, endValue, k);
            });
        }

        private static float Lerp(float from, float to, float k) { return from + (to - from) * k; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TimeLogic
{
    /// <summary>
    /// Calls back after a delay, once or looped. Timers are driven by an updater object made on
    /// first use; a scene load destroys it with its timers and the next Register makes a new one.
    /// </summary>
    public class Timer
    {
        private static TimerUpdater _updater;

        private readonly float _duration;
        private readonly Action _onComplete;
        private readonly Action<float> _onUpdate;
        private readonly bool _isLooped;
        private readonly bool _useRealTime;
        private readonly bool _hasOwner;
        private readonly MonoBehaviour _owner;
        private float _elapsed;
        private float _lastRealTime;
        private bool _cancelled;

        private Timer(float duration, Action onComplete, Action<float> onUpdate, bool isLooped, bool useRealTime,
            MonoBehaviour owner)
        {
            _duration = duration;
            _onComplete = onComplete;
            _onUpdate = onUpdate;
            _isLooped = isLooped;
            _useRealTime = useRealTime;
            _owner = owner;
            _hasOwner = owner != null;
            _lastRealTime = Time.realtimeSinceStartup;
        }

        private bool IsDone => _cancelled || (_hasOwner && _owner == null);

        /// <summary>
        /// A new timer counts from the updater's next pass, which may come later in this frame; a
        /// duration of zero or less fires on that pass. A timer with an owner ends with it.
        /// </summary>
        public static Timer Register(float duration, Action onComplete, Action<float> onUpdate = null,
            bool isLooped = false, bool useRealTime = false, MonoBehaviour autoDestroyOwner = null)
        {
            if (_updater == null)
            {
                _updater = new GameObject("TimerUpdater").AddComponent<TimerUpdater>();
            }

            var timer = new Timer(duration, onComplete, onUpdate, isLooped, useRealTime, autoDestroyOwner);
            _updater.Add(timer);
            return timer;
        }

        public void Cancel()
        {
            _cancelled = true;
        }

        private void Update()
        {
            if (IsDone)
            {
                return;
            }

            var now = Time.realtimeSinceStartup;
            _elapsed += _useRealTime ? now - _lastRealTime : Time.deltaTime;
            _lastRealTime = now;
            _onUpdate?.Invoke(_elapsed);
            if (_elapsed < _duration)
            {
                return;
            }

            _onComplete?.Invoke();
            if (_isLooped)
            {
                _elapsed = 0;
            }
            else
            {
                _cancelled = true;
            }
        }

        private class TimerUpdater : MonoBehaviour
        {
            private readonly List<Timer> _timers = new List<Timer>();
            private readonly List<Timer> _added = new List<Timer>();

            public void Add(Timer timer)
            {
                _added.Add(timer);
            }

            private void Update()
            {
                _timers.AddRange(_added);
                _added.Clear();
                foreach (var timer in _timers.ToList())
                {
                    timer.Update();
                }

                _timers.RemoveAll(t => t.IsDone);
            }
        }
    }
}

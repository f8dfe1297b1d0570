// The start: registers the scenes, loads the main menu, runs frames in real time and plays gestures read from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        private const double FrameSeconds = 1.0 / 60;

        // Unity's Time.maximumDeltaTime: a long frame advances game time by at most a third of a second.
        private const double MaximumDeltaTime = 1.0 / 3;

        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static double _lastFrame;
        private static bool _quitting;

        public static int Main(string[] args)
        {
            Scenes.Register();
            Application.quitting += () => _quitting = true;
            Gestures.Wait = seconds =>
            {
                var end = _clock.Elapsed.TotalSeconds + seconds;
                while (_clock.Elapsed.TotalSeconds < end && !_quitting)
                {
                    Frame();
                }
            };

            // A reader thread feeds the lines; each gesture runs between frames on this thread.
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }

                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            SceneManager.LoadScene("MainMenu");
            _lastFrame = _clock.Elapsed.TotalSeconds;
            Frame();
            Frame();
            while (!_quitting && !Gestures.QuitRequested)
            {
                if (lines.TryTake(out var line))
                {
                    if (line.Trim().Length > 0)
                    {
                        Console.WriteLine("> " + line.Trim());
                    }

                    Console.Write(Gestures.Run(line));
                }
                else if (lines.IsCompleted)
                {
                    break;
                }

                Frame();
            }

            return 0;
        }

        /// <summary>
        /// One frame with the real time since the last one (capped as Unity caps it), then a sleep to keep about 60 frames a second.
        /// </summary>
        private static void Frame()
        {
            var start = _clock.Elapsed.TotalSeconds;
            Engine.Step((float)Math.Min(start - _lastFrame, MaximumDeltaTime));
            _lastFrame = start;
            var rest = FrameSeconds - (_clock.Elapsed.TotalSeconds - start);
            if (rest > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }
    }
}

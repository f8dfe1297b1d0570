/*
 * Lets any MonoBehaviour start a timer through Timer.Register, passing every option through along
 * with the behaviour itself.
 */
using System;
using TimeLogic;
using UnityEngine;

public static class TimerExtensions
{
    public static void AttachTimer(
        this MonoBehaviour behaviour, 
        float duration, 
        Action onComplete, 
        Action<float> onUpdate = null, 
        bool isLooped = false, 
        bool useRealTime = false)
    {
        Timer.Register(duration, onComplete, onUpdate, isLooped, useRealTime, behaviour);
    }
}

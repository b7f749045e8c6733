using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public static class ColorExtensionMethods
    {
        /// <summary>
        /// Color is a struct, so it is passed by reference and the caller's color is changed.
        /// </summary>
        public static void Multiply(this ref Color color, Color other)
        {
            color.r *= other.r;
            color.g *= other.g;
            color.b *= other.b;
            color.a *= other.a;
        }

        public static void Add(this ref Color color, Color other)
        {
            color.r += other.r;
            color.g += other.g;
            color.b += other.b;
            color.a += other.a;
        }

        public static void Substract(this ref Color color, Color other)
        {
            color.r -= other.r;
            color.g -= other.g;
            color.b -= other.b;
            color.a -= other.a;
        }
    }

    public static class ExtensionMethods
    {

        #region Invoke

        /// <summary>
        /// Invokes a method with arguments, after a delay
        /// </summary>
        public static void SuperInvoke(this MonoBehaviour behaviour, string method, float delay, object options)
        {
            // The call is tied to this behaviour's coroutine. It is cancelled if the behaviour is
            // disabled or destroyed before the delay runs out.
            behaviour.StartCoroutine(internal_SuperInvoke(behaviour, method, delay, options));
        }

        /// <summary>
        /// Call a method after a delay
        /// </summary>
        public static void SuperInvoke(this MonoBehaviour behaviour, Action action, float delay, bool realtime = false)
        {
            behaviour.StartCoroutine(internal_SuperInvoke(behaviour, action, delay, realtime));
        }

        /// <summary>
        /// Call a method after a delay and return the started coroutine
        /// </summary>
        public static Coroutine SuperInvokeWithCoroutine(this MonoBehaviour behaviour, Action action, float delay, bool realtime = false)
        {
            return behaviour.StartCoroutine(internal_SuperInvoke(behaviour, action, delay, realtime));
        }

        /// <summary>
        /// Call a method next Update frame (or later)
        /// </summary>
        public static void SuperInvoke(this MonoBehaviour behaviour, Action action, int framesDelay)
        {
            behaviour.StartCoroutine(internal_SuperInvoke(behaviour, action, framesDelay));
        }

        /// <summary>
        /// Coroutine to invoke a string method with arguments after a delay
        /// </summary>
        private static IEnumerator internal_SuperInvoke(this MonoBehaviour behaviour, string method, float delay, object options)
        {
            // With a delay of zero or less, the method runs in the same frame with no wait.
            if (delay > 0.0F)
            {
                yield return new WaitForSeconds(delay);
            }

            // GetMethod finds only public methods, and it throws if more than one overload has
            // this name. The target must take exactly one parameter, which receives options.
            var info = behaviour.GetType().GetMethod(method);
            if (info == null)
            {

                Debug.LogError(behaviour.gameObject.name + " has no receiver for " + method, behaviour);
                yield break;
            }

            info.Invoke(behaviour, new object[1] { options });
            yield return null;
        }

        /// <summary>
        /// Coroutine to invoke an action with a delay
        /// </summary>
        private static IEnumerator internal_SuperInvoke(this MonoBehaviour behaviour, Action action, float delay, bool realtime)
        {
            if (delay > 0.0F)
            {
                // Realtime waits ignore Time.timeScale, so they still fire while the game is
                // paused.
                if (!realtime)
                {
                    yield return new WaitForSeconds(delay);
                }
                else
                {
                    yield return new WaitForSecondsRealtime(delay);
                }
            }

            action.Invoke();
            yield return null;
        }

        /// <summary>
        /// Coroutine to delay method by a number of frames
        /// </summary>
        private static IEnumerator internal_SuperInvoke(this MonoBehaviour behaviour, Action action, int framesDelay)
        {
            // A framesDelay of zero or less runs the action at once, in the calling frame.
            for (int i = 0; i < framesDelay; i++)
            {
                yield return null;
            }

            action.Invoke();
            yield return null;
        }

        #endregion

        /// <summary>
        ///     Searches for a component on child <see cref="gameObject" />, but only in first child transform row. Basically,
        ///     only going to find component if it is on direct children of initial object
        /// </summary>
        public static T GetComponentInFirstChildRow<T>(this GameObject gameObject)
        {
            // Returns default(T), null for reference types, when there are no children or no child
            // has the component. Grandchildren are never searched.
            var component = default(T);
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                component = gameObject.transform.GetChild(i).GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }

            return component;
        }

        /// <summary>
        ///     Searches for a component on child sources, but only in first child transform row. Basically, only going to find
        ///     component if it is on direct children of initial object
        /// </summary>
        public static T GetComponentInFirstChildRow<T>(this MonoBehaviour behaviour)
        {
            var component = default(T);
            for (int i = 0; i < behaviour.transform.childCount; i++)
            {
                component = behaviour.transform.GetChild(i).GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }

            return component;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace YippeeBackflips
{
    /// <summary>
    /// Runs System.Action callbacks once their scheduled time has passed
    /// </summary>
    public class TimeBasedExecutor : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it stays null until this component has been created. It points to the
        /// most recent instance.
        /// </summary>
        public static TimeBasedExecutor Instance;

        /// <summary>
        /// This list is static, so every instance shares it. It is rebuilt every frame in Update,
        /// so any reference kept to an old list goes stale.
        /// </summary>
        public static List<TimedAction> Actions { get; private set; }

        private void Awake()
        {
            // Any actions already queued before a new instance wakes up are discarded here.
            Actions = new List<TimedAction>();
            Instance = this;
        }

        /// <summary>
        /// Actions are run in insertion order. Anything not yet due is copied into a new list,
        /// which replaces the old one at the end of the frame.
        /// </summary>
        private void Update()
        {
            List<TimedAction> cleanedActions = new List<TimedAction>();

            for(int i = 0; i < Actions.Count; i++)
            {
                TimedAction curAction = Actions[i];
                
                // The check is a strict less-than, so an action scheduled for exactly the current
                // Time.time runs on a later frame.
                if(curAction.TimeToExecute < Time.time)
                {
                    curAction.Action();
                    Actions[i] = null;
                }
                else
                {
                    cleanedActions.Add(curAction);
                }
            }

            
            Actions = cleanedActions;
        }

        /// <summary>
        /// Use this to execute an action at a given time
        /// </summary>
        public void ExecuteAtTime(Action action, float atTime)
        {
            EnactTimedAction(action, atTime);
        }

        private void EnactTimedAction(Action action, float inTime)
        {
            TimedAction coroutine = new TimedAction(action, inTime);
            Actions.Add(coroutine);
        }

        /// <summary>
        /// Used to keep track of the actions and the time they are supposed to execute
        /// </summary>
        public class TimedAction
        {
            public readonly float TimeToExecute;
            public Action Action;

            /// <summary>
            /// TimeToExecute is fixed once it is set, so to reschedule an action you must cancel it
            /// and queue a new one.
            /// </summary>
            public TimedAction(Action action, float timeToExecute, bool ignoreNegativeTime = false)
            {
                if (action == null) throw new ArgumentException("passed in a null action");
                if (timeToExecute < 0f && !ignoreNegativeTime)
                {
                    throw new ArgumentException("passed in negative timeToExecute, pass in true to ignoreNegativeTime param to ignore");
                }

                TimeToExecute = timeToExecute;
                Action = action;
            }

            public void Cancel()
            {
                Actions.Remove(this);
            }
        }
    }
}

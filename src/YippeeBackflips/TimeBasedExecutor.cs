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
        /// This list is static, so every instance shares it.
        /// </summary>
        public static List<TimedAction> Actions { get; private set; }

        private void Awake()
        {
            // Any actions already queued before a new instance wakes up are discarded here.
            Actions = new List<TimedAction>();
            Instance = this;
        }

        /// <summary>
        /// Actions are run in insertion order. The frame walks a copy of the list and takes each due
        /// action out of the list before running it, so a callback that throws or cancels an action
        /// leaves every other action queued.
        /// </summary>
        private void Update()
        {
            TimedAction[] currentActions = Actions.ToArray();

            for(int i = 0; i < currentActions.Length; i++)
            {
                TimedAction curAction = currentActions[i];
                
                // The check is a strict less-than, so an action scheduled for exactly the current
                // Time.time runs on a later frame. An action cancelled earlier in the frame is no
                // longer in the list and does not run.
                if(curAction.TimeToExecute < Time.time && Actions.Remove(curAction))
                {
                    curAction.Action();
                }
            }
        }

        /// <summary>
        /// Use this to execute an action at a given time
        /// </summary>
        public void ExecuteAtTime(Action action, float atTime)
        {
            EnactTimedAction(action, atTime);
        }

        private void EnactTimedAction(Action action, float atTime)
        {
            Actions.Add(new TimedAction(action, atTime));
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

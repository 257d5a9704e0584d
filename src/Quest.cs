/*
 * Defines a quest asset as a title and an ordered list of objectives, each holding tasks whose
 * counters QuestManager advances one objective at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Quest", menuName = "Quest/Quest")]
public class Quest : ScriptableObject {

    public string title;

    public List<Objective> objectives;

    [Serializable]
    public class Objective {
        public string description;
        
        public List<Task> tasks;
        
    }


    [Serializable]
    public class Task {
        public string description;
        /// <summary>
        /// A task with no progress rule never lets UpdateProgress advance the objective on its own.
        /// </summary>
        [Tooltip("Leave blank if the quest doesn't use a counter.")]
        public TaskProgress taskProgress;
        [Tooltip("The optional parameter of the TaskProgress.")]
        public string parameter;
        
        [Delayed]
        [Tooltip("If the task keeps track of a counter (for example kill X wolves), set the target here.")]
        public int targetValue;
        [ConditionalHide("targetValue", true), Tooltip("Automatically mark the task as complete when the target value is reached?\nIf false, the quest won't advance unless told to via an NPC Brain event.")]
        public bool autocomplete;
        /// <summary>
        /// Runtime counter stored on the asset itself; QuestManager resets, clamps and saves it.
        /// </summary>
        [HideInInspector]
        public int currentValue;
    }
}

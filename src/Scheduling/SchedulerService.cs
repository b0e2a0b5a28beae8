/*
 * Keeps a locked in-memory list of timed recording actions. ScheduleRecording adds a start and,
 * optionally, a stop. A poller then calls CheckSchedules, which hands back one due action per call
 * and removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace belreren.Scheduling
{
    /// <summary>
    /// The declared order matters: CheckSchedules breaks ties between equal times by this value, so
    /// StartRecording comes out before StopRecording.
    /// </summary>
    public enum ScheduledAction
    {
        None,
        StartRecording,
        StopRecording
    }

    /// <summary>The recording schedule: timed start and stop actions, taken when due.</summary>
    public static class SchedulerService
    {
        private static readonly List<(DateTime Time, ScheduledAction Action)> Schedules = new List<(DateTime, ScheduledAction)>();

        public static void ScheduleRecording(DateTime start, DateTime? end)
        {
            lock (Schedules)
            {
                Schedules.Add((start, ScheduledAction.StartRecording));
                if (end != null)
                    Schedules.Add((end.Value, ScheduledAction.StopRecording));
            }
        }

        /// <summary>The earliest due action, dropped from the schedule; None when nothing is due.</summary>
        public static ScheduledAction CheckSchedules()
        {
            lock (Schedules)
            {
                // When nothing is due, FirstOrDefault gives the default tuple, whose action is
                // None, and Remove drops nothing. Example: a start and a stop both set for 10:00
                // and polled at 10:01 come out as StartRecording, then StopRecording on the next
                // call.
                var due = Schedules.Where(s => s.Time <= DateTime.Now).OrderBy(s => s.Time).ThenBy(s => s.Action).FirstOrDefault();
                Schedules.Remove(due);
                return due.Action;
            }
        }

        public static bool HasScheduledTasks()
        {
            lock (Schedules)
            {
                return Schedules.Count > 0;
            }
        }

        public static void ClearSchedules()
        {
            lock (Schedules)
            {
                Schedules.Clear();
            }
        }

        public static void RemoveAction(ScheduledAction action)
        {
            lock (Schedules)
            {
                Schedules.RemoveAll(s => s.Action == action);
            }
        }
    }
}

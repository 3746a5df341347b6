/*
 * Time-ordered event list for the simulator. addEvent keeps entries sorted by time, with equal
 * times in insertion order. execNextEvent calls the earliest entry's callback with its own time,
 * removes that entry and returns the callback's result.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace CircuitSimulator
{
    public class Queue
    {
        // Nested class
        private class SimEvent
        {
            public double time;
            public EventCallBack cb;
            
            public SimEvent(double time, EventCallBack cb)
            {
                this.time = time;
                this.cb   = cb;
            }
        }
        
        List<SimEvent>  SimQueue;

        internal Queue()
        {
            SimQueue = new List<SimEvent>();
        }

        internal void clear()
        {
            SimQueue.Clear();
        }
        
        internal double getTimeOfNextEvent()
        {
            // An empty queue reports 0.0, which looks the same as an event at time 0.
            if (SimQueue.Count > 0)
                return SimQueue[0].time;
            else
                return 0.0;
        }
        
        internal SimResult execNextEvent()
        {
            if (SimQueue.Count > 0)
            {
                // The callback runs before its entry is removed.
                SimResult Results = SimQueue[0].cb(SimQueue[0].time);
                SimQueue.RemoveAt(0);
                return Results;
            }
            else
                return SimResult.FINISHED;
        }

        internal void addEvent(double time, EventCallBack cb)
        {
            int SimQueueIndex;
            
            // Appends directly when the queue is empty or the new time is not earlier than the
            // last entry, so equal times go after existing ones.
            if (SimQueue.Count == 0)
                SimQueue.Add(new SimEvent(time, cb));
            else if (time >= SimQueue[SimQueue.Count -1].time)
                SimQueue.Add(new SimEvent(time, cb));
            else
            {
                // Inserts before the first entry that is strictly later. For times 1, 2, 2, 5,
                // adding 2 lands just before 5.
                for (SimQueueIndex = 0; SimQueueIndex < SimQueue.Count; SimQueueIndex++)
                {
                    if (time < SimQueue[SimQueueIndex].time)
                    {
                        SimQueue.Insert(SimQueueIndex, new SimEvent(time, cb));
                        break;
                    }
                        
                }
                if (SimQueueIndex == SimQueue.Count)
                    SimQueue.Add(new SimEvent(time, cb));
            }
        }
    
    }
} // namespace CircuitSimulator

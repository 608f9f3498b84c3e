/*
 * Supplies event data holding a list of sensor statuses and an optional preheat flag, plus a
 * publisher whose event subclasses raise through a protected virtual method.
 */
using System;
using System.Collections.Generic;

namespace Insight.ArcReachHeaterData.UI.DTOs
{
    public class CustomEventsArgs : EventArgs
    {
        public CustomEventsArgs()
        {
            SensorStatus = new List<SensorStatus>();
        }

        public List<SensorStatus> SensorStatus { get; set; }
        public bool? ProcessPreheat { get; set; }
    }

    public class SensorStatusLoadPublisher
    {
        public event SensorStatusLoadEventHandler SensorStatusLoad;

        protected virtual void OnSensorStatusLoad(CustomEventsArgs e)
        {
            // The null-conditional call skips raising when nothing is subscribed.
            SensorStatusLoad?.Invoke(this, e);
        }
    }
}

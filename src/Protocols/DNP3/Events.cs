/*
 * Holds event records for a change at a point. Event keeps class, type, point and timestamp
 * readable but fixed after construction. BinaryInputChangeEvent has settable class, point and
 * status, and its subclass adds a timestamp taken from the local clock at construction.
 */
using System;

namespace Protocols.DNP3
{
    public class Event
    {
        EventClasses eventClass;
        EventTypes eventType;
        uint pointId;
        DateTime timeStamp;

        public EventClasses EventClass
        {
            get { return eventClass; }
        }

        public EventTypes EventType
        {
            get { return eventType; }
        }

        public uint PointID
        {
            get { return pointId; }
        }

        public DateTime TimeStamp
        {
            get { return timeStamp; }
        }

        public Event(EventClasses eventClass, EventTypes eventType, uint pointId)
        {
            this.eventClass = eventClass;
            this.eventType = eventType;
            this.pointId = pointId;

            // Only the BinaryInputChangeWithTime type is stamped here, with local time at
            // construction; other types keep the default DateTime value.
            if (this.eventType == EventTypes.BinaryInputChangeWithTime)
                this.timeStamp = DateTime.Now;
        }

        /// <summary>
        /// This overload takes an explicit timestamp and leaves eventClass at its default enum
        /// value.
        /// </summary>
        public Event(EventTypes eventType, uint pointId, DateTime timeStamp)
        {
            this.eventType = eventType;
            this.pointId = pointId;
            this.timeStamp = timeStamp;
        }
    }

    public class BinaryInputChangeEvent 
    {
        EventClasses eventClass;
        uint pointId;
        byte status;

        public EventClasses EventClass
        {
            get { return eventClass; }
            set { eventClass = value; }
        }

        public uint PointID
        {
            get { return pointId;}
            set { pointId = value; }
        }

        public byte Status
        {
            get { return status;}
            set { status = value; }
        }

        public BinaryInputChangeEvent()
        {

        }

        public BinaryInputChangeEvent(EventClasses eventClass, uint pointId, byte status)
        {
            this.eventClass = eventClass;
            this.pointId = pointId;
            this.status = status;
        }
    }

    public class BinaryInputChangeWithTimeEvent : BinaryInputChangeEvent
    {

        DateTime timeStamp;

        public DateTime TimeStamp
        {
             get { return timeStamp; }
        }
      
        /// <summary>
        /// Goes through the base setters because the base fields are private; the timestamp cannot
        /// be changed afterwards.
        /// </summary>
        public BinaryInputChangeWithTimeEvent(EventClasses eventClass, uint pointId, byte status)
        {
            this.EventClass = eventClass;
            this.PointID = pointId;
            this.Status = status;
            this.timeStamp = DateTime.Now;
        }
    }
}

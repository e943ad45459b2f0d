/*
 * Exception subclass that adds no state of its own and forwards each constructor to Exception,
 * including the serialization constructor.
 */
using System;

namespace ElvaVio.Planning.Common
{
    [Serializable]
    public class PlanningConfigurationException : Exception
    {
        public PlanningConfigurationException() { }
        public PlanningConfigurationException(string message) : base(message) { }
        public PlanningConfigurationException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Used when deserializing; the base class restores the message and inner exception from
        /// the serialized data.
        /// </summary>
        protected PlanningConfigurationException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
          : base(info, context) { }
    }
}

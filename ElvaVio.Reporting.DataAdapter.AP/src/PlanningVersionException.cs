/*
 * A DataSourceException subtype that adds no state or behaviour. Each of its four constructors
 * passes its arguments unchanged to the matching base constructor, and the protected one rebuilds
 * the exception from serialized data.
 */
using System;
using System.Runtime.Serialization;
							
namespace ElvaVio.Reporting.DataAdapter.AP 
{
    [Serializable()]
    public class PlanningVersionException : DataSourceException
    {
        public PlanningVersionException()
            : base()
        {
        }

        public PlanningVersionException(string message)
            : base(message)
        {
        }

        public PlanningVersionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected PlanningVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }    
}

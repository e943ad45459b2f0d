/*
 * Abstract base for requests that carries one settable integer timeout.
 */
namespace ElvaVio.Reporting.DataAdapter
{
    public abstract class Request
    {
        public int Timeout { get; set; }

        protected Request()
        {
        }
    }
}

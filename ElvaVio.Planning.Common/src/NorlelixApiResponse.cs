/*
 * Envelope for a JSON API reply, mapped by DataContract names: a total, a list of items of the
 * response type, and an error string.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace ElvaVio.Planning.Common
{
    [DataContract]
    public class NorlelixApiResponse<TResponse>
        where TResponse : class
    {
        private Collection<TResponse> data;

        [DataMember(Name = "total")]
        public int Total { get; set; }

        [DataMember(Name = "data")]
        public Collection<TResponse> Data => this.data ?? (this.data = new Collection<TResponse>());

        [DataMember(Name = "error")]
        public string Error { get; set; }
    }
}

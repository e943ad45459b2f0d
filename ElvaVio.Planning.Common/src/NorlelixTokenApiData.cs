/*
 * Data contract for one item of the token API's data array, mapping JSON names such as aocToken
 * and uid to properties; the planning credential exchanger reads Token, UserId and SessionTimeout
 * (taken as minutes).
 */
using System.Runtime.Serialization;

namespace ElvaVio.Planning.Common
{
    [DataContract]
    public class NorlelixTokenApiData
    {
        [DataMember(Name = "errorMessage")]
        public string ErrorMessage { get; set; }

        [DataMember(Name = "sessionTimeoutMinutes")]
        public int SessionTimeout { get; set; }

        [DataMember(Name = "statusCode")]
        public int StatusCode { get; set; }

        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "aocToken")]
        public string Token { get; set; }

        [DataMember(Name = "uid")]
        public string UserId { get; set; }
        
        [DataMember(Name = "dataSourceUri")]
        public string DataSourceUri { get; set; }
    }
}

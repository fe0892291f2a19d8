using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenroDor.Services.Client
{
    /// <summary>
    /// مشخصات پلن
    /// </summary>
    [GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class Result2 
    {
        private IDictionary<string, object> _additionalProperties;

        [JsonProperty("Id", Required = Required.Always)]
        public double Id { get; set; }
        
        [JsonProperty("Name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("DevicesLimit", Required = Required.Always)]
        public double DevicesLimit { get; set; }
        
        [JsonProperty("Description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
        
        [JsonProperty("Features", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public double? Features { get; set; }
        
        [JsonProperty("IsActive", Required = Required.Always)]
        public bool IsActive { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}

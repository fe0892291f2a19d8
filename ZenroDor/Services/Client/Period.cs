using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenroDor.Services.Client
{
    /// <summary>
    /// مشخصات بازه زمانی 
    /// </summary>
    [GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class Result3 
    {
        private IDictionary<string, object> _additionalProperties;

        [JsonProperty("Id", Required = Required.Always)]
        public double Id { get; set; }
        
        [JsonProperty("PlanId", Required = Required.Always)]
        public double PlanId { get; set; }
        
        [JsonProperty("IsTrial", Required = Required.Always)]
        public bool IsTrial { get; set; }
        
        [JsonProperty("Name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("Description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
        
        [JsonProperty("BillingCycleDays", Required = Required.Always)]
        public double BillingCycleDays { get; set; }
        
        [JsonProperty("IsActive", Required = Required.Always)]
        public bool IsActive { get; set; }
        
        [JsonProperty("Price", Required = Required.Always)]
        public double Price { get; set; }
        
        [JsonProperty("TotalPrice", Required = Required.Always)]
        public double TotalPrice { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}

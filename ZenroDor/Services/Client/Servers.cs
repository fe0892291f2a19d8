using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenroDor.Services.Client
{
    /// <summary>
    /// اطلاعات یک سرور و کشور
    /// </summary>
    [GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class Servers 
    {
        private IDictionary<string, object> _additionalProperties;

        /// <summary>
        /// نام کشور
        /// </summary>
        [JsonProperty("CountryName", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string CountryName { get; set; }
        
        /// <summary>
        /// شناسه دو حرفی کشور بر طبق استاندارد 3166-1
        /// </summary>
        [JsonProperty("CountryIso2Code", Required = Required.Always)]
        [Required]
        [System.ComponentModel.DataAnnotations.StringLength(2, MinimumLength=2)]
        public string CountryIso2Code { get; set; }
        
        /// <summary>
        /// شناسه سه حرفی کشور بر طبق استاندارد 3166-1
        /// </summary>
        [JsonProperty("CountryIso3Code", Required = Required.Always)]
        [Required]
        [System.ComponentModel.DataAnnotations.StringLength(3, MinimumLength=3)]
        public string CountryIso3Code { get; set; }
        
        /// <summary>
        /// زمان تاخیر انتظاری
        /// </summary>
        [JsonProperty("ExpectedPing", Required = Required.Always)]
        public double ExpectedPing { get; set; }
        
        [JsonProperty("Usage", Required = Required.Always)]
        public double Usage { get; set; }
        
        /// <summary>
        /// نام شهر
        /// </summary>
        [JsonProperty("City", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string City { get; set; }
        
        [JsonProperty("IsTrial", Required = Required.Always)]
        public bool IsTrial { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}

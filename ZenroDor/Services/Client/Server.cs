using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenroDor.Services.Client
{
    /// <summary>
    /// مشخصات سرور وی پی ان برای اتصال
    /// </summary>
    [GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class Server 
    {
        private IDictionary<string, object> _additionalProperties;

        /// <summary>
        /// ایپی سرور
        /// </summary>
        [JsonProperty("Ip", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Ip { get; set; }
        
        /// <summary>
        /// شماره درگاه سرور
        /// </summary>
        [JsonProperty("Port", Required = Required.Always)]
        public double Port { get; set; }
        
        /// <summary>
        /// شناسه سه حرفی کشور بر طبق استاندارد 3166-1
        /// </summary>
        [JsonProperty("CountryIso3Code", Required = Required.Always)]
        [Required]
        [System.ComponentModel.DataAnnotations.StringLength(3, MinimumLength=3)]
        public string CountryIso3Code { get; set; }
        
        /// <summary>
        /// نام کشور
        /// </summary>
        [JsonProperty("CountryName", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string CountryName { get; set; }
        
        /// <summary>
        /// ژتون اتصال به سرور
        /// </summary>
        [JsonProperty("ServerToken", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string ServerToken { get; set; }
        
        [JsonProperty("Sni", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Sni { get; set; }
        
        [JsonProperty("IsRelay", Required = Required.Always)]
        public bool IsRelay { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}

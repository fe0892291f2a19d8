using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenroDor.Services.Client
{
    /// <summary>
    /// مشخصات کلاینت پلن وی پی ان دریافتی کابر
    /// </summary>
    [GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class Result 
    {
        private IDictionary<string, object> _additionalProperties;

        /// <summary>
        /// شماره وی پی ان داخلی
        /// </summary>
        [JsonProperty("accountId", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string AccountId { get; set; }
        
        /// <summary>
        /// پست الکترونیکی در وی پی ان
        /// </summary>
        [JsonProperty("email", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }
        
        /// <summary>
        /// نام کامل در وی پی ان
        /// </summary>
        [JsonProperty("name", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        /// <summary>
        /// شماره پلن کاربر
        /// </summary>
        [JsonProperty("planPeriodId", Required = Required.Always)]
        public double PlanPeriodId { get; set; }
        
        /// <summary>
        /// وضعیت فعال بودن اشتراک.
        /// </summary>
        [JsonProperty("status", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ResultStatus Status { get; set; }
        
        /// <summary>
        /// تاریخ آغاز دوره اشتراک کاربر
        /// </summary>
        [JsonProperty("startsAt", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset StartsAt { get; set; }
        
        /// <summary>
        /// تاریخ پایان دوره اشتراک کاربر
        /// </summary>
        [JsonProperty("expiresAt", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset ExpiresAt { get; set; }
        
        [JsonProperty("isTrial", Required = Required.Always)]
        public bool IsTrial { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}

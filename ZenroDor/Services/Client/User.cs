using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenroDor.Services.Client
{
    /// <summary>
    /// مشخصات کلاینت کاربر. این اطلاعات در نتیجه اجرای فرآیند ورود برای کاربر شما برگردانده می‌شود. 
    /// </summary>
    [GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public class User 
    {
        private IDictionary<string, object> _additionalProperties;

        /// <summary>
        /// ژتون دسترسی به حاسب کاربر
        /// </summary>
        [JsonProperty("Jwt", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Jwt { get; set; }
        
        /// <summary>
        /// نام کامل کاربر
        /// </summary>
        [JsonProperty("Name", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        /// <summary>
        /// پست الکترونیکی کاربر
        /// </summary>
        [JsonProperty("Email", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }
        
        /// <summary>
        /// تاریخ ایجاد حساب کاربر
        /// </summary>
        [JsonProperty("CreateDate", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset CreateDate { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenroDor.Services.Client
{
    public class Response
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("User", NullValueHandling = NullValueHandling.Ignore)]
        public User User { get; set; }
    }

    public class Response2
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public Result Result { get; set; }
    }

    public class Response3
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("Value", NullValueHandling = NullValueHandling.Ignore)]
        public double Value { get; set; }
    }

    public class Response5
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<Result2> Result { get; set; }
    }

    public class Response7
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<Result3> Result { get; set; }
    }

    public class Response9
    {
        [JsonProperty("Servers", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<Servers> Servers { get; set; }
    }

    public class Response11
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("ErrorCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorCode { get; set; }

        [JsonProperty("Error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        [JsonProperty("Server", NullValueHandling = NullValueHandling.Ignore)]
        public Server Server { get; set; }
    }

    public class Response14
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("Error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public string Result { get; set; }
    }

    public class Response15
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public string Result { get; set; }
    }

    public class Response16
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("Link", NullValueHandling = NullValueHandling.Ignore)]
        public Uri Link { get; set; }
    }

    public class Response18
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("Link", NullValueHandling = NullValueHandling.Ignore)]
        public Uri Link { get; set; }
    }

    public class Response20
    {
        [JsonProperty("Success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty("Link", NullValueHandling = NullValueHandling.Ignore)]
        public Uri Link { get; set; }
    }

    public enum ResultStatus
    {
        Active,
        Expired
    }
}

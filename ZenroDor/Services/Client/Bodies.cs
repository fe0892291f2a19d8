using Newtonsoft.Json;

namespace ZenroDor.Services.Client
{
    public class Body
    {
        [JsonProperty("DeviceId", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceId { get; set; }
    }

    public class Body2
    {
        [JsonProperty("NoCache", NullValueHandling = NullValueHandling.Ignore)]
        public bool NoCache { get; set; }
    }

    public class Body3
    {
        [JsonProperty("Value", NullValueHandling = NullValueHandling.Ignore)]
        public double Value { get; set; }
    }

    public class Body4
    {
        [JsonProperty("CountryIso3Code", NullValueHandling = NullValueHandling.Ignore)]
        public string CountryIso3Code { get; set; }

        [JsonProperty("City", NullValueHandling = NullValueHandling.Ignore)]
        public string City { get; set; }
    }

    public class Body5
    {
        [JsonProperty("Email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
    }

    public class Body6
    {
        [JsonProperty("Code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }

        [JsonProperty("Email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("Hash", NullValueHandling = NullValueHandling.Ignore)]
        public string Hash { get; set; }
    }

    public class Body7
    {
        [JsonProperty("PlanPeriodId", NullValueHandling = NullValueHandling.Ignore)]
        public double PlanPeriodId { get; set; }
    }
}

namespace Porter.App.ViewModels
{
    /// <summary>
    /// A school for the institution lookups, with its country and display name.
    /// </summary>
    public class TinySchool : TinyThing
    {
        public TinySchool(int id, string name, string countryCode, string displayName) : base(id, name)
        {
            CountryCode = countryCode;
            DisplayName = displayName;
        }

        public string CountryCode { get; set; }
        public string DisplayName { get; set; }
    }
}

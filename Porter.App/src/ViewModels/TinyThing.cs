namespace Porter.App.ViewModels
{
    /// <summary>
    /// Represents a "tiny thing" defined for a specific department
    /// </summary>
    /// <param name="Id">parked here for potential future reference/use</param>
    /// <param name="Name">The term's definition/value</param>
    public class TinyThing
    {
        /// <summary>
        /// Id and Name are stored exactly as given, with no null or range checks.
        /// </summary>
        public TinyThing(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; set; }
        public string Name { get; set; }
    }
}

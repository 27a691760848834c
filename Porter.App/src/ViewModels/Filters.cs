namespace Porter.App.ViewModels
{
    /// <summary>
    /// Base of the list filters. The filter forms post ReallyExists=true, so filters bound from a
    /// plain link (all defaults) are told apart from filters the user submitted.
    /// </summary>
    public class Filters
    {
        public bool ReallyExists { get; set; }

        /// <summary>
        /// One line for the log that tells which filters were used.
        /// </summary>
        public virtual string GetLogString()
        {
            return "FILTERS: " + GetType().Name;
        }
    }
}

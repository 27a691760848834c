namespace Porter.App.Models.LetterTemplates
{
    /// <summary>
    /// Holds only settable string values and two nested holder objects; it has no logic or
    /// validation.
    /// </summary>
    public class RefInsLetAPReappF2016
    {
        #region misc
        /// <summary>
        /// Like every string property here, this defaults to null and accepts any value unchanged.
        /// </summary>
        public string fromrank
        { get; set; }

        public string torank
        { get; set; }
        #endregion misc

        #region candidate
        public class Candidate
        {
            public string lastname
            { get; set; }
            public string gender
            { get; set; }
        }

        /// <summary>
        /// Stays null until a caller assigns a Candidate; nothing here creates one.
        /// </summary>
        public Candidate candidate
        { get; set; }

        #endregion candidate

        #region au
        public class AcademicUnit
        {
            public string type
            { get; set; }
            public string name
            { get; set; }
        }

        /// <summary>
        /// Also null until assigned.
        /// </summary>
        public AcademicUnit au
        { get; set; }
        #endregion au

    }
}

namespace Porter.Data.Models
{
    /// <summary>
    /// A candidate person that may be the same as a Workday person (by name), offered on the
    /// Workday candidate merge report. Read from the WorkdayCandidateMatches view.
    /// </summary>
    public class WorkdayCandidateMatch
    {
        public int CandidateId { get; set; }
        public int WorkdayId { get; set; }

        public virtual Person Candidate { get; set; }
        public virtual Person Workday { get; set; }
    }
}

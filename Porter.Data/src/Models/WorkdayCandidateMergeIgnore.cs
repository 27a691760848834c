using Porter.Data.Models;
using System.ComponentModel.DataAnnotations;

namespace Porter.Data.Models
{
    /// <summary>
    /// Pairs a candidate person id with a Workday person id; only the candidate side has a
    /// navigation property.
    /// </summary>
    public class WorkdayCandidateMergeIgnore 
    {
        public int CandidatePersonId { get; set; }
        public int WorkdayPersonId { get; set; }

        public Person CandidatePerson { get; set; }
    }
}

using System.ComponentModel.DataAnnotations;

namespace Porter.Data.Lookups
{
    /// <summary>
    /// Lookup row pairing a two-character state code with a name of up to 50 characters.
    /// </summary>
    public class State
    {
        public int Id { get; set; }

        [Required]
        [StringLength(2)]
        public string StateCode { get; set; }

        [Required]
        [StringLength(50)]
        public string StateName { get; set; }
    }
}

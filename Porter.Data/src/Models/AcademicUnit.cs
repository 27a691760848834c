/*
 * Maps an academic unit to a database row and links it to its roles, appointments, cluster-hire
 * links, search links, letter appointments and votes through inverse navigation collections.
 * Alongside the stored columns, unmapped read-only properties build display text from them.
 * DisplayName and CodeOrName fall back to the unit name when Code is null or empty.
 * GetDivisionShortCode turns a division label into a short code, and three division properties
 * build on it. DivisionSortOrder ranks the same labels. Two units are equal when their Id values
 * match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Porter.Data.Models
{
    /// <summary>
    /// Entity class representing an academic unit like a department or division
    /// </summary>
    public class AcademicUnit : ModifiableEntity, IEquatable<AcademicUnit>
    {
        /// <summary>
        /// Each navigation collection starts as an empty set, so children can be added to a new
        /// unit without a null check.
        /// </summary>
        public AcademicUnit()
        {
            AcademicUnitRoles = new HashSet<AcademicUnitRole>();
            Appointments = new HashSet<Appointment>();
            ClusterHiresAcademicUnits = new HashSet<ClusterHiresAcademicUnits>();
            SearchesAcademicUnits = new HashSet<SearchesAcademicUnits>();
            LetterAppointments = new HashSet<LetterAppointment>();
            Votes = new HashSet<Vote>();
        }

        /// <summary>
        /// A required name is what DisplayName and CodeOrName fall back to when Code is empty.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string AcademicUnitName { get; set; }

        /// <summary>
        /// Optional; when present, DisplayName appends it in parentheses, e.g. "History" with
        /// "HIST" gives "History (HIST)".
        /// </summary>
        [StringLength(20)]
        public string Code { get; set; }

        [StringLength(100)]
        public string Subtype { get; set; }

        /// <summary>
        /// IsSEAS matches any School containing "Engineering", while DivisionName compares against
        /// the exact full school name.
        /// </summary>
        [StringLength(50)]
        public string School { get; set; }

        /// <summary>
        /// The shown code only tests whether this is null or empty, inside DivisionName.
        /// </summary>
        [StringLength(50)]
        public string Division { get; set; }

        /// <summary>
        /// DivisionName returns this value whenever the exact engineering-school case does not
        /// apply.
        /// </summary>
        [StringLength(50)]
        public string PrimaryArea { get; set; }

        [StringLength(50)]
        public string PrimaryDivision { get; set; }

        /// <summary>
        /// Unlike the other label columns it has no length limit; FASDivisionNameDisplay,
        /// FASDivisionCodeOrName and DivisionSortOrder all read it.
        /// </summary>
        public string FASDivisionName { get; set; }

        /// <summary>
        /// Unit name used by Incitefull.
        /// </summary>
        [Column("IFAUName")]
        [StringLength(100)]
        public string IFAUName { get; set; }

        public bool IsFAS { get; set; }

        public bool IsExcludedFromLOV { get; set; }

        /// <summary>
        /// The three nullable flags can be true, false or null for not set.
        /// </summary>
        public bool? IsFacultySlotHolder { get; set; }

        public bool? IsSoleAppointingBody { get; set; }

        public bool? IsJointOnly { get; set; }

        [StringLength(200)]
        public string WorkdayReferenceId { get; set; }

        /// <summary>
        /// InverseProperty pairs this collection with AcademicUnitRole.AcademicUnit, so both ends
        /// describe one relationship.
        /// </summary>
        [InverseProperty("AcademicUnit")]
        public virtual ICollection<AcademicUnitRole> AcademicUnitRoles { get; set; }

        [InverseProperty("AcademicUnit")]
        public virtual ICollection<Appointment> Appointments { get; set; }

        [InverseProperty("AcademicUnit")]
        public virtual ICollection<ClusterHiresAcademicUnits> ClusterHiresAcademicUnits { get; set; }

        [InverseProperty("AcademicUnit")]
        public virtual ICollection<SearchesAcademicUnits> SearchesAcademicUnits { get; set; }

        [InverseProperty("AcademicUnit")]
        public virtual ICollection<LetterAppointment> LetterAppointments { get; set; }

        [InverseProperty("AcademicUnit")]
        public virtual ICollection<Vote> Votes { get; set; }

        /// <summary>
        /// Returns whether the unit is in SEAS or not
        /// </summary>
        [NotMapped]
        public bool IsSEAS => School?.Contains("Engineering") ?? false;

        /// <summary>
        /// Return a Display Name based on the unit name and code
        /// </summary>
        [NotMapped]
        public string DisplayName => AcademicUnitName + (!string.IsNullOrEmpty(Code) ? $" ({Code})" : "");

        /// <summary>
        /// Return the unit code if it exists, otherwise return the name
        /// </summary>
        [NotMapped]
        public string CodeOrName => string.IsNullOrEmpty(Code) ? AcademicUnitName : Code;

        /// <summary>
        /// Return the school for engineering units without a division, otherwise the primary area
        /// </summary>
        [NotMapped]
        public string DivisionName =>
            string.IsNullOrEmpty(Division)
            && School == "School of Engineering and Applied Science"
            ? School
            : PrimaryArea;

        [NotMapped]
        public string DivisionCodeOrName
        {
            get
            {
                // With Division empty and School exactly "School of Engineering and Applied
                // Science", DivisionName is that school and the code is "SEAS"; otherwise
                // PrimaryArea is looked up, e.g. "Humanities" gives "HU".
                var divisionShortCode = GetDivisionShortCode(DivisionName);

                // An unmatched label such as "Arts" comes back unchanged, and a null PrimaryArea
                // comes back as null.
                return string.IsNullOrEmpty(divisionShortCode) ? DivisionName : divisionShortCode;
            }
        }

        /// <summary>
        /// Return a Display Name based on the FAS division name and code
        /// </summary>
        [NotMapped]
        public string FASDivisionNameDisplay
        {
            get
            {
                // "Social Science" gives "Social Science (SS)"; an unmatched name gets no suffix,
                // and null gives an empty string.
                return GetDivisionDisplay(FASDivisionName);
            }
        }

        /// <summary>
        /// Return the division code if it exists, otherwise return the name
        /// </summary>
        [NotMapped]
        public string FASDivisionCodeOrName
        {
            get
            {
                var divisionShortCode = GetDivisionShortCode(FASDivisionName);

                // Falls back to the raw FASDivisionName when the table has no entry for it.
                return string.IsNullOrEmpty(divisionShortCode) ? FASDivisionName : divisionShortCode;
            }
        }

        /// <summary>
        /// Used to sort divisions in a standard way
        /// </summary>
        [NotMapped]
        public int DivisionSortOrder
        {
            get
            {
                // The ranks follow the same order and spellings as the short-code table. Null or
                // unlisted names get 8, so they sort last.
                return FASDivisionName switch
                {
                    "Humanities" => 1,
                    "Social Science" => 2,
                    "Biological Science" => 3,
                    "Physical Science & Engineering" or "Physical Science" => 4,
                    "School of Engineering and Applied Science" or "School of Engineering & Applied Science" => 5,
                    "Medical School" => 6,
                    "Professional School" => 7,
                    _ => 8,
                };
            }
        }

        private string GetDivisionDisplay(string divisionName)
        {
            var divisionShortCode = GetDivisionShortCode(divisionName);

            // The suffix is added only when a code was found.
            return $"{divisionName}{(!string.IsNullOrEmpty(divisionShortCode) ? $" ({divisionShortCode})" : "")}";
        }

        private string GetDivisionShortCode(string divisionName)
        {
            // Matching is exact and case-sensitive. Both spellings of the engineering school and
            // of physical science map to one code. Null or unknown names return an empty string,
            // which callers test to fall back to the name.
            return divisionName switch
            {
                "Humanities" => "HU",
                "Social Science" => "SS",
                "Biological Science" => "BS",
                "Physical Science & Engineering" or "Physical Science" => "PS",
                "School of Engineering and Applied Science" or "School of Engineering & Applied Science" => "SEAS",
                "Medical School" => "YSM",
                "Professional School" => "PR",
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Equality uses Id alone, so two instances with the same Id are equal even if their other
        /// fields differ.
        /// </summary>
        public bool Equals(AcademicUnit otherUnit)
        {
            // A null argument returns false instead of dereferencing it.
            if (otherUnit == null)
                return false;

            return Id == otherUnit.Id;
        }
    }
}

/*
 * Models one search: its status, dates, IF-prefixed position fields, and links to applicants,
 * milestones, approvals, committee members and academic units. Four offer and opening counts are
 * not mapped and stay empty until code fills them in. Links between searches run through
 * SearchLink rows held in two collections, which LinkedSearches merges into one list.
 * GetDivisionSortOrder picks a sort number from the search's academic units, preferring the
 * primary one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Porter.Data.Models
{
    public class Search : ModifiableEntity
    {
        /// <summary>
        /// Creates the mapped collections as empty sets. RelatedSearches and RelatedSearchOf are
        /// not created here and start as null, which LinkedSearches allows for.
        /// </summary>
        public Search()
        {
            Applicants = new HashSet<Applicant>();
            Milestones = new HashSet<Milestone>();
            SearchApprovals = new HashSet<SearchApproval>();
            SearchCommitteeMembers = new HashSet<SearchCommitteeMember>();
            SearchesAcademicUnits = new HashSet<SearchesAcademicUnits>();
        }

        public int? ClusterHireId { get; set; }

        public int? FASSearchId { get; set; }

        public int? FallOfYear { get; set; }

        [Column(TypeName = "date")]
        public DateTime? DateAdvertised { get; set; }

        [StringLength(250)]
        public string FieldOfSpecialization { get; set; }

        [Required]
        [StringLength(50)]
        public string Status { get; set; }

        /// <summary>
        /// decimal(3, 1) holds one decimal place and at most 99.9 in absolute value, e.g. 0.5 or
        /// 1.5.
        /// </summary>
        [Column(TypeName = "decimal(3, 1)")]
        public decimal? PoolSlotUsage { get; set; }

        [StringLength(50)]
        public string Level { get; set; }

        public bool IsJointSearch { get; set; }

        public bool IsTargetedAppt { get; set; }

        public bool? IsOverofferingAllowed { get; set; }

        [StringLength(100)]
        public string ResourceBase { get; set; }

        public bool IsWestCampus { get; set; }

        [StringLength(250)]
        public string WestCampusInstitute { get; set; }

        [Column("IsSDFNeeded")]
        public bool? IsSdfNeeded { get; set; }

        [Column(TypeName = "text")]
        public string Documentation { get; set; }

        [Column(TypeName = "text")]
        public string Notes { get; set; }

        public int? IFPositionId { get; set; }

        [StringLength(50)]
        public string IFPositionName { get; set; }

        [StringLength(200)]
        public string IFPositionUrl { get; set; }

        [StringLength(50)]
        public string IFAcademicUnit { get; set; }

        [Column(TypeName = "date")]
        public DateTime? IFOpenDate { get; set; }

        [Column(TypeName = "date")]
        public DateTime? IFCloseDate { get; set; }

        [StringLength(50)]
        public string IFCurrentStatus { get; set; }

        [StringLength(200)]
        public string IFSelectedApplicant { get; set; }

        [StringLength(50)]
        public string IFOpenStatus { get; set; }

        public int? IFNumApplicants { get; set; }

        [StringLength(500)]
        public string SDFID { get; set; }

        [Column(TypeName = "date")]
        public DateTime? EndDate { get; set; }

        public int? Project { get; set; }

        public int? NumOpenings { get; set; }

        /// <summary>
        /// Not stored: on a loaded search these counts are null until other code assigns them.
        /// </summary>
        [NotMapped]
        public int? NumOffersOut { get; set; }

        [NotMapped]
        public int? NumOpeningsRemain { get; set; }

        [NotMapped]
        public int? NumOffersAccepted { get; set; }

        [NotMapped]
        public int? NumOffersDeclined { get; set; }

        [ForeignKey("ClusterHireId")]
        [InverseProperty("Searches")]
        public virtual ClusterHire ClusterHire { get; set; }

        [InverseProperty("Search")]
        public virtual ICollection<Milestone> Milestones { get; set; }

        [InverseProperty("Search")]
        public virtual ICollection<Applicant> Applicants { get; set; }

        [InverseProperty("Search")]
        public virtual ICollection<SearchApproval> SearchApprovals { get; set; }

        [InverseProperty("Search")]
        public virtual ICollection<SearchCommitteeMember> SearchCommitteeMembers { get; set; }

        [InverseProperty("Search")]
        public virtual ICollection<SearchesAcademicUnits> SearchesAcademicUnits { get; set; }

        public virtual ICollection<SearchLink> RelatedSearches { get; set; }

        public virtual ICollection<SearchLink> RelatedSearchOf { get; set; }

        /// <summary>
        /// Builds a new list on each read: first the RelatedSearch of every RelatedSearches link,
        /// then the PrimarySearch of every RelatedSearchOf link. A null or empty collection adds
        /// nothing, so a search with no links gets an empty list. A search found both ways appears
        /// twice, and a link whose navigation is not loaded adds null. Changing the returned list
        /// leaves the links unchanged.
        /// </summary>
        [NotMapped]
        public ICollection<Search> LinkedSearches
        {
            get
            {
                var searches = new List<Search>();

                if (RelatedSearches?.Any() == true)
                {
                    searches.AddRange(RelatedSearches.Select(x => x.RelatedSearch));
                }

                if (RelatedSearchOf?.Any() == true)
                {
                    searches.AddRange(RelatedSearchOf.Select(x => x.PrimarySearch));
                }

                return searches;
            }
        }

        /// <summary>
        /// Returns the DivisionSortOrder of the academic unit ranked first, or 99 when
        /// SearchesAcademicUnits is null or empty or no order is found. OrderByDescending puts
        /// IsPrimary true before false, then lower orders come first. A primary unit with order 5
        /// beats a non-primary unit with order 2, giving 5. Each entry's AcademicUnit is read, so
        /// it must be loaded.
        /// </summary>
        public int GetDivisionSortOrder()
        {
            if (SearchesAcademicUnits != null)
            {
                var searchAU = SearchesAcademicUnits
                                .OrderByDescending(x => x.IsPrimary)
                                .ThenBy(x => x.AcademicUnit.DivisionSortOrder)
                                .FirstOrDefault();

                int? auDivSort = searchAU?.AcademicUnit.DivisionSortOrder;
                return auDivSort is null ? 99 : auDivSort.GetValueOrDefault();
            }
            else
            {
                return 99;
            }
        }
    }
}

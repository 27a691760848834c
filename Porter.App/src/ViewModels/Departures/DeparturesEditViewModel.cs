/*
 * Pairs a DepartureData form with the departure type and next placement rating option lists for
 * editing.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Porter.App.ViewModels.Departures;

public class DeparturesEditViewModel : Messageable
{
    public IEnumerable<SelectListItem> DepartureTypes { get; set; }
    public IEnumerable<SelectListItem> NextPlacementRatings { get; set; }
    public DepartureData Form { get; set; }
}

/*
 * Wraps a single DepartureData for displaying a departure.
 */
namespace Porter.App.ViewModels.Departures;

public class DeparturesViewViewModel
{
    public DepartureData Form { get; set; }
}

namespace Porter.App.ViewModels
{
    /// <summary>
    /// Represents a "tiny thing" defined for a specific department
    /// </summary>
    /// <param name="Id">parked here for potential future reference/use</param>
    /// <param name="Name">The term's definition/value</param>
    public class TinyOffer : TinyThing
    { public TinyOffer(int id, string name) : base(id, name) { } }
}

namespace Porter.App.Models.LetterTemplates;

/// <summary>
/// The Handlebars letter templates, by key. Each key is the name of an HTML file under
/// Models/LetterTemplates/Templates, built into the assembly as a resource.
/// </summary>
public static class TemplateCollection
{
    private const string ResourcePrefix = "Porter.App.LetterTemplates.";

    public static readonly IReadOnlyDictionary<string, string> Templates = Load();

    private static Dictionary<string, string> Load()
    {
        var assembly = typeof(TemplateCollection).Assembly;
        return assembly.GetManifestResourceNames()
            .Where(n => n.StartsWith(ResourcePrefix) && n.EndsWith(".html"))
            .ToDictionary(n => n[ResourcePrefix.Length..^".html".Length], n =>
            {
                using var reader = new StreamReader(assembly.GetManifestResourceStream(n)!);
                return reader.ReadToEnd();
            });
    }
}

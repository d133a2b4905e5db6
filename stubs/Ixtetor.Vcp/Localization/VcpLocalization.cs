// Stand-in for the Ixtetor.Vcp framework's localization: resources with JSON texts shipped in their
// assembly, read through IStringLocalizer, falling back to their base resources.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Ixtetor.Vcp.Localization;

public class VcpLocalizationOptions
{
    public LocalizationResourceDictionary Resources { get; } = new();
}

public class LocalizationResourceDictionary : Dictionary<Type, LocalizationResource>
{
    /// <summary>
    /// Adds a resource whose texts are the embedded files {folder}/{culture}.json of its assembly.
    /// </summary>
    public LocalizationResource Add<TResource>(string folder)
    {
        var resource = new LocalizationResource(typeof(TResource), folder);
        this[typeof(TResource)] = resource;
        return resource;
    }

    public LocalizationResource Get<TResource>() => this[typeof(TResource)];
}

public class LocalizationResource(Type resourceType, string folder)
{
    private readonly ConcurrentDictionary<string, Dictionary<string, string>> _textsByCulture = new();

    public List<Type> BaseResourceTypes { get; } = [];

    public LocalizationResource AddBaseTypes(params Type[] types)
    {
        BaseResourceTypes.AddRange(types);
        return this;
    }

    /// <summary>
    /// The texts of the current UI culture, else of its language, else the English ones.
    /// </summary>
    public Dictionary<string, string> GetTexts()
    {
        var culture = CultureInfo.CurrentUICulture;
        return _textsByCulture.GetOrAdd(culture.Name, _ =>
            Load(culture.Name) ?? Load(culture.TwoLetterISOLanguageName) ?? Load("en") ?? []);
    }

    private Dictionary<string, string>? Load(string cultureName)
    {
        var resourceName = $".{folder.Replace('/', '.')}.{cultureName}.json";
        var assembly = resourceType.Assembly;
        var manifestName = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));
        if (manifestName == null)
        {
            return null;
        }

        using var stream = assembly.GetManifestResourceStream(manifestName)!;
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
    }
}

/// <summary>
/// Creates localizers for the registered resources; other types go to the resource-file factory.
/// </summary>
public class VcpStringLocalizerFactory(IOptions<VcpLocalizationOptions> options, ResourceManagerStringLocalizerFactory innerFactory) : IStringLocalizerFactory
{
    public IStringLocalizer Create(Type resourceSource)
    {
        return options.Value.Resources.TryGetValue(resourceSource, out var resource)
            ? new VcpStringLocalizer(options.Value.Resources, resource)
            : innerFactory.Create(resourceSource);
    }

    public IStringLocalizer Create(string baseName, string location) => innerFactory.Create(baseName, location);
}

public class VcpStringLocalizer(LocalizationResourceDictionary resources, LocalizationResource resource) : IStringLocalizer
{
    public LocalizedString this[string name]
    {
        get
        {
            var value = Find(resource, name);
            return new LocalizedString(name, value ?? name, resourceNotFound: value == null);
        }
    }

    public LocalizedString this[string name, params object[] arguments]
    {
        get
        {
            var text = this[name];
            return new LocalizedString(name, string.Format(text.Value, arguments), text.ResourceNotFound);
        }
    }

    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
    {
        return resource.GetTexts().Select(x => new LocalizedString(x.Key, x.Value));
    }

    private string? Find(LocalizationResource current, string name)
    {
        if (current.GetTexts().TryGetValue(name, out var value))
        {
            return value;
        }

        return current.BaseResourceTypes
            .Select(type => Find(resources[type], name))
            .FirstOrDefault(x => x != null);
    }
}

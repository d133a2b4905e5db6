// Stand-in for the Ixtetor.Vcp framework's navigation menus.
namespace Ixtetor.Vcp.UI.Navigation;

/// <param name="DisplayName">A text of <paramref name="ResourceType"/>.</param>
public record ApplicationMenuItem(string Name, string DisplayName, string Url, string? Icon, Type ResourceType);

public class ApplicationMenu
{
    public List<ApplicationMenuItem> Items { get; } = [];
}

public interface IMenuContributor
{
    Task ConfigureMenuAsync(ApplicationMenu menu);
}

public class VcpNavigationOptions
{
    public List<IMenuContributor> MenuContributors { get; } = [];

    public ApplicationMenu MenuTree { get; } = new();
}

// Stand-in for the Ixtetor.Vcp framework's shared UI texts.
namespace Localization.Resources.VcpUi;

public class VcpUiResource
{
}

/*
 * Registers FileManagementResource with the Vcp localization options under the
 * Localization/FileManagement path while the module configures its services.
 */
using Ixtetor.FileManagement.Localization;
using Ixtetor.Vcp.Localization;
using Ixtetor.Vcp.Modularity;

namespace Ixtetor.FileManagement;

public class FileManagementApplicationContractsModule : VcpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<VcpLocalizationOptions>(options =>
        {
            options.Resources.Add<FileManagementResource>("Localization/FileManagement");
        });
    }
}

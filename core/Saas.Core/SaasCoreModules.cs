// The maker's SaaS core is not in this repository: these are the parts of it that the bills forest uses, written here.
using Abp.Modules;
using Abp.Reflection.Extensions;
using SaasCore;

namespace SaasCore
{
    public class MireroSaasCoreModule : AbpModule
    {
    }
}

namespace Saas.InnerData
{
    [DependsOn(typeof(MireroSaasCoreModule))]
    public class SaasInnerDataModule : AbpModule
    {
        public override void Initialize()
        {
            // Registers this assembly by convention, so DapperBillInformation is resolved through
            // its ITransientDependency marker.
            IocManager.RegisterAssemblyByConvention(typeof(SaasInnerDataModule).GetAssembly());
        }
    }
}

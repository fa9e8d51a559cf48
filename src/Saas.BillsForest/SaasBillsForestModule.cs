/*
 * ABP module for bill relations, depending on the core and inner-data modules.
 */
using Abp.Modules;
using Abp.Reflection.Extensions;
using SaasCore;
using Saas.InnerData;

namespace Saas.BillsForest
{
    [DependsOn(typeof(MireroSaasCoreModule), typeof(SaasInnerDataModule))]
    public class SaasBillsForestModule : AbpModule
    {
        public override void Initialize()
        {
            // Convention registration picks up classes such as BillRelationForest through
            // ITransientDependency.
            IocManager.RegisterAssemblyByConvention(typeof(SaasBillsForestModule).GetAssembly());
        }
    }
}

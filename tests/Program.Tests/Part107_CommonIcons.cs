using System;
using PELTELOR.ElreVia.CommonIcons;
using PELTELOR.ElreVia.Core.Components;
using Xunit;

namespace Program.Tests
{
    /// <summary>Part 107: the common icon provider, found as other parts find it (by its interface in the plug-in cache).</summary>
    public class Part107_CommonIcons
    {
        [Fact]
        public void GetIconGivesTheNamedIconAndNullForAnUnknownName()
        {
            Platform.Start();
            Guid[] guids = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(ICommonIconsProvider).FullName, null);
            ICommonIconsProvider provider = (ICommonIconsProvider)ComponentManager.Singleton.CreateInstance(guids[0]);

            Assert.NotNull(provider.GetIcon("Save"));
            Assert.NotNull(provider.GetIcon(CommonIconNames.FOLDER_SMALL));   // 130's Files page and node lists
            Assert.Null(provider.GetIcon("NoSuchIcon"));
        }
    }
}

// Part of the stand-in for the platform: an extender of the composer's visualization generator, which
// gives the page visualization that it built for a module instance.
using System;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.Composer
{
    public interface IVisuGeneratorExtender
    {
        /// <summary>The page visualization of the instance, if this extender built one.</summary>
        bool GetPageVisuForInstance(IModuleInstance mi, out IVisualObject vo, out bool bResizePageVisu);
    }
}

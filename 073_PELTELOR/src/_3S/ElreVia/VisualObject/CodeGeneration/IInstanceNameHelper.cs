/*
 * Maps an instance name string to an array instance name string.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    internal interface IInstanceNameHelper
    {
        String GetArrayInstanceName(String stInstanceName);
    }
}

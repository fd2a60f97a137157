/*
 * Registers the assembly with Grasshopper, supplying its display name, description, author
 * details, a fixed identifier and a version read from the assembly metadata at runtime.
 */
using System;
using Grasshopper.Kernel;

namespace KPIplugin
{
    public class KPIsDashboardPluginInfo : GH_AssemblyInfo
    {
        public override string Name => "KPICalculator";
        /// <summary>
        /// Returning null means no icon is supplied.
        /// </summary>
        public override System.Drawing.Bitmap Icon => null;
        public override string Description => "Calculates key performance metrics for substainable projects";
        public override Guid Id => new Guid("98e29ebb-20d0-4428-a906-6339b3296d6e");

        public override string AuthorName => "Sam Example";
        public override string AuthorContact => "sam@mail.example";

        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }
}

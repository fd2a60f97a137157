/*
 * Supplies the plugin metadata Grasshopper reads when it loads the assembly: the display name and
 * a fixed Guid that identifies the plugin, with no icon and an empty description and contact.
 */
using Grasshopper;
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace KPIsDashboardPlugin
{
    public class KPIsDashboardPluginInfo : GH_AssemblyInfo
    {
        public override string Name => "KPIsDashboard";
        public override Bitmap Icon => null;
        public override string Description => "";
        public override Guid Id => new Guid("6b1f5e1d-9b65-4c2e-a78b-8191ca84264e");
        public override string AuthorName => "Example Author";
        public override string AuthorContact => "";
    }
}

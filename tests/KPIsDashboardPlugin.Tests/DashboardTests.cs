/*
 * Tests of the dashboard component, run on fresh documents built with the Host helpers. When the
 * dashboard is placed, it must bring its own button and a KPI calculation component wired to its
 * inputs. Pressing that button must write a PNG of a fixed size to the user's Downloads folder.
 * The plug-in assembly must also expose its info and a 24×24 icon for each concrete component. The
 * first two tests call Host members, so Host's static constructor has set up the cost service
 * before they place anything.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using KPIsDashboardPlugin.Components;
using Xunit;
using static KPIsDashboardPlugin.Tests.Host;

namespace KPIsDashboardPlugin.Tests
{
    public class DashboardTests
    {
        [Fact]
        public void Placed_it_brings_its_button_and_a_kpi_calculation_wired_output_to_input()
        {
            var doc = NewDocument();
            var dashboard = Place(doc, new DashboardComponent());

            var kpi = doc.Objects.OfType<KPICalculationComponent>().Single();
            // Input 0 takes the button as its only source, and inputs 1 to 12 each take exactly
            // one KPI output, shifted by one: input 1 takes output 0 and input 12 takes output 11.
            Assert.Same(doc.Objects.OfType<GH_ButtonObject>().Single(), dashboard.Params.Input[0].Sources.Single());
            for (int i = 1; i <= 12; i++)
                Assert.Same(kpi.Params.Output[i - 1], dashboard.Params.Input[i].Sources.Single());
        }

        [Fact]
        public void Pressing_the_button_renders_the_dashboard_png_into_downloads()
        {
            string png = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "KPI_Dashboard.png");
            // The Downloads folder is created first because File.Delete throws when the directory
            // is missing. Deleting an existing file keeps a PNG left by an earlier run from ending
            // the wait at once.
            Directory.CreateDirectory(Path.GetDirectoryName(png));
            File.Delete(png);
            var doc = NewDocument();
            Place(doc, new DashboardComponent());

            doc.Objects.OfType<GH_ButtonObject>().Single().Press();

            Size size = default;
            // Polls at most 600 times with 100 ms sleeps, so about a minute, and stops at the
            // first read that gives a non-empty size; disposing the bitmap each time releases its
            // lock on the file.
            for (int i = 0; i < 600 && size.IsEmpty; i++)
            {
                Thread.Sleep(100);
                try { using (var image = new Bitmap(png)) size = image.Size; }
                catch (ArgumentException) { } // not written yet
            }
            // If the file never becomes readable, size stays empty and this assertion fails.
            Assert.Equal(new Size(1150, 2230), size);
        }

        // The host lists the plug-in by its info and shows every component's icon.
        [Fact]
        public void The_host_reads_the_plugin_info_and_every_components_icon()
        {
            var assembly = typeof(KPIsDashboardPluginInfo).Assembly;
            // Each GH_AssemblyInfo subtype is built through its parameterless constructor;
            // Contains passes if any one of them has this name and id.
            var infos = assembly.GetTypes().Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t))
                .Select(t => (GH_AssemblyInfo)Activator.CreateInstance(t)).ToList();
            Assert.Contains(infos, i => i.Name == "KPIsDashboard" && i.Id == new Guid("6b1f5e1d-9b65-4c2e-a78b-8191ca84264e"));

            // Abstract subclasses are excluded, so only components the host could create are
            // counted and asked for an icon, which is disposed after its size is checked.
            var components = assembly.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            Assert.Equal(14, components.Count);
            foreach (var type in components)
                using (var icon = ((GH_Component)Activator.CreateInstance(type)).Icon_24x24)
                    Assert.Equal(new Size(24, 24), icon.Size);
        }
    }
}

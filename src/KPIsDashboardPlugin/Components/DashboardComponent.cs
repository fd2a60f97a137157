/*
 * Renders a fixed-layout PNG dashboard of twelve KPI values as a Grasshopper component, writes it
 * to the user's Downloads folder and opens it. Input 0 gates the run; the other twelve numbers are
 * read in SolveInstance and handed to a background task. That task paints an SkiaSharp canvas top
 * to bottom: header, white panels from DrawKpiBlock, ScottPlot charts from DrawDonut, DrawBar and
 * DrawCostBar, and icons placed with ScaleImage. All drawing helpers share the font and paint
 * fields built in the constructor and the layout fields below. When the component is first added,
 * AddedToDocument wires in a button and a KPICalculationComponent.
 */
using Grasshopper.Kernel;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using System.Reflection;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using System.Drawing;
using ScottPlot;
using System.Windows.Forms;
using System.Threading.Tasks;


namespace KPIsDashboardPlugin.Components
{
    /// <summary>
    /// Grasshopper component with no outputs; its only result is the PNG file written and opened by
    /// SolveInstance.
    /// </summary>
    public class DashboardComponent : GH_Component
    {
        /// <summary>
        /// Index order matters: the font fields use index 0 (regular), 1 (extra bold) and 2 for the
        /// KPI 3 comparison text.
        /// </summary>
        private List<SKTypeface> typefaces;
        private SKFont labelFont;
        private SKFont titleFont;
        private SKFont descriptionFont;
        private SKFont percentFont;
        private SKFont centerFont;
        private SKFont smallFont;
        private SKFont kpi3font;
        private SKFont kpi3fontNumber;

        /// <summary>
        /// Hex colours parsed where used: the first two fill the two donut slices, then the canvas
        /// background and the header strip.
        /// </summary>
        private string piePrimaryColor = "#4b20f4";
        private string pieSecondaryColor = "#ece6df";
        private string canvasBgColor = "#eeeeee";
        private string headerColor = "#58595b";

        /// <summary>
        /// Layout values in pixels of the 1150 px wide canvas. textOffsetY and barHeight are also
        /// used inside SolveInstance to place icons and text, so changing them moves several
        /// elements at once.
        /// </summary>
        private double donutInnerFraction = 0.65;
        private int pagePadding = 50;
        private int padding = 25;
        private int baseOffsetX = 125;
        private int sectionStartY = 180;
        private int sectionGap = 50;
        private int panelHeightSmall = 340;
        private int panelHeightLarge = 450;
        private int donutDiameter = 220;
        private int donutSpacing = 225;
        private int donutSpacingLarge = 325;
        private int donutOffsetY = 120;
        private int donutTextOffsetX = 65;
        private int textOffsetY = 40;
        /// <summary>
        /// Vertical step between title lines under each donut; subtitle lines use 2 px less.
        /// </summary>
        private float donutLineHeight = 18f;
        private int barHeight = 125;
        private int costBarHeight = 240;
        private int costBarAdditionalPadding = 40;
        /// <summary>
        /// Multiplied by a bounds' Right edge to get chart width; every call passes the canvas
        /// width, so 1150 * 0.45 gives 517 px.
        /// </summary>
        private double barWidthFactor = 0.45;

        /// <summary>
        /// Point sizes for the SKFont fields; fontLarge also sizes the header title and the unit
        /// text in DrawBar.
        /// </summary>
        private int fontSmall = 12;
        private int fontBody = 13;
        private int fontTitle = 15;
        private int fontLabel = 16;
        private int fontLarge = 26;

        private int headerHeight = 100;
        /// <summary>
        /// Paints shared by all drawing helpers; whiteFill is the background of every KPI panel.
        /// </summary>
        private SKPaint grayPaint = new SKPaint { IsAntialias = true, Color = SKColors.Gray };
        private SKPaint darkGrayPaint = new SKPaint { IsAntialias = true, Color = new SKColor(100,100,100) };
        private SKPaint whiteFill = new SKPaint { IsAntialias = true, Color = SKColors.White };

        /// <summary>
        /// Folder of the component icon, next to the plugin assembly; the dashboard images come
        /// from the sibling "Images" folder instead.
        /// </summary>
        private string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");



        public DashboardComponent()
          : base("Dashboard", "Dash", "Generates data visualization as png", "KPI", "Dashboard")
        {
            // Typefaces are loaded from the "fonts" folder beside the assembly, so the fonts ship
            // with the plugin rather than being looked up among installed fonts.
            var currentLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            typefaces = new List<SKTypeface> 
            { 
                SKTypeface.FromFile(Path.Combine(currentLocation, "fonts/Roboto-Regular.ttf")),
                SKTypeface.FromFile(Path.Combine(currentLocation, "fonts/Roboto-ExtraBold.ttf")),
                SKTypeface.FromFile(Path.Combine(currentLocation, "fonts/Franklin.ttf"))
            };

            labelFont = new SKFont { Typeface = typefaces[1], Size = fontBody };
            titleFont    = new SKFont { Typeface = typefaces[1], Size = fontTitle };
            descriptionFont    = new SKFont { Typeface = typefaces[0], Size = fontTitle };
            percentFont  = new SKFont { Typeface = typefaces[0], Size = fontLarge };
            centerFont   = new SKFont { Typeface = typefaces[1], Size = fontSmall };
            smallFont    = new SKFont { Typeface = typefaces[0], Size = fontSmall }; //sub text
            kpi3font     = new SKFont { Typeface = typefaces[2], Size = fontLabel };
            kpi3fontNumber     = new SKFont { Typeface = typefaces[2], Size = 20 };


        }

        /// <summary>
        /// A new Bitmap is read from disk on every access of this property.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => new Bitmap(Path.Combine(imgDir, "Dashboard.png"));

        /// <summary>
        /// Grasshopper identifies saved instances by this GUID, so it must stay fixed for existing
        /// definitions to load.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeed93e");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Boolean trigger at index 0; SolveInstance renders only when it reads true.
            pManager.AddBooleanParameter("Generate Dashboard", "Generate", "", GH_ParamAccess.item);
            // The twelve KPI inputs keep this order; SolveInstance reads them by index 1 to 12 and
            // AddedToDocument wires input i to output i - 1 of the KPI calculation component.
            pManager.AddNumberParameter("KPI_1.1_ReusedPercentage", "KPI_1.1", "Percentage of reused material", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_1.2_MaterialWasted", "KPI_1.2", "Percentage of material not used in final product", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_1.3_RecycledPercentage", "KPI_1.3", "Percentage of material recycled", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_2.1_CircularityPotential", "KPI_2.1", "Circularity potential", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_3.1.1_MaterialImpact", "KPI_3.1.1", "Avoided Material Impact", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_3.1.2_MaterialImpact", "KPI_3.1.2", "Avoided Material Impact", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_4.1_Emissions", "KPI_4.1", "Emissions produced", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_5.1_JobCreation", "KPI_5.1", "Hours of created work", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI 8.1 Avoided costs (virgin material)", "KPI_8.1", "Avoided costs from reusing materials", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI 8.2 Avoided costs (disposal)", "KPI_8.2", "Avoided disposal costs", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI 9.1 Production costs", "KPI_9.1", "Total production cost", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI 9.2 Maintenance costs", "KPI_9.2", "Annual maintenance cost", GH_ParamAccess.item);

            // Index 0, the Generate input, stays required, so SolveInstance returns early until
            // it gets a value. All KPI inputs from index 1 on are optional, and a missing one
            // keeps its 0.0 default.
            for (int i = 1; i < Params.Input.Count; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }
        /// <summary>
        /// Auto-wiring when the component is placed: a button feeds the Generate input and a new
        /// KPICalculationComponent feeds the KPI inputs. If Generate already has a source, as when
        /// a wired definition is loaded or pasted, nothing is added.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);

            var generateParam = Params.Input[0];
            if (generateParam.Sources.Count > 0)
                return;

            var button = new GH_ButtonObject();
            button.CreateAttributes();
            // Button sits 200 px left of and 180 px above this component's pivot; the calculation
            // component goes 200 px left and 10 px down.
            button.Attributes.Pivot = new System.Drawing.PointF(Attributes.Pivot.X - 200, Attributes.Pivot.Y - 180);
            document.AddObject(button, false);
            generateParam.AddSource(button); 

            var kpiComponent = new KPICalculationComponent();
            kpiComponent.CreateAttributes();
            kpiComponent.Attributes.Pivot = new System.Drawing.PointF(Attributes.Pivot.X - 200, Attributes.Pivot.Y + 10);
            document.AddObject(kpiComponent, false);

            // Inputs already connected are skipped, so any existing wiring is kept and only empty
            // KPI inputs are linked.
            for (int i = 1; i < Params.Input.Count; i++)
            {
                var input = Params.Input[i];
                if (input.Sources.Count > 0)
                    continue;

                // Example: input 1 (KPI 1.1) takes output 0 and input 12 (KPI 9.2) takes output
                // 11. The loop stops once the calculation component has no output left to match.
                var sourceIndex = i - 1;
                if (sourceIndex >= kpiComponent.Params.Output.Count)
                    break;

                input.AddSource(kpiComponent.Params.Output[sourceIndex]);
            }
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool generate = false;

            // Short-circuit: with no data or false, nothing is drawn, so a button pulse renders
            // once, on its true value.
            if (!DA.GetData(0, ref generate) || !generate) 
                return;

            // Optional inputs with no data leave GetData returning false, and the variable keeps
            // its 0.0 default, so that KPI is drawn as zero.
            double kpi11 = 0.0, kpi12 = 0.0, kpi13 = 0.0, kpi21 = 0.0;
            double kpi311 = 0.0, kpi312 = 0.0, kpi41 = 0.0, kpi51 = 0.0;
            double kpi81 = 0.0, kpi82 = 0.0, kpi91 = 0.0, kpi92 = 0.0;

            DA.GetData(1, ref kpi11);
            DA.GetData(2, ref kpi12);
            DA.GetData(3, ref kpi13);
            DA.GetData(4, ref kpi21);
            DA.GetData(5, ref kpi311);
            DA.GetData(6, ref kpi312);
            DA.GetData(7, ref kpi41);
            DA.GetData(8, ref kpi51);
            DA.GetData(9, ref kpi81);
            DA.GetData(10, ref kpi82);
            DA.GetData(11, ref kpi91);
            DA.GetData(12, ref kpi92);

            // Rendering and file output run on a thread-pool task, so SolveInstance returns before
            // the image exists. Errors are caught inside the task and reported as runtime messages
            // on the component from the host's UI thread, not thrown to Grasshopper.
            Task.Run(() =>
            {
                try
                {
                    // Canvas size is fixed; every row and panel position below is absolute within
                    // 1150 x 2230 px.
                    int width = 1150;
                    int height = 2230; 

                    using SKBitmap bitmap = new SKBitmap(width, height);
                    using SKCanvas canvas = new SKCanvas(bitmap);
                    canvas.Clear(SKColor.Parse(canvasBgColor));

                    //image locations
                    int row1Y = sectionStartY;
                    int row2Y = row1Y + panelHeightSmall + sectionGap;
                    int row3Y = row2Y + panelHeightLarge + sectionGap;
                    int row4Y = row3Y + panelHeightSmall + sectionGap -10;
                    int row5Y = row4Y + panelHeightSmall + sectionGap;

                    // contentWidth is 1150 - 100 = 1050 and halfWidth is 525 - 25 = 500, the width
                    // of each half-page cost panel.
                    int contentWidth = width - (pagePadding * 2);
                    int halfWidth = (contentWidth / 2) - padding;

                    string imageDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images");
                    // All panel images are decoded before drawing starts; DrawKpiBlock skips an
                    // image that decoded to null.
                    var CW_img = SKBitmap.Decode(Path.Combine(imageDir, "CW.png"));
                    var Circularity_img = SKBitmap.Decode(Path.Combine(imageDir, "Circularity.png"));
                    var CO2_img = SKBitmap.Decode(Path.Combine(imageDir, "CO2.png"));
                    var Ecocost_img = SKBitmap.Decode(Path.Combine(imageDir, "EcoCost.png"));
                    var tree_img = SKBitmap.Decode(Path.Combine(imageDir, "Tree.png"));
                    var Truck_img = SKBitmap.Decode(Path.Combine(imageDir, "Truck.png"));
                    var Ground_img = SKBitmap.Decode(Path.Combine(imageDir, "Powerplant.png"));
                    var Job_img = SKBitmap.Decode(Path.Combine(imageDir, "ID.png"));
                    var Material_img = SKBitmap.Decode(Path.Combine(imageDir, "MaterialCost.png"));
                    var Production_img = SKBitmap.Decode(Path.Combine(imageDir, "ProductionCost.png"));
                    var Maintenance_img = SKBitmap.Decode(Path.Combine(imageDir, "MaintenanceCost.png"));

                    // Top header at y 0; the same header is drawn again at y 1300 to start the
                    // cost section.
                    DrawHeader(canvas, width);

                    //info text top of page
                    string infoText = "The KPI framework is part of the research project “Circular Wood for the Neighbourhood” co-funded by SiA, the Taskforce for Applied Research, part" +
                        "\nof the Netherlands Organization for Scientific Research (NWO)";
                    float InfoY = 120;
                    // Each line is centered on the page, starting at y 120 and stepping 18 px.
                    string[] infoLines = infoText.Split('\n');
                    foreach (var line in infoLines)
                    {
                        canvas.DrawText(line, width/2, InfoY, SKTextAlign.Center, smallFont, grayPaint);
                        InfoY += 18;
                    }
                    
                    // Panel 1
                    DrawKpiBlock(
                            canvas,
                            "",
                            "", 
                            "",
                            0,
                            pagePadding,
                            row1Y, 
                            750,
                            panelHeightSmall,
                            whiteFill,
                            CW_img,
                            55,
                            - 20,
                            - 25);

                    //panel 2
                    DrawKpiBlock(
                            canvas,
                            "",
                            "", 
                            "",
                            0,
                            width - 250 - pagePadding,
                            row1Y, 
                            250,
                            panelHeightSmall,
                            whiteFill,
                            Circularity_img,
                            50,
                            160,
                            -25);

                    // Panel 1x
                    int currentX = baseOffsetX + pagePadding + padding;
                    // The KPI value is truncated to an int before drawing, so 42.9 shows as 42%.
                    // Only the rect's Left (donut centre) and Bottom (text baseline origin) are
                    // read by DrawDonut.
                    DrawDonut(canvas, (int) kpi11, typefaces, new SKRect(currentX, 0, width, row1Y), "KPI 1.1", "Reused Material", "% of the object that\nconsists of reused\nmaterial (weight)", "RE-USED");

                    currentX += donutSpacing;
                    DrawDonut(canvas, (int) kpi12, typefaces, new SKRect(currentX, 0, width, row1Y), "KPI 1.2", "Material wasted", "Percentage of kg\nmaterial wasted\nduring production", "WASTE");

                    currentX += donutSpacing;
                    DrawDonut(canvas, (int) kpi13, typefaces, new SKRect(currentX, 0, width, row1Y), "KPI 1.3", "Recycled Content", "% of the object that\nconsists of recycled\ncontent", "RECYCLED");

                    currentX += donutSpacingLarge;
                    DrawDonut(canvas, (int) kpi21, typefaces, new SKRect(currentX, 0, width-pagePadding, row1Y), "KPI 2.1", "Circularity Potential", "% of components which\ncan easily be reused at\nthe end of function", "RE-USEABLE");

                    // Panel 3 (full width): KPI 3 (Material Impact)
                    DrawKpiBlock(
                        canvas,
                        "KPI 3.1",
                        "AVOIDED IMPACT OF THE APPLICATION OBJECT",
                        "Avoided impact by reusing materials\n(and not using virgin materials)",
                        175,
                        pagePadding,
                        row2Y,
                        contentWidth,
                        panelHeightLarge,
                        whiteFill,
                        CO2_img,
                        80,
                        18,
                        0);
                    // Second icon in this panel, 80 px tall at x 170, aligned with the title row
                    // at y 610.
                    canvas.DrawBitmap(
                        Ecocost_img,
                        ScaleImage(Ecocost_img, 80, pagePadding + padding + 95, row2Y + textOffsetY),
                        null);

                    // DrawBar draws its image with its top at bounds.Bottom, so this value is the
                    // chart's top edge: 570 + 125 = 695.
                    int barTotalHeight = row2Y + barHeight;

                    //bar 1
                    DrawBar(canvas, new SKRect(pagePadding + padding, 0, width, barTotalHeight), kpi311, "kg CO2eq", 50, 300, true);
                    if (tree_img is not null)
                        canvas.DrawBitmap(tree_img, ScaleImage(tree_img, 70, width / 2 + 70, barTotalHeight + 20), null);
                    canvas.DrawText("THIS IS THE SAME AMOUNT OF CARBON", width / 2 + 150, barTotalHeight + 30, SKTextAlign.Left, kpi3font, grayPaint);
                    // Printed with default double formatting, unrounded; for example 130 prints as
                    // 6.5.
                    canvas.DrawText((kpi311 / 20).ToString(), width / 2 + 190, barTotalHeight + 68, SKTextAlign.Left, kpi3fontNumber, grayPaint);
                    canvas.DrawText("TREES WOULD STORE IN A YEAR", width / 2 + 260, barTotalHeight + 65, SKTextAlign.Left, kpi3font, grayPaint);

                    // The second bar sits 150 px lower, at 845, giving a 25 px gap under the 125
                    // px tall first chart.
                    barTotalHeight = barTotalHeight + 150;

                    //bar 2
                    DrawBar(canvas, new SKRect(pagePadding + padding, 0, width, barTotalHeight), kpi312, "€ (ecocosts)", 50, 300, true);
                    if (Truck_img is not null)
                        canvas.DrawBitmap(Truck_img, ScaleImage(Truck_img, 40, width / 2 + 70, barTotalHeight + 40), null);
                    canvas.DrawText("THIS IS THE SAME AMOUNT OF ECO-COSTS", width / 2 + 150, barTotalHeight + 30, SKTextAlign.Left, kpi3font, grayPaint);
                    canvas.DrawText((kpi312 / 20).ToString(), width / 2 + 190, barTotalHeight + 68, SKTextAlign.Left, kpi3fontNumber, grayPaint);
                    canvas.DrawText("KM IN A VAN WOULD COST", width / 2 + 260, barTotalHeight + 65, SKTextAlign.Left, kpi3font, grayPaint);

                    // Panel 4: KPI 4 (Emissions) + KPI 5 (Jobs)
                    DrawKpiBlock(
                        canvas,
                        "KPI 4.1",
                        "EMISSIONS RELATED TO PRODUCTION",
                        "Emissions during material harvesting,\ntransporting, and manufacturing\nthe object (cradle to gate)",
                        0,
                        pagePadding,
                        row3Y,
                        contentWidth,
                        panelHeightSmall-20,
                        whiteFill,
                        Ground_img,
                        65,
                        12,
                        0);
                    
                    // Width and height 0 draw no background, so the KPI 5.1 text and icon appear
                    // on the right half of the KPI 4.1 panel, at x 50 + 500 + 25 = 575.
                    DrawKpiBlock(
                        canvas,
                        "KPI 5.1",
                        "JOB CREATION",
                        "# number of local jobs created through\nthe production of the object",
                        0,
                        pagePadding + halfWidth + padding,
                        row3Y,
                        0,
                        0,
                        whiteFill,
                        Job_img,
                        60,
                        12,
                        0);


                    //bar 1
                    barTotalHeight = row3Y + 100;
                    // Both charts start 100 px below row 3 (y 1170): KPI 4.1 at x 50 and KPI 5.1
                    // at x 575, each 517 px wide, ticks every 20 to 100 and every 500 to 3000.
                    DrawBar(canvas, new SKRect(pagePadding, 0, width,
                            barTotalHeight), kpi41, "kg CO2eq", 20, 100, false);
                    DrawBar(canvas, new SKRect(width/2, 0, width,
                            barTotalHeight), kpi51, "hrs of work", 500, 3000, false);

                    //costs header
                    DrawHeader(canvas, width, yOffset: 1300);

                    //kpi block

                    DrawKpiBlock(
                        canvas,
                        "KPI 8.1",
                        "AVOIDED COSTS OF MATERIAL USED",
                        "Avoided costs from re-using\nmaterials",
                        0,
                        pagePadding,
                        row4Y,
                        halfWidth,
                        panelHeightSmall,
                        whiteFill,
                        Material_img,
                        65);

                    // Right half-panel starts at 50 + 500 + 50 = 600, with a 50 px gap after the
                    // left panel.
                    DrawKpiBlock(
                        canvas,
                        "KPI 8.2",
                        "AVOIDED COSTS OF WOOD DISPOSAL",
                        "Avoided costs from avoided wood\ndisposal",
                        0,
                        pagePadding + halfWidth + (padding*2), 
                        row4Y,
                        halfWidth,
                        panelHeightSmall,
                        whiteFill,
                        Material_img,
                        65);

                    // Cost charts go 135 px below the panel top (1585) and are 240 px tall. They
                    // start at x 65 and x 615 (65 + 50 + 500) and show values rounded to 2
                    // decimals.
                    barTotalHeight = row4Y + 135;
                    DrawCostBar(canvas, new SKRect(padding + costBarAdditionalPadding, 0, width,
                            barTotalHeight), Math.Round(kpi81, 2), "SINGLE PANEL", 20, 100);
                    DrawCostBar(canvas, new SKRect((padding + costBarAdditionalPadding) + (padding * 2) + halfWidth, 0, width,
                            barTotalHeight), Math.Round(kpi82, 2), "SINGLE PANEL", 20, 100);

                    DrawKpiBlock(
                        canvas,
                        "KPI 9.1",
                        "PRODUCTION COSTS",
                        "Cost of production of the object (labour,\nmaterial, transport, energy, consumables\nand machines)",
                        0,
                        pagePadding,
                        row5Y,
                        halfWidth,
                        panelHeightSmall,
                        whiteFill,
                        Production_img,
                        60,
                        8,
                        5);
                    
                    DrawKpiBlock(
                        canvas,
                        "KPI 9.2",
                        "MAINTENANCE COSTS",
                        "Annual costs for maintenance of\nthe product compared to reference\nproduct",
                        0,
                        pagePadding + halfWidth + (padding*2),
                        row5Y,
                        halfWidth,
                        panelHeightSmall,
                        whiteFill,
                        Maintenance_img,
                        65,
                        12,
                        0);

                    // Same layout for row 5: the charts' top is 1975 and they end at 2215, inside
                    // the 2230 px canvas.
                    barTotalHeight = row5Y + 135;
                    DrawCostBar(canvas, new SKRect(padding + costBarAdditionalPadding, 0, width,
                            barTotalHeight), Math.Round(kpi91, 2), "SINGLE PANEL", 50, 200);
                    DrawCostBar(canvas, new SKRect((padding + costBarAdditionalPadding) + (padding * 2) + halfWidth, 0, width,
                            barTotalHeight), Math.Round(kpi92, 2), "SINGLE PANEL", 50, 200);
                        
                    //export to downloads
                    string downloadsPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                        "Downloads");
                    string fullPath = Path.Combine(downloadsPath, "KPI_Dashboard.png");

                    using var image = SKImage.FromBitmap(bitmap);
                    using var data = image.Encode(SKEncodedImageFormat.Png, 100);

                    File.WriteAllBytes(fullPath, data.ToArray());
                    // UseShellExecute hands the path to the shell, so the PNG opens in the
                    // system's default viewer.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = Path.GetFullPath(fullPath),
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    // Any failure while loading images, plotting, writing or opening the file ends
                    // this run. The message is attached to the component as an error on the host's
                    // UI thread, which then redraws the component so the error shows.
                    Rhino.RhinoApp.InvokeOnUiThread((Action)(() =>
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                        OnDisplayExpired(true);
                    }));
                }
            });
        }

        /// <summary>
        /// Draws the dark header strip, three logos and four text lines at yOffset. It is called
        /// for the page top and again for the cost section. Images are decoded from disk on every
        /// call, and any that fail to decode are skipped.
        /// </summary>
        void DrawHeader(SKCanvas canvas, int width, int yOffset = 0)
        {
            var currentLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string headerIMGDir = Path.Combine(currentLocation, "Images");
            var textPaint = new SKPaint { IsAntialias = true, Color = SKColors.White };
            var textPaint2 = new SKPaint { IsAntialias = true, Color = SKColors.Red };

            var headerRectPaint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColor.Parse(headerColor),
            };

            // Header fonts are resolved by family name through SkiaSharp's font manager, unlike
            // the constructor's typefaces, which load from files.
            var headerFont = new SKFont
            {
                Typeface = SKTypeface.FromFamilyName("Roboto", SKFontStyle.Bold),
                Size = fontLarge
            };

            var headerFont2 = new SKFont
            {
                Typeface = SKTypeface.FromFamilyName("Roboto", SKFontStyle.Bold),
                Size = fontTitle + 1
            };

            var img1 = SKBitmap.Decode(Path.Combine(headerIMGDir, "CW4N.png"));
            var img2 = SKBitmap.Decode(Path.Combine(headerIMGDir, "M.png"));
            var img3 = SKBitmap.Decode(Path.Combine(headerIMGDir, "MeldeTecLogo.png"));

            // SKCanvas.DrawRect(x, y, w, h) takes width and height, so the strip spans yOffset to
            // yOffset + 100.
            canvas.DrawRect(0, yOffset, width, headerHeight, headerRectPaint);

            // One logo 70 px tall at the left and two at the right edge (x = width - 140 and width
            // - 75).
            if (img1 is not null)
                canvas.DrawBitmap(img1, ScaleImage(img1, 70, 15, yOffset + 15), null);

            if (img2 is not null)
                canvas.DrawBitmap(img2, ScaleImage(img2, 50, width - 140, yOffset + 25), null);

            if (img3 is not null)
                canvas.DrawBitmap(img3, ScaleImage(img3, 60, width - 75, yOffset + 15), null);

            canvas.DrawText("KPI Dashboard Circular Wood", width / 2, yOffset + 25, SKTextAlign.Center, headerFont, textPaint);
            canvas.DrawText("confidential / not to be shared / work in progress", width / 2, yOffset + 60, SKTextAlign.Center, headerFont, textPaint2);
            canvas.DrawText("Version 4.43 - no reference object", width / 2, yOffset + 90, SKTextAlign.Center, headerFont2, textPaint);
            canvas.DrawText("Need help?", width - 10, yOffset + 90, SKTextAlign.Right, headerFont2, textPaint);
        }

        /// <summary>
        /// Draws one white panel with a centred label, a left-aligned title, a multi-line
        /// description and an optional icon. textOffsetX shifts all text together. imageOffsetX and
        /// imageOffsetY move the icon relative to (x + 30, y + textOffsetY).
        /// </summary>
        void DrawKpiBlock(
            SKCanvas canvas,
            string label,
            string title,
            string description,
            int textOffsetX,
            float x, float y, float width, float height,
            SKPaint bg,
            SKBitmap image1,
            int imageSize = 65,
            int imageOffsetX = 0,
            int imageOffsetY = 0)
        {
            canvas.DrawRect(x, y, width, height, bg);

            // Label is centred at x + 75 and the title starts at x + 175, both on the baseline y +
            // 40; empty strings draw nothing.
            canvas.DrawText(label, x + 75 + textOffsetX, y + textOffsetY, SKTextAlign.Center, labelFont, darkGrayPaint);
            canvas.DrawText(title, x + 175 + textOffsetX, y + textOffsetY, SKTextAlign.Left, titleFont, darkGrayPaint);

            string[] lines = description.Split('\n');
            // First description line sits at y + 60 (40 + 20), and each following line is 20 px
            // lower.
            int lineOffset = textOffsetY-20;
            foreach (string line in lines)
            {
                canvas.DrawText(line, x + 175 + textOffsetX, y + textOffsetY + lineOffset, SKTextAlign.Left, descriptionFont, grayPaint);
                lineOffset += 20;
            }

            if (image1 is not null)
                canvas.DrawBitmap(image1, ScaleImage(image1, imageSize, (int)x + 30 + imageOffsetX, (int)y + textOffsetY + imageOffsetY), null);
        }

        /// <summary>
        /// Draws a text column and a ScottPlot donut for one percentage. Only bounds.Left (used as
        /// the horizontal centre) and bounds.Bottom (vertical origin) are read. The typefaces
        /// argument goes unused; the font fields are used instead.
        /// </summary>
        void DrawDonut(SKCanvas canvas, double value, List<SKTypeface> typefaces, SKRect bounds,
            string label, string title, string subtitle, string centerText)
        {
            float centerX = bounds.Left;
            // Text starts 40 px below bounds.Bottom; for row 1 that is y 220, with the title 27 px
            // lower.
            float currentY = bounds.Bottom + textOffsetY;

            // Text is left-aligned 65 px left of the donut centre, so it roughly lines up with the
            // ring's left side.
            canvas.DrawText(label, centerX - donutTextOffsetX, currentY, SKTextAlign.Left, labelFont, darkGrayPaint);
            currentY += donutLineHeight * 1.5f;

            foreach (var line in title.Split('\n'))
            {
                canvas.DrawText(line, centerX - donutTextOffsetX, currentY, SKTextAlign.Left, titleFont, darkGrayPaint);
                currentY += donutLineHeight;
            }

            currentY += 8;

            foreach (var line in subtitle.Split('\n'))
            {
                canvas.DrawText(line, centerX - donutTextOffsetX, currentY, SKTextAlign.Left, descriptionFont, grayPaint);
                currentY += donutLineHeight - 2;
            }

            var plot = new Plot();
            plot.Layout.Frameless();
            plot.Grid.IsVisible = false;
            plot.FigureBackground.Color = ScottPlot.Colors.Transparent;
            plot.DataBackground.Color = ScottPlot.Colors.Transparent;

            // Two slices summing to 100: a value of 42 gives slices 42 and 58, filled with the
            // primary and secondary colours.
            var pie = plot.Add.Pie(new double[] { value, 100 - value });
            pie.DonutFraction = donutInnerFraction;
            pie.LineColor = ScottPlot.Colors.Transparent;
            pie.SliceLabelDistance = 0;
            pie.Slices[0].Fill.Color = ScottPlot.Color.FromHex(piePrimaryColor);
            pie.Slices[1].Fill.Color = ScottPlot.Color.FromHex(pieSecondaryColor);

            // The plot is rendered to a 220 x 220 PNG, decoded to an SKBitmap and drawn with its
            // top 120 px below bounds.Bottom (y 300 for row 1).
            var imageBytes = plot.GetImageBytes(donutDiameter, donutDiameter, ScottPlot.ImageFormat.Png);
            var bitmap = SKBitmap.Decode(imageBytes);

            float donutLeft = centerX - donutDiameter / 2f;
            float donutTop = bounds.Bottom + donutOffsetY;

            canvas.DrawBitmap(bitmap, donutLeft, donutTop);

            // Both centre texts are placed around the ring's middle (donutTop + 110): the
            // percentage 8 px above and the caption 16 px below.
            float centerTextY = donutTop + donutDiameter / 2f;
            canvas.DrawText($"{value}%", centerX, centerTextY - 8, SKTextAlign.Center, percentFont, darkGrayPaint);
            canvas.DrawText(centerText, centerX, centerTextY + 16, SKTextAlign.Center, centerFont, grayPaint);
        }


        /// <summary>
        /// Renders a one-bar horizontal ScottPlot chart, 517 x 125 px, with its top-left at
        /// (bounds.Left, bounds.Bottom). The axis runs from 0 to max with a tick every step, and
        /// the unit text sits near the right end. border adds a 2 px black frame around the figure.
        /// </summary>
        void DrawBar(SKCanvas canvas, SKRect bounds, double value, string unit, int step, int max, bool border)
        {
            var plot = new Plot();
            plot.FigureBackground.Color = ScottPlot.Colors.Transparent;
            plot.DataBackground.Color = ScottPlot.Colors.Transparent;
            // Rounding to one decimal applies to both the bar length and its label: 12.345 becomes
            // 12.3.
            value = Math.Round(value, 1);

            var bar = plot.Add.Bars(new double[] { value });

            // The single bar sits at position 0, so Y limits of -1 to 1 centre it vertically.
            plot.Axes.SetLimitsY(-1, 1);
            plot.Axes.SetLimitsX(0, max);

            var customTicks = new ScottPlot.TickGenerators.NumericManual();
            // Integer division sets the tick count: max 300 with step 50 gives 7 ticks, 0 to 300.
            // If max is not a multiple of step, the last tick falls below max.
            for (int i = 0; i <= max / step; i++)
            {
                double tickValue = i * step;
                customTicks.AddMajor(tickValue, $"{tickValue}");
            }

           plot.Axes.Bottom.TickGenerator = customTicks;
            // An empty manual generator leaves the left axis with no ticks or labels.
            plot.Axes.Left.TickGenerator = new ScottPlot.TickGenerators.NumericManual();

            // Integer arithmetic puts the unit at 98% of max: 300 / 50 * 49 = 294 and 3000 gives
            // 2940. It is left-aligned at y 0, so it runs rightward from there.
            var label = plot.Add.Text(unit, max/50*49, 0);
            label.LabelFontSize = fontLarge;
            label.LabelBold = true;
            label.LabelFontColor = ScottPlot.Color.FromHex("#646464");
            label.LabelAlignment = ScottPlot.Alignment.MiddleLeft;

            if (border)
                plot.FigureBorder = new ScottPlot.LineStyle
                {
                    Color = ScottPlot.Colors.Black,
                    Width = 2
                };

            bar.Horizontal = true;
            bar.Bars[0].LineColor = ScottPlot.Colors.Transparent;
            bar.Bars[0].Label = value.ToString();

            int barWidth = (int)(bounds.Right * barWidthFactor);
            var imageBytes = plot.GetImageBytes(barWidth, barHeight, ScottPlot.ImageFormat.Png);
            var bitmap = SKBitmap.Decode(imageBytes);

            canvas.DrawBitmap(bitmap, bounds.Left, bounds.Bottom);
        }

        /// <summary>
        /// Horizontal bar chart for a euro amount, 517 x 240 px, drawn with its top-left at
        /// (bounds.Left, bounds.Bottom). Unlike DrawBar, it fixes the plot layout, shows
        /// euro-formatted ticks and axis labels, hides the frame lines and draws the value
        /// unrounded (callers round it).
        /// </summary>
        void DrawCostBar(SKCanvas canvas, SKRect bounds, double value, string label, int step, int max)
        {
            var plot = new Plot();
            // A fixed layout keeps the data area at a constant size and offset, so the chart does
            // not shift with label widths and both cost charts in a row line up.
            plot.Layout.Fixed(new ScottPlot.PixelRect(new ScottPlot.PixelSize(415, 140), new ScottPlot.Pixel(125, 0)));
            plot.FigureBackground.Color = ScottPlot.Colors.Transparent;
            plot.DataBackground.Color = ScottPlot.Colors.Transparent;


            var bar = plot.Add.Bars(new double[] { value });

            plot.Axes.SetLimitsX(0, max);
            plot.Axes.SetLimitsY(-1, 1);

            var customTicks = new ScottPlot.TickGenerators.NumericManual();
            // Same tick count rule as DrawBar; a tick of 20 is labelled "€ 20,00".
            for (int i = 0; i <= max / step; i++)
            {
                double tickValue = i * step;
                customTicks.AddMajor(tickValue, $"€ {tickValue},00");
            }

            plot.Axes.Bottom.TickGenerator = customTicks;
            plot.Axes.Left.TickGenerator = new ScottPlot.TickGenerators.NumericManual();


            plot.Axes.Left.Label.Text = label;
            plot.Axes.Left.Label.FontSize = fontLabel;
            plot.Axes.Left.Label.ForeColor = ScottPlot.Colors.Gray;
            // The horizontal label is shifted left 3 px per character ("SINGLE PANEL" gives -36)
            // and up by half the font size (-8).
            plot.Axes.Left.Label.OffsetX = label.Length * -3;
            plot.Axes.Left.Label.OffsetY = fontLabel / -2;
            plot.Axes.Left.Label.Rotation = 0;

            plot.Axes.Bottom.Label.Text = "Euros (€)";
            plot.Axes.Bottom.Label.ForeColor = ScottPlot.Colors.Gray;

            plot.Axes.Bottom.FrameLineStyle.IsVisible = false;
            plot.Axes.Left.FrameLineStyle.IsVisible = false;
            plot.Axes.Right.FrameLineStyle.IsVisible = false;
            plot.Axes.Top.FrameLineStyle.IsVisible = false;

            bar.Horizontal = true;
            bar.Color = ScottPlot.Colors.GreenYellow;
            bar.Bars[0].LineColor = ScottPlot.Colors.Transparent;
            bar.Bars[0].Label = value.ToString();
            // A size of 1.0 against the -1 to 1 Y range makes the bar span half the plot height.
            bar.Bars[0].Size = 1.0;


            int barWidth = (int)(bounds.Right * barWidthFactor);
            var imageBytes = plot.GetImageBytes(barWidth, costBarHeight, ScottPlot.ImageFormat.Png);
            var bitmap = SKBitmap.Decode(imageBytes);

            canvas.DrawBitmap(bitmap, bounds.Left, bounds.Bottom);
        }

        /// <summary>
        /// Returns a destination rect at (x, y) of the given height, with width scaled to keep the
        /// aspect ratio. For example, a 200 x 100 image at height 70 gives scale 0.7 and a 140 x 70
        /// rect.
        /// </summary>
        private SKRect ScaleImage(SKBitmap image, float targetHeight, int x, int y)
        {
            float scale = targetHeight / image.Height;
            float targetWidth = image.Width * scale;
            return new SKRect(x, y, x + targetWidth, y + targetHeight);
        }
        
    }
}

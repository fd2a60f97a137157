using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

namespace KPIsDashboardPlugin.Components.Items
{
  /// <summary>
  /// A job used in the project, fetching data from the API for relevant jobs.
  /// </summary>
  public class Job : ItemComponentBase, IGH_VariableParameterComponent
  {

    /// <summary>
    /// Icons are loaded from an Images/Icons folder beside the plugin assembly.
    /// </summary>
    string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons"); //finds the directory where the images are located for the icons.

    // Cache to avoid re-fetching all defaults on every solve
    string _lastFetchedName = null;
    /// <summary>
    /// This holds the database record of the last fetched name, and every solve reads its
    /// HourlyWage.
    /// </summary>
    SingleJob _lastFetchedData = null;

    // Constructor: initializes the job.
    public Job()
      : base("Job", "Job",
          "A Job created by work needed during production",
          "KPI", "Item")
    {
    }

    // Icon representation in ghPanel
    protected override System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(System.IO.Path.Combine(imgDir, "Job.png"));

    // Needed for ghPanel
    public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeed8ba");
    /// <summary>
    /// Input 0 is the job name and input 1 is the hours; the wage, when shown, is input 2.
    /// </summary>
    protected override int MandatoryParamCount => 2;
    protected override (string Label, string NickName, string Description)[] OptionalParams => new[]
    {
      ("Hourly wage",    "Wage", "Hourly wage the selected job costs. If left empty the value from the database is used.")
    };

    // Register input ports
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("Job", "Job", "A job created by work required during production", GH_ParamAccess.item);
      pManager.AddNumberParameter("Hours worked", "Hours", "Amount of time the selected job required", GH_ParamAccess.item);
    }

    public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
    {
      base.DocumentContextChanged(document, context);
      // Lists restored from a file keep no delegate, so this refresh does nothing unless GetNames
      // was set again.
      if (context == GH_DocumentContext.Loaded)
        Params.Input[0].Sources.OfType<LockedValueList>().FirstOrDefault()?.Refresh(); // Reload the job names after the document is loaded
    }


    public override void AddedToDocument(GH_Document document)
    {
      base.AddedToDocument(document);

      const int componentWidth = 370;

      // Only add list of project jobs if the input is not connected yet
      var _inputParam = Params.Input[0];
      // Keeps a file load or an already-wired input from getting a second list.
      if (_inputParam.Sources.Count == 0)
      {
        CreateLockedList(document, Params.Input[0],
            () => APIConnection.Instance.GetJobNames(),
            new PointF(Attributes.Pivot.X - componentWidth, Attributes.Pivot.Y - 35f));
      }

      var _hoursParam = Params.Input[1];
      if (_hoursParam.Sources.Count == 0)
      {
        // slider for hours worked
        var slider = new GH_NumberSlider();
        slider.CreateAttributes();
        slider.Slider.Minimum = 0;
        slider.Slider.Maximum = 100;
        slider.SetSliderValue(10);
        // Hours run from 0 to 100 in steps of 0.1 and start at 10.
        slider.Slider.DecimalPlaces = 1;

        slider.Attributes.Pivot = new PointF(
            Attributes.Pivot.X - componentWidth,
            Attributes.Pivot.Y
        );

        document.AddObject(slider, false, int.MaxValue);
        _hoursParam.AddSource(slider);
      }
    }

    protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
    {
      Menu_AppendItem(
          menu,
          "Show Custom Options",
          Menu_Show_Clicked,
          true,
          Show);
    }

    void Menu_Show_Clicked(object sender, System.EventArgs e)
    {
      // The parameter layout is updated first, then Grasshopper is told about the change, then a
      // new solve runs.
      Show = !Show;
      VariableParameterMaintenance();
      Params.OnParametersChanged();
      ExpireSolution(true);
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      writer.SetBoolean("Show", Show);
      return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      // Older files without the key load with the optional inputs hidden.
      Show = reader.ItemExists("Show") && reader.GetBoolean("Show");
      return base.Read(reader);
    }


    // Register output ports
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddGenericParameter("Job Created", "Job", "A job created by the project", GH_ParamAccess.item);
    }

    // Main solve method
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // --- Basic inputs ---
      string name = "";
      double WorkHours = 0;
      double? HourlyWage = null;

      if (!DA.GetData(0, ref name)) return;
      // "None" is the first entry of the locked list and means nothing was picked.
      if (name == "None") return;
      if (!DA.GetData(1, ref WorkHours)) return;

      if (Show)
      {
        // If input 2 is empty, HourlyWage stays null and the database wage is used.
        DA.GetData(2, ref HourlyWage);
      }

      // Validate Name
      if (string.IsNullOrEmpty(name))
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No job selected.");
        return;
      }

      // --- Build SingleJob dataholder ---
      SingleJob dataHolder = new SingleJob
      {
        Name = name,
        WorkHours = WorkHours,
        HourlyWage = HourlyWage
      };

      // --- Fetch defaults from API (cached — only call once per job name) ---
      if (name != _lastFetchedName)
      {
        // A record of its own is filled, so the cache holds the database wage and not the user's
        // override.
        _lastFetchedData = APIConnection.Instance.GetJobDataByName(new SingleJob { Name = name });

        if (_lastFetchedData == null)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Job '{name}' not found in database, skipping");
          return;
        }
        // The name is cached only once its lookup succeeded, so a name not found is looked up
        // again.
        _lastFetchedName = name;
      }
      dataHolder.WorkHours = WorkHours;
      // Every solve takes the cached wage unless the user gives one; later solves for the same name
      // do not call the API again.
      dataHolder.HourlyWage = HourlyWage ?? _lastFetchedData.HourlyWage;

      // --- Output ---

      DA.SetData(0, dataHolder);
    }
  }
}

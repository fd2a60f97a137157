using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace KPIsDashboardPlugin.Components.Items
{
  /// <summary>
  /// A Connection used in the project, fetching data from the API for relevant connections.
  /// </summary>
  public class Connection : ItemComponentBase, IGH_VariableParameterComponent
  {

    /// <summary>
    /// Icons are loaded from an Images/Icons folder beside the plugin assembly.
    /// </summary>
    string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons"); //finds the directory where the images are located for the icons.

    // Cache to avoid re-fetching all defaults on every solve
    string _lastFetchedName = null;
    /// <summary>
    /// This holds the database record of the last fetched name, and every solve reads its
    /// WeightFactor.
    /// </summary>
    SingleConnection _lastFetchedData = null;

    // Constructor: initializes the connection.
    public Connection()
      : base("Connection", "Connection",
          "A Connection type used in project for example screws, glue...",
          "KPI", "Item")
    {
    }

    // Icon representation in ghPanel
    protected override System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(System.IO.Path.Combine(imgDir, "Connection.png"));

    // Needed for ghPanel
    public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeeafde");
    /// <summary>
    /// Input 0 is the name and input 1 is the amount; the weight factor, when shown, is input 2.
    /// </summary>
    protected override int MandatoryParamCount => 2;
    protected override (string Label, string NickName, string Description)[] OptionalParams => new[]
    {
      ("Weight factor",    "Weight", "Weight factor of connection. If left empty the value from the database is used.")
    };

    // Register input ports
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddGenericParameter("Connection", "Connection", "A Connection used in the project", GH_ParamAccess.item);
      pManager.AddNumberParameter("Amount of connections", "Amount", "Amount of connections of selected type used in project", GH_ParamAccess.item);
    }

    public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
    {
      base.DocumentContextChanged(document, context);
      // Lists restored from a file keep no delegate, so this refresh does nothing unless GetNames
      // was set again.
      if (context == GH_DocumentContext.Loaded)
        Params.Input[0].Sources.OfType<LockedValueList>().FirstOrDefault()?.Refresh(); // Reload the connection names after the document is loaded
    }


    public override void AddedToDocument(GH_Document document)
    {
      base.AddedToDocument(document);

      const int componentWidth = 370;

      // Only add list of project connections if the input is not connected yet
      var _inputParam = Params.Input[0];
      // Keeps a file load or an already-wired input from getting a second list.
      if (_inputParam.Sources.Count == 0)
      {
        CreateLockedList(document, Params.Input[0],
            () => APIConnection.Instance.GetConnectionNames(),
            new PointF(Attributes.Pivot.X - componentWidth, Attributes.Pivot.Y - 35f));
      }

      var _amountParam = Params.Input[1];
      if (_amountParam.Sources.Count == 0)
      {
        // slider for amount of connections
        var slider = new GH_NumberSlider();
        slider.CreateAttributes();
        slider.Slider.Minimum = 0;
        slider.Slider.Maximum = 50;
        // The slider starts at 5, within its 0–50 range, and whole numbers only.
        slider.SetSliderValue(5);
        slider.Slider.DecimalPlaces = 0;

        slider.Attributes.Pivot = new PointF(
            Attributes.Pivot.X - componentWidth,
            Attributes.Pivot.Y
        );

        document.AddObject(slider, false, int.MaxValue);
        _amountParam.AddSource(slider);
      }
    }

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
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
      pManager.AddGenericParameter("Connection used", "Connection", "A used connection type", GH_ParamAccess.item);
    }

    // Main solve method
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // --- Basic inputs ---
      string name = "";
      double amount = 0;
      double? weightFactor = null;

      if (!DA.GetData(0, ref name)) return;
      // "None" is the first entry of the locked list and means nothing was picked.
      if (name == "None") return;
      if (!DA.GetData(1, ref amount)) return;

      if (Show)
      {
        // If input 2 is empty, weightFactor stays null and the database value is used.
        DA.GetData(2, ref weightFactor);
      }

      // Validate Name
      if (string.IsNullOrEmpty(name))
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No connection selected.");
        return;
      }

      // --- Build SingleConnection dataholder ---
      SingleConnection dataHolder = new SingleConnection
      {
        Name = name,
        Amount = amount,
        WeightFactor = weightFactor
      };

      // --- Fetch defaults from API (cached — only call once per connection name) ---
      if (name != _lastFetchedName)
      {
        // A record of its own is filled, so the cache holds the database value and not the
        // user's override.
        _lastFetchedData = APIConnection.Instance.GetConnectionDataByName(new SingleConnection { Name = name });

        if (_lastFetchedData == null)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Connection '{name}' not found in database, skipping");
          return;
        }
        // The name is cached only once its lookup succeeded, so a name not found is looked up
        // again.
        _lastFetchedName = name;
      }
      dataHolder.Amount = amount;
      // Every solve takes the cached weight factor unless the user gives one; later solves for the
      // same name do not call the API again.
      dataHolder.WeightFactor = weightFactor ?? _lastFetchedData.WeightFactor;

      // --- Output ---

      DA.SetData(0, dataHolder);
    }
  }
}

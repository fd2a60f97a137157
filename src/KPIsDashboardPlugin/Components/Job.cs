/*
 * Turns a job name and a number of work hours into a SingleJob record on its single output. The
 * hourly wage comes from a custom input when one is given, and otherwise from the record
 * APIConnection returns for that job name. When the component is first placed, it wires a value
 * list of job names and a 0–100 slider with one decimal into its inputs, and it refreshes that
 * list on document load. The saved Show flag, toggled from the context menu, adds or removes an
 * optional "Wage" input at index 2. The last successfully looked-up name and record are kept, so
 * repeated solves with the same name skip the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;
using System.Reflection;
using System.IO;


namespace KPIsDashboardPlugin.Components
{
    public class Job : GH_Component, IGH_VariableParameterComponent
    {

        public bool Show = false;
        /// <summary>
        /// Icons are read from an Images/Icons folder beside the plugin assembly.
        /// </summary>
        private string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");

        // Mandatory params
        public int mandatoryParam = 2;

        // Values to be used for the optional parameters
        private readonly (string Name, string NickName, string Description)[] _optionalParams =
        {
            ("Hourly wage", "Wage", "Hourly wage the selected job costs"),
        };

        // Single fetch cache — avoids repeated API calls during scrubbing
        private string _lastFetchedName = null;
        /// <summary>
        /// Replaced by each lookup in SolveInstance, and read for the fallback wage whenever the
        /// job name equals _lastFetchedName.
        /// </summary>
        private KPIsDashboardPlugin.SingleJob _lastFetchedData = null;

        /// <summary>
        /// Initializes a new instance of the Job class.
        /// </summary>
        public Job()
          : base("Job", "Job",
              "Select a Job",
              "KPI", "Item")
        {
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            // A new Bitmap is read from Job.png on every access, and the Bitmap constructor throws
            // if the file is absent.
            get
            {
                // fetch image from directory
                return new System.Drawing.Bitmap(Path.Combine(imgDir, "Job.png"));
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("4b0323fd-e371-4655-b761-f207bbeed8ba"); }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The job name and hours are inputs 0 and 1; the optional wage input, when shown,
            // follows at index 2.
            pManager.AddGenericParameter("Job", "Job", "A job used during production", GH_ParamAccess.item);
            pManager.AddNumberParameter("Hours worked", "Hours", "Amount of time the selected job required", GH_ParamAccess.item);
        }

        /// <summary>
        /// Produces "None" followed by the sorted job names, each quoted so it yields the name as a
        /// string, and keeps the earlier selection when that name is still listed, falling back to
        /// "None" otherwise. ExpireSolution then recomputes the list and its downstream components.
        /// </summary>
        private void RefreshValueList(GH_ValueList valueList, List<string> dbNames)
        {
            string previousSelection = valueList.SelectedItems?.FirstOrDefault()?.Name ?? string.Empty;
            valueList.ListItems.Clear();
            valueList.ListItems.Add(new GH_ValueListItem("None", ""));
            foreach (string name in dbNames.OrderBy(n => n))
                valueList.ListItems.Add(new GH_ValueListItem(name, "\"" + name + "\""));
            var toSelect = valueList.ListItems.FirstOrDefault(i => i.Name == previousSelection);
            if (toSelect != null) toSelect.Selected = true;
            else valueList.ListItems[0].Selected = true;
            valueList.ExpireSolution(true);
        }

        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            // On load, the attached list is rebuilt from the job names APIConnection currently
            // returns.
            if (context == GH_DocumentContext.Loaded)
            {
                var valueList = Params.Input[0].Sources.OfType<GH_ValueList>().FirstOrDefault();
                if (valueList != null) RefreshValueList(valueList, KPIsDashboardPlugin.APIConnection.Instance.GetJobNames());
            }
        }

        /// <summary>
        /// Creates and wires a value list and an hours slider only for inputs that have no source
        /// yet, so inputs that are already wired are left alone.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Helpers sit this many canvas units to the left of the component, with the list 22
            // units above the slider.
            int distance = 370;

            var inputParam = Params.Input[0];
            if (inputParam.Sources.Count == 0)
            {
                var valueList = new GH_ValueList();
                valueList.CreateAttributes();
                valueList.Attributes.Pivot = new System.Drawing.PointF(Attributes.Pivot.X - distance, Attributes.Pivot.Y - 22f);
                document.AddObject(valueList, false);
                inputParam.AddSource(valueList);

                var vl = inputParam.Sources.OfType<GH_ValueList>().FirstOrDefault();
                // The list is filled after it is wired, so its ExpireSolution also reaches this
                // component.
                if (vl != null) RefreshValueList(vl, KPIsDashboardPlugin.APIConnection.Instance.GetJobNames());
            }

            var hoursParam = Params.Input[1];
            if (hoursParam.Sources.Count == 0)
            {
                // The hours slider ranges from 0 to 100 with one decimal place and starts at 10.
                var numberSlider = new GH_NumberSlider();
                numberSlider.CreateAttributes();
                numberSlider.Slider.Minimum = 0;
                numberSlider.Slider.Maximum = 100;
                numberSlider.SetSliderValue(10);
                numberSlider.Slider.DecimalPlaces = 1;
                numberSlider.Attributes.Pivot = new System.Drawing.PointF(Attributes.Pivot.X - distance, Attributes.Pivot.Y);
                document.AddObject(numberSlider, false);
                hoursParam.AddSource(numberSlider);
            }
        }

        /// <summary>
        /// Index 2 minus mandatoryParam selects _optionalParams[0], the optional "Hourly wage"
        /// number input; any other index falls outside the table and throws.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return new Param_Number()
            {
                Name = _optionalParams[index - mandatoryParam].Name,
                NickName = _optionalParams[index - mandatoryParam].NickName,
                Description = _optionalParams[index - mandatoryParam].Description,
                Access = GH_ParamAccess.item,
                Optional = true
            };
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Show Custom Options", Menu_Show_Clicked, true, Show);
        }

        private void Menu_Show_Clicked(object sender, EventArgs e)
        {
            // Flipping Show first matters because VariableParameterMaintenance decides from it
            // whether to add or drop the wage input, and the solve is then rerun.
            Show = !Show;
            VariableParameterMaintenance();
            Params.OnParametersChanged();
            ExpireSolution(true);
        }

        /// <summary>
        /// Refusing insert and remove keeps the wage input under the control of the menu toggle
        /// alone.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index) { return true; }
        public bool CanInsertParameter(GH_ParameterSide side, int index) { return false; }
        public bool CanRemoveParameter(GH_ParameterSide side, int index) { return false; }

        /// <summary>
        /// Appends the wage input when Show is on and only two inputs exist, and removes it when
        /// Show is off and three exist; in any other state the count guards make the call do
        /// nothing.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            int requiredParams = mandatoryParam + _optionalParams.Length;
            if (Show)
            {
                if (Params.Input.Count == requiredParams) return;
                for (int i = 0; i < _optionalParams.Length; i++)
                    Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, mandatoryParam + i));
            }
            else
            {
                if (Params.Input.Count != requiredParams) return;
                // Inputs are removed from the highest index down, with their wires cleared first,
                // so the remaining indices stay valid.
                for (int i = requiredParams - 1; i >= mandatoryParam; i--)
                {
                    Params.Input[i].Sources.Clear();
                    Params.UnregisterInputParameter(Params.Input[i]);
                }
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Persisting Show lets a reopened document restore whether the wage input is shown.
            writer.SetBoolean("Show", Show);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A missing "Show" key is treated as false.
            Show = reader.ItemExists("Show") && reader.GetBoolean("Show");
            return base.Read(reader);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The output is the SingleJob object itself.
            pManager.AddGenericParameter("Job Created", "Job", "A job created by the project", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string jobName = "";
            double hours = 0;
            double? wage = null;

            // A missing job or hours input ends the solve with no output and no message.
            if (!DA.GetData(0, ref jobName)) { return; }
            if (jobName == "None") { return; }
            if (!DA.GetData(1, ref hours)) { return; }
            // With Show off, the wage stays null and is taken from the looked-up record.
            if (Show) DA.GetData(2, ref wage);

            // An empty name warns, whereas "None" returns silently.
            if (string.IsNullOrEmpty(jobName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No job selected.");
                return;
            }

            var job = new KPIsDashboardPlugin.SingleJob { Name = jobName, WorkHours = hours, HourlyWage = wage };

            // Only a new name triggers a lookup; a repeated name reads the wage from
            // _lastFetchedData.
            if (jobName != _lastFetchedName)
            {
                // A record of its own is filled, so the cache holds the database wage and not the
                // custom one.
                _lastFetchedData = KPIsDashboardPlugin.APIConnection.Instance.GetJobDataByName(new KPIsDashboardPlugin.SingleJob { Name = jobName });

                // When no record is returned, the solve stops with a warning and produces no
                // output.
                if (_lastFetchedData == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Vehicle '" + jobName + "' not found in database, skipping");
                    return;
                }
                // The name is cached only after the lookup succeeded, so a job not found is looked
                // up again on the next solve.
                _lastFetchedName = jobName;

                // Name and WorkHours were already set when the record was created, so only the
                // wage needs the fallback: no wage with a stored wage of 30 gives 30, and a wage
                // of 45 gives 45.
                job.HourlyWage = wage ?? _lastFetchedData.HourlyWage;
            }
            else
            {
                // The cached path gives the same result as a fresh lookup would for the same
                // inputs.
                job.WorkHours = hours;
                job.HourlyWage = wage ?? _lastFetchedData.HourlyWage;
            }

            DA.SetData(0, job);
        }
    }
}

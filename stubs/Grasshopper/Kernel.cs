// Stand-in for the Grasshopper host (Grasshopper.Kernel), not the real Grasshopper: a plain
// replacement written from the plug-in's calls, so the plug-in builds and runs without Rhino.
// A document holds objects, solves each after its sources and hands every input its sources' data.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Parameters;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Grasshopper also has tree access; this stub offers only item and list.
    /// </summary>
    public enum GH_ParamAccess { item, list }
    /// <summary>
    /// Only Warning and Error exist here; Grasshopper's enum also has Blank and Remark levels.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Warning, Error }
    public enum GH_DocumentContext { Loaded, Unloaded }
    /// <summary>
    /// Grasshopper also has an Output side; this stub has only Input.
    /// </summary>
    public enum GH_ParameterSide { Input }

    /// <summary>What the host reads to list a plug-in.</summary>
    public abstract class GH_AssemblyInfo
    {
        public abstract string Name { get; }
        public abstract Bitmap Icon { get; }
        public abstract string Description { get; }
        public abstract Guid Id { get; }
        public abstract string AuthorName { get; }
        public abstract string AuthorContact { get; }
        public virtual string AssemblyVersion => "";
    }

    public class GH_Attributes
    {
        public PointF Pivot { get; set; }
    }

    public abstract class GH_DocumentObject
    {
        readonly List<(GH_RuntimeMessageLevel Level, string Text)> messages = new List<(GH_RuntimeMessageLevel, string)>();
        internal GH_Document Document;

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public GH_Attributes Attributes { get; private set; }
        public virtual Guid ComponentGuid => GetType().GUID;

        protected virtual Bitmap Icon => null;
        /// <summary>The icon as the host reads it for its toolbar.</summary>
        public Bitmap Icon_24x24 => Icon;

        public void CreateAttributes() => Attributes = new GH_Attributes();
        /// <summary>Asks the canvas to redraw the object; this host has no canvas.</summary>
        public void OnDisplayExpired(bool redraw) { }
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void DocumentContextChanged(GH_Document document, GH_DocumentContext context) { }
        public virtual bool AppendMenuItems(ToolStripDropDown menu) => false;
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled = true, bool @checked = false)
        {
            var item = new ToolStripMenuItem(text, null, click) { Enabled = enabled, Checked = @checked };
            menu.Items.Add(item);
            return item;
        }

        /// <summary>With recompute, the document this object is in solves again.</summary>
        public void ExpireSolution(bool recompute)
        {
            if (recompute) Document?.NewSolution();
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            lock (messages) messages.Add((level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            lock (messages) return messages.Where(m => m.Level == level).Select(m => m.Text).ToList();
        }

        /// <summary>The inputs whose sources must be solved before this object.</summary>
        internal abstract IEnumerable<IGH_Param> Inputs { get; }
        internal abstract void Compute();

        internal void Solve(HashSet<GH_DocumentObject> solved)
        {
            if (!solved.Add(this)) return;
            foreach (GH_Param source in Inputs.SelectMany(p => p.Sources))
                ((GH_DocumentObject)source.Owner ?? source).Solve(solved);
            lock (messages) messages.Clear();
            Compute();
        }
    }

    public class GH_Document
    {
        public List<GH_DocumentObject> Objects { get; } = new List<GH_DocumentObject>();

        public void AddObject(GH_DocumentObject obj, bool update, int index = -1)
        {
            Objects.Insert(index < 0 || index > Objects.Count ? Objects.Count : index, obj);
            obj.Document = this;
            obj.AddedToDocument(this);
        }

        /// <summary>Solves every object, each after the objects its inputs are wired to.</summary>
        public void NewSolution()
        {
            var solved = new HashSet<GH_DocumentObject>();
            foreach (var obj in Objects.ToList()) obj.Solve(solved);
        }

        /// <summary>Tells every object of a change such as the document being loaded.</summary>
        public void ChangeContext(GH_DocumentContext context)
        {
            foreach (var obj in Objects.ToList()) obj.DocumentContextChanged(this, context);
        }
    }

    public interface IGH_Param
    {
        bool Optional { get; set; }
        IList<IGH_Param> Sources { get; }
        void AddSource(IGH_Param source);
    }

    /// <summary>A parameter: an input or output of a component, or a free object such as a slider.</summary>
    public class GH_Param : GH_DocumentObject, IGH_Param
    {
        readonly List<object> persistentData = new List<object>();
        /// <summary>The data this parameter holds after the last solution.</summary>
        public List<object> VolatileData { get; } = new List<object>();
        /// <summary>The component this parameter belongs to; null for a free parameter.</summary>
        internal GH_Component Owner;

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public void AddSource(IGH_Param source) => Sources.Add(source);

        /// <summary>Values set on the parameter itself, used while nothing is wired to it.</summary>
        public void SetPersistentData(params object[] values)
        {
            persistentData.Clear();
            persistentData.AddRange(values);
        }

        /// <summary>The data this parameter carries: its sources' data, else its own.</summary>
        internal virtual IEnumerable<object> Values =>
            Sources.Count > 0 ? Sources.Cast<GH_Param>().SelectMany(s => s.VolatileData) : persistentData;

        internal override IEnumerable<IGH_Param> Inputs => new IGH_Param[] { this };

        internal override void Compute()
        {
            var values = Values.Where(v => v != null).ToList();
            VolatileData.Clear();
            VolatileData.AddRange(values);
        }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public class GH_ComponentParamServer
    {
        readonly GH_Component owner;
        internal GH_ComponentParamServer(GH_Component owner) => this.owner = owner;

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public void RegisterInputParam(IGH_Param param)
        {
            ((GH_Param)param).Owner = owner;
            Input.Add(param);
        }

        public void UnregisterInputParameter(IGH_Param param) => Input.Remove(param);

        /// <summary>Tells the canvas the layout changed; this host has no canvas to redraw.</summary>
        public void OnParametersChanged() { }
    }

    public abstract class GH_ParamManager
    {
        readonly List<IGH_Param> list;
        readonly GH_Component owner;
        internal GH_ParamManager(GH_Component owner, List<IGH_Param> list)
        {
            this.owner = owner;
            this.list = list;
        }

        public int ParamCount => list.Count;
        public IGH_Param this[int index] => list[index];

        protected int Add(GH_Param param, string name, string nickname, string description, GH_ParamAccess access)
        {
            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            param.Access = access;
            param.Owner = owner;
            list.Add(param);
            return list.Count - 1;
        }

        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(new Param_Number(), name, nickname, description, access);

        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(new GH_Param(), name, nickname, description, access);
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }

        /// <summary>
        /// A Brep or Boolean input is a plain parameter in this stub, so data passes on with no
        /// conversion, unlike Grasshopper's Brep and Boolean parameters, which cast incoming data
        /// to their type.
        /// </summary>
        public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(new GH_Param(), name, nickname, description, access);

        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(new GH_Param(), name, nickname, description, access);
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
    }

    sealed class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component component;
        internal GH_DataAccess(GH_Component component) => this.component = component;

        List<object> Input(int index) => ((GH_Param)component.Params.Input[index]).VolatileData;

        static T Cast<T>(object value) =>
            value is T t ? t : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));

        public bool GetData<T>(int index, ref T destination)
        {
            var data = Input(index);
            if (data.Count == 0) return false;
            // A value that cannot be converted throws here and ends the solve with an error
            // message; Grasshopper's GetData returns false instead.
            destination = Cast<T>(data[0]);
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = Input(index);
            list.AddRange(data.Select(Cast<T>));
            return data.Count > 0;
        }

        public bool SetData(int index, object data)
        {
            ((GH_Param)component.Params.Output[index]).VolatileData.Add(data);
            return true;
        }
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalComponentMenuItems(menu);
            return true;
        }

        /// <summary>The host saves how many inputs the component has.</summary>
        public override bool Write(GH_IWriter writer)
        {
            ((GH_LooseChunk)writer).InputCount = Params.Input.Count;
            return true;
        }

        /// <summary>
        /// After reading, the host rebuilds a variable-parameter component's saved inputs past its
        /// registered ones, asking CreateParameter for each with its insertion index, then lets the
        /// component tidy them.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            if (!(this is IGH_VariableParameterComponent variable)) return true;
            for (int i = Params.Input.Count; i < ((GH_LooseChunk)reader).InputCount; i++)
                Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, i));
            variable.VariableParameterMaintenance();
            return true;
        }

        internal override IEnumerable<IGH_Param> Inputs => Params.Input;

        /// <summary>Collects the inputs, then solves; an exception becomes an error message.</summary>
        internal override void Compute()
        {
            foreach (GH_Param input in Params.Input) input.Compute();
            foreach (GH_Param output in Params.Output) output.VolatileData.Clear();
            try
            {
                // SolveInstance runs once per solution in this stub, with GetData reading each
                // input's first item and SetData appending to the output; Grasshopper calls it
                // once for each item of item-access inputs.
                SolveInstance(new GH_DataAccess(this));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }
    }
}

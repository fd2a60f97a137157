using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;

namespace KPIsDashboardPlugin
{
    /// <summary>
    /// Abstract base class for item components that fetch data from the database API.
    /// Provides reusable helpers for building variable-parameter inputs and locked value lists.
    /// </summary>
    public abstract class ItemComponentBase : GH_Component
    {
        protected ItemComponentBase(string name, string nickName, string description, string category, string subCategory)
            : base(name, nickName, description, category, subCategory)
        {
        }

        /// <summary>
        /// Represents if the optional parameters are shown or not.
        /// </summary>
        public bool Show { get; protected set; }

        /// <summary>
        /// How many input parameters are mandatory for this item component.
        /// Must be overridden by derived class.
        /// </summary>
        protected abstract int MandatoryParamCount { get; }

        /// <summary>
        /// Array of labels. The length of this array defines the
        /// number of optional input parameters needed by this item component.
        /// </summary>
        protected abstract (string Label, string NickName, string Description)[] OptionalParams { get; }

        /// <summary>
        /// Call this function when you want to either add or remove dynamic inputs.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            // The total input count with the optional inputs shown; it is used to tell which state
            // the inputs are in now.
            int required = MandatoryParamCount + OptionalParams.Length;

            if (Show)
            {
                // Already expanded, so registering again would duplicate the optional inputs.
                if (Params.Input.Count == required) return;

                // Optional inputs are appended after the mandatory ones, in OptionalParams order.
                for (int i = 0; i < OptionalParams.Length; i++)
                    Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, MandatoryParamCount + i));
            }
            else
            {
                // Inputs are removed only when the count matches exactly; any other count is left
                // as it is.
                if (Params.Input.Count != required) return;

                // Removing from the last index down keeps the lower indices valid while
                // unregistering.
                for (int i = required - 1; i >= MandatoryParamCount; i--)
                {
                    // Wires are detached first so no orphaned links remain after the input is
                    // removed.
                    Params.Input[i].Sources.Clear();
                    Params.UnregisterInputParameter(Params.Input[i]);
                }
            }
        }

        /// <summary>
        /// Creates a number parameter for the given input index; the optional inputs follow the
        /// mandatory ones, in OptionalParams order.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var param = new Param_Number
            {
                Name        = OptionalParams[index - MandatoryParamCount].Label,
                NickName    = OptionalParams[index - MandatoryParamCount].NickName,
                Description = OptionalParams[index - MandatoryParamCount].Description
            };
            param.Access   = GH_ParamAccess.item;
            // Optional, so an unconnected input does not stop the solve.
            param.Optional = true;
            return param;
        }

        /// <summary>Required by IGH_VariableParameterComponent.</summary>
        public bool DestroyParameter(GH_ParameterSide side, int index) => true;

        /// <summary>Required by IGH_VariableParameterComponent.</summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) => false;

        /// <summary>Required by IGH_VariableParameterComponent.</summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;

        /// <summary>
        /// Returns an existing LockedValueList already connected to the given input, or creates a new one.
        /// In both cases the getNames delegate is updated to the calling component's connection.
        /// </summary>
        protected static LockedValueList CreateLockedList(GH_Document document, IGH_Param input, Func<List<string>> getNames, PointF pivot)
        {
            // Reusing an attached list avoids stacking duplicate lists on the same input.
            var existing = input.Sources.OfType<LockedValueList>().FirstOrDefault();
            if (existing != null)
            {
                existing.GetNames = getNames;
                return existing;
            }

            var list = new LockedValueList { GetNames = getNames };
            list.CreateAttributes();
            list.Attributes.Pivot = pivot;
            // The list is added to the document before being wired so it is part of it when
            // connected.
            document.AddObject(list, false, int.MaxValue);
            input.AddSource(list);
            // Loads names at once, which makes an API call as soon as the list is created.
            list.Refresh();
            return list;
        }

    }

    /// <summary>
    /// A GH_ValueList whose items are populated by a caller-supplied delegate.
    /// </summary>
    public class LockedValueList : GH_ValueList
    {
        /// <summary>
        /// Delegate that returns the names to populate this list with.
        /// Set by the component that creates this value list.
        /// </summary>
        public Func<List<string>>? GetNames { get; set; }

        /// <summary>Unique GUID for this component.</summary>
        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bb811ccc");

        /// <summary>
        /// Re-fetches names via the GetNames delegate and rebuilds the list items.
        /// The previously selected item is restored if it still exists in the new list,
        /// otherwise the first item (None) is selected.
        /// </summary>
        public void Refresh()
        {
            if (GetNames == null) return;

            // Selection is restored by display name, so it survives a reorder but not a rename.
            string previousSelection = SelectedItems.FirstOrDefault()?.Name ?? string.Empty;

            ListItems.Clear();
            // "None" is always first; components treat this name as "nothing picked".
            ListItems.Add(new GH_ValueListItem("None", "\"\""));
            // Names are sorted so the order stays stable whatever order the API returns them in.
            foreach (var name in GetNames().OrderBy(n => n))
                ListItems.Add(new GH_ValueListItem(name, $"\"{name}\""));

            var previous = ListItems.FirstOrDefault(i => i.Name == previousSelection);
            if (previous != null) previous.Selected = true;
            else ListItems[0].Selected = true;

            ExpireSolution(true);
        }

        /// <summary>Injects a "Refresh" entry into the list's own right-click menu.</summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Refresh", (_, _) => Refresh());
            return true;
        }
    }
}

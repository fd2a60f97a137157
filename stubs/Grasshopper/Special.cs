// Stand-in for Grasshopper's special objects and number parameter, not the real Grasshopper:
// written from the plug-in's calls. A value list hands on the value of its selected item, a slider
// its value and a button whether it is down.
using System.Collections.Generic;
using System.Linq;
using Grasshopper.GUI.Base;

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Number : GH_Param { }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_ValueListItem
    {
        readonly string expression;

        public GH_ValueListItem(string name, string expression)
        {
            Name = name;
            this.expression = expression;
        }

        public string Name { get; }
        public bool Selected { get; set; }

        /// <summary>A quoted expression such as "\"Oak\"" is the text Oak; anything else gives no value.</summary>
        internal object Value =>
            expression.Length >= 2 && expression[0] == '"' && expression[expression.Length - 1] == '"'
                ? expression.Substring(1, expression.Length - 2)
                : null;
    }

    public class GH_ValueList : GH_Param
    {
        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();
        public List<GH_ValueListItem> SelectedItems => ListItems.Where(i => i.Selected).ToList();

        /// <summary>What a user's pick in the dropdown does: this item alone is selected.</summary>
        public void SelectItem(int index)
        {
            for (int i = 0; i < ListItems.Count; i++) ListItems[i].Selected = i == index;
        }

        internal override IEnumerable<object> Values => SelectedItems.Select(i => i.Value);
    }

    public class GH_NumberSlider : GH_Param
    {
        public GH_SliderBase Slider { get; } = new GH_SliderBase();
        public void SetSliderValue(double value) => Slider.Value = value;
        internal override IEnumerable<object> Values => new object[] { Slider.Value };
    }

    public class GH_ButtonObject : GH_Param
    {
        bool down;

        /// <summary>A click: the button gives true for one solution, then false again.</summary>
        public void Press()
        {
            down = true;
            ExpireSolution(true);
            down = false;
            ExpireSolution(true);
        }

        internal override IEnumerable<object> Values => new object[] { down };
    }
}

namespace Grasshopper.GUI.Base
{
    public enum GH_SliderAccuracy { Float, Integer }

    public class GH_SliderBase
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double Value { get; set; }
        public int DecimalPlaces { get; set; }
        public GH_SliderAccuracy Type { get; set; }
    }
}

// Stand-in for GH_IO (Grasshopper's file chunks), not the real GH_IO: written from the
// plug-in's calls. A loose chunk keeps named items in memory, as a saved definition would.
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string itemName, bool itemValue);
    }

    public interface GH_IReader
    {
        bool ItemExists(string itemName);
        bool GetBoolean(string itemName);
    }

    public class GH_LooseChunk : GH_IWriter, GH_IReader
    {
        readonly Dictionary<string, object> items = new Dictionary<string, object>();
        /// <summary>The saved component's input count, which the host writes and reads.</summary>
        internal int InputCount;
        public void SetBoolean(string itemName, bool itemValue) => items[itemName] = itemValue;
        public bool ItemExists(string itemName) => items.ContainsKey(itemName);
        public bool GetBoolean(string itemName) => (bool)items[itemName];
    }
}

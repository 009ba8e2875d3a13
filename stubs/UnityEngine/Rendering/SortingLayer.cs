// Stand-in for Unity's sorting layers and SortingGroup (no renderer here): the layer list is a
// name registry ("Default", "Shapes", "UI", then any other name in the order first used).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default", "Shapes", "UI" };

        private int m_Id;

        public int id => m_Id;
        public string name => IDToName(m_Id);
        public int value => GetLayerValueFromID(m_Id);

        public static SortingLayer[] layers
        {
            get
            {
                lock (names)
                {
                    var result = new SortingLayer[names.Count];
                    for (int i = 0; i < result.Length; i++) result[i].m_Id = i;
                    return result;
                }
            }
        }

        // The id of a layer is its place in the registry; an unknown name is added.
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            lock (names)
            {
                int i = names.IndexOf(name);
                if (i < 0) { names.Add(name); i = names.Count - 1; }
                return i;
            }
        }

        public static string IDToName(int id)
        {
            lock (names)
            {
                return id >= 0 && id < names.Count ? names[id] : "<unknown layer>";
            }
        }

        public static bool IsValid(int id)
        {
            lock (names) return id >= 0 && id < names.Count;
        }

        public static int GetLayerValueFromID(int id) { return IsValid(id) ? id : 0; }
        public static int GetLayerValueFromName(string name) { return NameToID(name); }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }
    }
}

// Stand-in for Easy Save 3 (ES3Internal.ES3ReferenceMgrBase, ES3RefIdDictionary): not Easy Save's code; the table of reference ids <-> objects that saved files use for UnityEngine.Object references.
using System.Collections.Generic;
using System.Text;

namespace ES3Internal
{
    public class ES3RefIdDictionary : Dictionary<UnityEngine.Object, long> { }

    public class ES3ReferenceMgrBase
    {
        private static ES3ReferenceMgrBase s_current;

        public static ES3ReferenceMgrBase Current => s_current ??= new ES3ReferenceMgrBase();

        public readonly Dictionary<long, UnityEngine.Object> idRef = new Dictionary<long, UnityEngine.Object>();
        public readonly ES3RefIdDictionary refId = new ES3RefIdDictionary();

        // The id comes from the object's type and name, so an asset gets the same id in every run.
        public long Add(UnityEngine.Object obj)
        {
            if (refId.TryGetValue(obj, out long l_id))
                return l_id;
            l_id = StableId(obj.GetType().FullName + "/" + obj.name);
            while (idRef.ContainsKey(l_id))
                l_id = l_id == long.MaxValue ? 1 : l_id + 1;
            idRef[l_id] = obj;
            refId[obj] = l_id;
            return l_id;
        }

        public long Get(UnityEngine.Object obj) => refId.TryGetValue(obj, out long l_id) ? l_id : -1;

        public UnityEngine.Object Get(long id) => idRef.TryGetValue(id, out UnityEngine.Object l_obj) ? l_obj : null;

        private static long StableId(string p_key)
        {
            ulong l_hash = 14695981039346656037UL;
            foreach (byte l_byte in Encoding.UTF8.GetBytes(p_key))
                l_hash = (l_hash ^ l_byte) * 1099511628211UL;
            return (long)(l_hash & long.MaxValue);
        }
    }
}

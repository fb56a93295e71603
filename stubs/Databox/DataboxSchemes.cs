// Stand-in for Databox (DataboxSchemes): named lists of (field name, field type name) used to build entries.
using System;
using System.Collections.Generic;

namespace Databox
{
    public class DataboxSchemes : UnityEngine.ScriptableObject
    {
        public List<Scheme> schemes = new List<Scheme>();

        [Serializable]
        public class Scheme
        {
            public string schemeName;
            public List<SchemeType> schemeTypes = new List<SchemeType>();
        }

        /// <summary>`type` is a type name that DataBoxTools.GetTypeFromString resolves.</summary>
        [Serializable]
        public class SchemeType
        {
            public string name;
            public string type;
        }
    }
}
